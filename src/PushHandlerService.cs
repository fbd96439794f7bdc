using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Util;
using PushSharp.Client;
using Android.Locations;

namespace EvbeRo
{
	/// <summary>
	/// A service that handles the push messages from the server to determine if an action needs to occur
	/// </summary>
	[Service]
	public class PushHandlerService : PushHandlerServiceBase
	{
		public PushHandlerService() : base(PushHandlerBroadcastReceiver.SENDER_IDS)
		{
					
		}
		
		//OnRegistered = This event is fired when the registration process has been finished.
		protected override void OnRegistered(Context context, string registrationId)
		{
			Log.Verbose(PushHandlerBroadcastReceiver.TAG, "ELDEDEX Tracking System Registered: " + registrationId);
			
			createNotification("ELDEDEX Tracking System Registered...", "The device has been Registered, Tap to View!");
		}
		
		//OnUnRegistered = This event is fired when the unregistration process has been finished.
		protected override void OnUnRegistered(Context context, string registrationId)
		{
			Log.Verbose(PushHandlerBroadcastReceiver.TAG, "ELDEDEX Tracking System Unregistered: " + registrationId);
			
			createNotification("ELDEDEX Tracking System Unregistered...", "The device has been unregistered, Tap to View!");
		}

		//OnMessage = This event is fired when the user receives a message.
		protected override void OnMessage(Context context, Intent intent)
		{
			StringBuilder builder = new StringBuilder();
			
			if (intent != null && intent.Extras != null)
			{
				foreach (string key in intent.Extras.KeySet())
				{
					builder.AppendLine(key + "=" + intent.Extras.Get(key).ToString());
				}			
			}

			// A message without extras or without an "alert" entry reads as an empty alert.
			string alert = intent.Extras?.Get("alert")?.ToString() ?? "";

			if (alert.Contains("RestartMain()"))	
			{
				Log.Info("ELDEDEX Tracking", "PushNotification(): RestartMain()");
				SystemProperties.writeLogToFile("PushNotification(): RestartMain()");							
				
				if (SystemProperties.IsTracking)
				{		
					// While tracking, the app is not killed here; RestartApplication is set and
					// the tracking services are stopped instead.
					SystemProperties.RestartApplication = true;
					
					this.StopService(new Android.Content.Intent(this, typeof(LocationService)));
	
					this.StopService(new Android.Content.Intent(this, typeof(TrackingService)));				
				}
				else
				{
					SystemProperties.IsAppLoaded = false;
					
					//Schedule the application to start again shortly after exiting
					PendingIntent pi = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(Main)), PendingIntentFlags.CancelCurrent);
					
					AlarmManager mgr = (AlarmManager)GetSystemService(Context.AlarmService);
					mgr.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 5000, pi);
					
					// The five-second alarm set just before is what relaunches Main after this
					// process exits.
					Java.Lang.JavaSystem.Exit(2);
				}
			}
			else if (alert.Contains("RestartPhone()"))	
			{
				Log.Info("ELDEDEX Tracking", "PushNotification(): RestartPhone()");
				SystemProperties.writeLogToFile("PushNotification(): RestartPhone()");						
				
				try
				{
					// Rebooting needs root; without su, or when root is refused, the catch applies
					// the same restart as RestartMain().
					if (Java.Lang.Runtime.GetRuntime().Exec(new string[] { "su", "-c", "reboot now" }).WaitFor() != 0)
						throw new Exception("su -c reboot now failed");
				}
				catch (Exception)
				{
					if (SystemProperties.IsTracking)
					{		
						SystemProperties.RestartApplication = true;
						
						this.StopService(new Android.Content.Intent(this, typeof(LocationService)));
		
						this.StopService(new Android.Content.Intent(this, typeof(TrackingService)));				
					}
					else
					{
						SystemProperties.IsAppLoaded = false;
						
						//Schedule the application to start again shortly after exiting
						PendingIntent pi = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(Main)), PendingIntentFlags.CancelCurrent);
						
						AlarmManager mgr = (AlarmManager)GetSystemService(Context.AlarmService);
						mgr.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 5000, pi);
						
						Java.Lang.JavaSystem.Exit(2);
					}
				}
			}
			else
			{
				// Any alert without a restart command is shown to the user as a notification.
				createNotification("Incoming ELDEDEX Tracking Message", alert);	
			}			
		}
		
		//OnRecoverableError = This event is fired when a surmountable error has happened on the server.
		protected override bool OnRecoverableError(Context context, string errorId)
		{
			Log.Warn(PushHandlerBroadcastReceiver.TAG, "Recoverable Error: " + errorId);
			
			return base.OnRecoverableError(context, errorId);
		}

		//OnError = This event is fired when an insurmountable error occurs.
		protected override void OnError(Context context, string errorId)
		{
			Log.Error(PushHandlerBroadcastReceiver.TAG, "GCM Error: " + errorId);
		}
		
		/// <summary>
		/// This will create a notification (alert) for the user
		/// </summary>
		/// <param name="title">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="desc">
		/// A <see cref="System.String"/>
		/// </param>
		private void createNotification(string title, string desc)
		{				
			NotificationManager notificationManager = this.GetSystemService (Context.NotificationService) as NotificationManager;
	
			//Set notification data
			Intent resultIntent = new Intent(this, typeof(Messaging));
			
			// Fixed id 1 means each new notification replaces the previous one.
			Notification notification = new Notification(17301647, title);
			notification.Defaults = NotificationDefaults.Sound;
			notification.Flags = NotificationFlags.AutoCancel;
			// Tapping opens the Messaging activity.
			notification.SetLatestEventInfo(this, 
				title, 
				desc, 
				PendingIntent.GetActivity(this, 0, resultIntent, 0));
		
			//Send notification
			notificationManager.Notify(1, notification);
		}
		
	}
}
