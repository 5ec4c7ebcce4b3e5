using Android.App;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace MelbeTo.Droid
{
    /// <summary>
    /// The launcher's entry: hands over to the app start (CustomAppStart), which shows sign-in or
    /// location choice. It keeps no place in the back stack.
    /// </summary>
    [Activity(Label = "Melbeto",
        MainLauncher = true,
        NoHistory = true,
        Theme = "@style/AppTheme",
        Name = "com.melbeto.droid.activities.LaunchActivity")]
    public class LaunchActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Mvx.Resolve<IMvxAppStart>().Start();
        }
    }
}
