using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace TestSBSDK.Tests
{
	/// <summary>
	/// Runs the tool's entry point against a counter stand-in started for each test on its own
	/// loopback address, on a month-first culture that the tool's day-first dates must not follow.
	/// </summary>
	public class ProgramTests
	{
		static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
		const string Header = "time,in,out";

		static void StartCounter(string ip)
		{
			Task.Run(() => Assembly.Load("CounterDevice").EntryPoint.Invoke(null, new object[] { new[] { ip } }));
			// Tries port 80 every 100 ms. After the hundredth failure the filter no longer
			// matches, so the SocketException escapes and fails the test.
			for (int i = 0; ; i++)
				try
				{
					new TcpClient(ip, 80).Dispose();
					return;
				}
				catch (SocketException) when (i < 100)
				{
					Thread.Sleep(100);
				}
		}

		static void RunTool(params string[] args)
		{
			// Set on every call so the tool always runs under a month-first culture, where
			// 02/01/2017 must still mean 2 January.
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			Assembly.Load("TestSBSDK").EntryPoint.Invoke(null, new object[] { args });
		}

		static string NewOutfile(string name)
		{
			string outfile = Path.Combine(Folder, name);
			File.Delete(outfile);
			return outfile;
		}

		[Fact]
		public void ExportWritesExactlyTheCountsOfThePeriod()
		{
			StartCounter("127.0.0.2");
			string outfile = NewOutfile("export.csv");
			RunTool("ip=127.0.0.2", "outfile=" + outfile);
			Assert.Equal(new[] { Header, "2017-01-01 08:00:00,5,1", "2017-01-01 12:15:00,7,4", "2017-01-01 22:00:00,3,6" },
				File.ReadAllLines(outfile));
		}

		[Fact]
		public void CleardbRemovesExactlyTheCountsOfItsPeriodAndWritesNoFile()
		{
			StartCounter("127.0.0.3");
			string outfile = NewOutfile("cleardb.csv");
			// Removes the counts from 2 January 00:00 to 12:00. The export below, over 1 and 2
			// January, must then list only the counts that remain.
			RunTool("cleardb", "ip=127.0.0.3", "datefrom=02/01/2017", "timefrom=00:00:00.00", "dateto=02/01/2017", "timeto=12:00:00.00",
				"outfile=" + outfile);
			Assert.False(File.Exists(outfile));
			RunTool("ip=127.0.0.3", "datefrom=01/01/2017", "timefrom=00:00:00.00", "dateto=02/01/2017", "timeto=23:59:59.00",
				"outfile=" + outfile);
			Assert.Equal(new[] { Header, "2017-01-01 07:30:00,2,0", "2017-01-01 08:00:00,5,1", "2017-01-01 12:15:00,7,4",
				"2017-01-01 22:00:00,3,6", "2017-01-01 22:30:00,0,2", "2017-01-02 18:45:00,6,5" }, File.ReadAllLines(outfile));
		}

		[Fact]
		public void WrongPasswordThrowsTheCountersMessageAndWritesNoFile()
		{
			StartCounter("127.0.0.4");
			string outfile = NewOutfile("refused.csv");
			var e = Assert.Throws<TargetInvocationException>(() => RunTool("ip=127.0.0.4", "password=wrong", "outfile=" + outfile));
			Assert.Equal("wrong login or password", e.InnerException.Message);
			Assert.False(File.Exists(outfile));
		}

		[Fact]
		public void HelpPrintsTheUsageAndReturnsWithNoCounterRunning()
		{
			var output = new StringWriter();
			Console.SetOut(output);
			RunTool("help", "ip=127.0.0.5");
			Assert.StartsWith("Usage: ", output.ToString());
		}

		[Fact]
		public void ExportWithoutOutfileWritesTheFileNamedAfterTheIpInTheProgramsFolder()
		{
			StartCounter("127.0.0.6");
			string outfile = NewOutfile("6.csv");
			RunTool("ip=127.0.0.6");
			Assert.Equal(Header, File.ReadAllLines(outfile)[0]);
		}
	}
}
