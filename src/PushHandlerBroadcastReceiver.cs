using System.Linq;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Locations;
using Android.OS;
using Android.Widget;

using RestSharp;
using PushSharp.Client;

namespace EvbeRo
{
	/// <summary>
	/// Receives push notifications from the server so we can determine what the operation of the tracking system is
	/// </summary>
	[BroadcastReceiver(Permission="com.google.android.c2dm.permission.SEND")]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories=new[]{ "@PACKAGE_NAME@" })]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories=new[]{ "@PACKAGE_NAME@" })]
	[IntentFilter(new[] { "com.google.android.gcm.intent.RETRY" }, Categories=new[]{ "@PACKAGE_NAME@" })]
	public class PushHandlerBroadcastReceiver : PushHandlerBroadcastReceiverBase<PushHandlerService>
	{
		//TAG = The tag to display for log reporting, which displays in android logs
		public const string TAG = "ELDEDEX Tracking System";
		
		//SENDER_IDS = The sender IDs from the Google server
		public static string[] SENDER_IDS = new string[] {"YOUR_GCM_SENDER_ID"};
	}
}
