// Stand-in for the counter maker's SDK: the settings that travel to and from the counter as XML.
using System;

namespace StatisticsBoxSDK
{
	public struct Point
	{
		public double x;
		public double y;
	}

	public class Figure
	{
		public Point[] points = { new Point(), new Point() };
	}

	public class AlgoParameters
	{
		public Figure target_circle = new Figure();
		public Figure line = new Figure();
	}

	public class DeviceDateTime
	{
		public DateTime dateTime;
	}

	public class DeviceSettings
	{
		public DeviceDateTime datetime = new DeviceDateTime();
		public string device_name = "";
		public string ntp = "";
		public string timezone = "";
	}

	public class HostnameSettings
	{
		public string hostname = "";
	}

	public class WebserverSettings
	{
		public int port;
		public string protocol = "";
	}

	public class NetSettings
	{
		public string dhcp_key = "";
		public string dns = "";
		public string gateway = "";
		public string ip_device = "";
		public string mask = "";
	}
}
