using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// Division, team or territory choice for a location with several tag lists: the list and
    /// its heading come from the layout bindings; the view model's alerts show as a dialog.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.ChooseTagsActivity")]
    public class ChooseTagsActivity : MvxCachingFragmentCompatActivity<ChooseTagsViewModel>
    {
        protected BindableAlertDialog _alert;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ChooseTagsPage);

            _alert = new BindableAlertDialog(this);

            _alert.BindTo<ChooseTagsActivity, ChooseTagsViewModel>(this);
        }

        protected override void OnDestroy()
        {
            _alert.Destroy();
            base.OnDestroy();
        }
    }
}
