using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using Android;
using EvvaTix;
using RenlaTor;
using Xunit;

namespace RenlaTor.Tests
{
	[CollectionDefinition("app", DisableParallelization = true)]
	public class AppCollection { }

	/// <summary>
	/// One API stand-in for the whole run (Config.API_URL is read once) and a new device for each
	/// test, with the app's singletons cleared as at a new start of the process.
	/// </summary>
	[Collection("app")]
	public abstract class AppTest : IDisposable
	{
		protected static readonly int Port = FreePort();
		protected static ApiServer.Server Server;
		protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "elvoza-test-" + Guid.NewGuid().ToString("N"));
		protected Device Device;

		static AppTest()
		{
			Environment.SetEnvironmentVariable("ELVOZA_API_URL", "http://127.0.0.1:" + Port + "/api");
		}

		protected AppTest()
		{
			if (Server == null)
				StartServer();
			NewDevice();
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		protected static void StartServer()
		{
			Server = new ApiServer.Server(Port);
			Server.Start();
		}

		protected static void StopServer()
		{
			Server.Dispose();
			Server = null;
		}

		/// <summary>A new start of the app's process on the same device data.</summary>
		protected void NewDevice()
		{
			if (Device != null)
				Device.Stop();
			typeof(ELVOZA).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(User).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Config_And.notificationShowProId = 0;
			Config_And.PsyDetails = null;
			Device = new Device(DataDir);
		}

		protected string StartApp()
		{
			return Device.Start(typeof(MainActivity).Assembly);
		}

		protected void StartCore()
		{
			Device.StartApplication(typeof(MainActivity).Assembly);
		}

		protected void Login(string password = "secret1")
		{
			bool ok = false;
			Device.Invoke(() => User.Instance.Login("marie@example.com", password, () => ok = true, (s, r, j) => { }));
			Assert.True(ok);
		}

		protected string Do(string command)
		{
			return Device.Command(command);
		}

		/// <summary>The #N name of the first printed view whose line holds text.</summary>
		protected static string Num(string screen, string text)
		{
			return Regex.Match(screen, @"(#\d+) [^\n]*" + Regex.Escape(text)).Groups[1].Value;
		}

		/// <summary>Logs in from the header's button.</summary>
		protected string LogIn(string password = "secret1")
		{
			Do("tap btnLogin");
			Do("type etIdentifiant marie@example.com");
			Do("type etPassword " + password);
			return Do("tap btnValider");
		}

		public void Dispose()
		{
			Device.Stop();
			// Each test starts from the API's data again.
			if (Server != null)
				StopServer();
			StartServer();
			Directory.Delete(DataDir, true);
		}
	}
}
