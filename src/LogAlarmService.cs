using System;
using System.Text;
using System.Runtime.Serialization.Json;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.Locations;
using Android.Net;
using Android.Preferences;
using Android.Database;
using Android.Webkit;
using Android.Hardware;

namespace EvbeRo
{
	/// <summary>
	/// Performs periodic tasks in the background just in case the device is put to sleep or the application closes
	/// </summary>
	[Service]
	[IntentFilter(new[]{"evbero.LogAlarmService"})]
	public class LogAlarmService : IntentService
	{
		//The max time in milliseconds allowed since the last location timer check before a restart is forced
		private int MAX_TIME_DELAY = 50000;
		
		private IBinder binder;

	    /// <summary>
	    /// Checks when the location timer last ran and restarts the device, or failing that the application, when it has stalled.
	    /// </summary>
	    /// <param name="intent"></param>
	    protected override void OnHandleIntent(Intent intent)
		{
			ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			// A missing key falls back to now, so the first run after install never counts as
			// stalled; the stored string must parse with the current culture's DateTime format or
			// Parse throws.
			DateTime prevConnectionCheck = DateTime.Parse(sharedPreferences.GetString("LocationTimerDateCheck", DateTime.Now.ToString()));
			
			// With MAX_TIME_DELAY at 50000, a check last stored at 10:00:00 is treated as stalled
			// from 10:00:50 on.
			if (DateTime.Now > prevConnectionCheck.AddMilliseconds(MAX_TIME_DELAY))
			{
				Log.Info("ELDEDEX Tracking", "LogAlarmService.OnHandleIntent(): RestartMain()");

				try
				{
					// Rebooting needs root through su; when su cannot be started Exec throws, and
					// when root is refused su ends with a failure code; either way the catch falls
					// back to restarting only this app.
					if (Java.Lang.Runtime.GetRuntime().Exec(new string[] { "su", "-c", "reboot now" }).WaitFor() != 0)
						throw new Exception("su -c reboot now failed");
				}
				catch (Exception)
				{
					AlarmManager alarm = (AlarmManager)GetSystemService (Context.AlarmService);
					// Rebuilding a PendingIntent from the same intent with CancelCurrent lets
					// Cancel drop any alarm still set to fire this service.
					PendingIntent pendingIntent = PendingIntent.GetService(this, 0, intent, PendingIntentFlags.CancelCurrent);
					alarm.Cancel(pendingIntent);
					
					PendingIntent pi = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(Main)), PendingIntentFlags.CancelCurrent);
					
					// The start of Main is scheduled before the process exits, so the alarm, kept
					// by the system, is what brings the app back about five seconds later.
					alarm.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 5000, pi);
					
					Java.Lang.JavaSystem.Exit(2);
				}
			}
		}
		
		// Each bind makes a new binder that points back at this service.
		public override IBinder OnBind (Intent intent)
		{
			binder = new LogAlarmBinder(this);
			return binder;
		}
	}
}
