// Stand-in for an Android device running the app: its UI thread (one thread with a message
// queue and a synchronization context), the installed app (application, resources, launcher
// activity), the activity stack and open dialogs, the system services, and what a person does:
// look at the screen, tap, type, pick, drag or swipe a list row, press a dialog button, go back,
// move the GPS.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;

namespace Android
{
	public static class Device
	{
		static readonly object _lock = new object();
		static readonly Queue<Action> _queue = new Queue<Action>();
		static readonly List<Exception> _crashes = new List<Exception>();
		static readonly HashSet<string> _granted = new HashSet<string>();
		static readonly InputMethodManager _inputMethods = new InputMethodManager();
		static readonly LocationManager _locations = new LocationManager();
		static readonly Looper _mainLooper;
		static bool _busy;
		static int _requests;

		internal static readonly List<Activity> Stack = new List<Activity>();
		internal static readonly List<Dialog> Dialogs = new List<Dialog>();
		internal static View Focus;
		internal static View Keyboard;

		public static Application Application { get; private set; }

		public static Resources Resources { get; private set; }

		/// <summary>The device's location setting (on unless turned off).</summary>
		public static bool LocationEnabled { get; set; } = true;

		/// <summary>Raised by SetGps with a new fix (latitude, longitude); the location service listens.</summary>
		public static event Action<double, double> GpsChanged;

		#region UI thread

		/// <summary>The device is on from the first use: its UI thread runs the queue.</summary>
		static Device()
		{
			_mainLooper = new Looper();
			_mainLooper.Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			_mainLooper.Thread.Start();
			DiagnosticListener.AllListeners.Subscribe(new HttpObserver());
		}

		internal static Looper MainLooper
		{
			get { return _mainLooper; }
		}

		public static bool IsUiThread
		{
			get { return Thread.CurrentThread == MainLooper.Thread; }
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiContext());
			while (true)
			{
				Action action;
				lock (_lock)
				{
					while (_queue.Count == 0)
						Monitor.Wait(_lock);
					action = _queue.Dequeue();
					_busy = true;
				}
				try
				{
					action();
				}
				catch (Exception e)
				{
					// An uncaught exception on the main thread: Android would stop the app.
					Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
					lock (_lock)
						_crashes.Add(e);
				}
				finally
				{
					lock (_lock)
						_busy = false;
				}
			}
		}

		/// <summary>Queues the action on the UI thread.</summary>
		public static void Post(Action action)
		{
			lock (_lock)
			{
				_queue.Enqueue(action);
				Monitor.PulseAll(_lock);
			}
		}

		/// <summary>Runs the action at once on the UI thread, otherwise queues it there.</summary>
		public static void RunOnUiThread(Action action)
		{
			if (IsUiThread)
				action();
			else
				Post(action);
		}

