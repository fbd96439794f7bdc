using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;
using EldedexServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvbeRo.Tests
{
	/// <summary>A phone on a fresh data folder, with the ELDEDEX Data Server replacement on a free port.</summary>
	public sealed class Phone : IDisposable
	{
		public readonly Server Server = Server.Start("--urls", "http://127.0.0.1:0");
		public readonly string Dir = Directory.CreateTempSubdirectory("phone").FullName;
		public Device Device;

		/// <summary>Starts the app's process, with locations posted every interval seconds.</summary>
		public Phone Start(int interval = 1, bool launch = true)
		{
			Device?.PowerOff();
			Device = new Device(Path.Combine(AppContext.BaseDirectory, "EvbeRo.dll"), Dir) { ExitProcess = false };
			Device.Preferences.Edit().PutInt("PostIntervalTime", interval).Commit();
			if (launch)
				Device.Launch();
			return this;
		}

		public void Do(string command) => Assert.Equal("", Device.Command(command));

		/// <summary>Polls the screen until it shows the text (or, with present false, no longer shows it).</summary>
		public string Until(string text, bool present = true, int seconds = 20)
		{
			string screen = "";
			for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
				if ((screen = Device.Screen()).Contains(text) == present)
					return screen;
			throw new Xunit.Sdk.XunitException((present ? "never showed " : "kept showing ") + text + " in\n" + screen);
		}

		public Phone LoggedIn(int interval = 1)
		{
			Start(interval);
			Until("ELDEDEX Connect");
			Do("type connectionstring_edit " + Server.Url);
			Do("click OK");
			Until("User Login");
			Do("type txtUserName bob");
			Do("type txtPassword secret");
			Do("click OK");
			Until("dialog", present: false);
			return this;
		}

		/// <summary>Picks the asset ABC-123 and starts tracking it with a GPS fix.</summary>
		public Phone Tracking()
		{
			Do("select ddTrackingType 1");
			Do("click btnSelectItem");
			Until("0: ABC-123");
			Do("item lstItems 0");
			Until("\"ABC-123 - Delivery Van\"");
			Do("gps -33.8688 151.2093");
			Do("click btnStartStopTracking");
			Until("Stop Tracking");
			return this;
		}

		public int Fixes
		{
			get { lock (Server) return Server.Fixes.Count; }
		}

		/// <summary>Waits until the server has recorded more fixes than it had.</summary>
		public void MoreFixes(int seconds = 15)
		{
			int before = Fixes;
			for (var end = DateTime.Now.AddSeconds(seconds); Fixes == before; Thread.Sleep(100))
				Assert.True(DateTime.Now < end, "no new fix reached the server");
		}

		/// <summary>Asserts that, once a post under way has landed, no fix reaches the server for a while.</summary>
		public void NoFixes()
		{
			Thread.Sleep(1500);
			int before = Fixes;
			Thread.Sleep(3500);
			Assert.Equal(before, Fixes);
		}

		public void Dispose()
		{
			Device?.PowerOff();
			Server.App.StopAsync().Wait();
		}
	}
}
