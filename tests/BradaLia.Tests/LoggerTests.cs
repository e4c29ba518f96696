/*
 * Tests the Logger against the shared test log that Provider sets up: which levels are written,
 * moving output to a named file, and deleting old log files of this instance only.
 */
using System;
using System.IO;
using Xunit;

namespace BradaLia.Tests
{
	public class LoggerTests
	{
		/// <summary>
		/// Runs Provider's static constructor once, so logging and tables are ready.
		/// </summary>
		public LoggerTests() { Provider.Start(); }

		[Fact]
		public void LogEntry_WritesTheLevelsTheLoggerPassesAndDropsTheOthers()
		{
			// A fresh id, so the asserts match only this run's lines in the shared log.
			string id = Guid.NewGuid().ToString("N");
			// the shipped properties set the level to INFO
			Logger.LogEntry(4000, "LoggerTests.cs", "LogEntry", "passed " + id);
			Logger.LogEntry(3000, "LoggerTests.cs", "LogEntry", "dropped " + id);
			string log = Provider.Log;
			Assert.Contains("passed " + id + " (LoggerTests.cs LogEntry)", log);
			Assert.DoesNotContain("dropped " + id, log);
		}

		[Fact]
		public void SetLoggingFile_SendsTheLogToTheFileItNames()
		{
			string dir = Provider.TempDir() + "/";
			string id = Guid.NewGuid().ToString("N");
			var logger = new CCLogger("BradaLiaLogger", Provider.Base + "ke4_provider.properties", "BradaLiaLog.cat");
			logger.SetFileHandler("BradaLiaFileHandler");
			try
			{
				Logger.SetLoggingFile(logger, dir, "moved.log", "3", "1024");
				Logger.LogEntry(6000, "LoggerTests.cs", "SetLoggingFile", "moved " + id);
				// The logger puts "BradaLia." in front of the file name it was given.
				Assert.Contains("ERROR: moved " + id, File.ReadAllText(dir + "BradaLia.moved.log"));
				Assert.DoesNotContain("moved " + id, Provider.Log);
			}
			finally
			{
				// Puts logging back on the shared test log so later tests can still read it
				// through Provider.Log.
				Logger.LogInit("tests");
			}
		}

		[Fact]
		public void DeleteOldLogFiles_DeletesOnlyTheOldLogsOfThisInstance()
		{
			string dir = Provider.TempDir();
			// Only the instance part of the names differs: inproc is the one Provider sets,
			// elsewhere another.
			string old = Path.Combine(dir, "logs", "ke4_provider_inproc_cpci_1.log");
			string recent = Path.Combine(dir, "logs", "ke4_provider_inproc_cpci_2.log");
			string otherInstance = Path.Combine(dir, "logs", "ke4_provider_elsewhere_cpci_3.log");
			foreach (string file in new[] { old, recent, otherInstance })
				File.WriteAllText(file, "log");
			// Aged two days; recent keeps the current time.
			File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-2));
			File.SetLastWriteTimeUtc(otherInstance, DateTime.UtcNow.AddDays(-2));

			Logger.DeleteOldLogFiles(dir);

			Assert.False(File.Exists(old));
			Assert.True(File.Exists(recent));
			Assert.True(File.Exists(otherInstance));
		}
	}
}
