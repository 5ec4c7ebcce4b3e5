using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// Note editor: the fields come from the layout bindings, a tapped event type becomes the
    /// note's event, and the validation alert shows as a dialog.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.LocationNoteActivity")]
    public class LocationNoteActivity : MvxCachingFragmentCompatActivity<LocationNoteViewModel>
    {
        protected BindableAlertDialog _alert;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LocationNotePage);

            var listView = FindViewById<ListView>(Resource.Id.eventTypeList);
            listView.ItemClick += (sender, e) => ViewModel.EventType = ViewModel.EventTypeList[e.Position];

            _alert = new BindableAlertDialog(this);

            _alert.BindTo<LocationNoteActivity, LocationNoteViewModel>(this);
        }

        protected override void OnDestroy()
        {
            _alert.Destroy();
            base.OnDestroy();
        }
    }
}
