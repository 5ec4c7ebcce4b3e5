// Stand-in for the Android support libraries: v4 fragments (manager, transactions committed on
// the UI thread's next turn, back stack, dialog fragments), permission helpers and the drawer
// layout; v7 app-compat activities, the action bar, the drawer toggle, the toolbar and the
// recycler view with its adapter, layout managers and item touch helper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;

namespace Android.Support.V4.App
{
	public class Fragment
	{
		internal bool Created;

		public FragmentActivity Activity { get; internal set; }

		public Context Context
		{
			get { return Activity; }
		}

		public View View { get; internal set; }

		public FragmentManager FragmentManager { get; internal set; }

		public bool RetainInstance { get; set; }

		/// <summary>The id of the container the fragment was added to.</summary>
		public int Id { get; internal set; }

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return null;
		}

		public virtual void OnViewCreated(View view, Bundle savedInstanceState)
		{
		}

		public virtual void OnActivityCreated(Bundle savedInstanceState)
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnResume()
		{
		}

		public virtual void OnPause()
		{
		}

		public virtual void OnStop()
		{
		}

		public virtual void OnDestroyView()
		{
		}

		public virtual void OnDestroy()
		{
		}

		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
		}
	}

	public class DialogFragment : Fragment
	{
		public Dialog Dialog { get; private set; }

		/// <summary>False: the fragment makes and shows no dialog.</summary>
		public bool ShowsDialog { get; set; } = true;

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			return new Dialog(Activity);
		}

		/// <summary>Like a committed transaction, the dialog is made and shown on the UI thread's next turn.</summary>
		public void Show(FragmentManager manager, string tag)
		{
			Activity = manager.Activity;
			FragmentManager = manager;
			// Unlike the library, where Show commits a transaction that adds the fragment under
			// the tag, this stub never adds it to the manager, so OnCreate, OnCreateView and the
			// other lifecycle calls never run; with ShowsDialog false nothing happens at all.
			Android.Device.Post(() => {
				if (!ShowsDialog)
					return;
				Dialog = OnCreateDialog(null);
				Dialog.Show();
			});
		}

		public void Dismiss()
		{
			// Only the dialog is dismissed here, while the library's Dismiss also removes the
			// fragment from its manager.
			Dialog?.Dismiss();
		}
	}

	public class FragmentManager
	{
		readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();
		readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
		internal readonly List<Fragment> Added = new List<Fragment>();

		internal FragmentManager(FragmentActivity activity)
		{
			Activity = activity;
		}

		internal FragmentActivity Activity { get; private set; }

		public int BackStackEntryCount
		{
			get { return _backStack.Count; }
		}

		public IList<Fragment> Fragments
		{
			get { return Added.ToList(); }
		}

		public FragmentTransaction BeginTransaction()
		{
			return new FragmentTransaction(this);
		}

		/// <summary>Runs the committed transactions now rather than on the UI thread's next turn.</summary>
		public bool ExecutePendingTransactions()
		{
			var any = false;
			while (_pending.Count > 0 && !Activity.IsDestroyed)
			{
				var transaction = _pending[0];
				_pending.RemoveAt(0);
				transaction.Run();
				if (transaction.OnBackStack)
					_backStack.Add(transaction);
				any = true;
			}
			return any;
		}

		public void PopBackStack()
		{
			Android.Device.Post(() => PopBackStackImmediate());
		}

		/// <summary>Undoes the last transaction that was added to the back stack.</summary>
		public bool PopBackStackImmediate()
		{
			ExecutePendingTransactions();
			if (_backStack.Count == 0)
				return false;
			var transaction = _backStack[_backStack.Count - 1];
			_backStack.RemoveAt(_backStack.Count - 1);
			transaction.Reverse();
			return true;
		}

		internal void Enqueue(FragmentTransaction transaction)
		{
			_pending.Add(transaction);
			Android.Device.Post(() => ExecutePendingTransactions());
		}

		internal void Attach(Fragment fragment, int containerId)
		{
			var container = Activity.FindViewById(containerId) as ViewGroup;
			if (container == null)
				throw new InvalidOperationException("No view found for id 0x" + containerId.ToString("x") + " (" + Activity.Resources.Name(containerId) + ") for fragment " + fragment.GetType().Name);
			fragment.Activity = Activity;
			fragment.FragmentManager = this;
			fragment.Id = containerId;
			Added.Add(fragment);
			if (!fragment.Created)
			{
				fragment.OnCreate(null);
				fragment.Created = true;
			}
			var view = fragment.OnCreateView(LayoutInflater.From(Activity), container, null);
			fragment.View = view;
			if (view != null)
			{
				container.AddView(view);
				fragment.OnViewCreated(view, null);
			}
			fragment.OnActivityCreated(null);
			fragment.OnStart();
			fragment.OnResume();
		}

		/// <summary>Takes the fragment's view down; a fragment kept for the back stack is not destroyed.</summary>
		internal void Detach(Fragment fragment, bool keep)
		{
			fragment.OnPause();
			fragment.OnStop();
			fragment.OnDestroyView();
			if (fragment.View != null && fragment.View.Parent != null)
				fragment.View.Parent.RemoveView(fragment.View);
			fragment.View = null;
			Added.Remove(fragment);
			if (keep)
				return;
			fragment.OnDestroy();
			fragment.Created = false;
		}

		internal void DestroyAll()
		{
			_pending.Clear();
			foreach (var fragment in Added.ToList())
				Detach(fragment, false);
			foreach (var fragment in _backStack.SelectMany(t => t.Kept).Distinct().ToList())
				fragment.OnDestroy();
			_backStack.Clear();
		}
	}

	public class FragmentTransaction
	{
		enum Kind { Add, Replace, Remove }

		class Op
		{
			public Kind Kind;
			public int ContainerId;
			public Fragment Fragment;
			public List<Fragment> Removed = new List<Fragment>();
		}

		readonly FragmentManager _manager;
		readonly List<Op> _ops = new List<Op>();
		bool _committed;

		internal FragmentTransaction(FragmentManager manager)
		{
			_manager = manager;
		}

		internal bool OnBackStack { get; private set; }

		/// <summary>The fragments this transaction took down and the back stack keeps.</summary>
		internal IEnumerable<Fragment> Kept
		{
			get { return _ops.SelectMany(o => o.Kind == Kind.Remove ? new List<Fragment> { o.Fragment } : o.Removed); }
		}

		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
		{
			// The tag is ignored in this stub, while the library keeps it so the fragment can be
			// found by tag.
			_ops.Add(new Op { Kind = Kind.Add, ContainerId = containerViewId, Fragment = fragment });
			return this;
		}

		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
		{
			_ops.Add(new Op { Kind = Kind.Replace, ContainerId = containerViewId, Fragment = fragment });
			return this;
		}

		public FragmentTransaction Remove(Fragment fragment)
		{
			_ops.Add(new Op { Kind = Kind.Remove, Fragment = fragment });
			return this;
		}

		public FragmentTransaction AddToBackStack(string name)
		{
			// The name is dropped here, while the library records it on the back stack entry.
			OnBackStack = true;
			return this;
		}

		/// <summary>Schedules the transaction on the UI thread's next turn.</summary>
		public int Commit()
		{
			if (_committed)
				throw new InvalidOperationException("commit already called");
			_committed = true;
			_manager.Enqueue(this);
			// Always 0 in this stub, while the library returns the back stack entry id when
			// AddToBackStack was called and a negative number otherwise.
			return 0;
		}

		internal void Run()
		{
			foreach (var op in _ops)
			{
				if (op.Kind == Kind.Replace)
				{
					op.Removed = _manager.Added.Where(f => f.Id == op.ContainerId).ToList();
					foreach (var removed in op.Removed)
						_manager.Detach(removed, OnBackStack);
				}
				if (op.Kind == Kind.Remove)
				{
					op.ContainerId = op.Fragment.Id;
					_manager.Detach(op.Fragment, OnBackStack);
				}
				else
					_manager.Attach(op.Fragment, op.ContainerId);
			}
		}

		internal void Reverse()
		{
			foreach (var op in Enumerable.Reverse(_ops))
			{
				if (op.Kind == Kind.Remove)
				{
					_manager.Attach(op.Fragment, op.ContainerId);
					continue;
				}
				_manager.Detach(op.Fragment, false);
				foreach (var removed in op.Removed)
					_manager.Attach(removed, removed.Id);
			}
		}
	}

	public class FragmentActivity : Activity
	{
		public FragmentActivity()
		{
			SupportFragmentManager = new FragmentManager(this);
		}

		public FragmentManager SupportFragmentManager { get; private set; }

		/// <summary>The fragments shown resume with the activity.</summary>
		protected override void OnResume()
		{
			base.OnResume();
			foreach (var fragment in SupportFragmentManager.Added.ToList())
				fragment.OnResume();
		}

		/// <summary>Back undoes the last fragment transaction on the back stack, or finishes the activity.</summary>
		public override void OnBackPressed()
		{
			if (!SupportFragmentManager.PopBackStackImmediate())
				base.OnBackPressed();
		}

		internal override void PerformDestroy()
		{
			SupportFragmentManager.DestroyAll();
			base.PerformDestroy();
		}
	}

	public static class ActivityCompat
	{
		/// <summary>The device asks the person; the answer comes to OnRequestPermissionsResult.</summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			Android.Device.RequestPermissions(activity, permissions, requestCode);
		}
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			return Android.Device.IsGranted(permission) ? Permission.Granted : Permission.Denied;
		}
	}
}

