// Stand-in for the MVVM framework's Android platform: the setup base (main-thread dispatcher,
// plugins, the app, the presenter, the value converters), and the view presenter that turns
// navigation requests into activities and [MvxFragment] fragments on the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Binding;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins;
using MvvmCross.Plugins.Location;

namespace MvvmCross.Platform.Droid.Platform
{
	/// <summary>The activity the person sees now (null when none of the app's is showing).</summary>
	public interface IMvxAndroidCurrentTopActivity
	{
		Activity Activity { get; }
	}
}

namespace MvvmCross.Droid.Platform
{
	using MvvmCross.Platform.Droid.Platform;

	public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
	{
		public Activity Activity
		{
			get { return Android.Device.CurrentActivity; }
		}
	}

	/// <summary>Runs actions on the device's UI thread (at once when already there).</summary>
	public class MvxAndroidMainThreadDispatcher : IMvxMainThreadDispatcher
	{
		public void RunOnMainThread(Action action)
		{
			if (Looper.MyLooper() == Looper.MainLooper)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}
	}

	/// <summary>
	/// The app's start on Android: Initialize registers the main-thread dispatcher, the current
	/// top activity and the plugins (the location plugin listens to the device's GPS), creates
	/// and initializes the app, registers the presenter and the value converters, then calls
	/// InitializeLastChance.
	/// </summary>
	public abstract class MvxAndroidSetup
	{
		protected MvxAndroidSetup(Context applicationContext)
		{
			ApplicationContext = applicationContext;
		}

		public Context ApplicationContext { get; private set; }

		public void Initialize()
		{
			Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxAndroidMainThreadDispatcher());
			Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
			PluginRegistration.RegisterAll();
			Android.Device.GpsChanged += MvxLocationWatcher.SetPosition;
			var app = CreateApp();
			app.Initialize();
			Mvx.RegisterSingleton<IMvxViewPresenter>(CreateViewPresenter());
			MvxValueConverterRegistry.Register("Visibility", new MvxVisibilityValueConverter());
			MvxValueConverterRegistry.Register("InvertedVisibility", new MvxInvertedVisibilityValueConverter());
			MvxValueConverterRegistry.Fill(ViewAssemblies.Concat(new[] { app.GetType().Assembly }));
			InitializeLastChance();
		}

		protected abstract MvxApplication CreateApp();

		/// <summary>Where the activities, fragments and converters are: the setup's own assembly.</summary>
		protected virtual IEnumerable<Assembly> ViewAssemblies
		{
			get { return new[] { GetType().Assembly }; }
		}

		protected virtual MvxAndroidViewPresenter CreateViewPresenter()
		{
			return new MvxAndroidViewPresenter(ViewAssemblies);
		}

		protected virtual void InitializeLastChance()
		{
		}
	}
}

namespace MvvmCross.Droid.Views
{
	/// <summary>
	/// Shows a view model in the activity whose base class names it (through an intent carrying
	/// the request), or in the [MvxFragment] fragment that names it, placed in the container of
	/// the activity showing the fragment's parent view model (shown first when it isn't). Close
	/// finishes the activity or takes the fragment away; hints go to the handlers added for them.
	/// </summary>
	public class MvxAndroidViewPresenter : IMvxViewPresenter
	{
		const string RequestExtra = "MvxLaunchData";
		static readonly Dictionary<string, MvxViewModelRequest> _requests = new Dictionary<string, MvxViewModelRequest>();
		readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();
		readonly Dictionary<Type, Func<MvxPresentationHint, bool>> _hintHandlers = new Dictionary<Type, Func<MvxPresentationHint, bool>>();
		readonly List<MvxViewModelRequest> _pendingFragments = new List<MvxViewModelRequest>();

		public MvxAndroidViewPresenter(IEnumerable<Assembly> viewAssemblies)
		{
			foreach (var type in viewAssemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && !t.ContainsGenericParameters))
			{
				var viewModelType = ViewModelTypeOf(type);
				if (viewModelType != null && (typeof(Activity).IsAssignableFrom(type) || type.GetCustomAttribute<MvxFragmentAttribute>() != null))
					_views[viewModelType] = type;
			}
			Current = this;
		}

		internal static MvxAndroidViewPresenter Current { get; private set; }

		public void AddPresentationHintHandler<THint>(Func<THint, bool> handler) where THint : MvxPresentationHint
		{
			_hintHandlers[typeof(THint)] = hint => handler((THint)hint);
		}

		public virtual void Show(MvxViewModelRequest request)
		{
			var viewType = ViewTypeFor(request.ViewModelType);
			var fragment = viewType.GetCustomAttribute<MvxFragmentAttribute>();
			if (fragment == null)
			{
				var intent = new Intent(Application.Context, viewType);
				var key = Guid.NewGuid().ToString("N");
				lock (_requests)
					_requests[key] = request;
				intent.PutExtra(RequestExtra, key);
				var top = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
				if (top != null)
					top.StartActivity(intent);
				else
					Application.Context.StartActivity(intent);
				return;
			}
			var host = Host(fragment.ParentActivityViewModelType);
			if (host == null)
			{
				_pendingFragments.Add(request);
				Show(new MvxViewModelRequest(fragment.ParentActivityViewModelType, null, null, request.RequestedBy));
				return;
			}
			ShowFragment(host, new MvxViewModelLoader().LoadViewModel(request), fragment.AddToBackStack);
		}

