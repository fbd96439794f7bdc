/*
 * Runs as a started, foreground Android service that decides every three seconds whether
 * LocationService should be running. OnCreate takes a partial wake lock and starts a
 * System.Timers.Timer, whose Elapsed handler calls checkTrackingStatus on a pool thread. That
 * method weighs the in-memory locationServiceEnabled field against SystemProperties flags and the
 * window from IsTrackingDisabled, then calls StartLocationService or StopLocationService. Starting
 * also arms a repeating one-minute alarm that sends logAlarmIntent, and stopping cancels it.
 * OnDestroy stops the timer, stops location work, releases the wake lock and may relaunch the app
 * through an alarm before ending the process.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using System.Json;
using System.Timers;
 
namespace EvbeRo
{
	[Service]
	public class TrackingService : Service{
		public System.Timers.Timer TrackingServiceTimer;
		/// <summary>
		/// This object's own record of whether LocationService was started. It starts false on each
		/// creation, so the first tick starts location work unless the disable window is active.
		/// </summary>
		public bool locationServiceEnabled;
		/// <summary>
		/// Created once in OnCreate. Start and stop both build their PendingIntent from this intent
		/// with request code 0, which lets Cancel find the alarm set earlier.
		/// </summary>
		Intent logAlarmIntent;

        PowerManager pm;
        /// <summary>
        /// Partial wake lock held from OnCreate to OnDestroy, so the CPU keeps running the timer
        /// while the screen is off.
        /// </summary>
        PowerManager.WakeLock pm_wake;
      
        public override void OnCreate ()
		{
			base.OnCreate ();			//This will create the service itself to preserve state
            pm = (PowerManager)GetSystemService(Context.PowerService);
            pm_wake = pm.NewWakeLock(WakeLockFlags.Partial, "location");
            pm_wake.Acquire();
            Android.Util.Log.Info ("ELDEDEX Tracking", "TrackingService.OnCreate(): OnCreate called.");
            SystemProperties.writeLogToFile("TrackingService.OnCreate(): OnCreate called.");

            logAlarmIntent = new Intent("evbero.LogAlarmService");
            // Ticks every 3000 ms with AutoReset left at its default of true, so checks repeat
            // until OnDestroy stops the timer.
            TrackingServiceTimer = new System.Timers.Timer(3000);
            TrackingServiceTimer.Elapsed += OnTimeEvent;
            TrackingServiceTimer.Start();

            // Reset to true on each service creation, replacing any false left from an earlier
            // run.
            SystemProperties.SubmitTrackingEntity = true;
        }

		public override void OnDestroy ()
		{
			Android.Util.Log.Info ("ELDEDEX Tracking", "TrackingService.OnDestroy(): OnDestroy called.");
            SystemProperties.writeLogToFile("TrackingService.OnDestroy(): OnDestroy called.");
			base.OnDestroy ();			//This just gets rid of the service itself

			if (TrackingServiceTimer != null) {
				TrackingServiceTimer.Stop ();
				TrackingServiceTimer.Dispose ();
			}

            // Location work and its alarm are stopped here, so they do not outlive this service.
            StopLocationService();
            pm_wake.Release();

            if (SystemProperties.RestartApplication)
            {
                SystemProperties.RestartApplication = false;
                SystemProperties.IsAppLoaded = false;

                Intent intent = new Intent(this, typeof(Main));
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.CancelCurrent);
                AlarmManager mgr = (AlarmManager)GetSystemService(Context.AlarmService);
                // Rtc is not a wakeup alarm, so Main opens at or after the five-second mark, once
                // the device is awake.
                mgr.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 5000, pendingIntent); 
                // Exit ends the whole process, so the pending alarm is the only thing that brings
                // Main back.
                Java.Lang.JavaSystem.Exit(2);
            }
		}

		public override void OnLowMemory ()
		{
			Android.Util.Log.Info ("ELDEDEX Tracking", "TrackingService.OnLowMemory(): OnLowMemory called.");
			base.OnLowMemory ();

		}

		public override StartCommandResult OnStartCommand (Android.Content.Intent intent, StartCommandFlags flags, int startId)
		{
			Android.Util.Log.Info ("ELDEDEX Tracking", "TrackingService.OnStartCommand(): OnStartCommand called.");

			StartServiceInForeground ();

			// restart the service if it dies
			return StartCommandResult.Sticky;
		}

		// Here is where we start it in the foreground
		private void StartServiceInForeground ()
		{
			//Step 1, create the notification
			Notification notification = new Notification (Resource.Drawable.Icon, "ELDEDEXTrackingService in foreground");

			//Step 2, put the notification in the tray so that the user knows about it and can modify it
			var pendingIntent = PendingIntent.GetActivity (this, 0, new Intent (this, typeof(Main)), 0);
			notification.SetLatestEventInfo (this, "ELDEDEXTrackingService", "ELDEDEXTrackingService is running in the foreground", pendingIntent);

			//Step 3, actually start it in the foreground with the ID associated above
			StartForeground (64, notification);
		}

		//We don't bind this service so just go ahead and throw a not implemented exception
		public override IBinder OnBind (Intent intent)
		{
			throw new System.NotImplementedException ();
		}

		private void OnTimeEvent(object source, ElapsedEventArgs e)
		{
			checkTrackingStatus ();
		}

		private void checkTrackingStatus()
		{
			// Any exception is swallowed, so one bad tick never stops the timer. The next tick,
			// three seconds later, tries again.
			try{
			bool disableTrackingChecked = IsTrackingDisabled(); 
				
			// A pending restart request takes priority over the disable check. The flag is cleared
			// first so the restart runs once, and StartLocationService re-sends the start intent
			// and re-arms the alarm. The early return leaves the disable window to the next tick.
			if (locationServiceEnabled && SystemProperties.RestartLocationService)
			{
					SystemProperties.RestartLocationService = false;
					StartLocationService();
					return;
			}

			if (locationServiceEnabled == true)
			{
				if (disableTrackingChecked)
				{
						StopLocationService();
					}
			}

			// This is also reached right after a stop in the same tick, but then
			// disableTrackingChecked is true, so location work is not restarted at once.
			if ((locationServiceEnabled == false) && (disableTrackingChecked == false))
			{
					StartLocationService();
			}
			}
			catch(Exception)
			{
            }
		}

        /// <summary>
        /// Returns true only when the switch is on and the current time lies strictly inside a
        /// window built on today's date. For 09:00 to 17:00, a check at 12:00 passes both compares.
        /// For 22:00 to 06:00, the from time is later, so spansMidnight is set: 23:30 (after from)
        /// and 05:00 (before to) both count as disabled, while 12:00 does not. Equal from and to
        /// times give an empty window.
        /// </summary>
        private bool IsTrackingDisabled()
        {
            try
            {
                string[] timeSection;
                Boolean spansMidnight = false;
                if (!SystemProperties.DisableTrackingChecked)
                {
                    return false;
                }

                string fromTime = SystemProperties.DisableTrackingFromDate;
                string toTime = SystemProperties.DisableTrackingToDate;

                if (fromTime == "" || toTime == "")
                {
                    return false;
                }

                timeSection = fromTime.Split(':');
                int fromHour = Convert.ToInt32(timeSection[0]);
                int fromMin = Convert.ToInt32(timeSection[1]);

                timeSection = toTime.Split(':');
                int toHour = Convert.ToInt32(timeSection[0]);
                int toMin = Convert.ToInt32(timeSection[1]);


                var currentTime = DateTime.Now;

                var chkFromTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, fromHour, fromMin, 0);
                var chkToTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, toHour, toMin, 0);

                if (chkFromTime > chkToTime)
                {
                    spansMidnight = true;
                }

                if (spansMidnight == false && DateTime.Compare(currentTime, chkFromTime) > 0 && DateTime.Compare(currentTime, chkToTime) < 0)
                {
                    return true;
                }
                else if (spansMidnight == true)
                {
                    if (DateTime.Compare(currentTime, chkFromTime) > 0 || DateTime.Compare(currentTime, chkToTime) < 0)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                // Malformed text, such as a value with no ':' or an hour above 23, throws in the
                // split or in the DateTime constructor and lands here. The result then treats
                // tracking as enabled.
                return false;
            }
        }

		/// <summary>
		/// Serves both a first start and a requested restart. Setting the repeating alarm again
		/// with an equal PendingIntent replaces the earlier one, so restarts don't stack alarms.
		/// </summary>
		private void StartLocationService()
		{
			locationServiceEnabled = true;
			Intent locationServiceIntent = new Intent(this, typeof(LocationService));
			this.StartService(locationServiceIntent);	

			// The watchdog runs every minute while locations are being taken.
			AlarmManager alarm = (AlarmManager)GetSystemService(Context.AlarmService);
			alarm.SetRepeating(AlarmType.RtcWakeup, Java.Lang.JavaSystem.CurrentTimeMillis() + 60000, 60000, PendingIntent.GetService(this, 0, logAlarmIntent, 0));

			// Records the start time in preferences as culture-formatted text.
			SystemProperties.LocationTimerDateCheck = DateTime.Now.ToString();
		}

		private void StopLocationService()
		{
            try
            {
                locationServiceEnabled = false;

                Intent locationServiceIntent = new Intent(this, typeof(LocationService));
                this.StopService(locationServiceIntent);

                AlarmManager alarm = (AlarmManager)GetSystemService(Context.AlarmService);
                // Cancel matches the alarm by an equal PendingIntent, so this must build it from
                // the same intent and request code that StartLocationService used.
                alarm.Cancel(PendingIntent.GetService(this, 0, logAlarmIntent, 0));
            }
            catch (Exception)
            {
            }
		}
	}
}
