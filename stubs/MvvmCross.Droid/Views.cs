// Stand-in for the MVVM framework's Android views: activities and fragments that get their view
// model through the navigation request and bind their layouts to it, the [MvxFragment]
// attribute, the drawer toggle with events, and list/recycler views whose rows are item
// templates bound to the items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Core;

namespace MvvmCross.Droid.Views
{
	/// <summary>An activity or fragment with a view model as the data context of its bindings.</summary>
	public interface IMvxAndroidView : IMvxBindingContextOwner
	{
		IMvxViewModel ViewModel { get; set; }
	}

	/// <summary>A compat activity bound to its view model; the app's caching compat activities derive from it.</summary>
	public class MvxActivity : Android.Support.V7.App.AppCompatActivity, IMvxAndroidView
	{
		public MvxActivity()
		{
			BindingContext = new MvxBindingContext();
		}

		public IMvxBindingContext BindingContext { get; private set; }

		public IMvxViewModel ViewModel
		{
			get { return (IMvxViewModel)BindingContext.DataContext; }
			set { BindingContext.DataContext = value; }
		}

		/// <summary>Loads the view model of the request that started the activity.</summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			ViewModel = MvxAndroidViewPresenter.LoadViewModel(this);
		}

		/// <summary>The layout is inflated with its bindings.</summary>
		public override void SetContentView(int layoutResID)
		{
			SetContentView(this.BindingInflate(layoutResID, null));
		}

		protected override void OnDestroy()
		{
			BindingContext.ClearAllBindings();
			base.OnDestroy();
		}
	}
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
	using MvvmCross.Droid.Views;

	/// <summary>An activity that hosts the [MvxFragment] fragments the presenter places in it.</summary>
	public class MvxCachingFragmentCompatActivity : MvxActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			MvxAndroidViewPresenter.Current?.ShowPendingFragments(this);
		}
	}

	public class MvxCachingFragmentCompatActivity<TViewModel> : MvxCachingFragmentCompatActivity where TViewModel : class, IMvxViewModel
	{
		public new TViewModel ViewModel
		{
			get { return (TViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}
	}

	public class ActionBarDrawerEventArgs : EventArgs
	{
		public ActionBarDrawerEventArgs(View drawerView)
		{
			DrawerView = drawerView;
		}

		public View DrawerView { get; private set; }
	}

	public class MvxActionBarDrawerToggle : Android.Support.V7.App.ActionBarDrawerToggle
	{
		public MvxActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
			: base(activity, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes)
		{
		}

		public event EventHandler<ActionBarDrawerEventArgs> DrawerOpened;

		public event EventHandler<ActionBarDrawerEventArgs> DrawerClosed;

		public override void OnDrawerOpened(View drawerView)
		{
			base.OnDrawerOpened(drawerView);
			DrawerOpened?.Invoke(this, new ActionBarDrawerEventArgs(drawerView));
		}

		public override void OnDrawerClosed(View drawerView)
		{
			base.OnDrawerClosed(drawerView);
			DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs(drawerView));
		}
	}
}

namespace MvvmCross.Droid.Support.V4
{
	using MvvmCross.Droid.Views;

	/// <summary>A fragment whose view model is set by the presenter or its host; bindings end with its view.</summary>
	public class MvxFragment : Android.Support.V4.App.Fragment, IMvxAndroidView
	{
		public MvxFragment()
		{
			BindingContext = new MvxBindingContext();
		}

		public IMvxBindingContext BindingContext { get; private set; }

		public IMvxViewModel ViewModel
		{
			get { return (IMvxViewModel)BindingContext.DataContext; }
			set { BindingContext.DataContext = value; }
		}

		public override void OnDestroyView()
		{
			BindingContext.ClearAllBindings();
			base.OnDestroyView();
		}
	}

