using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// Contact editor: the fields, call and email come from the layout bindings, a tapped contact
    /// type becomes the contact's type, and the view model's alerts show as a dialog.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.LocationContactActivity")]
    public class LocationContactActivity : MvxCachingFragmentCompatActivity<LocationContactViewModel>
    {
        protected BindableAlertDialog _alert;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LocationContactPage);

            var listView = FindViewById<ListView>(Resource.Id.contactTypeList);
            listView.ItemClick += (sender, e) => ViewModel.ContactType = ViewModel.ContactTypeList[e.Position];

            _alert = new BindableAlertDialog(this);

            _alert.BindTo<LocationContactActivity, LocationContactViewModel>(this);
        }

        protected override void OnDestroy()
        {
            _alert.Destroy();
            base.OnDestroy();
        }
    }
}
