using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// Server address: the field, SAVE and DONE come from the SettingsPage bindings.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.SettingsActivity")]
    public class SettingsActivity : MvxCachingFragmentCompatActivity<SettingsViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SettingsPage);
        }

        /// <summary>
        /// Back leaves the way DONE does, so an address that was not saved is not kept.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.DoneCommand.Execute(null);
        }
    }
}
