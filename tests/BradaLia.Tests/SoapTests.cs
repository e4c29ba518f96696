/*
 * Drives SiemensSoapClient.SiemensRefreshPoints against a Pointvalue server and checks what lands
 * in each Point. Each test swaps in its own Utils.Points, and tests that change a server value set
 * it back in finally so later runs read the original.
 */
using System;
using System.Diagnostics;
using BradaLia.SiemensPointValue;
using Xunit;

namespace BradaLia.Tests
{
	/// <summary>Reads points from the SOAP stand-in that `make test` starts with stubs/pointvalues.txt.</summary>
	public class SoapTests
	{
		public SoapTests() { Provider.Start(); }

		static Utils.Point Remote(string pointName, int multiplier = 1, int interval = -1)
		{
			// Attribute "A" is not a table attribute, so only the PointName, multiplier and
			// interval matter to the refresh.
			return new Utils.Point { Type = "Other", Node = "N", Row = "", Attribute = "A", PointName = pointName, PollingInterval = interval, tepMultiplier = multiplier };
		}

		[Fact]
		public void Refresh_ScalesAnalogValuesAndTakesTheTextOfDigitalOnes()
		{
			// Multiplier 10 on the analog point; the digital one keeps its text.
			Utils.Point analog = Remote("AHU1.RAT", 10), digital = Remote("AHU1.RUN");
			Utils.Points = new[] { analog, digital };

			SiemensSoapClient.SiemensRefreshPoints(true, DateTime.Now);

			Assert.Equal(("726", "analog", "DEG F"), (analog.PresentValue, analog.PointType, analog.Units));
			Assert.Equal(("ON", "digital"), (digital.PresentValue, digital.PointType));
		}

		[Fact]
		public void Refresh_KeepsTheValueOfAPointTheServerDoesNotKnowAfterItsRetries()
		{
			Utils.Point unknown = Remote("NO.SUCH.POINT");
			Utils.Points = new[] { unknown };
			Stopwatch watch = Stopwatch.StartNew();

			SiemensSoapClient.SiemensRefreshPoints(true, DateTime.Now);

			Assert.Equal("-1", unknown.PresentValue);
			// The refresh waits between retries before giving up; the check reads the retry
			// interval as seconds.
			Assert.True(watch.Elapsed.TotalSeconds >= Utils.GetSoapRetries() * Utils.GetSoapRetryInterval());
			Assert.Contains("API returned an error when collecting name=<NO.SUCH.POINT>. result=<DBCSA_FAIL>", Provider.Log);
		}

		[Fact]
		public void Refresh_ReadsAPointWithItsOwnIntervalOnlyWhenItIsDue()
		{
			// Own interval 5; the refreshes at 4 and 6 minutes after start fall before and after
			// it.
			Utils.Point meter = Remote("MTR1.KW", 10, 5);
			Utils.Points = new[] { meter };
			var server = new Pointvalue();
			DateTime start = DateTime.Now;
			try
			{
				SiemensSoapClient.SiemensRefreshPoints(false, start);
				// The server's 212.7 times the multiplier 10.
				Assert.Equal("2127", meter.PresentValue);
				server.SetPointValue(Utils.GetCryptKey(), "MTR1.KW", "300");

				// a global refresh leaves it to its own timer
				SiemensSoapClient.SiemensRefreshPoints(true, start.AddMinutes(4));
				Assert.Equal("2127", meter.PresentValue);
				SiemensSoapClient.SiemensRefreshPoints(false, start.AddMinutes(6));
				// The new 300 times 10, read once the interval has passed.
				Assert.Equal("3000", meter.PresentValue);
			}
			finally
			{
				server.SetPointValue(Utils.GetCryptKey(), "MTR1.KW", "212.7");
			}
		}

		[Fact]
		public void Pointvalue_GetReadsWhatSetWrote()
		{
			var server = new Pointvalue();
			string key = Utils.GetCryptKey();
			try
			{
				Assert.Equal("71.5", server.SetPointValue(key, "OTH1.TEMP", "71.5").PointValue);
				// The Begin/End pair reads the same value as the synchronous call.
				Assert.Equal("71.5", server.EndGetPointValue(server.BeginGetPointValue(key, "OTH1.TEMP", null, null)).PointValue);
				server.EndSetPointValue(server.BeginSetPointValue(key, "OTH1.TEMP", "69.9", null, null));
				PointValueResults read = server.GetPointValue(key, "OTH1.TEMP");
				Assert.Equal(("69.9", "DEG F", DBCSA_ERROR.DBCSA_OK), (read.PointValue, read.UnitsText, read.Result));
			}
			finally
			{
				server.SetPointValue(key, "OTH1.TEMP", "70.1");
			}
		}
	}
}
