/*
 * Wraps a native logging library in static methods that share one logger. LogInit must run first:
 * it creates messageLogger and points a file handler at a log file for this process. LogEntry,
 * ToggleLoggingLevel and DeleteOldLogFiles all use that logger. LogEntry maps numeric levels onto
 * the library's debug, warning, error and fatal calls. DeleteOldLogFiles removes aged provider log
 * files that belong to this instance, and SetLoggingFile reconfigures the file handler of any
 * logger passed to it.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.Diagnostics;
using System.IO;

namespace BradaLia
{
	public class Logger
	{
		public const string itmhomeDefault = "C:\\ibm\\itm\\tmaitm6";

		// Logger.cs will log to Bradalia log.  LogFileBase will be part of the name of the log file.
		private static string LoggerPropertyFile = "\\ke4_provider.properties";
		private static string LogFileBase = "\\ke4_provider_";
		/// <summary>
		/// Created by LogInit and null until then, so LogEntry called before LogInit fails when it
		/// reads messageLogger.Logger.
		/// </summary>
		private static CCLogger messageLogger = null;
		private static string messageFileHandler = "BradaLiaLogger";

		private const string filename = "Logger.cs";

		/// <summary>
		/// Sets the file name, file count and size limit on the given logger's own file handler. It
		/// does not touch messageLogger.
		/// </summary>
		public static void SetLoggingFile(CCLogger logger, string loggingDir, string fileName, string numFiles, string fileSize)
		{
			string tacName = "BradaLia";
			// No separator is inserted, so loggingDir must end with one. For example, "D:\logs\"
			// and "out.log" give "D:\logs\BradaLia.out.log".
			string file = loggingDir + tacName + "." + fileName;

			CCLogger.CCgSetObjProp(logger.FileHandler, "fileName", file);

			CCLogger.CCgSetObjProp(logger.FileHandler, "maxFiles", numFiles);

			// fileSize is given in kilobytes and must parse as a number, or long.Parse throws. For
			// example, "10" becomes 10240 bytes.
			long fileBytes = long.Parse(fileSize) * 1024;
			CCLogger.CCgSetObjProp(logger.FileHandler, "maxFileBytes", fileBytes.ToString());
		}

		/// <summary>
		/// Matching is exact and case-sensitive. Any value other than "info", "warning" or "error",
		/// including "INFO" or null, sets the level to ERROR.
		/// </summary>
		public static void ToggleLoggingLevel(string newValue)
		{
			string agentLogLevel = null;

			switch (newValue)
			{
				case "info":
					agentLogLevel = "INFO";
					break;
				case "warning":
					agentLogLevel = "WARN";
					break;
				case "error":
					agentLogLevel = "ERROR";
					break;
				default:
					agentLogLevel = "ERROR";
					break;
			}

			try
			{
				// Any failure here is ignored and leaves the current level in place, including a
				// null messageLogger before LogInit.
				CCLogger.CCgSetObjProp(messageLogger.Logger, "level", agentLogLevel);
			}
			catch
			{
			}

		}

		unsafe public static void LogInit(string context)
		{
			// The same directory holds the logger property file and the logs folder; the fixed
			// default is used when the variable is unset.
			string agentBinaryDir = System.Environment.GetEnvironmentVariable("AGENT_BIN_DIR");
			if (agentBinaryDir == null)
				agentBinaryDir = itmhomeDefault;

			// A null result joins the file name as an empty string. With no instance name, context
			// "cpci" and process 4242, the name ends in "ke4_provider__cpci_4242.log".
			string agentInstanceName = System.Environment.GetEnvironmentVariable("KE6_INSTANCE_NAME");
			messageLogger = new CCLogger(messageFileHandler, agentBinaryDir + LoggerPropertyFile, "BradaLiaLog.cat");
			messageLogger.SetFileHandler(messageFileHandler);

			// For the uniqueness of log file. i.e ke4_provider_<instance_name>_<context>_<procid>.log
			Process currentProc = Process.GetCurrentProcess();
			int procID = currentProc.Id;
			string logFile = agentBinaryDir + "\\logs\\" + LogFileBase + agentInstanceName + "_" + context + "_" + procID + ".log";
			// The log file path goes on the handler fetched by this name, not on messageLogger's
			// own handler.
			IntPtr fileHandler = CCLogger.CCgGetObject("BradaLiaFileHandler", "ccg_filehandler");
			CCLogger.CCgSetObjProp(fileHandler, "fileName", logFile);

			CCLogger.CCgLogText(messageLogger.Logger, "APOGEE agent data provider started", IntPtr.Zero);
		}

		/// <summary>
		/// Levels 1000 to 6000 are written only when the library reports them loggable (returns 1).
		/// Level 7000 is always written.
		/// </summary>
		public unsafe static void LogEntry(int lvl, string filename, string methodname, string msg)
		{
			switch (lvl)
			{
				case 1000: // debug max
				case 2000: // debug mid
				case 3000: // debug min
				case 4000: // param messages
					// All four debug and parameter levels go through the same debug call, each
					// checked against its own level number.
					if (CCLogger.CCgIsLoggable(messageLogger.Logger, lvl) == 1)
					{
						CCLogger.CCgLogDebugMin(messageLogger.Logger, filename, methodname, 0, msg, IntPtr.Zero);
					}
					break;
				case 5000: //warnings 
					if (CCLogger.CCgIsLoggable(messageLogger.Logger, lvl) == 1)
						CCLogger.CCgLogWarn(messageLogger.Logger, messageLogger.Catalog, 1, 4567, "WARNING: " + msg, IntPtr.Zero);
					break;
				case 6000: // error messages
					if (CCLogger.CCgIsLoggable(messageLogger.Logger, lvl) == 1)
						CCLogger.CCgLogError(messageLogger.Logger, messageLogger.Catalog, 1, 4567, "ERROR: " + msg, IntPtr.Zero);
					break;
				case 7000: // critical error - process will probably fail
					CCLogger.CCgLogFatal(messageLogger.Logger, messageLogger.Catalog, 1, 4567, "FATAL: " + msg, IntPtr.Zero);
					break;
				default:
					// An unrecognised level goes to the console instead of the log.
					Console.WriteLine("DEBUG: ERROR: lvl=<" + lvl + "> not recognized");
					break;
			}
		}

		/// <summary>
		/// Deletes each "ke4_provider*" file in the logs folder whose last write is older than the
		/// configured minutes and whose path contains this instance name. Directory.GetFiles throws
		/// if the logs folder is missing.
		/// </summary>
		public static void DeleteOldLogFiles(string agentBinDir)
		{
			string methodName = "DeleteOldLogFiles";
			Logger.LogEntry(3000, filename, methodName, "Entry");

			// A setting of 0 turns deletion off entirely.
			if ((Utils.GetdeleteOldLogFilesMinutes()) == 0)
			{
				Logger.LogEntry(3000, filename, methodName,"Exit. No files deleted. deleteOldLogFilesMinutes = 0 indicating not to delete log files");
				return;
			}

			string[] fileEntries = Directory.GetFiles(agentBinDir + "\\logs", "ke4_provider*");
			TimeSpan fileTime;
			DateTime lastWrite;
			for (int i=0; i<fileEntries.Length; i++)
			{
				// If the file was last modified more than X minutes ago delete it
				try {
					lastWrite = File.GetLastWriteTimeUtc(fileEntries[i]);
					// Both times are UTC, so clock shifts for local time do not change a file's
					// age. A file whose time cannot be read is logged and skipped.
					fileTime = new TimeSpan(DateTime.UtcNow.Ticks - lastWrite.Ticks);
				} catch (Exception e) {
					Logger.LogEntry(6000, filename, methodName, "File.GetLastWriteTime(" + fileEntries[i] + ") failed with " + e);
					continue;
				}

				// With a limit of 1440 minutes, a file last written 2000 minutes ago is deleted,
				// and one written 60 minutes ago is kept. The instance check runs on the whole
				// path string.
				if (fileTime.TotalMinutes > Utils.GetdeleteOldLogFilesMinutes())
				{
					try {
						// check that the file name contains the instance name of this agent.
						// the directory may contains log files of multiple agents (e.g. multiple bradalia instances)
						if (fileEntries[i].IndexOf(Utils.GetinstanceName()) != -1)
						{
						   File.Delete(fileEntries[i]);
						   Logger.LogEntry(1000, filename, methodName, "Deleted LogFile["+ i +"]=<" + fileEntries[i] + ">  lastWrite=<" + lastWrite + ">");
						}
					} catch(Exception e) {
						Logger.LogEntry(6000, filename, methodName, "Error deleting old log file. File.Delete(" + fileEntries[i] + ") failed with " + e);
					}
       			} 
				else
					Logger.LogEntry(1000, filename, methodName, "Saving LogFile["+ i +"]=<" + fileEntries[i] + ">  lastWrite=<" + lastWrite + ">");
			}

			Logger.LogEntry(3000, filename, methodName, "Exit");
		}
	}
}
