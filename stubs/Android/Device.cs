// Stand-in of the Android device for running the app off-device: one main looper, the activity
// stack, the app's resources and preferences, and the screen printed as text, driven by commands.
// README.md ("Using the app on the device stand-in") tells the print and the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Gcm.Client;

namespace Android
{
	public sealed class Device
	{
		sealed class Message { public long Due, Seq; public Action Run; public object Owner, Token; }

		// Posts to the main queue and counts the async operations (async void) still running.
		sealed class MainContext : SynchronizationContext
		{
			readonly Device device;
			public MainContext(Device device) { this.device = device; }
			public override void Post(SendOrPostCallback d, object state) { device.Post(() => d(state)); }
			public override void OperationStarted() { device.Operation(1); }
			public override void OperationCompleted() { device.Operation(-1); }
		}

		sealed class CommandError : Exception { public CommandError(string m) : base(m) { } }

		const int IdleTimeout = 20000;
		public static Device Current { get; private set; }
		public string DataDir { get; private set; }

		internal Assembly AppAssembly;
		internal Application App;
		internal readonly ResourceTable Res = new ResourceTable();
		internal readonly PreferencesFile Prefs;
		internal readonly TextWriter Logcat;
		readonly List<Activity> activities = new List<Activity>();
		readonly Dictionary<int, Notification> notifications = new Dictionary<int, Notification>();
		readonly List<PendingIntent> pendingIntents = new List<PendingIntent>();
		readonly List<string> events = new List<string>();
		List<View> numbered = new List<View>();
		bool ended;

		readonly object gate = new object();
		readonly List<Message> queue = new List<Message>();
		readonly Thread thread;
		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		long offset, seq;
		int operations;
		bool busy, stopped;
		ExceptionDispatchInfo crash;

		/// <summary>A device whose data (preferences, GCM registration id, logcat.txt) is in dataDir.</summary>
		public Device(string dataDir)
		{
			DataDir = Path.GetFullPath(dataDir);
			Directory.CreateDirectory(DataDir);
			// The app's personal folder (Environment.SpecialFolder.Personal, i.e. HOME/Documents
			// here) lies in the device's data folder, as the app's files folder does on Android.
			Environment.SetEnvironmentVariable("HOME", DataDir);
			Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
			Prefs = new PreferencesFile(Path.Combine(DataDir, "shared_prefs.json"));
			Logcat = TextWriter.Synchronized(new StreamWriter(new FileStream(Path.Combine(DataDir, "logcat.txt"),
				FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true });
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			Current = this;
			thread.Start();
		}

		#region Host API

		/// <summary>Creates the app's [Application], then starts its launcher activity; returns the print.</summary>
		public string Start(Assembly app)
		{
			StartApplication(app);
			Type main = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			if (main == null) throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + app.GetName().Name);
			Post(() => Launch(new Intent(App, main) { Action = Intent.ActionMain }));
			WaitIdle();
			return Print();
		}