		/// <summary>Runs the function on the UI thread and waits for its result (or exception).</summary>
		public static T Invoke<T>(Func<T> function)
		{
			if (IsUiThread)
				return function();
			var result = default(T);
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() => {
					try
					{
						result = function();
					}
					catch (Exception e)
					{
						error = ExceptionDispatchInfo.Capture(e);
					}
					finally
					{
						done.Set();
					}
				});
				if (!done.Wait(TimeSpan.FromSeconds(60)))
					throw new TimeoutException("The UI thread did not answer within a minute");
			}
			error?.Throw();
			return result;
		}

		public static void Invoke(Action action)
		{
			Invoke<object>(() => {
				action();
				return null;
			});
		}

		/// <summary>
		/// Waits until the app has settled for a moment: the UI queue empty, no HTTP request open,
		/// nothing queued on the thread pool and the process using under a tenth of a core.
		/// Returns false on timeout; throws when the app crashed on the UI thread meanwhile.
		/// </summary>
		public static bool WaitIdle(int timeoutMs = 10000)
		{
			var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			var cpu = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
			var at = DateTime.UtcNow;
			DateTime? quietSince = null;
			while (DateTime.UtcNow < deadline)
			{
				Thread.Sleep(50);
				var nowCpu = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
				var now = DateTime.UtcNow;
				bool quiet;
				lock (_lock)
					quiet = _queue.Count == 0 && !_busy && _requests == 0 && ThreadPool.PendingWorkItemCount == 0
						&& (nowCpu - cpu).TotalMilliseconds < (now - at).TotalMilliseconds / 10;
				cpu = nowCpu;
				at = now;
				if (!quiet)
					quietSince = null;
				else if (quietSince == null)
					quietSince = now;
				else if (now - quietSince.Value >= TimeSpan.FromMilliseconds(200))
				{
					ThrowCrash();
					return true;
				}
			}
			ThrowCrash();
			return false;
		}

		/// <summary>
		/// Checks the condition on the UI thread until it holds (an exception counts as not yet, e.g.
		/// a view that is not shown yet); on timeout the message has the screen.
		/// </summary>
		public static void WaitFor(Func<bool> condition, int timeoutMs = 15000)
		{
			var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			while (true)
			{
				ThrowCrash();
				Exception last = null;
				try
				{
					if (Invoke(condition))
						return;
				}
				catch (Exception e)
				{
					last = e;
				}
				if (DateTime.UtcNow > deadline)
					throw new TimeoutException("The screen did not get there in " + timeoutMs + " ms" + (last == null ? "" : " (" + last.Message.Split('\n')[0] + ")") + ":\n" + Screen());
				Thread.Sleep(20);
			}
		}

		static void ThrowCrash()
		{
			Exception crash;
			lock (_lock)
			{
				crash = _crashes.FirstOrDefault();
				_crashes.Clear();
			}
			if (crash != null)
				throw new InvalidOperationException("The app crashed on the UI thread: " + crash.Message, crash);
		}

		class UiContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
				Device.Post(() => d(state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				Invoke(() => d(state));
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}
		}

		/// <summary>Counts the HTTP requests in flight, so that WaitIdle waits for their answers.</summary>
		class HttpObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
		{
			public void OnNext(DiagnosticListener listener)
			{
				if (listener.Name == "HttpHandlerDiagnosticListener")
					listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
			}

			public void OnNext(KeyValuePair<string, object> e)
			{
				lock (_lock)
					_requests += e.Key == "System.Net.Http.Request" ? 1 : -1;
			}

			public void OnCompleted()
			{
			}

			public void OnError(Exception error)
			{
			}
		}

		#endregion

		#region The app and its activities

		/// <summary>
		/// Starts the app the way the launcher does: the first time the application class (the one
		/// with [Application], if any) is created with its resources; then any open activities are
		/// closed and the [Activity(MainLauncher = true)] activity starts.
		/// </summary>
		public static void Launch(Assembly app)
		{
			Invoke(() => {
				if (Application == null)
				{
					Resources = new Resources(app);
					var type = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
					Application = type == null ? new Application() : (Application)Activator.CreateInstance(type);
					Application.OnCreate();
				}
				foreach (var activity in Stack.ToList())
					activity.Finish();
				var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				StartActivity(new Intent(Application, launcher), null, -1);
			});
		}

		/// <summary>The activity stack, bottom first (read on the UI thread).</summary>
		public static IList<Activity> Activities
		{
			get { return Invoke(() => Stack.ToList()); }
		}

		public static Activity CurrentActivity
		{
			get { return Invoke(() => Stack.LastOrDefault()); }
		}

		/// <summary>Starts an activity on the UI thread's next turn; the one below pauses and stops.</summary>
		internal static void StartActivity(Intent intent, Activity caller, int requestCode)
		{
			Post(() => {
				if (intent.Component == null)
				{
					// No app on this device handles implicit intents (camera, dialler...), except the
					// camera's video recorder.
					if (caller != null && requestCode >= 0)
					{
						if (intent.Action == Provider.MediaStore.ActionVideoCapture)
							caller.PerformResult(requestCode, Result.Ok, RecordVideo());
						else
							caller.PerformResult(requestCode, Result.Canceled, null);
					}
					return;
				}
				var activity = (Activity)Activator.CreateInstance(intent.Component);
				activity.Intent = intent;
				var previous = Stack.LastOrDefault();
				previous?.PerformPause();
				Stack.Add(activity);
				activity.PerformCreate();
				if (previous != null)
				{
					previous.PerformStop();
					if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
						previous.Finish();
				}
			});
		}

		/// <summary>
		/// The camera's video recorder: the device has no codecs, so the clip is a bare MP4 header
		/// (an "ftyp" box), written to Movies in the device's storage folder; the result's data is
		/// its file URI.
		/// </summary>
		static Intent RecordVideo()
		{
			var storage = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.DoNotVerify);
			var folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(storage, "Movies")).FullName;
			var path = System.IO.Path.Combine(folder, "VID_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".mp4");
			System.IO.File.WriteAllBytes(path, new byte[] { 0, 0, 0, 16, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0 });
			return new Intent(Provider.MediaStore.ActionVideoCapture) { Data = Net.Uri.Parse("file://" + path) };
		}

		internal static void Destroy(Activity activity)
		{
			if (!Stack.Contains(activity))
				return;
			var wasTop = Stack.Last() == activity;
			if (wasTop)
				activity.PerformPause();
			Stack.Remove(activity);
			if (wasTop && Stack.Count > 0)
				Stack.Last().PerformRestart();
			if (wasTop)
				activity.PerformStop();
			Dialogs.RemoveAll(d => d.Context == activity);
			activity.PerformDestroy();
		}

		internal static object GetSystemService(string name)
		{
			if (name == Context.InputMethodService)
				return _inputMethods;
			if (name == Context.LocationService)
				return _locations;
			return null;
		}

		internal static bool IsGranted(string permission)
		{
			lock (_granted)
				return _granted.Contains(permission);
		}

		/// <summary>Asks the person (ALLOW / DENY) for the permissions not yet granted.</summary>
		internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			Post(() => {
				Action answer = () => activity.OnRequestPermissionsResult(requestCode, permissions,
					permissions.Select(p => IsGranted(p) ? Content.PM.Permission.Granted : Content.PM.Permission.Denied).ToArray());
				var missing = permissions.Where(p => !IsGranted(p)).ToList();
				if (missing.Count == 0)
				{
					answer();
					return;
				}
				new AlertDialog.Builder(activity)
					.SetTitle("Permission")
					.SetMessage("Allow the app to use " + string.Join(", ", missing.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?")
					.SetPositiveButton("ALLOW", (s, e) => {
						lock (_granted)
							_granted.UnionWith(missing);
						answer();
					})
					.SetNegativeButton("DENY", (s, e) => answer())
					.SetCancelable(false)
					.Create()
					.Show();
			});
		}

		#endregion

		#region What a person does

		/// <summary>Taps the shown view with this id name (or, failing that, this text).</summary>
		public static void Tap(string id)
		{
			Invoke(() => Find(id).Tap());
		}

		/// <summary>
		/// Replaces the text of a field (or the query of a search view) with this text; sets a date
		/// picker to this date (yyyy-MM-dd).
		/// </summary>
		public static void Type(string id, string text)
		{
			Invoke(() => {
				var view = Find(id);
				view.RequestFocus();
				var search = view as SearchView;
				var field = view as EditText;
				var picker = view as DatePicker;
				if (search != null)
					search.SetQuery(text, false);
				else if (field != null)
					field.Text = text;
				else if (picker != null)
				{
					var date = DateTime.ParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
					picker.UpdateDate(date.Year, date.Month - 1, date.Day);
				}
				else
					throw new InvalidOperationException(id + " is a " + view.GetType().Name + ", not a text field");
			});
		}

		/// <summary>Picks the row (0 first) of the shown list with this id name.</summary>
		public static void Pick(string listId, int row)
		{
			Invoke(() => {
				var list = Find(listId);
				var rows = (list as ViewGroup)?.Children.Count ?? 0;
				if (!(list is AdapterView) && !(list is RecyclerView))
					throw new InvalidOperationException(listId + " is a " + list.GetType().Name + ", not a list");
				if (row < 0 || row >= rows)
					throw new InvalidOperationException(listId + " has " + rows + " rows, no row " + row + "\n" + Screen());
				var adapterView = list as AdapterView;
				if (adapterView != null)
					adapterView.PerformItemClick(adapterView.GetChildAt(row), row, row);
				else
					((RecyclerView)list).GetChildAt(row).Tap();
			});
		}

		/// <summary>Drags a row (0 first) of the shown recycler view onto the next row up or down.</summary>
		public static void Drag(string listId, int row, int to)
		{
			Invoke(() => {
				var list = (RecyclerView)Find(listId);
				list.TouchHelper.TouchCallback.OnMove(list, list.Holder(row), list.Holder(to));
			});
		}

		/// <summary>Swipes a row (0 first) of the shown recycler view away to the end.</summary>
		public static void Swipe(string listId, int row)
		{
			Invoke(() => {
				var list = (RecyclerView)Find(listId);
				list.TouchHelper.TouchCallback.OnSwiped(list.Holder(row), Android.Support.V7.Widget.Helper.ItemTouchHelper.End);
			});
		}

		/// <summary>Presses a button of the top dialog by its text, or "positive"/"negative"/"neutral".</summary>
		public static void PressDialogButton(string textOrWhich)
		{
			Invoke(() => {
				var dialog = TopDialog();
				if (dialog == null)
					throw new InvalidOperationException("No dialog is open\n" + Screen());
				var alert = dialog as AlertDialog;
				var button = alert?.Buttons.FirstOrDefault(b => string.Equals(b.Text, textOrWhich, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(((DialogButtonType)b.Which).ToString(), textOrWhich, StringComparison.OrdinalIgnoreCase));
				if (button != null)
					button.Press();
				else
					Find(textOrWhich).Tap();
			});
		}

		/// <summary>The back key: cancels the top dialog, otherwise goes to the activity.</summary>
		public static void Back()
		{
			Invoke(() => {
				var dialog = TopDialog();
				if (dialog != null)
					dialog.Cancel();
				else
					Stack.LastOrDefault()?.OnBackPressed();
			});
		}

		/// <summary>The device's GPS gets a new fix.</summary>
		public static void SetGps(double latitude, double longitude)
		{
			GpsChanged?.Invoke(latitude, longitude);
		}

		/// <summary>
		/// The shown view with this id name in the top dialog, or else the current activity (a dialog
		/// takes all touches); failing an id, the shown view with this text or of this class (e.g.
		/// DatePicker). "id#n" names the n-th of them (1 first) in screen order.
		/// </summary>
		static View Find(string id)
		{
			var dialog = TopDialog();
			var top = Stack.LastOrDefault();
			var root = dialog != null ? dialog.Content : top?.ContentView;
			if (root == null)
				throw new InvalidOperationException("No activity is showing");
			var nth = 1;
			var hash = id.LastIndexOf('#');
			var name = hash > 0 && int.TryParse(id.Substring(hash + 1), out nth) ? id.Substring(0, hash) : id;
			if (name == id)
				nth = 1;
			var number = Resources.GetIdentifier(name, "id", null);
			var shown = root.Descendants().Where(v => ShownWithin(v, root)).ToList();
			var matches = shown.Where(v => number != 0 && v.Id == number).ToList();
			if (matches.Count == 0)
				matches = shown.Where(v => (v is TextView && string.Equals(((TextView)v).Text, name, StringComparison.OrdinalIgnoreCase)) || v.GetType().Name == name).ToList();
			var view = matches.ElementAtOrDefault(nth - 1);
			if (view == null)
				throw new InvalidOperationException("Nothing called '" + id + "' is shown on the screen\n" + Screen());
			if (!view.Enabled)
				throw new InvalidOperationException(id + " is disabled");
			return view;
		}

		#endregion

		#region The screen

		/// <summary>The text a field, label, button or toolbar shows (null when it has none).</summary>
		public static string Text(string id)
		{
			return Invoke(() => {
				var view = Find(id);
				var toolbar = view as Toolbar;
				return toolbar != null ? toolbar.Title : (view as TextView)?.Text ?? (view as SearchView)?.Query;
			});
		}

		/// <summary>The rows of a shown list, each as the texts of its shown text views joined by " | ".</summary>
		public static IList<string> Rows(string listId)
		{
			return Invoke(() => {
				var list = Find(listId);
				if (!(list is AdapterView) && !(list is RecyclerView))
					throw new InvalidOperationException(listId + " is a " + list.GetType().Name + ", not a list");
				return ((ViewGroup)list).Children
					.Select(row => string.Join(" | ", row.Descendants().Where(v => ShownWithin(v, row)).OfType<TextView>().Select(v => v.Text).Where(t => t.Length > 0)))
					.ToList();
			});
		}

		/// <summary>The open dialogs of the current activity, top last.</summary>
		public static IList<Dialog> OpenDialogs
		{
			get { return Invoke(() => ShownDialogs().ToList()); }
		}

		/// <summary>
		/// The screen as text: the activity's class, each shown view that has an id or shows
		/// something (indented by nesting), list rows, and the open dialogs with their buttons.
		/// </summary>
		public static string Screen()
		{
			return Invoke(() => {
				var text = new StringBuilder();
				var top = Stack.LastOrDefault();
				if (top == null)
					return "(home screen: no activity of the app is showing)\n";
				text.Append(top.GetType().Name).AppendLine(Keyboard != null ? " (keyboard open)" : "");
				Dump(top.ContentView, top.ContentView, text, 1);
				foreach (var dialog in ShownDialogs())
				{
					text.Append("dialog ").Append(dialog.GetType().Name);
					text.AppendLine(dialog.Title == null ? "" : " \"" + dialog.Title + "\"");
					foreach (var line in dialog.ScreenLines())
						text.Append("  ").AppendLine(line);
					Dump(dialog.Content, dialog.Content, text, 1);
				}
				return text.ToString();
			});
		}

		static IEnumerable<Dialog> ShownDialogs()
		{
			var top = Stack.LastOrDefault();
			return Dialogs.Where(d => d.Context == top || !(d.Context is Activity));
		}

		static Dialog TopDialog()
		{
			return ShownDialogs().LastOrDefault();
		}

		static bool ShownWithin(View view, View root)
		{
			for (var v = view; v != null; v = v.Parent)
			{
				if (v.Visibility != ViewStates.Visible || (v.Parent != null && !v.Parent.ShowsChild(v)))
					return false;
				if (v == root)
					return true;
			}
			return false;
		}

		static IList<string> Rows(View list)
		{
			if (!(list is AdapterView) && !(list is RecyclerView))
				return null;
			return ((ViewGroup)list).Children
				.Select(row => string.Join(" | ", row.Descendants().Where(v => ShownWithin(v, row)).Select(v => v.ScreenText()).Where(t => t != null)))
				.ToList();
		}

		static void Dump(View view, View root, StringBuilder text, int depth)
		{
			if (view != root && !ShownWithin(view, view.Parent))
				return;
			var name = view.Id == 0 ? null : Resources.Name(view.Id) ?? view.Id.ToString();
			var shows = view.ScreenText();
			var rows = Rows(view);
			if (name != null || shows != null || rows != null)
			{
				text.Append(' ', depth * 2).Append(name ?? "-").Append(' ').Append(view.GetType().Name);
				if (shows != null)
					text.Append(' ').Append(shows);
				if (!view.Enabled)
					text.Append(" (disabled)");
				if (rows != null)
					text.Append(": ").Append(rows.Count).Append(rows.Count == 1 ? " row" : " rows");
				text.AppendLine();
				depth++;
			}
			if (rows != null)
			{
				for (var i = 0; i < rows.Count; i++)
					text.Append(' ', depth * 2).Append('[').Append(i).Append("] ").AppendLine(rows[i]);
				return;
			}
			var group = view as ViewGroup;
			if (group != null)
				foreach (var child in group.Children)
					Dump(child, root, text, depth);
		}

		#endregion
	}
}
