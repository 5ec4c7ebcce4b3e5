// Stand-in for Android.Widget: text views and fields (with text watchers), buttons, check boxes,
// images, layouts, list views with adapters, the search view, the video view, the date picker.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();
		string _text = "";

		public TextView(Context context) : base(context)
		{
		}

		/// <summary>Setting a different text tells the text watchers and TextChanged.</summary>
		public string Text
		{
			get { return _text; }
			set
			{
				value = value ?? "";
				if (value == _text)
					return;
				var old = _text;
				foreach (var watcher in _watchers.ToList())
					watcher.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, value.Length);
				_text = value;
				foreach (var watcher in _watchers.ToList())
					watcher.OnTextChanged(new Java.Lang.String(value), 0, old.Length, value.Length);
				foreach (var watcher in _watchers.ToList())
					watcher.AfterTextChanged(new SpannableStringBuilder(value));
				TextChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public string Hint { get; set; }

		public event EventHandler TextChanged;

		public void AddTextChangedListener(ITextWatcher watcher)
		{
			_watchers.Add(watcher);
		}

		internal override string ScreenText()
		{
			return _text.Length == 0 ? null : "\"" + _text + "\"";
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
			Focusable = true;
		}

		public int SelectionStart { get; private set; }

		public void SetSelection(int index)
		{
			if (index < 0 || index > Text.Length)
				throw new IndexOutOfRangeException("setSelection " + index + " out of bounds for length " + Text.Length);
			SelectionStart = index;
		}

		internal override string ScreenText()
		{
			string inputType;
			var password = Attributes.TryGetValue("inputType", out inputType) && inputType.Contains("Password");
			if (Text.Length == 0)
				return "[" + (Hint ?? "") + "]";
			return "[" + (password ? new string('*', Text.Length) : Text) + "]";
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}

		internal override string ScreenText()
		{
			return "(" + Text + ")";
		}
	}

	public class CompoundButton : Button
	{
		bool _checked;

		public CompoundButton(Context context) : base(context)
		{
		}

		public bool Checked
		{
			get { return _checked; }
			set
			{
				if (value == _checked)
					return;
				_checked = value;
				CheckedChange?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler CheckedChange;

		/// <summary>A tap toggles the box, then tells the click listeners.</summary>
		public override bool PerformClick()
		{
			Checked = !Checked;
			base.PerformClick();
			return true;
		}

		internal override string ScreenText()
		{
			return (_checked ? "[x] " : "[ ] ") + Text;
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public Drawable Drawable { get; private set; }

		public void SetImageResource(int resId)
		{
			Drawable = resId == 0 ? null : new Drawable(Resources.GetResourceEntryName(resId));
		}

		Android.Content.Res.Resources Resources
		{
			get { return Context.Resources; }
		}

		internal override string ScreenText()
		{
			return Drawable == null ? null : "<" + Drawable.Name + ">";
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}

		internal override string ScreenText()
		{
			return "(busy)";
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context)
		{
		}
	}

	public enum ChoiceMode
	{
		None = 0,
		Single = 1,
		Multiple = 2
	}

	public abstract class BaseAdapter
	{
		internal event Action Changed;

		public abstract int Count { get; }

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged()
		{
			Changed?.Invoke();
		}
	}

	/// <summary>A view whose children are the rows its adapter makes.</summary>
	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public virtual bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null)
				return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; private set; }

			public View View { get; private set; }

			public int Position { get; private set; }

			public long Id { get; private set; }
		}
	}

	/// <summary>Every row the adapter has is made at once (the device's screen has no height).</summary>
	public class ListView : AdapterView
	{
		BaseAdapter _adapter;

		public ListView(Context context) : base(context)
		{
		}

		public ChoiceMode ChoiceMode { get; set; }

		public BaseAdapter Adapter
		{
			get { return _adapter; }
			set
			{
				if (_adapter != null)
					_adapter.Changed -= Populate;
				_adapter = value;
				if (_adapter != null)
					_adapter.Changed += Populate;
				Populate();
			}
		}

		void Populate()
		{
			RemoveAllViews();
			if (_adapter == null)
				return;
			for (var i = 0; i < _adapter.Count; i++)
				AddView(_adapter.GetView(i, null, this));
		}
	}

	public class SearchView : View
	{
		IOnQueryTextListener _listener;

		public SearchView(Context context) : base(context)
		{
			Focusable = true;
		}

		public string Query { get; private set; } = "";

		public bool IconifiedByDefault { get; private set; } = true;

		public void SetOnQueryTextListener(IOnQueryTextListener listener)
		{
			_listener = listener;
		}

		public void SetIconifiedByDefault(bool iconified)
		{
			IconifiedByDefault = iconified;
		}

		public void SetQuery(string query, bool submit)
		{
			query = query ?? "";
			if (query != Query)
			{
				Query = query;
				_listener?.OnQueryTextChange(query);
			}
			if (submit)
				_listener?.OnQueryTextSubmit(query);
		}

		internal override string ScreenText()
		{
			return "search [" + Query + "]";
		}

		public interface IOnQueryTextListener
		{
			bool OnQueryTextChange(string newText);
			bool OnQueryTextSubmit(string query);
		}
	}

	public class MediaController : FrameLayout
	{
		public MediaController(Context context) : base(context)
		{
		}

		public IMediaPlayerControl Player { get; private set; }

		public new bool IsShown { get; private set; }

		public void SetMediaPlayer(IMediaPlayerControl player)
		{
			Player = player;
		}

		public void Show()
		{
			IsShown = true;
		}

		public void Hide()
		{
			IsShown = false;
		}

		public interface IMediaPlayerControl
		{
		}
	}

	/// <summary>Plays a video file: the stand-in device has no decoder, so it only prepares existing files.</summary>
	public class VideoView : View, MediaController.IMediaPlayerControl
	{
		MediaPlayer.IOnPreparedListener _preparedListener;

		public VideoView(Context context) : base(context)
		{
		}

		public MediaController MediaController { get; private set; }

		public Android.Net.Uri VideoUri { get; private set; }

		public void SetMediaController(MediaController controller)
		{
			MediaController = controller;
		}

		public void SetOnPreparedListener(MediaPlayer.IOnPreparedListener listener)
		{
			_preparedListener = listener;
		}

		public void SetVideoURI(Android.Net.Uri uri)
		{
			VideoUri = uri;
			if (_preparedListener != null && System.IO.File.Exists(uri.Path))
				Android.Device.Post(() => _preparedListener.OnPrepared(new MediaPlayer()));
		}

		internal override string ScreenText()
		{
			return VideoUri == null ? null : "video " + VideoUri + (MediaController != null && MediaController.IsShown ? " (controls shown)" : "");
		}
	}

	public class DatePicker : View
	{
		public DatePicker(Context context) : base(context)
		{
		}

		public int Year { get; private set; }

		/// <summary>0 for January.</summary>
		public int Month { get; private set; }

		public int DayOfMonth { get; private set; }

		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			Year = year;
			Month = month;
			DayOfMonth = dayOfMonth;
		}

		internal override string ScreenText()
		{
			return string.Format("{0:D4}-{1:D2}-{2:D2}", Year, Month + 1, DayOfMonth);
		}
	}
}
