// Stand-in for the counter maker's SDK: a counter reached over HTTP at http://<host>/, with the
// login and password sent on every request.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Serialization;

namespace StatisticsBoxSDK
{
	public class Device
	{
		static readonly HttpClient Http = new HttpClient();
		internal string host;
		string login;
		string password;

		public static Device CreateFromHost(string host)
		{
			return new Device { host = host };
		}

		public void Connect(string login, string password)
		{
			this.login = login;
			this.password = password;
			Send(HttpMethod.Get, "connect", null);
		}

		public string GetReport(string format, DateTime from, DateTime to)
		{
			return Send(HttpMethod.Get, "report?format=" + Uri.EscapeDataString(format) + "&" + Period(from, to), null);
		}

		public void ClearDb(DateTime from, DateTime to)
		{
			Send(HttpMethod.Post, "cleardb?" + Period(from, to), null);
		}

		public void UploadUpdate(string path)
		{
			Send(HttpMethod.Put, "update", new ByteArrayContent(File.ReadAllBytes(path)));
		}

		public DeviceSettings GetDeviceSettings() { return Get<DeviceSettings>(); }
		public void SetDeviceSettings(DeviceSettings settings) { Set(settings); }
		public AlgoParameters GetAlgoParams() { return Get<AlgoParameters>(); }
		public void SetAlgoParams(AlgoParameters parameters) { Set(parameters); }
		public HostnameSettings GetHostname() { return Get<HostnameSettings>(); }
		public void SetHostname(HostnameSettings settings) { Set(settings); }
		public WebserverSettings GetWebserverSettings() { return Get<WebserverSettings>(); }
		public void SetWebserverSettings(WebserverSettings settings) { Set(settings); }
		public NetSettings GetNetSettings() { return Get<NetSettings>(); }
		public void SetNetSettings(NetSettings settings) { Set(settings); }

		static string Period(DateTime from, DateTime to)
		{
			return "from=" + from.ToString("s") + "&to=" + to.ToString("s");
		}

		T Get<T>()
		{
			string xml = Send(HttpMethod.Get, "settings/" + typeof(T).Name, null);
			return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
		}

		void Set<T>(T settings)
		{
			var xml = new StringWriter();
			new XmlSerializer(typeof(T)).Serialize(xml, settings);
			Send(HttpMethod.Put, "settings/" + typeof(T).Name, new StringContent(xml.ToString()));
		}

		/// <summary>
		/// Sends one request with the login and password; a refusal or error from the counter
		/// throws with the counter's message.
		/// </summary>
		string Send(HttpMethod method, string path, HttpContent content)
		{
			var request = new HttpRequestMessage(method, "http://" + host + "/" + path) { Content = content };
			request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
				Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password)));
			using (var response = Http.Send(request))
			{
				string text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
				if (!response.IsSuccessStatusCode)
					throw new HttpRequestException(text, null, response.StatusCode);
				return text;
			}
		}
	}

	public class DeviceBrowser
	{
		/// <summary>
		/// Binds the device anew at its address; the caller connects it again.
		/// </summary>
		public void RefreshDevice(ref Device device)
		{
			device = Device.CreateFromHost(device.host);
		}
	}
}
