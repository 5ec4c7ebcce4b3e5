using Android.Content;
using Android.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using MelbeTo.Core;
using MelbeTo.Core.Presentation;
using MelbeTo.Core.Services;
using MelbeTo.Droid.Activities;
using MelbeTo.Droid.Services;

namespace MelbeTo.Droid
{
    /// <summary>
    /// The platform start: creates MelbeTo.Core.App, registers the Android location service and
    /// tells the presenter what the app's presentation hints mean.
    /// </summary>
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }

        protected override MvxApplication CreateApp()
        {
            return new App();
        }

        protected override MvxAndroidViewPresenter CreateViewPresenter()
        {
            var presenter = base.CreateViewPresenter();

            // The screen shown next becomes the only one: back from it leaves the app.
            presenter.AddPresentationHintHandler<ClearBackStackHint>(hint =>
            {
                presenter.ClearBackStack();
                return true;
            });

            // Opens the menu of the slide-out host on screen, if that is what is showing.
            presenter.AddPresentationHintHandler<MenuPresentationHint>(hint =>
            {
                var host = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as SlideoutNavigationActivity;
                if (host == null)
                    return false;
                host.DrawerLayout.OpenDrawer((int)GravityFlags.Start);
                return true;
            });

            return presenter;
        }

        protected override void InitializeLastChance()
        {
            Mvx.RegisterSingleton<ILocationService>(new LocationService());
        }
    }
}
