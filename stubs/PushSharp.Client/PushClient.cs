// Stand-in for PushSharp.Client and the Google push service behind it (neither can be had here). The push service is
// the device's: it makes a registration id, keeps it in the device's preferences and answers through the same
// broadcasts, which the app's own receiver hands to its push service.
using System;
using Android.App;
using Android.Content;
using Android.Preferences;

namespace PushSharp.Client
{
	public static class PushClient
	{
		const string RegistrationAction = "com.google.android.c2dm.intent.REGISTRATION";
		const string RegistrationIdKey = "PushSharp.RegistrationId";

		/// <summary>Passes: the device has the push service.</summary>
		public static void CheckDevice(Context context) { }

		/// <summary>Passes: the device routes the push intents by the app's own receiver.</summary>
		public static void CheckManifest(Context context) { }

		public static void Register(Context context, params string[] senderIds)
		{
			var registrationId = GetRegistrationId(context);
			if (registrationId == "")
			{
				registrationId = Guid.NewGuid().ToString("N");
				PreferenceManager.GetDefaultSharedPreferences(context).Edit().PutString(RegistrationIdKey, registrationId).Commit();
			}
			context.SendBroadcast(new Intent(RegistrationAction).PutExtra("registration_id", registrationId));
		}

		public static void UnRegister(Context context)
		{
			var registrationId = GetRegistrationId(context);
			PreferenceManager.GetDefaultSharedPreferences(context).Edit().PutString(RegistrationIdKey, "").Commit();
			context.SendBroadcast(new Intent(RegistrationAction).PutExtra("unregistered", registrationId));
		}

		public static string GetRegistrationId(Context context) => PreferenceManager.GetDefaultSharedPreferences(context).GetString(RegistrationIdKey, "");
	}

	/// <summary>Hands each push intent to the app's push service.</summary>
	public abstract class PushHandlerBroadcastReceiverBase<T> : BroadcastReceiver where T : PushHandlerServiceBase
	{
		public override void OnReceive(Context context, Intent intent)
		{
			context.StartService(new Intent(intent).SetClass(context, typeof(T)));
		}
	}

	public abstract class PushHandlerServiceBase : IntentService
	{
		protected PushHandlerServiceBase(params string[] senderIds) { }

		protected abstract void OnRegistered(Context context, string registrationId);
		protected abstract void OnUnRegistered(Context context, string registrationId);
		protected abstract void OnMessage(Context context, Intent intent);
		protected abstract void OnError(Context context, string errorId);
		protected virtual bool OnRecoverableError(Context context, string errorId) => true;

		protected override void OnHandleIntent(Intent intent)
		{
			if (intent.Action == "com.google.android.c2dm.intent.RECEIVE")
				OnMessage(this, intent);
			else if (intent.GetStringExtra("error") != null)
				OnError(this, intent.GetStringExtra("error"));
			else if (intent.GetStringExtra("unregistered") != null)
				OnUnRegistered(this, intent.GetStringExtra("unregistered"));
			else if (intent.GetStringExtra("registration_id") != null)
				OnRegistered(this, intent.GetStringExtra("registration_id"));
		}
	}
}
