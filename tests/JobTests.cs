/*
 * Drives the app end to end through the Phone harness. Each test sends text commands to the
 * device, such as click, type, select, gps, push and boot. It then polls the rendered screen text
 * with Until and asserts on the snapshot Until returns, or on the fixes the server replacement
 * recorded. Most tests build on Phone.LoggedIn and then Phone.Tracking, which picks an item on the
 * main screen that LoggedIn leaves showing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace EvbeRo.Tests
{
	/// <summary>The app's jobs, each run as a user runs it: device commands against the server replacement.</summary>
	public class JobTests
	{
		[Fact]
		public void Connect_RefusesAnEmptyOrWrongAddressThenAsksForTheLogin()
		{
			using var phone = new Phone().Start();
			phone.Until("ELDEDEX Connect");
			phone.Do("click OK");
			phone.Until("toast: Please Enter a ELDEDEX Connection address.");
			phone.Do("type connectionstring_edit " + phone.Server.Url + "/not-eldedex");
			phone.Do("click OK");
			// The toast appears while the connect dialog is still rendered, so a wrong address
			// keeps the user on that dialog.
			Assert.Contains("dialog \"ELDEDEX Connect\"", phone.Until("toast: Invalid ELDEDEX Connection."));
			phone.Do("type connectionstring_edit " + phone.Server.Url);
			phone.Do("click OK");
			// The snapshot taken once the login form shows must no longer hold the connect
			// dialog's title, proving the dialog closed.
			Assert.DoesNotContain("ELDEDEX Connect", phone.Until("User Login"));
		}

		[Fact]
		public void LogIn_RefusesAnEmptyFieldOrWrongPasswordOrAWebPageThenShowsMain()
		{
			using var phone = new Phone().Start();
			// An address that passes the connection check but answers the login with a web page, as a proxy's error page.
			using var proxy = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
			// Answering IsSecurityOn with "true" lets the connection check pass, while every other
			// request, the login included, gets a 502 HTML page.
			proxy.MapFallback((HttpContext c) => c.Request.Query["ActionName"] == "IsSecurityOn" ? Results.Text("true") : Results.Text("<html>Bad Gateway</html>", "text/html", null, 502));
			// Port 0 lets the system pick a free port, so the bound address is read from Urls only
			// after the app has started.
			proxy.StartAsync().Wait();
			phone.Until("ELDEDEX Connect");
			phone.Do("type connectionstring_edit " + proxy.Urls.First());
			phone.Do("click OK");
			phone.Until("User Login");
			phone.Do("type txtUserName bob");
			phone.Do("click OK");
			phone.Until("toast: You must enter a User Name and Password.");
			phone.Do("type txtPassword secret");
			phone.Do("click OK");
			// The HTML answer to the login is reported as a bad connection and the connect dialog
			// returns, so the next steps enter the real server address again.
			phone.Until("toast: Invalid ELDEDEX Connection");
			phone.Do("type connectionstring_edit " + phone.Server.Url);
			phone.Do("click OK");
			// Waits for the connect dialog to close and checks that the login form is what
			// remains.
			Assert.Contains("User Login", phone.Until("dialog \"ELDEDEX Connect\"", present: false));
			phone.Do("type txtPassword wrong");
			phone.Do("click OK");
			Assert.Contains("User Login", phone.Until("toast: Invalid login details supplied"));
			phone.Do("type txtPassword secret");
			phone.Do("click OK");
			// Waiting until no dialog at all is rendered means the login dialog closed and the
			// main screen is showing.
			var screen = phone.Until("dialog", present: false);
			Assert.Contains("Button btnStartStopTracking: \"Start Tracking\"", screen);
		}

		[Fact]
		public void LogIn_WithSecurityOff_TakesAnyCredentials()
		{
			using var phone = new Phone();
			// Set after the Phone is built but before Start, so the server answers with security
			// off from the app's first request.
			phone.Server.Data.SecurityOn = false;
			phone.Start();
			phone.Until("ELDEDEX Connect");
			phone.Do("type connectionstring_edit " + phone.Server.Url);
			phone.Do("click OK");
			phone.Until("User Login");
			phone.Do("type txtUserName anyone");
			phone.Do("type txtPassword anything");
			phone.Do("click OK");
			phone.Until("dialog", present: false);
		}

		[Theory]
		[InlineData("ABC-123 - Delivery Van")]
		[InlineData("")]
		public void Restart_WithTheSavedLogin_GoesToMainAndResumesTracking(string tracked)
		{
			using var phone = new Phone().LoggedIn();
			if (tracked == "")
				phone.Do("click btnStartStopTracking");
			else
				phone.Tracking();
			// Start powers off the running device and boots a new one on the same data folder, so
			// the saved login and tracking choice carry over; the gps command gives the new device
			// a fix.
			phone.Start().Do("gps -33.8688 151.2093");
			var screen = phone.Until("toast: Now Tracking " + tracked + ".");
			Assert.DoesNotContain("dialog", screen);
			// Notification 64, naming the tracking service, shows the service is running again,
			// and MoreFixes then proves fixes flow.
			phone.Until("notification 64: ELDEDEXTrackingService");
			phone.MoreFixes();
		}

		[Fact]
		public void ChooseWhatToTrack_ListsFiltersAndReturnsThePick()
		{
			using var phone = new Phone().LoggedIn();
			phone.Do("select ddTrackingType 1");
			// With a type chosen but no item yet, the start button stays disabled.
			Assert.Contains("Button btnStartStopTracking: \"Start Tracking\" (disabled)", phone.Until("Select Asset/Vehicle to Track..."));
			phone.Do("click btnSelectItem");
			phone.Until("2: XYZ-789 | Forklift");
			// The filter "ab" drops XYZ-789, leaving the tow truck at index 1 of the filtered
			// list.
			phone.Do("type txtSearch ab");
			var screen = phone.Until("XYZ-789", present: false);
			Assert.Contains("1: ABD-456 | Tow Truck", screen);
			phone.Do("item lstItems 1");
			phone.Until("Button btnSelectItem: \"ABD-456 - Tow Truck\"");

			phone.Do("select ddTrackingType 2");
			phone.Until("Select Person to Track...");
			phone.Do("click btnSelectItem");
			phone.Until("0: Carol Field | Technician");
			phone.Do("item lstItems 0");
			screen = phone.Until("Button btnSelectItem: \"Carol Field\"");
			// With carriage returns removed, a newline straight after the button text means no "
			// (disabled)" suffix, so a picked person enables tracking.
			Assert.Contains("Button btnStartStopTracking: \"Start Tracking\"\n", screen.Replace("\r", ""));
		}

		[Fact]
		public void Tracking_PostsFixesUntilStopped()
		{
			using var phone = new Phone().LoggedIn().Tracking();
			phone.MoreFixes();
			// The posted fix names the tracking type and the item's id, and carries the latitude
			// given by the gps command.
			Assert.Equal("Track Assets/Vehicles:101", phone.Server.Fixes.Last().Entity);
			Assert.Equal(-33.8688, phone.Server.Fixes.Last().Latitude);
			phone.Do("click btnStartStopTracking");
			var screen = phone.Until("toast: Stopped Tracking ABC-123 - Delivery Van.");
			// Waits until no alarm line shows, meaning the watchdog alarm was removed, and checks
			// the tracking notification went with it.
			Assert.DoesNotContain("notification 64", phone.Until("alarm:", present: false));
			phone.NoFixes();
		}

		[Fact]
		public void PauseWindow_StopsTheFixesInsideItAndLetsThemResumeOutsideIt()
		{
			using var phone = new Phone().LoggedIn().Tracking();
			phone.MoreFixes();
			// From an hour ago to two hours ago: a window across midnight that holds now.
			Pause(phone, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(-2));
			phone.Until("alarm:", present: false);
			phone.NoFixes();
			// A window starting an hour from now does not hold now, so the watchdog alarm is set
			// again and fixes resume.
			Pause(phone, DateTime.Now.AddHours(1), DateTime.Now.AddHours(2));
			phone.Until("alarm: service evbero.LogAlarmService");
			phone.MoreFixes();
		}

		/// <summary>
		/// Opens settings, turns the pause on, writes both ends as HH:mm and returns once the main
		/// screen shows again.
		/// </summary>
		static void Pause(Phone phone, DateTime from, DateTime to)
		{
			phone.Do("click btnSettings");
			var screen = phone.Until("[Settings]");
			// Ticking only when no box shows "[x]" lets a second call, made with the pause already
			// on, keep it on.
			if (!screen.Contains("[x]"))
				phone.Do("check chkDisableTracking");
			phone.Do("type txtFromTimeDisplay " + from.ToString("HH:mm"));
			phone.Do("type txtToTimeDisplay " + to.ToString("HH:mm"));
			phone.Do("click btnOK");
			phone.Until("[Main]");
		}

		[Fact]
		public void Messages_NeedTrackingThenListAndSendForTheTrackedItem()
		{
			using var phone = new Phone().LoggedIn();
			phone.Do("click btnMessages");
			// With no item tracked, the messages screen is refused.
			phone.Until("toast: You must be tracking an item to send/receive messages.");
			phone.Tracking().MoreFixes();
			phone.Do("click btnMessages");
			var screen = phone.Until("No messages for item being tracked.");
			Assert.Contains("Messages for ABC-123 - Delivery Van", screen);
			phone.Do("click btnSend");
			phone.Until("dialog \"Message\"");
			phone.Do("click Send");
			// A fixed wait, since Until cannot wait for nothing to happen: after half a second an
			// empty message must still leave the dialog open.
			Thread.Sleep(500);
			Assert.Contains("dialog \"Message\"", phone.Device.Screen());
			phone.Do("type txtMessage It's done");
			phone.Do("click Send");
			screen = phone.Until("0: It's done | ");
			// The time since sending may already be one or several seconds when the list is read.
			Assert.Matches("It's done \\| (one second|\\d+ seconds) ago from Bob Driver", screen);
			Assert.DoesNotContain("dialog", screen);
			// With the server stopped, the send fails and the typed text stays in the dialog.
			phone.Server.App.StopAsync().Wait();
			phone.Do("click btnSend");
			phone.Do("type txtMessage On my way");
			phone.Do("click Send");
			Assert.Contains("EditText txtMessage: \"On my way\"", phone.Until("toast: The message could not be sent."));
		}

		[Fact]
		public void Settings_ChangeTheIntervalAndAddress_AndRefuseABadInterval()
		{
			using var phone = new Phone().LoggedIn().Tracking();
			phone.MoreFixes();
			phone.Do("click btnSettings");
			var screen = phone.Until("[Settings]");
			Assert.Contains("EditText txtELDEDEXConnect: \"" + phone.Server.Url + "\"", screen);
			// The interval shows 1, as LoggedIn saved it.
			Assert.Contains("EditText txtIntervalNumber: \"1\"", screen);
			phone.Do("type txtIntervalNumber 0");
			phone.Do("click btnOK");
			Assert.Contains("[Settings]", phone.Until("toast: The interval must be a whole number of seconds greater than 0."));

			phone.Do("type txtIntervalNumber 60");
			phone.Do("click btnOK");
			phone.Until("[Main]");
			// The location service restarts with the new interval within TrackingService's next check.
			Thread.Sleep(3000);
			// With a 60-second interval, no fix lands in NoFixes' five-second watch.
			phone.NoFixes();

			phone.Do("click btnSettings");
			Assert.Contains("EditText txtIntervalNumber: \"60\"", phone.Until("[Settings]"));
			phone.Do("type txtELDEDEXConnect " + phone.Server.Url + "/moved");
			phone.Do("click btnOK");
			// A bad address saved from settings brings back the connect dialog, prefilled with
			// that address.
			screen = phone.Until("toast: Invalid ELDEDEX Connection");
			Assert.Contains("EditText connectionstring_edit: \"" + phone.Server.Url + "/moved\"", screen);
		}

		[Fact]
		public void Push_RegistersAndShowsAnAlertThatOpensMessaging()
		{
			using var phone = new Phone().LoggedIn();
			// Push registration reports itself as notification 1, which later pushes reuse.
			phone.Until("notification 1: ELDEDEX Tracking System Registered...");
			phone.Do("push title=Hello");
			// A push with only a title leaves the text after the dash empty; an alert then fills
			// it.
			phone.Until("notification 1: Incoming ELDEDEX Tracking Message - ");
			phone.Do("push alert=Call the office");
			phone.Until("notification 1: Incoming ELDEDEX Tracking Message - Call the office");
			phone.Do("tap 1");
			// Tapping the alert opens messaging and clears the notification.
			Assert.DoesNotContain("notification 1:", phone.Until("[Messaging]"));
		}

		[Theory]
		[InlineData("RestartMain()", false)]
		[InlineData("RestartMain()", true)]
		[InlineData("RestartPhone()", false)]
		public void Push_RestartEndsTheProcessAndSetsMainsRestartAlarm(string command, bool tracking)
		{
			using var phone = new Phone().LoggedIn();
			// When tracking, the test first waits for the watchdog alarm, so its removal at
			// restart is really checked.
			if (tracking)
				phone.Tracking().Until("alarm: service evbero.LogAlarmService");
			phone.Do("push alert=" + command);
			// The app's exit shows up as this screen line rather than ending the test run.
			var screen = phone.Until("(the app's process ended with code 2)");
			Assert.Contains("alarm: activity EvbeRo.Main at", screen);
			Assert.DoesNotContain("LogAlarmService", screen);
			Assert.DoesNotContain("notification 64", screen);
		}

		[Fact]
		public void Watchdog_RestartsTheAppOnlyWhenTheLocationTimerHasStalled()
		{
			using var phone = new Phone().LoggedIn(interval: 600).Tracking();
			phone.Until("alarm: service evbero.LogAlarmService");
			// The watchdog is the only alarm set; fired right after tracking starts, it finds the
			// timer recent and leaves the process running.
			var watchdog = phone.Device.Alarms.Single();
			watchdog.Fire();
			// Gives a restart time to happen before checking that none did.
			Thread.Sleep(1500);
			Assert.Null(phone.Device.ExitCode);

			// Backdating the stored check time by 51 seconds makes the location timer look
			// stalled, so the next fire restarts the app.
			phone.Device.Preferences.Edit().PutString("LocationTimerDateCheck", DateTime.Now.AddSeconds(-51).ToString()).Commit();
			watchdog.Fire();
			var screen = phone.Until("(the app's process ended with code 2)");
			Assert.Contains("alarm: activity EvbeRo.Main at", screen);
			Assert.DoesNotContain("LogAlarmService", screen);
		}

		[Fact]
		public void Boot_StartsMain()
		{
			// With launch false the device is on but the app is not open, so the boot command
			// alone must start Main.
			using var phone = new Phone().Start(launch: false);
			phone.Do("boot");
			phone.Until("[Main] ELDEDEX Tracking");
		}

		[Fact]
		public void Start_WithTheGpsOff_ShowsTheGpsDisabledAlert()
		{
			using var phone = new Phone().Start(launch: false);
			// GPS is switched off before the app first launches.
			phone.Do("gps off");
			phone.Device.Launch();
			phone.Until("dialog \"GPS Disabled\"");
			phone.Do("click OK");
			phone.Until("GPS Disabled", present: false);
		}

		[Fact]
		public void LogFile_HoldsMainsStartInTheDaysFile()
		{
			using var phone = new Phone().Start();
			phone.Until("[Main]");
			// The log sits under the data folder's sdcard, one file per day, named by two-digit
			// day, two-digit month and four-digit year.
			var log = Path.Combine(phone.Dir, "sdcard", "log_" + DateTime.Now.ToString("ddMMyyyy") + ".txt");
			// Each log line starts with a bracketed dd/MM/yyyy HH:mm:ss time stamp.
			Assert.Matches(@"(?m)^\[\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\] Main\.OnStart\(\): OnStart called\.", File.ReadAllText(log));
		}
	}
}
