/*
 * Android screen that lays out the about page for its view model, with all content coming from the
 * layout's bindings.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// The app's name and the device description (AboutPage bindings).
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.AboutActivity")]
    public class AboutActivity : MvxCachingFragmentCompatActivity<AboutViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Runs first so that the view model and the binding context exist before the layout is
            // inflated.
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AboutPage);
        }
    }
}