namespace Android.Support.V4.Widget
{
	/// <summary>
	/// The first child is the content; a child with android:layout_gravity start/left/end/right is
	/// the drawer, shown only while open.
	/// </summary>
	public class DrawerLayout : ViewGroup
	{
		readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
		bool _open;

		public DrawerLayout(Context context) : base(context)
		{
		}

		View Drawer
		{
			get
			{
				string gravity = null;
				return Children.FirstOrDefault(c => c.Attributes.TryGetValue("layout_gravity", out gravity) && new[] { "start", "left", "end", "right" }.Contains(gravity));
			}
		}

		public void AddDrawerListener(IDrawerListener listener)
		{
			_listeners.Add(listener);
		}

		public bool IsDrawerOpen(int gravity)
		{
			// The gravity argument is ignored here and in OpenDrawer and CloseDrawer, while the
			// library checks the drawer that has that gravity.
			return _open;
		}

		public void OpenDrawer(int gravity)
		{
			SetOpen(true);
		}

		public void CloseDrawer(int gravity)
		{
			SetOpen(false);
		}

		void SetOpen(bool open)
		{
			var drawer = Drawer;
			if (drawer == null)
				throw new InvalidOperationException("No drawer view found with gravity start");
			if (open == _open)
				return;
			_open = open;
			// Only opened and closed are reported; this stub never calls OnDrawerSlide or
			// OnDrawerStateChanged, which the library calls as the drawer moves.
			foreach (var listener in _listeners.ToList())
				if (open)
					listener.OnDrawerOpened(drawer);
				else
					listener.OnDrawerClosed(drawer);
		}

