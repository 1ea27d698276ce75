// Stand-in of the Android framework for running the app off-device: application, activities,
// contexts, intents, bundles, handlers and preferences, kept in memory by the Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Java.Lang
{
	public class Object { }

	public interface IRunnable
	{
		void Run();
	}

	public class Runnable : Object, IRunnable
	{
		readonly Action action;
		public Runnable(Action handler) { action = handler; }
		public virtual void Run() { action(); }
	}
}

namespace Java.Math
{
	/// <summary>Stand-in: the app imports this namespace but uses nothing from it.</summary>
	public static class NamespaceStandIn { }
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public Bundle() { }
		public Bundle(Bundle b) { foreach (KeyValuePair<string, object> kv in b.Values) Values[kv.Key] = kv.Value; }
		public bool ContainsKey(string key) { return Values.ContainsKey(key); }
		public object Get(string key) { object v; Values.TryGetValue(key, out v); return v; }
		public string GetString(string key) { return Get(key) as string; }
		public void PutString(string key, string value) { Values[key] = value; }
		public ICollection<string> KeySet() { return new List<string>(Values.Keys); }
		public int Size() { return Values.Count; }
	}

	/// <summary>Posts runnables to the device's main looper; delays follow the device clock.</summary>
	public class Handler : Java.Lang.Object
	{
		readonly Android.Device device = Android.Device.Current;
		public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis)
		{
			device.Post(r.Run, delayMillis, this, r);
			return true;
		}
		public void RemoveCallbacks(Java.Lang.IRunnable r) { device.RemoveCallbacks(this, r); }
	}
}

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string text;
		Uri(string text) { this.text = text; }
		public static Uri Parse(string uriString)
		{
			if (uriString == null) throw new NullReferenceException("uriString");
			return new Uri(uriString);
		}
		public string Scheme { get { int i = text.IndexOf(':'); return i > 0 ? text.Substring(0, i) : null; } }
		public string SchemeSpecificPart
		{
			get { int i = text.IndexOf(':'), j = text.IndexOf('#'); string s = text.Substring(i + 1); return j > i ? s.Substring(0, j - i - 1) : s; }
		}
		public override string ToString() { return text; }
	}
}

