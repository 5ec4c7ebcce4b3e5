// Stand-in for Android.Views: the view tree (views, view groups, layout parameters), the layout
// inflater that builds a view tree from a layout's XML, touch events and the soft keyboard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3
	}

	public class MotionEvent
	{
		public MotionEvent(MotionEventActions action)
		{
			Action = action;
		}

		public MotionEventActions Action { get; private set; }
	}

	public class View
	{
		public View(Context context)
		{
			Context = context;
			Attributes = new Dictionary<string, string>();
		}

		public Context Context { get; private set; }

		/// <summary>
		/// A view with no id has 0 here, while on Android it has View.NO_ID, which is -1.
		/// </summary>
		public int Id { get; set; }

		public ViewGroup Parent { get; internal set; }

		public ViewStates Visibility { get; set; }

		public bool Enabled { get; set; } = true;

		public virtual bool Focusable { get; set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public Android.Graphics.Color BackgroundColor { get; private set; }

		/// <summary>The attributes the layout XML gave this view, by local name (id, text, MvxBind...).</summary>
		public IDictionary<string, string> Attributes { get; private set; }

		public event EventHandler Click;

		public event EventHandler<TouchEventArgs> Touch;

		public virtual bool PerformClick()
		{
			if (Click == null)
				return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		/// <summary>A finger touching and leaving the view: touch events, then the click unless handled.</summary>
		internal void Tap()
		{
			if (Touch != null)
			{
				var down = new TouchEventArgs(new MotionEvent(MotionEventActions.Down));
				Touch(this, down);
				var up = new TouchEventArgs(new MotionEvent(MotionEventActions.Up));
				Touch(this, up);
				if (down.Handled || up.Handled)
					return;
			}
			PerformClick();
		}

		public View FindViewById(int id)
		{
			return Descendants().FirstOrDefault(v => v.Id == id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		/// <summary>This view and, depth first, every view below it.</summary>
		internal IEnumerable<View> Descendants()
		{
			yield return this;
			var group = this as ViewGroup;
			if (group != null)
				foreach (var child in group.Children.ToList())
					foreach (var view in child.Descendants())
						yield return view;
		}

		public View RootView
		{
			get { return Parent == null ? this : Parent.RootView; }
		}

		/// <summary>Visible itself and in every parent (a closed drawer hides what it holds).</summary>
		public bool IsShown
		{
			get { return Visibility == ViewStates.Visible && (Parent == null || (Parent.ShowsChild(this) && Parent.IsShown)); }
		}

		public bool RequestFocus()
		{
			// Only Focusable is checked here; Android also refuses focus to a view that is not
			// visible.
			if (!Focusable)
				return false;
			Android.Device.Focus = this;
			return true;
		}

		public IBinder WindowToken
		{
			// The token is the view's context whenever that context implements IBinder, attached
			// or not; on Android it is null until the view is attached to a window.
			get { return Context as IBinder; }
		}

		public void SetBackgroundColor(Android.Graphics.Color color)
		{
			BackgroundColor = color;
		}

		/// <summary>What a person sees of this view itself, for the device's screen text (null: nothing).</summary>
		internal virtual string ScreenText()
		{
			return null;
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(MotionEvent e)
			{
				Event = e;
			}

			public MotionEvent Event { get; private set; }

			public bool Handled { get; set; }
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public int ChildCount
		{
			get { return Children.Count; }
		}

		public View GetChildAt(int index)
		{
			// An index outside 0..ChildCount-1 throws ArgumentOutOfRangeException here; Android
			// returns null instead.
			return Children[index];
		}

		public virtual void AddView(View child)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent");
			child.Parent = this;
			Children.Add(child);
		}

		public void RemoveView(View view)
		{
			if (Children.Remove(view))
				view.Parent = null;
		}

		public void RemoveAllViews()
		{
			foreach (var child in Children)
				child.Parent = null;
			Children.Clear();
		}

		internal virtual bool ShowsChild(View child)
		{
			return true;
		}

		public class LayoutParams
		{
			public const int MatchParent = -1;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}
	}

	public enum GravityFlags
	{
		Left = 3,
		Right = 5,
		Start = 8388611,
		End = 8388613
	}

	/// <summary>
	/// Builds views from the app's layout XML: each element becomes the view class of that name
	/// (a simple name like "TextView" or a full Java-style name, matched without case against the
	/// loaded view classes), with its id, text, hint, visibility, checked and enabled attributes
	/// applied and every attribute kept in View.Attributes; &lt;include layout=".."/&gt; is expanded.
	/// </summary>
	public class LayoutInflater
	{
		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
		readonly Context _context;

		LayoutInflater(Context context)
		{
			_context = context;
		}

		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = Create(Android.Device.Resources.Layout(resource));
			// With a root and attachToRoot false, the root is ignored here; Android still uses it
			// to give the new view layout parameters.
			if (root == null || !attachToRoot)
				return view;
			root.AddView(view);
			return root;
		}

		View Create(XElement element)
		{
			var resources = Android.Device.Resources;
			View view;
			if (element.Name.LocalName == "include")
				view = Inflate(resources.Reference((string)element.Attribute("layout")), null, false);
			else
				view = (View)Activator.CreateInstance(ViewType(element), _context);
			foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.LocalName != "layout"))
				view.Attributes[attribute.Name.LocalName] = attribute.Value;

			string value;
			if (view.Attributes.TryGetValue("id", out value))
				view.Id = resources.Reference(value);
			if (view.Attributes.TryGetValue("visibility", out value))
				view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if (view.Attributes.TryGetValue("enabled", out value))
				view.Enabled = value != "false";
			if (view.Attributes.TryGetValue("focusable", out value))
				view.Focusable = value != "false";
			var text = view as TextView;
			if (text != null && view.Attributes.TryGetValue("text", out value))
				text.Text = resources.Text(value);
			if (text != null && view.Attributes.TryGetValue("hint", out value))
				text.Hint = resources.Text(value);
			var compound = view as CompoundButton;
			if (compound != null && view.Attributes.TryGetValue("checked", out value))
				compound.Checked = value == "true";

			var group = view as ViewGroup;
			if (group != null && element.Name.LocalName != "include")
				foreach (var child in element.Elements())
					group.AddView(Create(child));
			return view;
		}

		static Type ViewType(XElement element)
		{
			var name = element.Name.LocalName;
			lock (_types)
			{
				Type type;
				if (_types.TryGetValue(name, out type))
					return type;
				var simple = name.Substring(name.LastIndexOf('.') + 1);
				var android = typeof(View).Assembly;
				var views = AppDomain.CurrentDomain.GetAssemblies()
					.Where(a => a == android || a.GetReferencedAssemblies().Any(r => r.Name == android.GetName().Name))
					.SelectMany(a => a.GetTypes())
					.Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.Name == simple)
					.ToList();
				type = views.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase)) ?? views.FirstOrDefault();
				if (type == null)
					throw new InvalidOperationException("Binary XML: error inflating class " + name);
				_types[name] = type;
				return type;
			}
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2
	}

	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2
	}

	/// <summary>The soft keyboard: open for one view at a time.</summary>
	public class InputMethodManager
	{
		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			Android.Device.Keyboard = view;
			return true;
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			// The window token and flags are ignored here, so any open keyboard closes; Android
			// only hides it for the token of the window being served.
			if (Android.Device.Keyboard == null)
				return false;
			Android.Device.Keyboard = null;
			return true;
		}
	}
}