		internal override bool ShowsChild(View child)
		{
			return _open || child != Drawer;
		}

		public interface IDrawerListener
		{
			void OnDrawerClosed(View drawerView);
			void OnDrawerOpened(View drawerView);
			void OnDrawerSlide(View drawerView, float slideOffset);
			void OnDrawerStateChanged(int newState);
		}
	}
}

namespace Android.Support.V7.App
{
	public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
	{
		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(Toolbar toolbar)
		{
			SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
		}
	}

	public class ActionBar
	{
		internal ActionBar(Toolbar toolbar)
		{
			Toolbar = toolbar;
		}

		internal Toolbar Toolbar { get; private set; }

		public bool DisplayHomeAsUp { get; private set; }

		public string Title
		{
			get { return Toolbar.Title; }
			set { Toolbar.Title = value; }
		}

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			DisplayHomeAsUp = showHomeAsUp;
		}
	}

	/// <summary>The toolbar's navigation button opens and closes the drawer.</summary>
	public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
	{
		readonly Activity _activity;
		readonly DrawerLayout _drawerLayout;
		readonly Toolbar _toolbar;
		readonly int _openDescription;
		readonly int _closeDescription;

		public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			_activity = activity;
			_drawerLayout = drawerLayout;
			_toolbar = toolbar;
			_openDescription = openDrawerContentDescRes;
			_closeDescription = closeDrawerContentDescRes;
			toolbar.NavigationClick += (sender, e) => {
				if (_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
					_drawerLayout.CloseDrawer((int)GravityFlags.Start);
				else
					_drawerLayout.OpenDrawer((int)GravityFlags.Start);
			};
		}

		/// <summary>Describes the navigation button by what it will do next.</summary>
		public void SyncState()
		{
			_toolbar.NavigationContentDescription = _activity.GetString(_drawerLayout.IsDrawerOpen((int)GravityFlags.Start) ? _closeDescription : _openDescription);
		}

		public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			SyncState();
		}

		public virtual void OnDrawerOpened(View drawerView)
		{
			SyncState();
		}

		public virtual void OnDrawerClosed(View drawerView)
		{
			SyncState();
		}

		public virtual void OnDrawerSlide(View drawerView, float slideOffset)
		{
		}

		public virtual void OnDrawerStateChanged(int newState)
		{
		}
	}
}