namespace Android.Media
{
	[Flags] public enum RingtoneType { Notification = 2 }

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type)
		{
			// The type argument is ignored and the notification-sound URI is always returned; on
			// Android the type selects the ringtone, notification or alarm default.
			return Android.Net.Uri.Parse("content://settings/system/notification_sound");
		}
	}
}

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public Context ApplicationContext { get { return Android.Device.Current.App; } }
		public Resources Resources { get { return new Resources(); } }
		public Resources.Theme Theme { get { return new Resources.Theme(); } }
		public string PackageName { get { return Android.Device.Current.Res.PackageName; } }
		public PackageManager PackageManager { get { return new PackageManager(); } }
		public string GetString(int resId) { return Resources.GetString(resId); }
		public void StartActivity(Type type) { StartActivity(new Intent(this, type)); }
		public virtual void StartActivity(Intent intent) { Android.Device.Current.StartActivity(intent); }
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			// Only the notification service exists here, as a new manager on each call; any other
			// name gives null, where Android returns the matching system service.
			return name == NotificationService ? new Android.App.NotificationManager() : null;
		}
	}

	[Flags] public enum ActivityFlags { ClearTop = 0x4000000, SingleTop = 0x20000000 }

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionCall = "android.intent.action.CALL";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		readonly Android.OS.Bundle extras = new Android.OS.Bundle();

		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = type; }
		public Intent(Intent o) : this(o.Action, o.Data)
		{
			Component = o.Component;
			Flags = o.Flags;
			foreach (KeyValuePair<string, object> kv in o.extras.Values) extras.Values[kv.Key] = kv.Value;
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public ActivityFlags Flags { get; set; }
		internal Type Component { get; private set; }
		/// <summary>A copy of the extras, null when there are none.</summary>
		public Android.OS.Bundle Extras { get { return extras.Size() == 0 ? null : new Android.OS.Bundle(extras); } }

		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
		public string GetStringExtra(string name) { return extras.GetString(name); }
		/// <summary>
		/// Compares only action, component and data as text; Android's filterEquals also compares
		/// type, package, categories and identifier.
		/// </summary>
		public bool FilterEquals(Intent o) { return Action == o.Action && Component == o.Component && Data?.ToString() == o.Data?.ToString(); }
		public override string ToString() { return "Intent { act=" + Action + " dat=" + Data + " cmp=" + Component?.FullName + " }"; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Permission { get; set; }
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		int GetInt(string key, int defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		void Apply();
	}

	// The default shared preferences: one JSON file in the device's data folder, written on Apply.
	internal sealed class PreferencesFile : ISharedPreferences
	{
		readonly string path;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public PreferencesFile(string path)
		{
			this.path = path;
			if (!File.Exists(path)) return;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
				{
					int i;
					JsonValueKind k = p.Value.ValueKind;
					values[p.Name] = k == JsonValueKind.String ? p.Value.GetString() : k == JsonValueKind.True ? true : k == JsonValueKind.False ? false
						: p.Value.TryGetInt32(out i) ? (object)i : p.Value.GetInt64();
				}
		}

		T Get<T>(string key, T defValue)
		{
			object v;
			lock (values) return values.TryGetValue(key, out v) ? (T)v : defValue; // another type throws, as ClassCastException on Android
		}

		public string GetString(string key, string defValue) { return Get(key, defValue); }
		public int GetInt(string key, int defValue) { return Get(key, defValue); }
		public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
		public ISharedPreferencesEditor Edit() { return new Editor(this); }

		/// <summary>
		/// Applies the changes and rewrites the whole file before returning, through a temporary
		/// file moved into place; Android's apply updates memory at once and writes to disk in the
		/// background. A null value removes the key, as on Android.
		/// </summary>
		void Write(Dictionary<string, object> changes)
		{
			lock (values)
			{
				foreach (KeyValuePair<string, object> c in changes)
					if (c.Value == null) values.Remove(c.Key); else values[c.Key] = c.Value;
				using (MemoryStream stream = new MemoryStream())
				{
					using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					{
						w.WriteStartObject();
						foreach (KeyValuePair<string, object> kv in values)
						{
							if (kv.Value is string) w.WriteString(kv.Key, (string)kv.Value);
							else if (kv.Value is bool) w.WriteBoolean(kv.Key, (bool)kv.Value);
							else w.WriteNumber(kv.Key, Convert.ToInt64(kv.Value));
						}
						w.WriteEndObject();
					}
					File.WriteAllBytes(path + ".tmp", stream.ToArray());
					File.Move(path + ".tmp", path, true);
				}
			}
		}

		sealed class Editor : ISharedPreferencesEditor
		{
			readonly PreferencesFile prefs;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			public Editor(PreferencesFile prefs) { this.prefs = prefs; }
			public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
			public void Apply() { prefs.Write(changes); }
		}
	}
}

namespace Android.Content.PM
{
	[Flags] public enum PackageInfoFlags { }

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; internal set; }
	}

	/// <summary>Knows the one package: the app's, from Properties/AndroidManifest.xml.</summary>
	public class PackageManager : Java.Lang.Object
	{
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			Android.ResourceTable r = Android.Device.Current.Res;
			// Android throws PackageManager.NameNotFoundException here; this stub throws
			// InvalidOperationException with that name in its message.
			if (packageName != r.PackageName) throw new InvalidOperationException("NameNotFoundException: " + packageName);
			return new PackageInfo { VersionName = r.VersionName };
		}
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }

		public class Theme : Java.Lang.Object
		{
			public TypedArray ObtainStyledAttributes(int resid, int[] attrs) { return new TypedArray(); }
		}

		public DisplayMetrics DisplayMetrics { get { return new DisplayMetrics(); } }
		public string GetString(int id) { return Android.Device.Current.Res.GetString(id); }
		public Color GetColor(int id) { return Android.Device.Current.Res.GetColor(id); }
	}

	public class TypedArray : Java.Lang.Object
	{
		/// <summary>
		/// Always a new empty Drawable, whatever the index and attributes; Android returns the
		/// theme's drawable, or null when the attribute is unset.
		/// </summary>
		public Drawable GetDrawable(int index) { return new Drawable(); }
		public void Recycle() { }
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			if (context == null) throw new NullReferenceException("context");
			return Android.Device.Current.Prefs;
		}
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Theme { get; set; }
		public string Icon { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public string Label { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { }
		public string[] Categories { get; set; }
	}

	public enum Result { }

	public class Application : Context
	{
		public Application() { }
		protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }
		public virtual void OnCreate() { }
	}

	public abstract class Service : Context { }

	/// <summary>An activity; the Device runs its lifecycle (see Device.Launch/Finish).</summary>
	public class Activity : Context
	{
		internal readonly FrameLayout Content;
		internal bool Resumed;

		public Activity() { Content = new FrameLayout(this); }

		public Intent Intent { get; set; }
		public bool IsFinishing { get; internal set; }
		public LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }

		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() { Finish(); }
		public virtual void Finish() { Android.Device.Current.Finish(this); }

		public void SetContentView(int layoutResID)
		{
			Content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, Content);
		}

		public T FindViewById<T>(int id) where T : View { return Content.FindViewById<T>(id); }

		/// <summary>
		/// OnCreate always gets null here; Android passes the saved state when it recreates an
		/// activity.
		/// </summary>
		internal void Create() { OnCreate(null); }
		internal void Resume() { Resumed = true; OnResume(); }
		internal void Pause() { Resumed = false; OnPause(); }
		internal void NewIntent(Intent intent) { OnNewIntent(intent); }
	}

	/// <summary>Recorded as "progress: MESSAGE" when shown and "progress dismissed".</summary>
	public class ProgressDialog : Java.Lang.Object
	{
		string message;
		public ProgressDialog(Context context) { }
		public bool IsShowing { get; private set; }
		public void SetMessage(string message) { this.message = message; }
		public void SetCancelable(bool flag) { }
		public void Show()
		{
			if (IsShowing) return;
			IsShowing = true;
			Android.Device.Current.Event("progress: " + message);
		}
		public void Dismiss()
		{
			if (!IsShowing) return;
			IsShowing = false;
			Android.Device.Current.Event("progress dismissed");
		}
	}

	[Flags] public enum NotificationDefaults { Vibrate = 2 }

	public class Notification : Java.Lang.Object
	{
		public NotificationDefaults Defaults { get; set; }
		internal string Title, Text;
		internal bool AutoCancel;
		internal PendingIntent ContentIntent;
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void Notify(int id, Notification notification) { Android.Device.Current.Notify(id, notification); }
	}

	[Flags] public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

	public sealed class PendingIntent : Java.Lang.Object
	{
		internal readonly int RequestCode;
		internal Intent Intent;
		internal PendingIntent(int requestCode, Intent intent) { RequestCode = requestCode; Intent = intent; }

		/// <summary>As on Android: one PendingIntent per request code and intent (extras aside); UpdateCurrent replaces its extras.</summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return Android.Device.Current.PendingActivity(requestCode, intent, flags);
		}

		public void Send() { Android.Device.Current.StartActivity(Intent); }
	}
}

