/*
 * Base for the app's MvvmCross fragments: it inflates a bound layout chosen by the subclass's
 * FragmentId. If that layout holds a toolbar, it makes the toolbar the host activity's action bar
 * and ties it to the activity's drawer layout through a new drawer toggle. The _toolbar field
 * records whether that setup happened, and the later lifecycle overrides forward to the toggle
 * only when it did. The generic subclass adds a ViewModel typed to the subclass's view model.
 */
using Android.OS;
using Android.Support.V4.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Droid.Activities;

namespace MelbeTo.Droid.Fragments
{
    public abstract class BaseFragment : MvxFragment
    {
        /// <summary>
        /// Stays null when the inflated layout has no toolbar; the other overrides test it before
        /// using the activity's DrawerToggle, which only this setup creates.
        /// </summary>
        protected Android.Support.V7.Widget.Toolbar _toolbar = null;

        protected BaseFragment() : base()
        {
            // Keeps the fragment object across activity re-creation, but OnCreateView still runs
            // for each new view and resets _toolbar.
            RetainInstance = true;
        }

        /// <summary>
        /// Layout resource each subclass supplies for BindingInflate.
        /// </summary>
        protected abstract int FragmentId { get; }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The base view is discarded so that this view's bindings attach to the fragment's
            // binding context; with a null parent the root's layout parameters from the container
            // are not applied.
            var view = this.BindingInflate(FragmentId, null);

            // Does this view have a toolbar to load?
            _toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            // Opening the drawer hides the soft keyboard so it does not stay over the drawer.
            if (_toolbar != null)
            {
                // Code assumes the Activity is the slideout navigation host.
                ((SlideoutNavigationActivity)Activity).SetSupportActionBar(_toolbar);
                ((SlideoutNavigationActivity)Activity).SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                // You'll also need this, if you want a hamburger.
                ((SlideoutNavigationActivity)Activity).DrawerToggle = new MvxActionBarDrawerToggle(Activity, ((SlideoutNavigationActivity)Activity).DrawerLayout, _toolbar, Resource.String.drawer_open, Resource.String.drawer_close);
                ((SlideoutNavigationActivity)Activity).DrawerToggle.DrawerOpened += (object sender, ActionBarDrawerEventArgs e) =>
                {
                    ((SlideoutNavigationActivity)Activity).HideSoftKeyboard();
                };
                ((SlideoutNavigationActivity)Activity).DrawerLayout.AddDrawerListener(((SlideoutNavigationActivity)Activity).DrawerToggle);
            }

            return view;
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // Guarded because DrawerToggle is only assigned when this fragment found a toolbar.
            if (_toolbar != null)
            {
                ((SlideoutNavigationActivity)Activity).DrawerToggle.OnConfigurationChanged(newConfig);
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Syncing here lines up the toggle's icon with the drawer's current open or closed
            // state once the activity exists.
            if (_toolbar != null)
            {
                ((SlideoutNavigationActivity)Activity).DrawerToggle.SyncState();
            }
        }
    }

    public abstract class BaseFragment<TViewModel> : BaseFragment
        where TViewModel : class, MvvmCross.Core.ViewModels.IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            // A direct cast, so a base view model of another type throws InvalidCastException
            // instead of returning null.
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }

}
