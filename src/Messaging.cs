/*
 * Shows the server's message list for the device and lets the user send a message about the
 * tracked item. OnCreate wires the buttons, shows a loading dialog and calls LoadData, which
 * fetches the list with RestSharp and, on the UI thread, shows an empty or error notice or
 * rebuilds the adapter. Each finished load restarts refreshTimer, whose handler calls LoadData
 * again until Tracking stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Json;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Locations;
using Android.Util;
using Android.Content.PM;
using Android.Hardware;
using Android.Telephony;
using Android.Database;
using Android.Preferences;
using Android.Provider;
using Android.Media;
using System.Threading;

using RestSharp;

namespace EvbeRo
{
	/// <summary>
	/// Displays a list of messages for the device
	/// </summary>
	[Activity(Label = "ELDEDEX Messaging", ScreenOrientation = ScreenOrientation.Portrait)]
	public class Messaging : Activity
	{
		ListView lstMessages;
		Button btnTracking;
		Button btnSend;
		
		TextView txtError;
		TextView txtTrackMessage;
		
		ProgressDialog progress;
		
		List<MessagingEntityItem> lstEntities;
		MessageList_Adapter lstAdapter;
		
		System.Timers.Timer refreshTimer;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			SetContentView (Resource.Layout.Messaging);
			
			lstMessages = FindViewById<ListView>(Resource.Id.lstMessages);
			
			btnTracking = FindViewById<Button>(Resource.Id.btnTracking);
			btnSend = FindViewById<Button>(Resource.Id.btnSend);
						
			txtError = FindViewById<TextView>(Resource.Id.txtError);
			txtTrackMessage = FindViewById<TextView>(Resource.Id.txtTrackMessage);
			
			// Not started here; the load callback starts it, so the 40000 ms wait counts from the
			// end of each load.
			refreshTimer = new System.Timers.Timer(40000);
			refreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(refreshTimerEvent);
			
			progress = ProgressDialog.Show(this, "Loading...", "Loading...", true);
						
			btnTracking.Click += delegate(object obj, EventArgs arg) 
			{ 
				// Stopping first keeps Elapsed from calling LoadData on a finished activity.
				refreshTimer.Stop();
				Finish(); 
			};
			
			btnSend.Click += delegate(object obj, EventArgs arg) 
			{ 
				if (!SystemProperties.IsTracking)
				{
					Toast.MakeText(this, "You must be tracking an item to send messages.", ToastLength.Long).Show();	
					
					return;
				}
				
				showSendMessage(); 
			};
			
			if (SystemProperties.IsTracking)
			{
				txtTrackMessage.Text = "Messages for " + SystemProperties.EntityTrackingDisplay;
			}
			
			LoadData();
		}
		
		/// <summary>
		/// Requests the list for this device, identified by PushNotificationID in the single-quoted
		/// ActionData JSON, with contact and access token as headers. Timer ticks arrive off the UI
		/// thread, so view changes go through RunOnUiThread.
		/// </summary>
		private void LoadData()
		{
			try
			{
				RestClient client = new RestClient(SystemProperties.ELDEDEXConnectionString);
				
				RestRequest request = new RestRequest("API/DataAPI/PerformAction", Method.GET);
				
				request.AddHeader("CurrentContactID", SystemProperties.CurrentContactID.ToString());
				request.AddHeader("AccessToken", SystemProperties.AccessToken);
				request.AddParameter("ActionName", "GetTransportDeviceMessageList");
				
				string strJSON ="{ 'TransportDeviceToken': '" + SystemProperties.PushNotificationID + "'}";
							
				request.AddParameter("ActionData", strJSON);
					
				// RestSharp deserializes the body into a list of MessagingEntityItem, matching
				// JSON fields to property names.
				client.ExecuteAsync<List<MessagingEntityItem>>(request, response => {
					
					RunOnUiThread(() =>
					{
			 			try
			 			{							 							 	
							// A null Data from a failed or unparsable response throws here and the
							// error is shown, but the timer still restarts and the dialog is still
							// dismissed below.
							if (response.Data.Count() == 0)
							{
								txtError.Visibility = ViewStates.Visible;
								txtError.Text = "No messages for item being tracked.";
								lstMessages.Adapter = null;
							}
							else
							{
			 					txtError.Visibility = ViewStates.Gone;
			 					
								lstEntities = response.Data;	
								
								// Already on the UI thread, so setupAdapter runs at once with the
								// lstEntities just assigned.
								RunOnUiThread(new Java.Lang.Runnable(setupAdapter));		
							}
			 				
			 			}catch(Exception)
						{
							txtError.Visibility = ViewStates.Visible;
							txtError.Text = "Messages could not be loaded.";
						}
						
						// Restarting here whether the load succeeded or failed keeps the 40-second
						// refresh cycle going.
						refreshTimer.Start();
						progress.Dismiss();
					});
				});
				
			}catch(Exception){ }
		}

		/// <summary>
		/// Builds a fresh adapter over lstEntities on every load instead of updating the old one.
		/// </summary>
		private void setupAdapter()
		{
			lstAdapter = new MessageList_Adapter(this, lstEntities);
			lstMessages.Adapter = lstAdapter;
		}
		
		private void refreshTimerEvent(System.Object source, System.Timers.ElapsedEventArgs e)
		{
			LoadData();
		}

		/// <summary>
		/// This will show the popup so the user can send a message to ELDEDEX
		/// </summary>
		private void showSendMessage()
		{
			try
			{																				
				View content = LayoutInflater.Inflate(Resource.Layout.alert_dialog_send_message, null);
				AlertDialog.Builder alertBuilder = new AlertDialog.Builder(this);
				alertBuilder.SetTitle("Message");
				alertBuilder.SetView(content);
				alertBuilder.SetCancelable(true);
				
				// Empty handlers only create the buttons; the real Click handlers are attached
				// after Show, because GetButton returns null before the dialog is shown, and they
				// replace the default dismiss-on-click.
				alertBuilder.SetPositiveButton("Send", delegate(Object s, DialogClickEventArgs e) {  });
				alertBuilder.SetNegativeButton("Cancel", delegate(Object s, DialogClickEventArgs e) {  });
				
				AlertDialog dialog = alertBuilder.Create();
				dialog.Show();
				
				EditText txtMessage = dialog.FindViewById(Resource.Id.txtMessage) as EditText;
				
				Button btnSubmit = dialog.GetButton((int)DialogButtonType.Positive);
				btnSubmit.Click += delegate(object obj, EventArgs arg) 
				{
					if (txtMessage.Text != "")
					{
						progress = ProgressDialog.Show(this, "Sending...", "Sending...", true);
						
				  		RestClient client = new RestClient(SystemProperties.ELDEDEXConnectionString);
			
						RestRequest request = new RestRequest("API/DataAPI/PerformAction", Method.GET);
						
						request.AddHeader("CurrentContactID", SystemProperties.CurrentContactID.ToString());
						request.AddHeader("AccessToken", SystemProperties.AccessToken);
						request.AddParameter("ActionName", "PostIncomingTransportMessage");
						
						// Backslashes are doubled before single quotes are escaped, so the added
						// escape backslashes are not doubled again: a\b's becomes a\\b\'s inside
						// the single-quoted Message value.
						string strJSON ="{ 'TransportDeviceToken': '" + SystemProperties.PushNotificationID + "', " +
										"'Message': '" + txtMessage.Text.Replace("\\", "\\\\").Replace("'", "\\'") + "'}";
									
						request.AddParameter("ActionData", strJSON);
							
						client.ExecuteAsync(request, response => {
							
							progress.Dismiss();
							
							// A failed send keeps the dialog open with the typed message, so it can be sent again.
							if (response.StatusCode != System.Net.HttpStatusCode.OK)
							{
								RunOnUiThread(() =>
								{
									Toast.MakeText(this, "The message could not be sent.", ToastLength.Short).Show();
								});
								return;
							}
							
							// Dismissed only on HTTP 200, then the list is reloaded so it reflects
							// the server after the send.
							dialog.Dismiss();
							
							RunOnUiThread(() =>
							{			
								LoadData();
							});
						});
					}
				};
				
				Button btnCancel = dialog.GetButton((int)DialogButtonType.Negative);
				// Needed because the attached Click handler replaces the default dismissal.
				btnCancel.Click += delegate(object obj, EventArgs arg) { dialog.Dismiss(); };

			}catch(Exception){ }
		}
	}
	
	/// <summary>
	/// This class handles the parsing of the ListView and setting up the controls
	/// </summary>
	public class MessageList_Adapter : ArrayAdapter<MessagingEntityItem>
	{
		/// <summary>
		/// Inflates a new CustomListItem row on each call without reusing convertView; Text1 shows
		/// the message and Text2 the relative time and sender, e.g. "5 minutes ago from " followed
		/// by MessageFrom.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = context.LayoutInflater.Inflate(Resource.Layout.CustomListItem, null);
			
			MessagingEntityItem item = GetItem(position);
			
			view.FindViewById<TextView>(Resource.Id.Text1).Text = item.Message;
			view.FindViewById<TextView>(Resource.Id.Text2).Text = item.TimeAgoText + " from " + item.MessageFrom;
			
			return view;
		}
		
		Activity context;

		public MessageList_Adapter(Activity context, IList<MessagingEntityItem> objects)
			: base(context, Android.Resource.Id.Message, objects)
		{
			this.context = context;
		}
	}
	
	/// <summary>
	/// One message as deserialized from the server's list; the time fields hold text and are parsed
	/// on each read with DateTime.Parse, which throws on text it cannot read.
	/// </summary>
	public class MessagingEntityItem 
	{
		public string Message { get; set; }
		
		public DateTime SentDateTime
		{ 
			get { return DateTime.Parse(this.SentDateTimeText); }
		}
		
		public string SentDateTimeText { get; set; }
		
		/// <summary>
		/// Words the age of SentDateTimeText by bucketing the absolute difference in seconds; each
		/// bucket's bounds keep larger units at zero, so the Minutes, Hours or Days component
		/// equals the whole count. Examples: 2000 s gives "33 minutes ago", 3000 s "an hour ago",
		/// 100000 s "yesterday", 40 days "one month ago" (40 / 30 floored is 1).
		/// </summary>
		public string TimeAgoText 
		{
			get
			{
				DateTime currentTime = DateTime.Now;
		
				TimeSpan span = new TimeSpan(currentTime.Ticks - DateTime.Parse(this.SentDateTimeText).Ticks);
				
				double delta = Math.Abs(span.TotalSeconds);
				
				if (delta < 60)
				{
					return span.Seconds == 1 ? "one second ago" : span.Seconds + " seconds ago";
				}
				
				if (delta < 120) 
				{
					return "a minute ago";
				}
				
				if (delta < 2700) // 45 * 60 
				{
					return span.Minutes + " minutes ago";
				}
				
				if (delta < 5400) // 90 * 60
				{
					return "an hour ago";
				}
				
				if (delta < 86400) // 24 * 60 * 60
				{
					return span.Hours + " hours ago";
				}
				
				if (delta < 172800) // 48 * 60 * 60
				{
					return "yesterday";
				}
				
				if (delta < 2592000) // 30 * 24 * 60 * 60
				{
					return span.Days + " days ago";
				}
				
				if (delta < 31104000) // 12 * 30 * 24 * 60 * 60
				{
					int months = Convert.ToInt32(Math.Floor((double)span.Days / 30));
					return months > 1 ? months + " months ago" : "one month ago";
				}
				
				// Past 360 days, years use 365-day units: 400 days gives "one year ago" and 800
				// days "2 years ago".
				int years = Convert.ToInt32(Math.Floor((double)span.Days / 365));
				return years > 1 ? years + " years ago" : "one year ago";
				
			}
		}
		
		public string MessageFrom { get; set; }
	}
}