namespace Android.Support.V7.App
{
	using Activity = global::Android.App.Activity;
	using DrawerLayout = global::Android.Support.V4.Widget.DrawerLayout;
	using Toolbar = global::Android.Support.V7.Widget.Toolbar;

	public class AppCompatActivity : Activity
	{
		/// <summary>Null until SetSupportActionBar (the app's theme has no action bar).</summary>
		public ActionBar SupportActionBar { get; private set; }
		public void SetSupportActionBar(Toolbar toolbar) { SupportActionBar = toolbar == null ? null : new ActionBar(); }
	}

	public class ActionBar : Java.Lang.Object
	{
		internal ActionBar() { }
		/// <summary>
		/// This setter and the display and logo setters below do nothing here; on Android they
		/// change what the action bar shows.
		/// </summary>
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
		public void SetHomeButtonEnabled(bool enabled) { }
		public void SetHomeAsUpIndicator(int resId) { }
		public void SetDisplayShowTitleEnabled(bool showTitle) { }
		public void SetDisplayUseLogoEnabled(bool useLogo) { }
		public void SetLogo(int resId) { }
	}

	public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
	{
		public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }
		public bool DrawerIndicatorEnabled { get; set; }
		public virtual void OnDrawerStateChanged(int newState) { }
	}
}
