/*
 * Shows one authorized item: the activity only inflates its layout, and that layout's bindings
 * read every field from LocationAuthorizedItemDetailViewModel.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// One authorized item; its fields come from the layout bindings.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.LocationAuthorizedItemDetailActivity")]
    public class LocationAuthorizedItemDetailActivity : MvxCachingFragmentCompatActivity<LocationAuthorizedItemDetailViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Runs before SetContentView so that the MvvmCross binding context exists when the
            // layout's bindings are read.
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LocationAuthorizedItemDetailPage);
        }
    }
}
