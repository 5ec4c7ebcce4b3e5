using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// Shows the data load's progress (activity_initial_setup bindings) and its alerts. It keeps
    /// no place in the back stack once location choice opens.
    /// </summary>
    [Activity(Label = "Melbeto",
        Theme = "@style/AppTheme",
        LaunchMode = LaunchMode.Standard,
        NoHistory = true,
        Name = "com.melbeto.droid.activities.InitialSetupActivity")]
    public class InitialSetupActivity : MvxCachingFragmentCompatActivity<InitialSetupViewModel>
    {
        protected BindableAlertDialog _alert;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_initial_setup);

            _alert = new BindableAlertDialog(this);

            _alert.BindTo<InitialSetupActivity, InitialSetupViewModel>(this);
        }

        protected override void OnDestroy()
        {
            _alert.Destroy();
            base.OnDestroy();
        }
    }
}
