// Stand-in for Xamarin's Android.Content and Android.OS (Mono.Android; no Android workload exists here): contexts,
// intents, receivers, preferences kept in the device's data folder, and the system services the app asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Host;
using Android.OS;

namespace Android.Content
{
	[Flags] public enum ActivityFlags { NewTask = 0x10000000 }
	public enum DialogButtonType { Positive = -1, Negative = -2 }
	public class DialogClickEventArgs : EventArgs { }

	public abstract class Context
	{
		public const string AlarmService = "alarm";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string PowerService = "power";

		internal Device Device = Device.Current;

		public object GetSystemService(string name) => Device.SystemService(name);
		public void StartService(Intent service) => Device.StartService(service);
		public void StopService(Intent service) => Device.StopService(service);
		public virtual void StartActivity(Intent intent) => Device.StartActivity(intent, null, -1);
		public void SendBroadcast(Intent intent) => Device.SendBroadcast(intent);
	}

	public abstract class BroadcastReceiver
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class Intent
	{
		Bundle extras;
		internal Type Component;

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(Context packageContext, Type type) { Component = type; }
		public Intent(Intent original)
		{
			Action = original.Action;
			Component = original.Component;
			foreach (var key in original.extras?.KeySet() ?? new string[0])
				Put(key, original.extras.Get(key));
		}

		public string Action { get; set; }
		/// <summary>Null until an extra is put, as on Android.</summary>
		public Bundle Extras => extras;

		public Intent SetClass(Context packageContext, Type type) { Component = type; return this; }
		/// <summary>
		/// Flags are ignored, so NewTask changes nothing and a non-activity context starts an
		/// activity without it, where Android normally throws.
		/// </summary>
		public Intent AddFlags(ActivityFlags flags) => this;
		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);
		public string GetStringExtra(string name) => extras?.Get(name) as string;
		public int GetIntExtra(string name, int defaultValue) => extras?.Get(name) is int value ? value : defaultValue;

		Intent Put(string name, object value)
		{
			(extras ??= new Bundle()).Values[name] = value;
			return this;
		}
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		bool Commit();
	}

	/// <summary>Kept as JSON in the device's data folder, so values outlive the app's process.</summary>
	class SharedPreferences : ISharedPreferences
	{
		readonly string file;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal SharedPreferences(string file)
		{
			this.file = file;
			if (File.Exists(file))
				foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)))
					values[pair.Key] = pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString()
						: pair.Value.ValueKind == JsonValueKind.Number ? pair.Value.GetInt32() : (object)pair.Value.GetBoolean();
		}

		public string GetString(string key, string defValue) => Get(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public ISharedPreferencesEditor Edit() => new Editor(this);

		/// <summary>
		/// A key that holds another type, such as a string read with GetInt, gives defValue here,
		/// where Android throws a ClassCastException.
		/// </summary>
		T Get<T>(string key, T defValue)
		{
			lock (values)
				return values.TryGetValue(key, out var value) && value is T found ? found : defValue;
		}

		class Editor : ISharedPreferencesEditor
		{
			readonly SharedPreferences preferences;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();

			internal Editor(SharedPreferences preferences) { this.preferences = preferences; }

			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

			ISharedPreferencesEditor Put(string key, object value)
			{
				changes[key] = value;
				return this;
			}

			public bool Commit()
			{
				lock (preferences.values)
				{
					foreach (var change in changes)
						preferences.values[change.Key] = change.Value;
					// Written aside and moved in place, so that a process starting meanwhile never reads half a file.
					var written = preferences.file + "." + Guid.NewGuid().ToString("N");
					File.WriteAllText(written, JsonSerializer.Serialize(preferences.values));
					File.Move(written, preferences.file, true);
				}
				// Always true; a failed write throws from the file calls instead of returning
				// false as Commit does on Android.
				return true;
			}
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Preferences
{
	using Android.Content;

	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.Device.Alive().Preferences;
	}
}

namespace Android.OS
{
	public class Bundle
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public ICollection<string> KeySet() => Values.Keys;
		public object Get(string key) => Values.TryGetValue(key, out var value) ? value : null;
	}

	public interface IBinder { }
	public class Binder : IBinder { }

	public static class Environment
	{
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Device.Current.DataDir, "sdcard")).FullName);
	}

	public enum WakeLockFlags { Partial = 1 }

	public class PowerManager
	{
		/// <summary>
		/// The level and tag are ignored and the lock keeps nothing awake; it only counts acquires
		/// against releases.
		/// </summary>
		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

		public class WakeLock
		{
			int held;

			public void Acquire() => held++;
			public void Release()
			{
				if (held == 0)
					throw new InvalidOperationException("WakeLock under-locked");
				held--;
			}
		}
	}
}

