using System;
using System.Diagnostics;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BradaLia.SiemensPointValue;
using Xunit;

// the provider's state is static: its tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BradaLia.Tests
{
	/// <summary>
	/// Starts the provider's logging and tables in this process once, and runs the provider's exe
	/// as the agent does.
	/// </summary>
	static class Provider
	{
		public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

		static Provider()
		{
			Environment.SetEnvironmentVariable("AGENT_BIN_DIR", Base);
			Environment.SetEnvironmentVariable("KE6_INSTANCE_NAME", "inproc");
			Directory.CreateDirectory(Path.Combine(Base, "logs"));
			// Mono's System.Web swaps in a web configuration on the first SOAP client, and in a test
			// host, which has no entry assembly, that one has none of the provider's settings: keep the
			// test assembly's own configuration.
			FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
			object ownConfig = configSystem.GetValue(null);
			new Pointvalue();
			configSystem.SetValue(null, ownConfig);
			Logger.LogInit("tests");
			Utils.Init();
		}

		public static void Start() { }

		public static string Log =>
			File.ReadAllText(Path.Combine(Base, "logs", "ke4_provider_inproc_tests_" + Process.GetCurrentProcess().Id + ".log"));

		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "bradalia-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "logs"));
			return dir;
		}

		/// <summary>An agent folder with the provider in it, its SOAP URL replaced when one is given.</summary>
		public static string Copy(string soapUrl = null)
		{
			string dir = TempDir();
			foreach (string file in new[] { "BradaLia.exe", "BradaLia.exe.config", "points.txt", "ke4_provider.properties" })
				File.Copy(Path.Combine(Base, file), Path.Combine(dir, file));
			string config = Path.Combine(dir, "BradaLia.exe.config");
			if (soapUrl != null)
				File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "value=\"http[^\"]*\"", "value=\"" + soapUrl + "\""));
			return dir;
		}

		/// <summary>Runs the provider in dir with the request lines as its standard input.</summary>
		public static int Run(string dir, string input, out string output, out string log, params string[] args)
		{
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "BradaLia.exe") + "\" " + string.Join(" ", args))
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			start.EnvironmentVariables["AGENT_BIN_DIR"] = dir;
			start.EnvironmentVariables["KE6_INSTANCE_NAME"] = "run";
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process provider = Process.Start(start))
			{
				provider.StandardInput.Write(input);
				provider.StandardInput.Close();
				output = provider.StandardOutput.ReadToEnd();
				provider.WaitForExit();
				log = File.ReadAllText(Path.Combine(dir, "logs", "ke4_provider_run_cpci_" + provider.Id + ".log"));
				return provider.ExitCode;
			}
		}
	}
}
