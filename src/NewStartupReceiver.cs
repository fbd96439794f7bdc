/*
 * Starts the Main activity when the device finishes booting, so the app returns without the user
 * opening it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Net;
using Android.Widget;
using Android.Locations;

namespace EvbeRo
{
	/// <summary>
	/// Receives intents and broadcasts to start the application
	/// </summary>
	[BroadcastReceiver, IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" }, Categories = new string[]{ "android.intent.category.HOME" } )]
    public class NewStartupReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
			Intent i = new Intent(context, typeof(Main));
			// NewTask is required because a receiver's context has no activity task to launch
			// into.
			i.AddFlags(ActivityFlags.NewTask);
			context.StartActivity(i);
        }
    }
}
