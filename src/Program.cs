/*
 * Connects to a statistics device by its host address, then either clears the device's stored data
 * for a date-time range or saves a CSV report for that range to a file. Main lays key=value
 * arguments over built-in defaults, works out the output path, opens a session, parses the range
 * and makes one of those two calls. The Test methods each run a get, set, read-back and restore
 * cycle on one group of device settings, printed through DumpObject. Main does not call them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using StatisticsBoxSDK;

namespace TestSBSDK
{
	class Program
	{
		/// <summary>
		/// Uses reflection to print the runtime type name and then each public field as name=value.
		/// Properties are not listed. Every field value must be non-null, since ToString is called
		/// on it.
		/// </summary>
		static void DumpObject<T>(T obj)
		{
			Console.WriteLine("{0}", obj.GetType().Name);
			obj.GetType().GetFields().ToList().ForEach(field => Console.WriteLine("{0}={1}", field.Name, field.GetValue(obj).ToString()));
		}

		/// <summary>
		/// The settings read first are kept so that the last call can put them back after the round
		/// trip. Any field of new_settings not assigned below goes out with whatever the
		/// DeviceSettings constructor gave it.
		/// </summary>
		static void TestDeviceSettings(StatisticsBoxSDK.Device dev)
		{
			DeviceSettings settings = dev.GetDeviceSettings();
			Console.WriteLine("-----Got DeviceSettings.");
			DumpObject(settings);
			DeviceSettings new_settings = new DeviceSettings();
			// This relies on the constructor having already created the datetime member.
			new_settings.datetime.dateTime = new DateTime(2018, 5, 1, 8, 30, 52);
			new_settings.device_name = "Test n&ame";
			new_settings.ntp = "ntp.server";
			new_settings.timezone = "Asia/Yekaterinburg";
			dev.SetDeviceSettings(new_settings);
			Console.WriteLine("-----Set DeviceSettings.");
			new_settings = dev.GetDeviceSettings();
			Console.WriteLine("-----Got DeviceSettings.");
			DumpObject(new_settings);
			dev.SetDeviceSettings(settings);
		}

		static void TestAlgoParameters(StatisticsBoxSDK.Device dev)
		{
			AlgoParameters parameters = dev.GetAlgoParams();
			Console.WriteLine("-----Got AlgoParameters.");
			DumpObject(parameters);
			AlgoParameters new_parameters = new AlgoParameters();
			// This assumes the constructor fills target_circle.points with at least two entries.
			// The line points, by contrast, are replaced with a new two-point array.
			new_parameters.target_circle.points[0].x = 0.5;
			new_parameters.target_circle.points[0].y = 0.5;
			new_parameters.target_circle.points[1].x = 0.5;
			new_parameters.target_circle.points[1].y = 0.8;
			new_parameters.line.points = new Point[] { new Point { x = 0.0, y = 0.3 }, new Point { x = 1.0, y = 0.3 } };
			dev.SetAlgoParams(new_parameters);
			Console.WriteLine("-----Set AlgoParameters.");
			new_parameters = dev.GetAlgoParams();
			Console.WriteLine("-----Got AlgoParameters.");
			DumpObject(new_parameters);
			dev.SetAlgoParams(parameters);
		}

		static void TestHostnameSettings(StatisticsBoxSDK.Device dev)
		{
			HostnameSettings hs = dev.GetHostname();
			Console.WriteLine("-----Got HostnameSettings.");
			DumpObject(hs);
			HostnameSettings new_hs = new HostnameSettings();
			new_hs.hostname = "test";
			dev.SetHostname(new_hs);
			Console.WriteLine("-----Set HostnameSettings.");
			new_hs = dev.GetHostname();
			Console.WriteLine("-----Got HostnameSettings.");
			DumpObject(new_hs);
			dev.SetHostname(hs);
		}

		static void TestWebserverSettings(StatisticsBoxSDK.Device dev)
		{
			WebserverSettings wss = dev.GetWebserverSettings();
			Console.WriteLine("-----Got WebserverSettings.");
			DumpObject(wss);
			WebserverSettings new_wss = new WebserverSettings();
			new_wss.port = 10000;
			new_wss.protocol = "http";
			dev.SetWebserverSettings(new_wss);
			Console.WriteLine("-----Set WebserverSettings.");
			new_wss = dev.GetWebserverSettings();
			Console.WriteLine("-----Got WebserverSettings.");
			DumpObject(new_wss);
			dev.SetWebserverSettings(wss);
		}

		/// <summary>
		/// dev is passed by ref so that any Device object RefreshDevice puts in its place after the
		/// address change reaches the caller too.
		/// </summary>
		static void TestNetSettings(ref StatisticsBoxSDK.Device dev, DeviceBrowser browser)
		{
			NetSettings ns = dev.GetNetSettings();
			Console.WriteLine("-----Got NetSettings.");
			DumpObject(ns);
			NetSettings new_ns = new NetSettings();
			new_ns.dhcp_key = "off";
			new_ns.dns = "192.168.1.29";
			new_ns.gateway = "10.200.0.1";
			new_ns.ip_device = "10.200.20.134";
			new_ns.mask = "255.255.0.0";
			dev.SetNetSettings(new_ns);
			// Once the address has changed, the device is looked up again through the browser, and
			// a new session is opened before the settings are read back.
			browser.RefreshDevice(ref dev);
			dev.Connect("admin", "admin");
			Console.WriteLine("-----Set NetSettings.");
			new_ns = dev.GetNetSettings();
			Console.WriteLine("-----Got NetSettings.");
			DumpObject(new_ns);
			// The restore step sends a fresh object with only DHCP switched on, not the saved ns,
			// so an earlier static setup is not put back.
			ns = new NetSettings();
			ns.dhcp_key = "on";
			dev.SetNetSettings(ns);
			browser.RefreshDevice(ref dev);
			dev.Connect("admin", "admin");
		}

		static void TestReport(StatisticsBoxSDK.Device dev)
		{
			String report = dev.GetReport("xml", new DateTime(2008, 5, 1, 8, 30, 52), DateTime.Now);
			Console.WriteLine("-----Got Report.");
			Console.WriteLine("{0}", report);
		}

		static void TestClearDb(StatisticsBoxSDK.Device dev)
		{
			// Clears everything from the fixed 2008 start up to now, then fetches a report over
			// the same range to show what remains.
			dev.ClearDb(new DateTime(2008, 5, 1, 8, 30, 52), DateTime.Now);

			Console.WriteLine("-----Cleared DB.");
			string report = dev.GetReport("xml", new DateTime(2008, 5, 1, 8, 30, 52), DateTime.Now);
			Console.WriteLine("-----Got Report.");
			Console.WriteLine("{0}", report);
		}

		static void TestUpdate(StatisticsBoxSDK.Device dev)
		{
			dev.UploadUpdate("C:\\ForVm\\update-3.1---SVN_rev_2584M.trunk---2013-08-08__09_59_29.tar.bz2.asc");

			Console.WriteLine("-----Uploaded update.");
		}

		static void Main(string[] args)
		{
			string DateTo = "01/01/2017";
			string DateFrom = "01/01/2017";
			string IP = "192.168.5.61";
			string Login = "admin";
			string Password = "admin";
			string TimeFrom = "08:00:00.00";
			string TimeTo = "22:00:00.00";
			DateTime from = DateTime.Now.AddDays(-1);
			DateTime to = DateTime.Now.AddDays(-1);
			string Outfile = null;
			bool bCleardb = false;

			if (args.Length > 0)
			{
				for (int i = 0; i < args.Length; ++i)
				{
					if (args[i].StartsWith("ip="))
						IP = args[i].Remove(0, "ip=".Length);
					else if (args[i].StartsWith("login="))
						Login = args[i].Remove(0, "login=".Length);
					else if (args[i].StartsWith("password="))
						Password = args[i].Remove(0, "password=".Length);
					else if (args[i].StartsWith("datefrom="))
						DateFrom = args[i].Remove(0, "datefrom=".Length);
					else if (args[i].StartsWith("dateto="))
						DateTo = args[i].Remove(0, "dateto=".Length);
					else if (args[i].StartsWith("timefrom="))
						TimeFrom = args[i].Remove(0, "timefrom=".Length);
					else if (args[i].StartsWith("timeto="))
						TimeTo = args[i].Remove(0, "timeto=".Length);
					else if (args[i].StartsWith("outfile="))
						Outfile = args[i].Remove(0, "outfile=".Length);
					else if (args[i].StartsWith("cleardb"))
						bCleardb = true;
					else if (
						args[i].StartsWith("help") ||
						args[i].StartsWith("?") ||
						args[i].StartsWith("--help") ||
						args[i].StartsWith("-help") ||
						args[i].StartsWith("/?") ||
						args[i].StartsWith("/h")
						)
					{
						// A help argument prints the usage text and leaves without connecting,
						// even if other options came before it.
						var exe = Process.GetCurrentProcess().ProcessName + ".exe";
						Console.WriteLine("Usage: " + exe + " [cleardb] [option1=value1 [option2=value2] ... ]");
						Console.WriteLine("Options: ");
						Console.WriteLine("cleardb: clears data from device database stored for period datefrom..dateto");
						Console.WriteLine("ip: a network device (counter) ip address in form x.x.x.x where x is the number 0 to 255");
						Console.WriteLine("login: a user name who starts the session. Value by default is 'admin' ");
						Console.WriteLine("password: user's password to start the session. Value by default is 'admin'  ");
						Console.WriteLine("datefrom: date of report period start in format dd.mm.yyyy or dd/mm/yyyy");
						Console.WriteLine("dateto: date of report period end in format dd.mm.yyyy or dd/mm/yyyy");
						Console.WriteLine("timefrom: time of report period start in format hh:mm:ss.ss");
						Console.WriteLine("timeto: time of report period end in format hh:mm:ss.ss");
						Console.WriteLine("outfile: output file name");
						Console.WriteLine(" ");
						Console.WriteLine("Type " + exe + " help or " + exe + " ? to show this message.");
						return;
					}
				}
			}

			if (Outfile == null)
				Outfile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IP.Remove(0, IP.LastIndexOf('.') + 1) + ".csv");

			StatisticsBoxSDK.Device device = StatisticsBoxSDK.Device.CreateFromHost(IP);
			device.Connect(Login, Password);
			// Dates are read day-first, as the usage gives them, whatever the machine's regional
			// settings; a malformed value throws here, after the device connection is already made.
			string[] formats = { "d.M.yyyy H:mm:ss.FF", "d/M/yyyy H:mm:ss.FF" };
			// With the defaults, "01/01/2017 08:00:00.00" matches the second format and gives 1
			// January 2017 at 08:00. FF allows up to two fractional digits, and H allows a
			// one-digit hour.
			from = DateTime.ParseExact(DateFrom + " " + TimeFrom, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
			to = DateTime.ParseExact(DateTo + " " + TimeTo, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);

			// Only one action runs: clearing writes no file, and a report run leaves the database
			// as it is.
			if (bCleardb)
				device.ClearDb(from, to);
			else
			{
				string report = device.GetReport("csv", from, to);
				// Any file already at Outfile is overwritten with the report text.
				File.WriteAllText(Outfile, report);
			}
		}
	}
}
