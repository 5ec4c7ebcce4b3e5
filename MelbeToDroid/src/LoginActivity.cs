using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// Sign-in screen: fields, button and progress come from the activity_login bindings; the
    /// view model's alerts show as a dialog.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, NoHistory = true, Name = "com.melbeto.droid.activities.LoginActivity")]
    public class LoginActivity : MvxCachingFragmentCompatActivity<LoginViewModel>
    {
        protected BindableAlertDialog _alert;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_login);

            _alert = new BindableAlertDialog(this);

            _alert.BindTo<LoginActivity, LoginViewModel>(this);
        }

        protected override void OnDestroy()
        {
            _alert.Destroy();
            base.OnDestroy();
        }
    }
}
