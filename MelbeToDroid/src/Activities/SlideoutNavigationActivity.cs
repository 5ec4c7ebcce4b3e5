using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Views.InputMethods;
using MvvmCross.Core.Navigation;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Core;
using MelbeTo.Core.Helpers;

namespace MelbeTo.Droid.Activities
{
    /// <summary>
    /// Host of the drawer screens: content_frame holds the view model named by the bundle's "0"
    /// entry, the drawer's navigation_frame holds the menu, and ToggleMenuMessage opens or closes
    /// the drawer.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.SlideoutNavigationActivity")]
    public class SlideoutNavigationActivity : MvxCachingFragmentCompatActivity<SlideoutNavigationViewModel>
    {
        private MvxSubscriptionToken _toggleMenu;

        public DrawerLayout DrawerLayout { get; private set; }

        /// <summary>
        /// Set by the fragment whose toolbar currently acts as the action bar.
        /// </summary>
        public MvxActionBarDrawerToggle DrawerToggle { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_slideout_navigation);

            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            DrawerToggle = new MvxActionBarDrawerToggle(this, DrawerLayout, toolbar, Resource.String.drawer_open, Resource.String.drawer_close);
            // The menu's badges are read again each time the drawer opens.
            DrawerToggle.DrawerOpened += (sender, e) =>
            {
                HideSoftKeyboard();
                ViewModel.MenuViewModel.RaiseAllPropertiesChanged();
            };
            DrawerLayout.AddDrawerListener(DrawerToggle);
            DrawerToggle.SyncState();

            _toggleMenu = Mvx.Resolve<IMvxMessenger>().Subscribe<ToggleMenuMessage>(message => RunOnUiThread(() =>
            {
                if (message.Show)
                    DrawerLayout.OpenDrawer((int)GravityFlags.Start);
                else
                    DrawerLayout.CloseDrawer((int)GravityFlags.Start);
            }));

            // The view model has already built the menu and the top view model (Android only),
            // so their fragments get those instances.
            var presenter = (MvxAndroidViewPresenter)Mvx.Resolve<IMvxViewPresenter>();
            presenter.ShowFragment(this, ViewModel.MenuViewModel, false);
            presenter.ShowFragment(this, ViewModel.TopViewModel, false);
        }

        public void HideSoftKeyboard()
        {
            if (CurrentFocus == null)
                return;

            var inputManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// Back closes an open menu first.
        /// </summary>
        public override void OnBackPressed()
        {
            if (DrawerLayout.IsDrawerOpen((int)GravityFlags.Start))
            {
                DrawerLayout.CloseDrawer((int)GravityFlags.Start);
                return;
            }
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            _toggleMenu.Dispose();
            base.OnDestroy();
        }
    }
}