namespace Android.Support.V7.Widget
{
	/// <summary>A tap on the toolbar is a tap on its navigation button (when it has one).</summary>
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context)
		{
		}

		public string Title { get; set; }

		public string NavigationContentDescription { get; set; }

		public event EventHandler NavigationClick;

		public override bool PerformClick()
		{
			if (NavigationClick == null)
				return base.PerformClick();
			NavigationClick(this, EventArgs.Empty);
			return true;
		}

		internal override string ScreenText()
		{
			var title = Title == null ? null : "\"" + Title + "\"";
			if (NavigationClick == null)
				return title;
			return (title == null ? "" : title + " ") + "(nav: " + (NavigationContentDescription ?? "menu") + ")";
		}
	}

	/// <summary>Every item the adapter has gets its row at once (the device's screen has no height).</summary>
	public class RecyclerView : ViewGroup
	{
		readonly List<ViewHolder> _holders = new List<ViewHolder>();
		Adapter _adapter;

		public RecyclerView(Context context) : base(context)
		{
		}

		public LayoutManager Layout { get; private set; }

		public ItemAnimator Animator { get; private set; }

		public Helper.ItemTouchHelper TouchHelper { get; internal set; }

		public Adapter GetAdapter()
		{
			return _adapter;
		}

		public void SetAdapter(Adapter adapter)
		{
			if (_adapter != null)
				_adapter.Owner = null;
			_adapter = adapter;
			if (_adapter != null)
				_adapter.Owner = this;
			Populate();
		}

		public void SetLayoutManager(LayoutManager layout)
		{
			Layout = layout;
		}

		public void SetItemAnimator(ItemAnimator animator)
		{
			Animator = animator;
		}

		internal void Populate()
		{
			RemoveAllViews();
			_holders.Clear();
			if (_adapter == null)
				return;
			for (var i = 0; i < _adapter.ItemCount; i++)
			{
				var holder = _adapter.OnCreateViewHolder(this, 0);
				holder.AdapterPosition = i;
				_adapter.OnBindViewHolder(holder, i);
				_holders.Add(holder);
				AddView(holder.ItemView);
			}
		}

		internal ViewHolder Holder(int position)
		{
			return _holders[position];
		}

		internal void Move(int fromPosition, int toPosition)
		{
			var holder = _holders[fromPosition];
			_holders.RemoveAt(fromPosition);
			_holders.Insert(toPosition, holder);
			RemoveAllViews();
			for (var i = 0; i < _holders.Count; i++)
			{
				_holders[i].AdapterPosition = i;
				AddView(_holders[i].ItemView);
			}
		}

		public abstract class Adapter
		{
			internal RecyclerView Owner;

			public abstract int ItemCount { get; }

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			public void NotifyDataSetChanged()
			{
				Owner?.Populate();
			}

			public void NotifyItemMoved(int fromPosition, int toPosition)
			{
				Owner?.Move(fromPosition, toPosition);
			}
		}

		public abstract class ViewHolder
		{
			protected ViewHolder(View itemView)
			{
				ItemView = itemView;
			}

			public View ItemView { get; private set; }

			public int AdapterPosition { get; internal set; }
		}

		public abstract class LayoutManager
		{
		}

		public abstract class ItemAnimator
		{
		}
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		public LinearLayoutManager(Context context) : this(context, Vertical, false)
		{
		}

		public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
		{
			// reverseLayout is ignored here, while the library lays the items out from the end
			// when it is true.
			Orientation = orientation;
		}

		public int Orientation { get; private set; }
	}

	public class DefaultItemAnimator : RecyclerView.ItemAnimator
	{
	}
}

namespace Android.Support.V7.Widget.Helper
{
	/// <summary>Drag and swipe on a recycler view's rows: keeps the callback, which Device.Drag and Device.Swipe call.</summary>
	public class ItemTouchHelper
	{
		public const int Up = 1;
		public const int Down = 2;
		public const int Start = 16;
		public const int End = 32;

		public ItemTouchHelper(Callback callback)
		{
			TouchCallback = callback;
		}

		public Callback TouchCallback { get; private set; }

		public void AttachToRecyclerView(RecyclerView recyclerView)
		{
			recyclerView.TouchHelper = this;
		}

		public abstract class Callback
		{
			public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);

			public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

			public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

			/// <summary>Swipe directions in the second byte, drag directions in the third.</summary>
			public static int MakeMovementFlags(int dragFlags, int swipeFlags)
			{
				// The library also puts swipeFlags | dragFlags in the low byte for the idle state,
				// and this stub leaves that byte zero: for drag Up|Down (3) and swipe Start|End
				// (0x30) the stub gives 0x33000, the library 0x33033.
				return (swipeFlags << 8) | (dragFlags << 16);
			}
		}
	}
}
