/*
 * Shows the LocationAccountViewModel screen. The MvvmCross base creates and attaches the view
 * model in base.OnCreate, and the LocationAccountForm layout holds the whole UI, so any behaviour
 * comes from that layout's bindings, not from code here.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.LocationAccountActivity")]
    public class LocationAccountActivity : MvxCachingFragmentCompatActivity<LocationAccountViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LocationAccountForm);
        }
    }
}