namespace Android.Locations
{
	public class Location
	{
		internal Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
	}

	/// <summary>The device's GPS: its state and last fix are set by the device's gps command.</summary>
	public class LocationManager
	{
		public const string GpsProvider = "gps";
		internal bool Enabled = true;
		internal Location Fix;

		/// <summary>
		/// Only the gps provider exists: any other name reads as disabled, so GetLastKnownLocation
		/// for it gives null.
		/// </summary>
		public bool IsProviderEnabled(string provider) => provider == GpsProvider && Enabled;
		public Location GetLastKnownLocation(string provider) => IsProviderEnabled(provider) ? Fix : null;
	}
}

namespace Android.Util
{
	/// <summary>Appends to the device's logcat.txt.</summary>
	public static class Log
	{
		public static void Verbose(string tag, string msg) => Write("V", tag, msg);
		public static void Info(string tag, string msg) => Write("I", tag, msg);
		public static void Warn(string tag, string msg) => Write("W", tag, msg);
		public static void Error(string tag, string msg) => Write("E", tag, msg);

		internal static void Write(string level, string tag, string msg)
		{
			lock (typeof(Log))
				File.AppendAllText(Path.Combine(Device.Current.DataDir, "logcat.txt"), DateTime.Now.ToString("MM-dd HH:mm:ss.fff ") + level + "/" + tag + ": " + msg + "\n");
		}
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute { }
}

namespace Java.Lang
{
	public static class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.Now.ToUnixTimeMilliseconds();
		/// <summary>Ends the app's process; the calling thread does not go on.</summary>
		public static void Exit(int status) => Device.Current.Exit(status);
	}

	/// <summary>Runs no command of this machine: as on a phone without su, starting one fails.</summary>
	public class Runtime
	{
		public static Runtime GetRuntime() => new Runtime();
		public Process Exec(string[] progArray) => throw new Java.IO.IOException("Cannot run program \"" + progArray[0] + "\": error=2, No such file or directory");
	}

	/// <summary>A started command; none is ever started here.</summary>
	public abstract class Process
	{
		public abstract int WaitFor();
	}

	public class Runnable
	{
		readonly Action handler;

		public Runnable(Action handler) { this.handler = handler; }
		public void Run() => handler();
	}
}

namespace Java.IO
{
	public class File
	{
		public File(string path) { AbsolutePath = path; }
		public string AbsolutePath { get; }
	}

	public class IOException : Exception
	{
		public IOException(string message) : base(message) { }
	}
}

namespace Android
{
	/// <summary>The platform's own resource ids that the app names.</summary>
	public class Resource
	{
		public class Id
		{
			public const int Message = 0x0102000b;
		}

		public class Layout
		{
			public const int SimpleListItem1 = 0x01090003;
			public const int SimpleSpinnerItem = 0x01090008;
			public const int SimpleSpinnerDropDownItem = 0x01090009;
		}
	}
}

// Namespaces that the app imports and calls nothing from.
namespace Android.Database { class Marker { } }
namespace Android.Hardware { class Marker { } }
namespace Android.Media { class Marker { } }
namespace Android.Net { class Marker { } }
namespace Android.Provider { class Marker { } }
namespace Android.Telephony { class Marker { } }
namespace Android.Webkit { class Marker { } }