	public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
	{
		public new TViewModel ViewModel
		{
			get { return (TViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}
	}
}

namespace MvvmCross.Droid.Shared.Attributes
{
	/// <summary>The presenter shows this fragment in the container of the activity showing the parent view model.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class MvxFragmentAttribute : Attribute
	{
		public MvxFragmentAttribute(Type parentActivityViewModelType, int fragmentContentId, bool addToBackStack = false)
		{
			ParentActivityViewModelType = parentActivityViewModelType;
			FragmentContentId = fragmentContentId;
			AddToBackStack = addToBackStack;
		}

		public Type ParentActivityViewModelType { get; private set; }

		public int FragmentContentId { get; private set; }

		public bool AddToBackStack { get; private set; }
	}
}

namespace MvvmCross.Binding.Droid.Views
{
	/// <summary>Rows for the items: the item template (or the item's text) bound to each item.</summary>
	public class MvxAdapter : BaseAdapter
	{
		readonly Context _context;
		readonly List<IMvxBindingContext> _rows = new List<IMvxBindingContext>();
		IEnumerable _itemsSource;

		public MvxAdapter(Context context)
		{
			_context = context;
		}

		public int ItemTemplateId { get; set; }

		public IEnumerable ItemsSource
		{
			get { return _itemsSource; }
			set
			{
				var old = _itemsSource as INotifyCollectionChanged;
				if (old != null)
					old.CollectionChanged -= OnCollectionChanged;
				_itemsSource = value;
				var changing = value as INotifyCollectionChanged;
				if (changing != null)
					changing.CollectionChanged += OnCollectionChanged;
				Refresh();
			}
		}

		public override int Count
		{
			get { return _itemsSource == null ? 0 : _itemsSource.Cast<object>().Count(); }
		}

		public object GetRawItem(int position)
		{
			return _itemsSource.Cast<object>().ElementAt(position);
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = GetRawItem(position);
			if (ItemTemplateId == 0)
				return new TextView(_context) { Text = item?.ToString() };
			var row = new MvxBindingContext();
			var view = MvxBindingInflater.Inflate(_context, ItemTemplateId, row);
			row.DataContext = item;
			_rows.Add(row);
			return view;
		}

		/// <summary>Unbinds the rows and makes them again from the items.</summary>
		public void Refresh()
		{
			MvxMainThread.Run(() => {
				foreach (var row in _rows)
					row.ClearAllBindings();
				_rows.Clear();
				NotifyDataSetChanged();
			});
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Refresh();
		}
	}

	/// <summary>A list view with bindable ItemsSource and ItemClick (the picked item goes to the command).</summary>
	public class MvxListView : ListView
	{
		readonly MvxAdapter _adapter;

		public MvxListView(Context context) : base(context)
		{
			_adapter = new MvxAdapter(context);
			Adapter = _adapter;
		}

		public IEnumerable ItemsSource
		{
			get { return _adapter.ItemsSource; }
			set
			{
				_adapter.ItemTemplateId = ItemTemplateId;
				_adapter.ItemsSource = value;
			}
		}

		/// <summary>The layout of local:MvxItemTemplate (0: the item's text).</summary>
		public int ItemTemplateId
		{
			get
			{
				string template;
				return Attributes.TryGetValue("MvxItemTemplate", out template) ? Context.Resources.GetIdentifier(template.Substring(template.IndexOf('/') + 1), "layout", null) : 0;
			}
		}

		public new ICommand ItemClick { get; set; }

		public override bool PerformItemClick(View view, int position, long id)
		{
			// The tapped row's item, read before the ItemClick handlers may change the list.
			var item = _adapter.GetRawItem(position);
			base.PerformItemClick(view, position, id);
			if (ItemClick != null && ItemClick.CanExecute(item))
				ItemClick.Execute(item);
			return true;
		}
	}
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
	using Android.Support.V7.Widget;

	public class MvxRecyclerViewHolder : RecyclerView.ViewHolder
	{
		public MvxRecyclerViewHolder(View itemView, IMvxBindingContext bindingContext) : base(itemView)
		{
			BindingContext = bindingContext;
		}

		public IMvxBindingContext BindingContext { get; private set; }
	}

	public class MvxRecyclerAdapter : RecyclerView.Adapter
	{
		readonly MvxRecyclerView _owner;
		readonly List<MvxRecyclerViewHolder> _holders = new List<MvxRecyclerViewHolder>();
		IEnumerable _itemsSource;

		public MvxRecyclerAdapter(MvxRecyclerView owner)
		{
			_owner = owner;
		}

		public IEnumerable ItemsSource
		{
			get { return _itemsSource; }
			set
			{
				var old = _itemsSource as INotifyCollectionChanged;
				if (old != null)
					old.CollectionChanged -= OnCollectionChanged;
				_itemsSource = value;
				var changing = value as INotifyCollectionChanged;
				if (changing != null)
					changing.CollectionChanged += OnCollectionChanged;
				Refresh();
			}
		}

		public override int ItemCount
		{
			get { return _itemsSource == null ? 0 : _itemsSource.Cast<object>().Count(); }
		}

		public object GetItem(int position)
		{
			return _itemsSource.Cast<object>().ElementAt(position);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var context = new MvxBindingContext();
			var view = _owner.ItemTemplateId == 0 ? new TextView(parent.Context) : MvxBindingInflater.Inflate(parent.Context, _owner.ItemTemplateId, context);
			var holder = new MvxRecyclerViewHolder(view, context);
			view.Click += (sender, e) => {
				var item = GetItem(holder.AdapterPosition);
				if (_owner.ItemClick != null && _owner.ItemClick.CanExecute(item))
					_owner.ItemClick.Execute(item);
			};
			_holders.Add(holder);
			return holder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var item = GetItem(position);
			var bound = (MvxRecyclerViewHolder)holder;
			if (_owner.ItemTemplateId == 0)
				((TextView)holder.ItemView).Text = item?.ToString();
			bound.BindingContext.DataContext = item;
		}

		/// <summary>Unbinds the rows and makes them again from the items.</summary>
		public void Refresh()
		{
			MvxMainThread.Run(() => {
				foreach (var holder in _holders)
					holder.BindingContext.ClearAllBindings();
				_holders.Clear();
				NotifyDataSetChanged();
			});
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Refresh();
		}
	}

	/// <summary>A recycler view with bindable ItemsSource and ItemClick (a tapped row's item goes to the command).</summary>
	public class MvxRecyclerView : RecyclerView
	{
		readonly MvxRecyclerAdapter _adapter;

		public MvxRecyclerView(Context context) : base(context)
		{
			_adapter = new MvxRecyclerAdapter(this);
			SetAdapter(_adapter);
		}

		public IEnumerable ItemsSource
		{
			get { return _adapter.ItemsSource; }
			set { _adapter.ItemsSource = value; }
		}

		/// <summary>The layout of local:MvxItemTemplate (0: the item's text).</summary>
		public int ItemTemplateId
		{
			get
			{
				string template;
				return Attributes.TryGetValue("MvxItemTemplate", out template) ? Context.Resources.GetIdentifier(template.Substring(template.IndexOf('/') + 1), "layout", null) : 0;
			}
		}

		public ICommand ItemClick { get; set; }
	}
}
