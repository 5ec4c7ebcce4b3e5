// Stand-in for Android.App: the application and its activities (lifecycle driven by the device:
// create, start, resume, pause, stop, destroy, results), the manifest attributes, and dialogs
// (plain, alert with buttons, progress, date picker) that the device shows as open dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Name { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public bool MainLauncher { get; set; }

		/// <summary>The activity is finished as soon as another one starts on top of it.</summary>
		public bool NoHistory { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
	}

	/// <summary>The app's process-wide context; the device creates it once, before any activity.</summary>
	public class Application : Context
	{
		public static Context Context
		{
			get { return Android.Device.Application; }
		}

		public virtual void OnCreate()
		{
		}
	}

	public class Activity : Context, IBinder
	{
		readonly FrameLayout _content;

		public Activity()
		{
			_content = new FrameLayout(this);
		}

		public Intent Intent { get; set; }

		public bool IsFinishing { get; private set; }

		public bool IsDestroyed { get; private set; }

		public Application Application
		{
			get { return Android.Device.Application; }
		}

		public LayoutInflater LayoutInflater
		{
			get { return LayoutInflater.From(this); }
		}

		/// <summary>The root of the activity's views (the window's content frame).</summary>
		public ViewGroup ContentView
		{
			get { return _content; }
		}

		public View CurrentFocus
		{
			get
			{
				var focus = Android.Device.Focus;
				return focus != null && focus.RootView == _content ? focus : null;
			}
		}

		public virtual void SetContentView(int layoutResID)
		{
			_content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, _content, true);
		}

		public virtual void SetContentView(View view)
		{
			_content.RemoveAllViews();
			_content.AddView(view);
		}

		public View FindViewById(int id)
		{
			return _content.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		/// <summary>Runs at once on the UI thread, otherwise queues the action there.</summary>
		public void RunOnUiThread(Action action)
		{
			Android.Device.RunOnUiThread(action);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			Android.Device.StartActivity(intent, this, requestCode);
		}

		/// <summary>The activity goes away on the UI thread's next turn.</summary>
		public void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			Android.Device.Post(() => Android.Device.Destroy(this));
		}

		/// <summary>No content provider answers on the stand-in device.</summary>
		public ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			throw new NotSupportedException("No content provider on this device answers " + uri);
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
		{
		}

		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		/// <summary>
		/// PerformCreate always hands OnCreate a null bundle, so no saved instance state is ever
		/// restored, unlike Android, which passes the saved state when it recreates an activity.
		/// </summary>
		internal void PerformCreate()
		{
			OnCreate(null);
			OnStart();
			OnResume();
		}

		internal void PerformRestart()
		{
			OnRestart();
			OnStart();
			OnResume();
		}

		internal void PerformPause()
		{
			OnPause();
		}

		internal void PerformStop()
		{
			OnStop();
		}

		internal virtual void PerformDestroy()
		{
			IsFinishing = true;
			OnDestroy();
			IsDestroyed = true;
		}

		internal void PerformResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}
	}

	public class Dialog
	{
		internal readonly FrameLayout Content;

		public Dialog(Context context)
		{
			Context = context;
			Content = new FrameLayout(context);
		}

		/// <summary>
		/// This stub ignores the theme resource id, while Android applies that theme to the
		/// dialog's window.
		/// </summary>
		public Dialog(Context context, int themeResId) : this(context)
		{
		}

		public Context Context { get; private set; }

		public string Title { get; private set; }

		public bool Cancelable { get; set; } = true;

		public bool IsShowing
		{
			get { return Android.Device.Dialogs.Contains(this); }
		}

		public void SetTitle(string title)
		{
			Title = title;
		}

		public void SetTitle(int titleId)
		{
			Title = Context.GetString(titleId);
		}

		public void SetContentView(int layoutResID)
		{
			Content.RemoveAllViews();
			LayoutInflater.From(Context).Inflate(layoutResID, Content, true);
		}

		public View FindViewById(int id)
		{
			return Content.FindViewById(id);
		}

		public void Show()
		{
			if (!IsShowing)
				Android.Device.Dialogs.Add(this);
		}

		public void Hide()
		{
			Android.Device.Dialogs.Remove(this);
		}

		public void Dismiss()
		{
			Android.Device.Dialogs.Remove(this);
		}

		/// <summary>Back or a touch outside: dismisses a cancelable dialog.</summary>
		public void Cancel()
		{
			// In this stub Cancel does nothing on a dialog that is not cancelable. Android's
			// Dialog.cancel dismisses it either way, because the cancelable flag only governs the
			// back key and touches outside.
			if (Cancelable)
				Dismiss();
		}

		internal virtual IEnumerable<string> ScreenLines()
		{
			return Enumerable.Empty<string>();
		}
	}

	public class AlertDialog : Dialog
	{
		internal readonly List<DialogButton> Buttons = new List<DialogButton>();

		public AlertDialog(Context context) : base(context)
		{
		}

		public string Message { get; private set; }

		public int IconId { get; private set; }

		public void SetMessage(string message)
		{
			Message = message;
		}

		public void SetIcon(int iconId)
		{
			IconId = iconId;
		}

		/// <summary>A button calls its listener, then dismisses the dialog.</summary>
		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			Buttons.RemoveAll(b => b.Which == whichButton);
			Buttons.Add(new DialogButton(this, whichButton, text, handler));
		}

		internal override IEnumerable<string> ScreenLines()
		{
			if (!string.IsNullOrEmpty(Message))
				yield return "\"" + Message + "\"";
			if (Buttons.Count > 0)
				yield return string.Join(" ", Buttons.OrderBy(b => b.Which).Select(b => "[" + b.Text + "]"));
		}

		internal class DialogButton
		{
			readonly AlertDialog _dialog;
			readonly EventHandler<DialogClickEventArgs> _handler;

			public DialogButton(AlertDialog dialog, int which, string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog = dialog;
				Which = which;
				Text = text;
				_handler = handler;
			}

			public int Which { get; private set; }

			public string Text { get; private set; }

			public void Press()
			{
				_handler?.Invoke(_dialog, new DialogClickEventArgs(Which));
				_dialog.Dismiss();
			}
		}

		public class Builder
		{
			readonly AlertDialog _dialog;

			public Builder(Context context)
			{
				_dialog = new AlertDialog(context);
			}

			public Builder SetTitle(string title)
			{
				_dialog.SetTitle(title);
				return this;
			}

			public Builder SetMessage(string message)
			{
				_dialog.SetMessage(message);
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				_dialog.Cancelable = cancelable;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.SetButton((int)DialogButtonType.Positive, text, handler);
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.SetButton((int)DialogButtonType.Negative, text, handler);
				return this;
			}

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.SetButton((int)DialogButtonType.Neutral, text, handler);
				return this;
			}

			public AlertDialog Create()
			{
				// This stub's Create returns the same dialog on every call, while Android's
				// Builder.create makes a new AlertDialog each time.
				return _dialog;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context)
		{
		}
	}

	/// <summary>A date picker with OK and CANCEL; OK reports the picked date to the listener.</summary>
	public class DatePickerDialog : AlertDialog
	{
		public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
		{
			DatePicker = new DatePicker(context);
			DatePicker.UpdateDate(year, month, dayOfMonth);
			Content.AddView(DatePicker);
			SetButton((int)DialogButtonType.Positive, "OK", (sender, e) => listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
			SetButton((int)DialogButtonType.Negative, "CANCEL", null);
		}

		public DatePicker DatePicker { get; private set; }

		public interface IOnDateSetListener
		{
			void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
		}
	}
}
