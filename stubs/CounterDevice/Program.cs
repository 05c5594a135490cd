// Stand-in for the people counter, a device: listens on http://<ip>:80/ until it is stopped, with
// one account, admin/admin, and holds the counts read at its start from counts.csv.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using StatisticsBoxSDK;

namespace CounterDevice
{
	class Program
	{
		static readonly Type[] SettingsTypes =
			{ typeof(DeviceSettings), typeof(AlgoParameters), typeof(HostnameSettings), typeof(WebserverSettings), typeof(NetSettings) };
		static readonly string Account = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:admin"));

		static List<string> counts;
		static readonly Dictionary<string, string> stored = new Dictionary<string, string>();

		static void Main(string[] args)
		{
			counts = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "counts.csv")).Skip(1).ToList();
			var listener = new HttpListener();
			listener.Prefixes.Add("http://" + args[0] + ":80/");
			listener.Start();
			Console.WriteLine("Counter stand-in listening on http://" + args[0] + ":80/");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string answer;
				try
				{
					answer = Answer(context.Request);
				}
				catch (Exception e)
				{
					context.Response.StatusCode = e is UnauthorizedAccessException ? 401 : 400;
					answer = e.Message;
				}
				byte[] bytes = Encoding.UTF8.GetBytes(answer);
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		static string Answer(HttpListenerRequest request)
		{
			if (request.Headers["Authorization"] != Account)
				throw new UnauthorizedAccessException("wrong login or password");
			string path = request.Url.AbsolutePath.Trim('/');
			string body = new StreamReader(request.InputStream).ReadToEnd();
			Predicate<string> inPeriod = line =>
			{
				DateTime time = DateTime.Parse(line.Split(',')[0], CultureInfo.InvariantCulture);
				return DateTime.Parse(request.QueryString["from"], CultureInfo.InvariantCulture) <= time
					&& time <= DateTime.Parse(request.QueryString["to"], CultureInfo.InvariantCulture);
			};
			if (path == "connect")
				return "connected";
			if (path == "report" && request.QueryString["format"] == "csv")
				return "time,in,out\n" + string.Concat(counts.FindAll(inPeriod).Select(line => line + "\n"));
			if (path == "report" && request.QueryString["format"] == "xml")
				return new XElement("report", counts.FindAll(inPeriod).Select(line => line.Split(',')).Select(fields =>
					new XElement("count", new XAttribute("time", fields[0]), new XAttribute("in", fields[1]), new XAttribute("out", fields[2])))).ToString();
			if (path == "report")
				throw new ArgumentException("unknown report format: " + request.QueryString["format"]);
			if (path == "cleardb")
				return "cleared " + counts.RemoveAll(inPeriod) + " counts";
			if (path == "update")
				return "update accepted, " + request.ContentLength64 + " bytes";
			Type type = SettingsTypes.FirstOrDefault(t => "settings/" + t.Name == path);
			if (type == null)
				throw new ArgumentException("unknown request: " + path);
			if (request.HttpMethod == "PUT")
				stored[type.Name] = body;
			else if (!stored.ContainsKey(type.Name))
			{
				var xml = new StringWriter();
				new XmlSerializer(type).Serialize(xml, Activator.CreateInstance(type));
				return xml.ToString();
			}
			return stored[type.Name];
		}
	}
}