		/// <summary>Creates the app's [Application] through its (IntPtr, JniHandleOwnership) constructor and calls OnCreate.</summary>
		public void StartApplication(Assembly app)
		{
			AppAssembly = app;
			Res.Load(app);
			Type type = app.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(Application)) && t.GetCustomAttribute<ApplicationAttribute>() != null);
			Post(() => {
				App = type == null ? new Application() : (Application)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
					null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
				App.OnCreate();
			});
			WaitIdle();
		}

		/// <summary>Runs one command on the main thread, waits until the app is idle, returns the print.</summary>
		public string Command(string line)
		{
			line = (line ?? "").Trim();
			int sp = line.IndexOf(' ');
			string verb = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			double seconds;
			if (verb == "wait" && double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0)
				Wait(seconds);
			else if (verb != "screen" && verb != "")
				Post(() => Execute(verb, rest));
			WaitIdle();
			return Print();
		}

		/// <summary>Runs action on the main thread and waits until the app is idle.</summary>
		public void Invoke(Action action)
		{
			if (OnMainThread) { action(); return; }
			Post(action);
			WaitIdle();
		}

		/// <summary>Start, print, then one command a line of input (quit or end of input ends), each followed by its print.</summary>
		public static void Run(Assembly app, string dataDir, TextReader input, TextWriter output)
		{
			Device device = new Device(dataDir);
			TextWriter console = Console.Out;
			Console.SetOut(device.Logcat); // the app's Console output goes to logcat.txt, as on a phone
			try
			{
				output.Write(device.Try(() => device.Start(app)));
				output.Flush();
				string line;
				while ((line = input.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0) continue;
					if (line == "quit") break;
					output.WriteLine("> " + line);
					output.Write(device.Try(() => device.Command(line)));
					output.Flush();
				}
			}
			finally
			{
				Console.SetOut(console);
				device.Stop();
			}
		}

		/// <summary>Ends the main thread.</summary>
		public void Stop()
		{
			lock (gate)
			{
				if (stopped) return;
				stopped = true;
				Monitor.PulseAll(gate);
			}
			if (!OnMainThread) thread.Join(5000);
			try { Logcat.Dispose(); } catch (Exception) { }
		}

		string Try(Func<string> f)
		{
			try { return f(); }
			catch (Exception) { return Print(); } // the crash is among the events
		}

		#endregion

		#region Looper

		internal bool OnMainThread { get { return Thread.CurrentThread == thread; } }
		internal long Now { get { lock (gate) return clock.ElapsedMilliseconds + offset; } }

		internal void Post(Action run, long delay = 0, object owner = null, object token = null)
		{
			lock (gate)
			{
				if (stopped) return;
				queue.Add(new Message { Due = Now + Math.Max(0, delay), Seq = seq++, Run = run, Owner = owner, Token = token });
				Monitor.PulseAll(gate);
			}
		}

		internal void RemoveCallbacks(object owner, object token)
		{
			lock (gate) queue.RemoveAll(m => m.Owner == owner && Equals(m.Token, token));
		}

		void Operation(int delta)
		{
			lock (gate) { operations += delta; Monitor.PulseAll(gate); }
		}

		Message Next(long until)
		{
			Message best = null;
			foreach (Message m in queue)
				if (m.Due <= until && (best == null || m.Due < best.Due || m.Due == best.Due && m.Seq < best.Seq)) best = m;
			return best;
		}

		void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new MainContext(this));
			while (true)
			{
				Message m;
				lock (gate)
				{
					while (true)
					{
						if (stopped) return;
						m = Next(Now);
						if (m != null) { queue.Remove(m); busy = true; break; }
						Monitor.PulseAll(gate);
						Message first = Next(long.MaxValue);
						Monitor.Wait(gate, first == null ? 1000 : (int)Math.Clamp(first.Due - Now, 1, 1000));
					}
				}
				// An exception thrown by a message is recorded as a crash event, and the loop goes
				// on with the next message. On Android, an uncaught exception on the main thread
				// ends the app's process.
				try { m.Run(); }
				catch (Exception e) { Crash(e); }
				lock (gate) { busy = false; Monitor.PulseAll(gate); }
			}
		}

		// Idle: nothing running, no message due now, no async operation pending. Rethrows a crash.
		bool WaitIdle()
		{
			if (OnMainThread) throw new InvalidOperationException("the main thread cannot wait for itself");
			bool idle = true;
			long deadline = Environment.TickCount64 + IdleTimeout;
			lock (gate)
			{
				while (!stopped && (busy || operations > 0 || Next(Now) != null))
				{
					long left = deadline - Environment.TickCount64;
					if (left <= 0) { idle = false; break; }
					Monitor.Wait(gate, (int)Math.Min(left, 50));
				}
			}
			if (!idle) Event("error: the app is still busy after " + IdleTimeout / 1000 + " s");
			Interlocked.Exchange(ref crash, null)?.Throw();
			return idle;
		}

		T OnMain<T>(Func<T> f)
		{
			if (OnMainThread) return f();
			if (stopped) throw new InvalidOperationException("the device is stopped");
			T result = default(T);
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			Post(() => {
				try { result = f(); }
				catch (Exception e) { error = e; }
				finally { done.Set(); }
			});
			if (!done.Wait(IdleTimeout)) throw new TimeoutException("the device's main thread did not answer");
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		void Crash(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Event("crash: " + e.GetType().FullName + ": " + e.Message);
			Log(e.ToString());
			Interlocked.CompareExchange(ref crash, ExceptionDispatchInfo.Capture(e), null);
		}

		// "wait": the clock jumps to each timer due within the time, runs it until idle, then to the end.
		void Wait(double seconds)
		{
			long target = Now + (long)(seconds * 1000);
			for (int i = 0; i < 10000; i++)
			{
				lock (gate)
				{
					Message m = Next(long.MaxValue);
					if (m == null || m.Due > target) break;
					long now = Now;
					if (m.Due > now) offset += m.Due - now;
					Monitor.PulseAll(gate);
				}
				if (!WaitIdle()) break;
			}
			lock (gate)
			{
				long now = Now;
				if (target > now) offset += target - now;
				Monitor.PulseAll(gate);
			}
		}

		internal void Event(string line)
		{
			lock (events) events.Add(line.Replace("\r", "").Replace("\n", "\\n"));
		}

		internal void Log(string text)
		{
			try { Logcat.WriteLine(text); } catch (ObjectDisposedException) { }
		}

		#endregion

		#region Activities, intents, notifications, GCM

		Activity Top { get { return activities.Count == 0 ? null : activities[activities.Count - 1]; } }

		internal void StartActivity(Intent intent)
		{
			// A tel: intent only records a "dialled" event here, where Android would hand it to
			// the phone app.
			if (intent.Data != null && intent.Data.Scheme == "tel")
			{
				Event("dialled: " + intent.Data.SchemeSpecificPart);
				return;
			}
			// Intents are not resolved against intent filters here. Any intent without a component
			// throws InvalidOperationException, while Android resolves an implicit intent and
			// throws ActivityNotFoundException only when no activity matches.
			if (intent.Component == null) throw new InvalidOperationException("No Activity found to handle " + intent);
			Intent copy = new Intent(intent);
			Post(() => Launch(copy)); // as on Android, the start happens after the current message
		}

		void Launch(Intent intent)
		{
			Activity top = Top;
			int at = activities.FindLastIndex(a => a.GetType() == intent.Component);
			bool clearTop = (intent.Flags & ActivityFlags.ClearTop) != 0, singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0;
			// ClearTop here always keeps the existing instance and gives it NewIntent. On Android,
			// without SingleTop and with the default launch mode, the target is finished and
			// created anew. The activities above it are dropped here with no callbacks, where
			// Android would destroy them.
			if (at >= 0 && (clearTop || singleTop && at == activities.Count - 1))
			{
				if (top.Resumed) top.Pause();
				activities.RemoveRange(at + 1, activities.Count - at - 1);
				activities[at].NewIntent(intent);
				activities[at].Resume();
				return;
			}
			// The covered activity is only paused, whereas Android would also stop it once it is
			// no longer visible.
			if (top != null && top.Resumed) top.Pause();
			Activity activity = (Activity)Activator.CreateInstance(intent.Component);
			activity.Intent = intent;
			activities.Add(activity);
			ended = false;
			activity.Create();
			if (!activity.IsFinishing && Top == activity) activity.Resume();
		}

		internal void Finish(Activity activity)
		{
			if (activity.IsFinishing) return;
			activity.IsFinishing = true;
			Post(() => {
				int i = activities.IndexOf(activity);
				if (i < 0) return;
				if (activity.Resumed) activity.Pause();
				// A finished activity is paused and removed, with no stop or destroy step as
				// Android has.
				activities.RemoveAt(i);
				if (activities.Count == 0) ended = true;
				else if (i == activities.Count && !Top.Resumed) Top.Resume();
			});
		}

		internal PendingIntent PendingActivity(int requestCode, Intent intent, PendingIntentFlags flags)
		{
			lock (pendingIntents)
			{
				// Of the flags, only UpdateCurrent is acted on, and it replaces the whole stored
				// intent, whereas Android replaces just its extras. Android also acts on flags
				// such as NoCreate, which gives null when no match exists, and CancelCurrent; both
				// are ignored here.
				PendingIntent p = pendingIntents.Find(x => x.RequestCode == requestCode && x.Intent.FilterEquals(intent));
				if (p == null) pendingIntents.Add(p = new PendingIntent(requestCode, new Intent(intent)));
				else if ((flags & PendingIntentFlags.UpdateCurrent) != 0) p.Intent = new Intent(intent);
				return p;
			}
		}

		internal void Notify(int id, Notification n)
		{
			lock (notifications) notifications[id] = n;
			Event("notification " + id + ": " + n.Title + " - " + n.Text);
		}

		// An intent for the app's GcmBroadcastReceiverBase<T> subclass.
		internal void Deliver(Intent intent)
		{
			Type type = AppAssembly == null ? null : AppAssembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && IsGcmReceiver(t));
			if (type == null) { Event("error: the app has no GcmBroadcastReceiverBase<T> receiver"); return; }
			((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(App, intent);
		}

		static bool IsGcmReceiver(Type t)
		{
			for (Type b = t.BaseType; b != null; b = b.BaseType)
				if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(GcmBroadcastReceiverBase<>)) return true;
			return false;
		}

		string GcmFile { get { return Path.Combine(DataDir, "gcm_registration_id"); } }

		internal string GcmRegistrationId
		{
			get { string id = File.Exists(GcmFile) ? File.ReadAllText(GcmFile).Trim() : ""; return id.Length == 0 ? null : id; }
		}

		internal void GcmRegister()
		{
			string id = GcmRegistrationId;
			// The registration id is made up locally and kept in the data folder, so no request
			// reaches the GCM service. The callback intent goes to the app's receiver in a later
			// message.
			if (id == null) File.WriteAllText(GcmFile, id = "APA91" + Guid.NewGuid().ToString("N"));
			Intent intent = new Intent(Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK);
			intent.PutExtra("registration_id", id);
			Post(() => Deliver(intent));
		}

		#endregion

		#region Commands

		static CommandError Error(string message) { return new CommandError(message); }

		void Execute(string verb, string rest)
		{
			try
			{
				string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				switch (verb)
				{
				case "tap":
					if (args.Length < 1 || args.Length > 2) throw Error("tap NAME [ROW]");
					if (args.Length == 1) Tap(Find(args[0]), args[0]);
					else TapRow(Find(args[0]), args[0], Number(args[1]));
					break;
				case "type":
					{
						int sp = rest.IndexOf(' ');
						string name = sp < 0 ? rest : rest.Substring(0, sp);
						EditText field = Find(name) as EditText;
						if (field == null) throw Error(name + " is not an edit field");
						field.Text = sp < 0 ? "" : rest.Substring(sp + 1);
						break;
					}
				case "pull":
					{
						SwipeRefreshLayout layout = Find(rest) as SwipeRefreshLayout;
						if (layout == null) throw Error(rest + " is not a SwipeRefreshLayout");
						layout.Refreshing = true;
						layout.OnRefresh();
						break;
					}
				case "back":
					if (Top == null) throw Error("no activity");
					Top.OnBackPressed();
					break;
				case "push":
					{
						Intent intent = new Intent(Constants.INTENT_FROM_GCM_MESSAGE);
						foreach (Match m in Regex.Matches(rest, "([^\\s=]+)=(\"([^\"]*)\"|\\S*)"))
							intent.PutExtra(m.Groups[1].Value, m.Groups[3].Success ? m.Groups[3].Value : m.Groups[2].Value);
						Deliver(intent);
						break;
					}
				case "notification":
					{
						int id = Number(rest);
						Notification n;
						lock (notifications)
						{
							if (!notifications.TryGetValue(id, out n)) throw Error("no notification " + id);
							if (n.AutoCancel) notifications.Remove(id);
						}
						if (n.ContentIntent != null) n.ContentIntent.Send();
						break;
					}
				case "wait": throw Error("wait SECONDS");
				default: throw Error("unknown command: " + verb);
				}
			}
			catch (CommandError e) { Event("error: " + e.Message); }
		}

		static int Number(string s)
		{
			int n;
			if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) throw Error("not a number: " + s);
			return n;
		}

		View Find(string name)
		{
			List<View> views = Walk(null);
			View v;
			if (name.StartsWith("#"))
			{
				int n;
				v = int.TryParse(name.Substring(1), out n) && n >= 1 && n <= numbered.Count ? numbered[n - 1] : null;
				if (v == null || !views.Contains(v)) throw Error(name + " is not on the screen");
				return v;
			}
			v = views.FirstOrDefault(x => IdName(x) == name);
			if (v == null) throw Error("no view " + name + " on the screen");
			return v;
		}

		// A tap reaches the view, or its nearest clickable ancestor, as a touch does.
		static void Tap(View v, string name)
		{
			View target = v;
			while (target != null && !target.Clickable) target = target.Parent as View;
			if (target == null) throw Error(name + " is not clickable");
			target.PerformClick();
		}

		static void TapRow(View v, string name, int row)
		{
			IList<View> rows = v is ListView ? ((ListView)v).Rows() : v is RecyclerView ? ((RecyclerView)v).Rows() : null;
			if (rows == null) throw Error(name + " is not a list");
			if (row < 0 || row >= rows.Count) throw Error(name + " has no row " + row);
			ListView list = v as ListView;
			if (list == null) { Tap(rows[row], name + " " + row); return; }
			if (!list.Adapter.IsEnabled(row)) throw Error("row " + row + " of " + name + " is disabled");
			list.OnItemClick(rows[row], row, list.Adapter.GetItemId(row));
		}

		#endregion

		#region Print

		string Print()
		{
			return OnMain(() => {
				StringBuilder sb = new StringBuilder();
				Activity top = Top;
				sb.Append(top != null ? top.GetType().Name : ended ? "(app ended)" : "(no activity)").Append('\n');
				List<View> views = new List<View>();
				try { Walk(sb, views); }
				catch (Exception e) { Crash(e); }
				numbered = views;
				lock (events)
				{
					foreach (string e in events) sb.Append(e).Append('\n');
					events.Clear();
				}
				return sb.ToString();
			});
		}

		List<View> Walk(StringBuilder sb, List<View> views = null)
		{
			views = views ?? new List<View>();
			if (Top != null)
				foreach (View v in Top.Content.Children.ToList()) Walk(v, 0, false, sb, views);
			return views;
		}

		void Walk(View v, int depth, bool row, StringBuilder sb, List<View> views)
		{
			if (v == null || v.Visibility != ViewStates.Visible) return;
			views.Add(v);
			if (sb != null)
			{
				sb.Append(' ', depth * 2).Append(row ? "[ROW] #" : "#").Append(views.Count).Append(' ').Append(v.GetType().Name);
				string id = IdName(v);
				if (id != null) sb.Append(' ').Append(id);
				sb.Append(Describe(v)).Append('\n');
			}
			if (v is ViewGroup)
				foreach (View c in ((ViewGroup)v).Children.ToList()) Walk(c, depth + 1, false, sb, views);
			IList<View> rows = v is ListView ? ((ListView)v).Rows() : v is RecyclerView ? ((RecyclerView)v).Rows() : null;
			if (rows != null)
				foreach (View r in rows) Walk(r, depth + 1, true, sb, views);
		}

		string IdName(View v)
		{
			if (v.Id == View.NoId || v.Id == 0) return null;
			return Res.Name("id", v.Id) ?? v.Id.ToString(CultureInfo.InvariantCulture);
		}

		string Describe(View v)
		{
			StringBuilder s = new StringBuilder();
			if (v is CheckBox) s.Append(((CheckBox)v).Checked ? " [x]" : " [ ]");
			if (v is TextView)
			{
				TextView tv = (TextView)v;
				if (tv.Text.Length == 0 && !string.IsNullOrEmpty(tv.Hint)) s.Append(" hint=\"").Append(OneLine(tv.Hint)).Append('"');
				else s.Append(" \"").Append(OneLine(tv.Text)).Append('"');
			}
			else if (v is ImageView)
			{
				ImageView iv = (ImageView)v;
				if (iv.ImageUrl != null) s.Append(' ').Append(iv.ImageUrl);
				else if (iv.ImageResource != 0) s.Append(" @drawable/").Append(Res.Name("drawable", iv.ImageResource) ?? iv.ImageResource.ToString("x"));
			}
			else if (v is WebView)
			{
				string html = ((WebView)v).Data ?? "";
				s.Append(" \"").Append(Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), "\\s+", " ").Trim()).Append('"');
			}
			return s.ToString();
		}

		static string OneLine(string s) { return s.Replace("\r", "").Replace("\n", "\\n"); }

		#endregion
	}

	// The app's resources: the constants of its Resource class (found by reflection) and the files
	// under Resources/ and Properties/AndroidManifest.xml copied beside the build.
	internal sealed class ResourceTable
	{
		const string AndroidNs = "http://schemas.android.com/apk/res/android";
		readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();
		readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
		readonly Dictionary<string, string> strings = new Dictionary<string, string>(), colors = new Dictionary<string, string>();
		readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		Assembly app;
		string dir = "";
		public string PackageName = "", VersionName = "";

		public void Load(Assembly app)
		{
			this.app = app;
			Type r = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
			if (r != null)
				foreach (Type kind in r.GetNestedTypes())
					foreach (FieldInfo f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
					{
						string k = kind.Name.ToLowerInvariant();
						int v = (int)f.GetRawConstantValue();
						if (!names.ContainsKey(k)) { names[k] = new Dictionary<int, string>(); ids[k] = new Dictionary<string, int>(); }
						names[k][v] = f.Name;
						ids[k][f.Name] = v;
					}
			string baseDir = AppContext.BaseDirectory;
			if (!Directory.Exists(Path.Combine(baseDir, "Resources")) && !string.IsNullOrEmpty(app.Location))
				baseDir = Path.GetDirectoryName(app.Location);
			dir = Path.Combine(baseDir, "Resources");
			string values = Path.Combine(dir, "values");
			// Only Resources/values is read, so folders with configuration qualifiers are never
			// chosen, as Android would choose them for the device's locale or screen.
			if (Directory.Exists(values))
				foreach (string file in Directory.GetFiles(values, "*.xml"))
					foreach (XElement e in XDocument.Load(file).Root.Elements())
					{
						string name = (string)e.Attribute("name");
						if (e.Name.LocalName == "string") strings[name] = Unescape(Regex.Replace(e.Value, "\\s+", " ").Trim());
						else if (e.Name.LocalName == "color") colors[name] = e.Value.Trim();
					}
			string manifest = Path.Combine(baseDir, "Properties", "AndroidManifest.xml");
			if (File.Exists(manifest))
			{
				XElement m = XDocument.Load(manifest).Root;
				PackageName = (string)m.Attribute("package") ?? "";
				VersionName = (string)m.Attribute(XName.Get("versionName", AndroidNs)) ?? "";
			}
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
			}
			return sb.ToString();
		}

		public string Name(string kind, int id)
		{
			string name = null;
			Dictionary<int, string> map;
			if (names.TryGetValue(kind, out map)) map.TryGetValue(id, out name);
			return name;
		}

		public int Id(string kind, string name)
		{
			int id;
			Dictionary<string, int> map;
			if (ids.TryGetValue(kind, out map) && map.TryGetValue(name.Replace('.', '_'), out id)) return id;
			throw new Android.Content.Res.Resources.NotFoundException("no Resource." + kind + " constant for @" + kind + "/" + name);
		}

		string Value(Dictionary<string, string> table, string kind, int id)
		{
			string name = Name(kind, id), value = null;
			if (name == null || !table.TryGetValue(name, out value))
				throw new Android.Content.Res.Resources.NotFoundException(kind + " resource ID #0x" + id.ToString("x") + (name == null ? "" : " (" + name + ")"));
			return value;
		}

		public string GetString(int id) { return Value(strings, "string", id); }
		public Color GetColor(int id) { return Color.ParseColor(Value(colors, "color", id)); }

		// "@string/NAME" → the string; anything else as written.
		public string Resolve(string value)
		{
			return value != null && value.StartsWith("@string/") ? GetString(Id("string", value.Substring(8))) : value;
		}

		public XElement Layout(int id)
		{
			string name = Name("layout", id);
			if (name == null) throw new Android.Content.Res.Resources.NotFoundException("layout resource ID #0x" + id.ToString("x"));
			return XDocument.Load(Path.Combine(dir, "layout", name + ".axml")).Root;
		}

		public static string Attr(XElement e, string name)
		{
			return (string)e.Attribute(XName.Get(name, AndroidNs));
		}

		// A layout tag: a short name of Android.Widget, or a full type name of the stub or the app.
		public Type ViewType(string tag)
		{
			Type t;
			if (viewTypes.TryGetValue(tag, out t)) return t;
			Assembly stub = typeof(View).Assembly;
			// A tag without a dot is looked up only in Android.Widget, so tags such as View or
			// WebView fail here. Android's inflater also tries the android.view and android.webkit
			// packages.
			if (tag.Contains('.'))
				t = stub.GetTypes().Concat(app == null ? new Type[0] : app.GetTypes())
					.FirstOrDefault(x => string.Equals(x.FullName, tag, StringComparison.OrdinalIgnoreCase));
			else
				t = stub.GetType("Android.Widget." + tag);
			if (t == null || !typeof(View).IsAssignableFrom(t)) throw new InvalidOperationException("Error inflating class " + tag);
			return viewTypes[tag] = t;
		}
	}
}
