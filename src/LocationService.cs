using System;
using System.Globalization;
using System.Net;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Locations;
using System.Timers;

using RestSharp;

namespace EvbeRo
{
	/// <summary>
	/// Started and stopped by TrackingService. Every PostIntervalTime seconds it marks the location timer as alive,
	/// submits the tracked entity until the server accepts it, and posts the GPS's last fix for the tracked entity.
	/// </summary>
	[Service]
	public class LocationService : Service
	{
		public System.Timers.Timer LocationServiceTimer;

		public override StartCommandResult OnStartCommand (Android.Content.Intent intent, StartCommandFlags flags, int startId)
		{
			Android.Util.Log.Info ("ELDEDEX Tracking", "LocationService.OnStartCommand(): OnStartCommand called.");
			SystemProperties.writeLogToFile("LocationService.OnStartCommand(): OnStartCommand called.");

			// A restart after Settings changed the interval builds the timer again with the new value.
			StopTimer ();
			LocationServiceTimer = new System.Timers.Timer(SystemProperties.PostIntervalTime * 1000);
			LocationServiceTimer.Elapsed += OnTimeEvent;
			LocationServiceTimer.Start();

			return StartCommandResult.Sticky;
		}

		public override void OnDestroy ()
		{
			Android.Util.Log.Info ("ELDEDEX Tracking", "LocationService.OnDestroy(): OnDestroy called.");
			SystemProperties.writeLogToFile("LocationService.OnDestroy(): OnDestroy called.");
			base.OnDestroy ();

			StopTimer ();
		}

		//We don't bind this service so just go ahead and throw a not implemented exception
		public override IBinder OnBind (Intent intent)
		{
			throw new System.NotImplementedException ();
		}

		private void StopTimer ()
		{
			if (LocationServiceTimer != null) {
				LocationServiceTimer.Stop ();
				LocationServiceTimer.Dispose ();
			}
		}

		private void OnTimeEvent(object source, ElapsedEventArgs e)
		{
			// LogAlarmService restarts the app when this stops being renewed.
			SystemProperties.LocationTimerDateCheck = DateTime.Now.ToString();

			try
			{
				if (SystemProperties.SubmitTrackingEntity)
				{
					IRestResponse response = PerformAction("SubmitTransportDeviceEntity", "{ 'TransportDeviceToken': '" + SystemProperties.PushNotificationID + "', " +
						"'EntityTrackingType': '" + SystemProperties.EntityTrackingType + "', 'EntityID': " + SystemProperties.EntityTrackingID + "}");
					if (response.StatusCode == HttpStatusCode.OK)
					{
						SystemProperties.SubmitTrackingEntity = false;
					}
				}

				LocationManager locationManager = (LocationManager)GetSystemService(Context.LocationService);
				Location location = locationManager.GetLastKnownLocation(LocationManager.GpsProvider);
				if (location != null)
				{
					PerformAction("PostTransportDeviceLocation", "{ 'TransportDeviceToken': '" + SystemProperties.PushNotificationID + "', " +
						"'EntityID': " + SystemProperties.EntityTrackingID + ", " +
						"'Latitude': " + location.Latitude.ToString(CultureInfo.InvariantCulture) + ", " +
						"'Longitude': " + location.Longitude.ToString(CultureInfo.InvariantCulture) + "}");
				}
			}
			catch (Exception ex)
			{
				Android.Util.Log.Info ("ELDEDEX Tracking", "LocationService.OnTimeEvent(): ERROR OCCURRED: " + ex.Message);
			}
		}

		/// <summary>
		/// Sends one action to the ELDEDEX Data Server as the logged-in contact and waits for its reply.
		/// </summary>
		private IRestResponse PerformAction(string actionName, string strJSON)
		{
			RestClient client = new RestClient(SystemProperties.ELDEDEXConnectionString);

			RestRequest request = new RestRequest("API/DataAPI/PerformAction", Method.GET);

			request.AddHeader("CurrentContactID", SystemProperties.CurrentContactID.ToString());
			request.AddHeader("AccessToken", SystemProperties.AccessToken);
			request.AddParameter("ActionName", actionName);
			request.AddParameter("ActionData", strJSON);

			return client.Execute(request);
		}
	}
}
