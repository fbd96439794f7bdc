// Stand-in for an Android phone (none exists here). One Device is one phone running one app process: it loads the
// app's assembly, inflates its layouts, runs its activities, services, receivers and alarms on one looper thread, keeps
// its preferences, logcat and sdcard in a data folder, and takes the commands that README.md lists, printing the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
	/// <summary>Unwinds the thread that called JavaSystem.Exit once the app's process has ended.</summary>
	class ProcessExit : Exception { }

	public class Device
	{
		static readonly AsyncLocal<Device> current = new AsyncLocal<Device>();
		static Device last;
		/// <summary>The device whose thread, timer or callback this is.</summary>
		internal static Device Current => current.Value ?? last;

		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		// Counting starts before any app's first request.
		static Device() => DiagnosticListener.AllListeners.Subscribe(new Requests());

		public readonly string DataDir;
		/// <summary>When the app's process ends, end this one too; a test host sets it false and reads ExitCode.</summary>
		public bool ExitProcess = true;
		public int? ExitCode { get; private set; }
		public ISharedPreferences Preferences => preferences;

		internal readonly Application App;
		internal readonly AlarmManager AlarmManager = new AlarmManager();
		internal readonly NotificationManager NotificationManager = new NotificationManager();
		readonly LocationManager gps = new LocationManager();
		readonly PowerManager power = new PowerManager();
		readonly SharedPreferences preferences;

		readonly string resources;
		readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		readonly Dictionary<int, string> names = new Dictionary<int, string>();
		readonly Dictionary<string, string[]> values = new Dictionary<string, string[]>();
		readonly ConcurrentDictionary<int, XElement> layouts = new ConcurrentDictionary<int, XElement>();
		readonly Type[] components;

		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		readonly Thread looper;
		int busy;
		DateTime idleSince = DateTime.Now;
		readonly List<Activity> stack = new List<Activity>();
		readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		readonly List<Dialog> dialogs = new List<Dialog>();
		readonly List<string> toasts = new List<string>();

		public Device(string appAssembly, string dataDir)
		{
			last = this;
			DataDir = Directory.CreateDirectory(dataDir).FullName;
			appAssembly = Path.GetFullPath(appAssembly);
			resources = Path.Combine(Path.GetDirectoryName(appAssembly), "Resources");

			// A fresh load context per process, so the app's statics start anew as on a phone.
			var app = new AssemblyLoadContext("app process").LoadFromAssemblyPath(appAssembly);
			var types = app.GetTypes();
			foreach (var kind in types.First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null).GetNestedTypes())
				foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					names[(int)field.GetValue(null)] = field.Name;
					if (kind.Name == "Id")
						ids[field.Name] = (int)field.GetValue(null);
				}
			foreach (var file in Directory.GetFiles(Path.Combine(resources, "values"), "*.xml"))
				foreach (var e in XDocument.Load(file).Root.Elements())
					values[(string)e.Attribute("name")] = e.Name == "string-array" ? e.Elements("item").Select(i => i.Value).ToArray() : new[] { e.Value };
			components = types.Where(t => !t.IsAbstract && (t.IsSubclassOf(typeof(Activity)) || t.IsSubclassOf(typeof(Service)) || t.IsSubclassOf(typeof(BroadcastReceiver)))).ToArray();

			preferences = new SharedPreferences(Path.Combine(Directory.CreateDirectory(Path.Combine(DataDir, "shared_prefs")).FullName, "default.json"));
			App = new Application();
			looper = new Thread(Loop) { IsBackground = true, Name = "main" };
			looper.Start();
		}

		public Alarm[] Alarms
		{
			get { lock (AlarmManager.List) return AlarmManager.List.ToArray(); }
		}

		/// <summary>Starts the app's MainLauncher activity.</summary>
		public void Launch() => StartActivity(new Intent(App, components.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)), null, -1);

		// ---- the looper ----

		void Loop()
		{
			current.Value = this;
			foreach (var action in queue.GetConsumingEnumerable())
			{
				bool alive = Guard(action);
				Interlocked.Decrement(ref busy);
				if (!alive)
					break;
			}
		}

		internal void Post(Action action)
		{
			Interlocked.Increment(ref busy);
			try
			{
				queue.Add(action);
			}
			catch (InvalidOperationException)
			{
				Interlocked.Decrement(ref busy);
			}
		}

		internal void RunOnUi(Action action)
		{
			if (Thread.CurrentThread == looper)
				action();
			else
				Post(action);
		}

		/// <summary>Runs app code; false when the process ended in it (JavaSystem.Exit, or a crash as on a phone).</summary>
		internal bool Guard(Action action)
		{
			Interlocked.Increment(ref busy);
			try
			{
				action();
				return true;
			}
			catch (ProcessExit)
			{
				return false;
			}
			catch (Exception e)
			{
				Android.Util.Log.Write("E", "AndroidRuntime", "FATAL EXCEPTION: " + e);
				Console.Error.WriteLine("FATAL EXCEPTION: " + e);
				Die(1);
				return false;
			}
			finally
			{
				idleSince = DateTime.Now;
				Interlocked.Decrement(ref busy);
			}
		}

		/// <summary>Runs the action on the looper and waits; false when the process ended before it ran.</summary>
		bool OnUi(Action action)
		{
			if (Thread.CurrentThread == looper)
			{
				action();
				return true;
			}
			bool ran = false;
			using var done = new ManualResetEventSlim();
			Post(() => { ran = true; try { action(); } finally { done.Set(); } });
			while (!done.Wait(50))
				if (ExitCode != null && !ran)
					return false;
			return true;
		}

		internal void Exit(int status)
		{
			Die(status);
			throw new ProcessExit();
		}

		void Die(int status)
		{
			lock (queue)
			{
				if (ExitCode != null)
					return;
				ExitCode = status;
				queue.CompleteAdding();
			}
			if (ExitProcess)
			{
				Console.Write(Screen());
				System.Environment.Exit(status);
			}
		}

		/// <summary>Switches the phone off: the app's process ends and its alarms go.</summary>
		public void PowerOff()
		{
			ExitProcess = false;
			Die(0);
			foreach (var alarm in Alarms)
				alarm.Remove();
		}

		/// <summary>Throws in a thread of the app's ended process, so that it does nothing more.</summary>
		internal Device Alive() => ExitCode == null ? this : throw new InvalidOperationException("the app's process has ended");

		/// <summary>Waits until no request is out and the app has been idle for a moment, so that replies and their callbacks are in.</summary>
		void Settle()
		{
			var end = DateTime.Now.AddSeconds(10);
			while (DateTime.Now < end && ExitCode == null && (busy > 0 || Requests.Out > 0 || DateTime.Now - idleSince < TimeSpan.FromMilliseconds(300)))
				Thread.Sleep(50);
		}

		/// <summary>Counts the HTTP requests that are out, from the HTTP stack's diagnostic events.</summary>
		sealed class Requests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
		{
			internal static int Out;

			public void OnNext(DiagnosticListener listener)
			{
				if (listener.Name == "HttpHandlerDiagnosticListener")
					listener.Subscribe(this);
			}

			public void OnNext(KeyValuePair<string, object> e)
			{
				if (e.Key == "System.Net.Http.HttpRequestOut.Start")
					Interlocked.Increment(ref Out);
				else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
					Interlocked.Decrement(ref Out);
			}

			public void OnCompleted() { }
			public void OnError(Exception error) { }
		}

		// ---- resources ----

		internal View Inflate(int layout, Context context) =>
			Build(layouts.GetOrAdd(layout, id => XDocument.Load(Path.Combine(resources, "layout", names[id] + ".axml")).Root), context);

		View Build(XElement element, Context context)
		{
			// An element whose name matches no widget class of this stub becomes a LinearLayout,
			// unlike Android, whose layout inflater throws when it cannot find the view class an
			// element names.
			var view = (View)Activator.CreateInstance(typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(LinearLayout), context);
			// Only android:id and android:text are read here; Android's inflater applies every
			// attribute of the element, so settings such as visibility or enabled in a layout keep
			// their defaults in this stub.
			var id = (string)element.Attribute(android + "id");
			if (id != null)
				view.Id = ids[id.Substring(id.IndexOf('/') + 1)];
			var text = (string)element.Attribute(android + "text");
			if (text != null && view is TextView textView)
				textView.Text = text.StartsWith("@string/") ? values[text.Substring(8)][0] : text;
			if (view is ViewGroup group)
				group.Children.AddRange(element.Elements().Select(e => Build(e, context)));
			return view;
		}

		internal string[] StringArray(int id) => values[names[id]];

		/// <summary>
		/// Only these four names give a manager; any other standard service name, such as
		/// connectivity or vibrator, gives null in this stub, whereas Android returns a manager for
		/// each of its standard services.
		/// </summary>
		internal object SystemService(string name) => name switch
		{
			Context.AlarmService => AlarmManager,
			Context.LocationService => gps,
			Context.NotificationService => NotificationManager,
			Context.PowerService => power,
			_ => null
		};

		// ---- intents, activities, services, receivers ----

		/// <summary>By the intent's component, else by its action through the app's intent filters, as the manifest would.</summary>
		IEnumerable<Type> Resolve(Intent intent, Type kind) => intent.Component != null ? new[] { intent.Component }
			: components.Where(t => t.IsSubclassOf(kind) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));

		internal void StartActivity(Intent intent, Activity caller, int requestCode)
		{
			// The first matching activity is always taken, whereas Android shows a chooser when
			// several activities match an implicit intent and none is set as the default.
			var type = Resolve(intent, typeof(Activity)).First();
			Post(() =>
			{
				var covered = stack.LastOrDefault();
				covered?.Pause();
				var activity = (Activity)Activator.CreateInstance(type);
				activity.Intent = intent;
				activity.Caller = caller;
				activity.RequestCode = requestCode;
				stack.Add(activity);
				activity.Create();
				activity.Start(false);
				activity.Resume();
				Post(() => { foreach (var spinner in activity.ContentView?.Tree().OfType<Spinner>() ?? Enumerable.Empty<Spinner>()) spinner.LayOut(); });
				covered?.Stop();
			});
		}

		internal void Finish(Activity activity) => Post(() =>
		{
			int index = stack.IndexOf(activity);
			if (index < 0)
				return;
			bool top = index == stack.Count - 1;
			if (top)
				activity.Pause();
			stack.RemoveAt(index);
			var next = stack.LastOrDefault();
			if (top && next != null)
			{
				next.Start(true);
				if (activity.Caller == next && activity.RequestCode >= 0)
					next.Return(activity);
				next.Resume();
			}
			if (top)
				activity.Stop();
			lock (dialogs)
				dialogs.RemoveAll(d => d.Owner == activity);
			activity.Destroy();
		});

		internal void StartService(Intent intent)
		{
			var type = Resolve(intent, typeof(Service)).FirstOrDefault();
			if (type != null)
				Post(() =>
				{
					if (!services.TryGetValue(type, out var service))
					{
						services[type] = service = (Service)Activator.CreateInstance(type);
						service.OnCreate();
					}
					// Every start passes 0 as the start id, unlike Android, which gives each start
					// request of a service its own id, so a service here cannot tell its starts
					// apart by that id.
					service.OnStartCommand(intent, StartCommandFlags.None, 0);
				});
		}

		internal void StopService(Intent intent)
		{
			var type = Resolve(intent, typeof(Service)).FirstOrDefault();
			if (type != null)
				Post(() => { if (services.TryGetValue(type, out var service)) Destroy(service); });
		}

		internal void Destroy(Service service)
		{
			if (!services.TryGetValue(service.GetType(), out var running) || running != service)
				return;
			services.Remove(service.GetType());
			lock (NotificationManager.Shown)
				NotificationManager.Shown.Remove(service.ForegroundId);
			service.OnDestroy();
		}

		internal void SendBroadcast(Intent intent)
		{
			foreach (var type in Resolve(intent, typeof(BroadcastReceiver)).ToList())
				Post(() => ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(App, intent));
		}

		internal void ShowDialog(Dialog dialog)
		{
			lock (dialogs)
				if (!dialogs.Contains(dialog))
					dialogs.Add(dialog);
		}

		internal bool HideDialog(Dialog dialog)
		{
			lock (dialogs)
				return dialogs.Remove(dialog);
		}

		internal void ShowToast(string text)
		{
			lock (toasts)
				toasts.Add(text);
		}

		// ---- the console ----

		/// <summary>Reads commands until quit or the end of input, printing the screen after each.</summary>
		public int Run(TextReader input)
		{
			Settle();
			Console.Write(Screen());
			for (string line; (line = input.ReadLine()?.Trim()) != null && line != "quit";)
			{
				if (line == "")
					continue;
				string error;
				try
				{
					error = Command(line);
				}
				catch (Exception)
				{
					error = "? " + line;
				}
				if (error != "")
					Console.WriteLine(error);
				Settle();
				Console.Write(Screen());
			}
			return 0;
		}

		/// <summary>Carries out one console command; returns what went wrong, or "".</summary>
		public string Command(string line)
		{
			var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			var rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : "";
			switch (words[0])
			{
				case "wait":
					Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
					return "";
				case "gps":
					gps.Enabled = rest != "off";
					if (gps.Enabled)
						gps.Fix = new Location(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture));
					return "";
				case "boot":
					SendBroadcast(new Intent("android.intent.action.BOOT_COMPLETED"));
					return "";
				case "push":
					// KEY=VALUE words; a word without '=' goes on with the value before it.
					var message = new Intent("com.google.android.c2dm.intent.RECEIVE");
					string key = null;
					foreach (var word in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
						if (word.IndexOf('=') > 0)
							message.PutExtra(key = word.Substring(0, word.IndexOf('=')), word.Substring(word.IndexOf('=') + 1));
						else if (key != null)
							message.PutExtra(key, message.GetStringExtra(key) + " " + word);
					SendBroadcast(message);
					return "";
				case "tap":
					Notification notification;
					lock (NotificationManager.Shown)
					{
						if (!int.TryParse(rest, out var id) || !NotificationManager.Shown.TryGetValue(id, out notification))
							return "no notification " + rest;
						if (notification.Flags.HasFlag(NotificationFlags.AutoCancel))
							NotificationManager.Shown.Remove(id);
					}
					notification.ContentIntent?.Send();
					return "";
			}
			string result = "the app's process has ended";
			OnUi(() => result = Act(words, rest));
			return result;
		}

		string Act(string[] words, string rest)
		{
			var top = stack.LastOrDefault();
			if (top == null)
				return "no activity is showing";
			var dialog = TopDialog(top);
			if (words[0] == "back")
			{
				if (dialog == null)
					top.OnBackPressed();
				else if (dialog.Cancelable)
					dialog.Dismiss();
				return "";
			}
			if (words.Length < 2)
				return "usage: " + words[0] + " ID ...";
			View view = words[0] == "click" ? dialog?.Buttons.FirstOrDefault(b => b.Text == rest) : null;
			view ??= ids.TryGetValue(words[1], out var id) ? (dialog != null ? dialog.ContentView : top.ContentView)?.FindViewById(id) : null;
			if (view == null)
				return "no " + rest + " on the screen";
			if (!view.Enabled)
				return words[1] + " is disabled";
			int.TryParse(words.Length > 2 ? words[2] : "", out var n);
			switch (words[0])
			{
				case "type" when view is EditText edit:
					edit.Text = words.Length > 2 ? words[2] : "";
					return "";
				case "check" when view is CheckBox box:
					box.Checked = !box.Checked;
					return "";
				case "click" when view is Button button:
					button.PerformClick();
					return "";
				case "select" when view is Spinner spinner:
					spinner.SetSelection(n);
					return "";
				case "item" when view is ListView list && list.Adapter != null && n >= 0 && n < list.Adapter.Count:
					list.PerformItemClick(n);
					return "";
			}
			return "cannot " + string.Join(" ", words);
		}

		Dialog TopDialog(Activity activity)
		{
			lock (dialogs)
				return dialogs.LastOrDefault(d => d.Owner == activity);
		}

		/// <summary>The screen as text: the top activity's views and dialogs, new toasts, notifications and alarms.</summary>
		public string Screen()
		{
			string screen = null;
			if (ExitCode != null || !OnUi(() => screen = Render()))
				screen = Render();
			return screen;
		}

		string Render()
		{
			var s = new StringBuilder();
			var top = ExitCode == null ? stack.LastOrDefault() : null;
			if (ExitCode != null)
				s.AppendLine("(the app's process ended with code " + ExitCode + ")");
			else if (top == null)
				s.AppendLine("(home screen)");
			else
			{
				s.AppendLine("[" + top.GetType().Name + "] " + top.GetType().GetCustomAttribute<ActivityAttribute>()?.Label);
				Render(s, top.ContentView, "  ");
				lock (dialogs)
					foreach (var dialog in dialogs.Where(d => d.Owner == top).ToList())
					{
						s.AppendLine("  dialog \"" + dialog.Title + "\"" + (dialog.Message == null ? "" : ": " + dialog.Message));
						Render(s, dialog.ContentView, "    ");
						if (dialog.Buttons.Count > 0)
							s.AppendLine("    " + string.Join(" ", dialog.Buttons.Select(b => "[" + b.Text + "]")));
					}
			}
			lock (toasts)
			{
				foreach (var toast in toasts)
					s.AppendLine("toast: " + toast);
				toasts.Clear();
			}
			lock (NotificationManager.Shown)
				foreach (var notification in NotificationManager.Shown)
					s.AppendLine("notification " + notification.Key + ": " + notification.Value);
			foreach (var alarm in Alarms)
				s.AppendLine("alarm: " + alarm);
			return s.ToString();
		}

		void Render(StringBuilder s, View view, string indent)
		{
			if (view == null || view.Visibility == ViewStates.Gone)
				return;
			if (names.TryGetValue(view.Id, out var name))
				s.AppendLine(indent + view.GetType().Name + " " + name + view.Describe() + (view.Enabled ? "" : " (disabled)"));
			if (view is ListView list && list.Adapter != null)
				for (int i = 0; i < list.Adapter.Count; i++)
					s.AppendLine(indent + "  " + i + ": " + string.Join(" | ", list.Adapter.GetView(i, null, list).Tree().OfType<TextView>().Select(t => t.Text)));
			if (view is ViewGroup group)
				foreach (var child in group.Children)
					Render(s, child, indent);
		}
	}
}
