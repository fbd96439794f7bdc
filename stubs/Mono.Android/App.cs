// Stand-in for Xamarin's Android.App (Mono.Android; no Android workload exists here): the activities, services, dialogs,
// alarms and notifications that the app calls, run by the device in Device.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class BroadcastReceiverAttribute : Attribute
	{
		public string Permission { get; set; }
	}

	/// <summary>Read by the device as the manifest's intent filters: an intent matches on its action.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
	}

	public enum Result { Canceled = 0, Ok = -1 }
	public enum StartCommandResult { Sticky = 1, NotSticky = 2 }
	[Flags] public enum StartCommandFlags { None = 0 }
	public enum AlarmType { RtcWakeup = 0, Rtc = 1 }
	[Flags] public enum PendingIntentFlags { CancelCurrent = 0x10000000 }
	[Flags] public enum NotificationDefaults { Sound = 1 }
	[Flags] public enum NotificationFlags { AutoCancel = 16 }

	public class Application : Context
	{
		public static Context Context => Device.Current.App;
	}

	public class Activity : Context
	{
		internal View ContentView;
		internal Activity Caller;
		internal int RequestCode = -1;
		Result resultCode = Result.Canceled;
		Intent resultData;

		public Intent Intent { get; set; }
		public LayoutInflater LayoutInflater => new LayoutInflater(this);

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() => Finish();

		// The device drives the lifecycle through these, in Android's order.
		internal void Create() => OnCreate(null);
		internal void Start(bool restart) { if (restart) OnRestart(); OnStart(); }
		internal void Resume() => OnResume();
		internal void Pause() => OnPause();
		internal void Stop() => OnStop();
		internal void Destroy() => OnDestroy();
		internal void Return(Activity finished) => OnActivityResult(finished.RequestCode, finished.resultCode, finished.resultData);

		public void SetContentView(int layoutResID) => ContentView = Device.Inflate(layoutResID, this);
		public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);
		public void RunOnUiThread(Action action) => Device.RunOnUi(action);
		public void RunOnUiThread(Java.Lang.Runnable action) => Device.RunOnUi(action.Run);
		public override void StartActivity(Intent intent) => Device.StartActivity(intent, this, -1);
		public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(intent, this, requestCode);
		public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
		public void Finish() => Device.Finish(this);
	}

	public abstract class Service : Context
	{
		internal int ForegroundId;

		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public virtual void OnDestroy() { }
		public virtual void OnLowMemory() { }
		public abstract IBinder OnBind(Intent intent);

		public void StartForeground(int id, Notification notification)
		{
			ForegroundId = id;
			Device.NotificationManager.Notify(id, notification);
		}
	}

	/// <summary>Handles its intents one at a time on a worker thread, then stops itself.</summary>
	public abstract class IntentService : Service
	{
		readonly Queue<Intent> pending = new Queue<Intent>();
		bool working;

		protected abstract void OnHandleIntent(Intent intent);
		public override IBinder OnBind(Intent intent) => null;

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			lock (pending)
			{
				pending.Enqueue(intent);
				if (!working)
				{
					working = true;
					new Thread(Work) { IsBackground = true }.Start();
				}
			}
			return StartCommandResult.NotSticky;
		}

		void Work()
		{
			while (true)
			{
				Intent intent;
				lock (pending)
				{
					if (pending.Count == 0)
					{
						working = false;
						Device.Post(() => { lock (pending) if (!working) Device.Destroy(this); });
						return;
					}
					intent = pending.Dequeue();
				}
				if (!Device.Guard(() => OnHandleIntent(intent)))
					return;
			}
		}
	}

	public class Dialog
	{
		internal readonly Context Owner;
		internal string Title, Message;
		internal View ContentView;
		internal bool Cancelable = true;
		internal readonly List<Button> Buttons = new List<Button>();

		public Dialog(Context context) { Owner = context; }

		public event EventHandler DismissEvent;
		public void Show() => Owner.Device.ShowDialog(this);
		/// <summary>Allowed from any thread; dismissing a dialog that is not showing does nothing.</summary>
		public void Dismiss()
		{
			if (Owner.Device.HideDialog(this))
				DismissEvent?.Invoke(this, EventArgs.Empty);
		}
		public View FindViewById(int id) => ContentView?.FindViewById(id);
	}

	public class AlertDialog : Dialog
	{
		internal AlertDialog(Context context) : base(context) { }

		/// <summary>
		/// Returns the builder's button even before Show; on Android the same call gives null until
		/// the dialog has been created.
		/// </summary>
		public Button GetButton(int whichButton) => Buttons.FirstOrDefault(b => b.Id == whichButton);

		public class Builder
		{
			readonly AlertDialog dialog;

			public Builder(Context context) { dialog = new AlertDialog(context); }

			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
			public Builder SetView(View view) { dialog.ContentView = view; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Positive, text, handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Negative, text, handler);
			/// <summary>
			/// Every call returns the one dialog the builder made, so builder calls made after
			/// Create still change it; Android builds a new dialog on each call.
			/// </summary>
			public AlertDialog Create() => dialog;

			// Until the app adds its own Click handler, a button calls the builder's handler and dismisses the dialog.
			Builder AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
			{
				var button = new Button(dialog.Owner) { Id = (int)which, Text = text };
				button.OwnClick = () => { handler?.Invoke(dialog, new DialogClickEventArgs()); dialog.Dismiss(); };
				dialog.Buttons.Add(button);
				return this;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		ProgressDialog(Context context) : base(context) { Cancelable = false; }

		/// <summary>
		/// The indeterminate argument is ignored and no progress is shown, only the title and
		/// message; the dialog cannot be cancelled, as with this overload on Android.
		/// </summary>
		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
		{
			var dialog = new ProgressDialog(context) { Title = title, Message = message };
			dialog.Show();
			return dialog;
		}
	}

	public class PendingIntent
	{
		readonly Context context;
		readonly Intent intent;
		readonly int requestCode;
		readonly bool service;

		PendingIntent(Context context, int requestCode, Intent intent, bool service)
		{
			this.context = context;
			this.requestCode = requestCode;
			this.intent = intent;
			this.service = service;
		}

		/// <summary>
		/// The flags are ignored: CancelCurrent does not cancel an earlier matching PendingIntent
		/// as it does on Android.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, false);
		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, true);

		internal void Send()
		{
			if (service)
				context.StartService(intent);
			else
				context.Device.StartActivity(intent, null, -1);
		}

		/// <summary>As Android matches them: same kind, request code, component and action.</summary>
		internal bool Matches(PendingIntent other) => other.service == service && other.requestCode == requestCode
			&& other.intent.Component == intent.Component && other.intent.Action == intent.Action;

		public override string ToString() => (service ? "service " : "activity ") + (intent.Component?.FullName ?? intent.Action);
	}

	public class AlarmManager
	{
		internal readonly List<Alarm> List = new List<Alarm>();

		/// <summary>
		/// The alarm type is ignored, so an Rtc alarm fires at its time like RtcWakeup instead of
		/// waiting for the device to wake as on Android.
		/// </summary>
		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(new Alarm(this, operation, triggerAtMillis, 0));
		public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Add(new Alarm(this, operation, triggerAtMillis, intervalMillis));

		public void Cancel(PendingIntent operation)
		{
			lock (List)
				foreach (var alarm in List.Where(a => a.Operation.Matches(operation)).ToList())
					alarm.Remove();
		}

		// A new alarm replaces one set with a matching PendingIntent.
		void Add(Alarm alarm)
		{
			lock (List)
			{
				Cancel(alarm.Operation);
				List.Add(alarm);
			}
			alarm.Schedule();
		}
	}

	/// <summary>An alarm that the device's AlarmManager keeps; it fires at its real time.</summary>
	public class Alarm
	{
		readonly AlarmManager manager;
		internal readonly PendingIntent Operation;
		readonly long interval;
		readonly Timer timer;
		long at;

		internal Alarm(AlarmManager manager, PendingIntent operation, long at, long interval)
		{
			this.manager = manager;
			Operation = operation;
			this.at = at;
			this.interval = interval;
			timer = new Timer(_ => Fire());
		}

		internal void Schedule() => timer.Change(Math.Max(0, at - Java.Lang.JavaSystem.CurrentTimeMillis()), Timeout.Infinite);

		/// <summary>Fires the alarm now, as its time does.</summary>
		public void Fire()
		{
			if (interval > 0)
			{
				at = Java.Lang.JavaSystem.CurrentTimeMillis() + interval;
				Schedule();
			}
			else
				Remove();
			Operation.Send();
		}

		internal void Remove()
		{
			lock (manager.List)
				manager.List.Remove(this);
			timer.Dispose();
		}

		public override string ToString() => Operation + " at " + DateTimeOffset.FromUnixTimeMilliseconds(at).LocalDateTime.ToString("HH:mm:ss")
			+ (interval > 0 ? ", every " + interval / 1000 + " s" : "");
	}

	public class Notification
	{
		internal string Title, Text;
		internal PendingIntent ContentIntent;

		/// <summary>
		/// The icon is ignored and the ticker text becomes the title until SetLatestEventInfo
		/// replaces it; on Android the ticker text is kept apart from the content title.
		/// </summary>
		public Notification(int icon, string tickerText) { Title = tickerText; }

		public NotificationDefaults Defaults { get; set; }
		public NotificationFlags Flags { get; set; }

		public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
		{
			Title = contentTitle;
			Text = contentText;
			ContentIntent = contentIntent;
		}

		public override string ToString() => Title + " - " + Text;
	}

	public class NotificationManager
	{
		internal readonly SortedDictionary<int, Notification> Shown = new SortedDictionary<int, Notification>();

		public void Notify(int id, Notification notification)
		{
			lock (Shown)
				Shown[id] = notification;
		}
	}
}
