using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// Sign-in screen: fields, button and progress come from the activity_login bindings; the
    /// view model's alerts show as a dialog.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.LoginActivity")]
    public class LoginActivity : MvxCachingFragmentCompatActivity<LoginViewModel>
    {
        protected BindableAlertDialog _alert;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_login);

            _alert = new BindableAlertDialog(this);

            // Message and level are read when the dialog opens, so they are bound before Visible.
            var set = this.CreateBindingSet<LoginActivity, LoginViewModel>();
            set.Bind(_alert).For(p => p.Message).To(vm => vm.AlertMessage);
            set.Bind(_alert).For(p => p.Level).To(vm => vm.AlertLevel);
            set.Bind(_alert).For(p => p.Visible).To(vm => vm.AlertVisible);
            set.Apply();
        }

        protected override void OnDestroy()
        {
            _alert.Destroy();
            base.OnDestroy();
        }
    }
}
