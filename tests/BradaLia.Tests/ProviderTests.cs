using Xunit;

namespace BradaLia.Tests
{
	/// <summary>The provider's exe run as `make run` runs it: a port argument, request lines on standard input.</summary>
	public class ProviderTests
	{
		[Fact]
		public void Provider_RegistersAnswersRequestsAndShutsDown()
		{
			int code = Provider.Run(Provider.Copy(), "task error\nAHU_Summary AHU-1\nshutdown\nAHU_nodes\n", out string output, out string log, "1920");

			Assert.Equal(0, code);
			Assert.Contains("registered 49 attribute groups\ntask 1: rc 0\n", output);
			Assert.Contains("row 2: AHU-1 | ON | -1 | 554 | 726 | -1", output);
			Assert.EndsWith("end of data 2: 1 rows\nconnection closed\n", output);
			// the task set the level to ERROR: the refresh's INFO line is dropped
			Assert.DoesNotContain("reason for refresh", log);
			// a missing assembly is looked for in the install folder
			Assert.Contains(@"Failed to find <C:\ibm\siemens\BradaLia.XmlSerializers.dll>", log);
		}

		[Fact]
		public void Provider_WithoutAPortEndsWithCP_PORT_NOT_SET()
		{
			int code = Provider.Run(Provider.Copy(), "AHU_nodes\n", out string output, out string log);

			Assert.Equal(255, code);
			Assert.Equal("", output);
			Assert.Contains("FATAL: cpdll_OpenConnection failed with return code=<-1>", log);
		}

		[Fact]
		public void Provider_EndsWhenTheSoapServerCannotBeReached()
		{
			int code = Provider.Run(Provider.Copy("http://127.0.0.1:9/pointvalue.asmx"), "AHU_nodes\nshutdown\n", out string output, out string log, "1920");

			Assert.Equal(0, code);
			Assert.DoesNotContain("end of data", output);
			Assert.Contains("FATAL: Terminating provider.", log);
		}
	}
}