		/// <summary>Places the [MvxFragment] view of a loaded view model in its container of the host.</summary>
		public void ShowFragment(FragmentActivity host, IMvxViewModel viewModel, bool addToBackStack)
		{
			var viewType = ViewTypeFor(viewModel.GetType());
			var attribute = viewType.GetCustomAttribute<MvxFragmentAttribute>();
			var fragment = (MvxFragment)Activator.CreateInstance(viewType);
			fragment.ViewModel = viewModel;
			var transaction = host.SupportFragmentManager.BeginTransaction().Replace(attribute.FragmentContentId, fragment, viewType.Name);
			if (addToBackStack)
				transaction.AddToBackStack(viewType.Name);
			transaction.Commit();
		}

		/// <summary>Shows the fragments that waited for this host activity to start.</summary>
		internal void ShowPendingFragments(FragmentActivity host)
		{
			var hostViewModel = ((IMvxAndroidView)host).ViewModel;
			foreach (var request in _pendingFragments.ToList())
			{
				var fragment = ViewTypeFor(request.ViewModelType).GetCustomAttribute<MvxFragmentAttribute>();
				if (hostViewModel == null || !fragment.ParentActivityViewModelType.IsInstanceOfType(hostViewModel))
					continue;
				_pendingFragments.Remove(request);
				ShowFragment(host, new MvxViewModelLoader().LoadViewModel(request), fragment.AddToBackStack);
			}
		}

		public virtual void Close(IMvxViewModel viewModel)
		{
			foreach (var activity in Android.Device.Activities.Reverse())
			{
				var view = activity as IMvxAndroidView;
				if (view != null && view.ViewModel == viewModel)
				{
					activity.Finish();
					return;
				}
				var host = activity as FragmentActivity;
				var fragment = host?.SupportFragmentManager.Fragments.OfType<MvxFragment>().FirstOrDefault(f => f.ViewModel == viewModel);
				if (fragment != null)
				{
					if (host.SupportFragmentManager.BackStackEntryCount > 0)
						host.SupportFragmentManager.PopBackStack();
					else
						host.SupportFragmentManager.BeginTransaction().Remove(fragment).Commit();
					return;
				}
			}
			MvxTrace.Trace("Close: no view shows " + viewModel.GetType().Name);
		}

		public virtual void ChangePresentation(MvxPresentationHint hint)
		{
			for (var type = hint.GetType(); type != null; type = type.BaseType)
			{
				Func<MvxPresentationHint, bool> handler;
				if (_hintHandlers.TryGetValue(type, out handler) && handler(hint))
					return;
			}
			MvxTrace.Trace("ChangePresentation: nothing handles " + hint.GetType().Name);
		}

		/// <summary>Finishes every activity of the app: the next view shown starts afresh.</summary>
		public void ClearBackStack()
		{
			foreach (var activity in Android.Device.Activities)
				activity.Finish();
		}

		/// <summary>The view model of the request that started the activity (or, without one, of its type's view model).</summary>
		internal static IMvxViewModel LoadViewModel(Activity activity)
		{
			var key = activity.Intent?.GetStringExtra(RequestExtra);
			MvxViewModelRequest request = null;
			if (key != null)
				lock (_requests)
					if (_requests.TryGetValue(key, out request))
						_requests.Remove(key);
			var viewModelType = request?.ViewModelType ?? ViewModelTypeOf(activity.GetType());
			if (viewModelType == null)
				return null;
			return new MvxViewModelLoader().LoadViewModel(request ?? new MvxViewModelRequest(viewModelType, null, null, null));
		}

		FragmentActivity Host(Type parentViewModelType)
		{
			var top = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as FragmentActivity;
			var view = top as IMvxAndroidView;
			return view != null && parentViewModelType.IsInstanceOfType(view.ViewModel) ? top : null;
		}

		Type ViewTypeFor(Type viewModelType)
		{
			Type viewType;
			if (!_views.TryGetValue(viewModelType, out viewType))
				throw new InvalidOperationException("No view is found for " + viewModelType.Name);
			return viewType;
		}

		/// <summary>The view model type argument of the nearest generic base class (e.g. MvxFragment&lt;T&gt;).</summary>
		static Type ViewModelTypeOf(Type viewType)
		{
			for (var type = viewType; type != null; type = type.BaseType)
				if (type.IsGenericType)
				{
					var argument = type.GetGenericArguments().FirstOrDefault(a => typeof(IMvxViewModel).IsAssignableFrom(a));
					if (argument != null)
						return argument;
				}
			return null;
		}
	}
}
