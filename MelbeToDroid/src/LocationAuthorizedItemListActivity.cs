/*
 * Lists the authorized items of the current location and passes the search view's text to the view
 * model: each text change sets SearchTerm, and the activity itself does no filtering.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// Authorized items of the current location; the search view's text filters the list as it
    /// changes.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.LocationAuthorizedItemListActivity")]
    public class LocationAuthorizedItemListActivity : MvxCachingFragmentCompatActivity<LocationAuthorizedItemListViewModel>, SearchView.IOnQueryTextListener
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LocationAuthorizedItemListPage);
            var sv = FindViewById<SearchView>(Resource.Id.SearchView);
            sv.SetOnQueryTextListener(this);
            // Shows the full search field rather than an icon; with Focusable false, the field
            // does not take focus by itself.
            sv.SetIconifiedByDefault(false);
            sv.Focusable = false;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // False leaves submit to the search view's default handling, because the list already
            // follows the text through OnQueryTextChange.
            return false;
        }

        public bool OnQueryTextChange(string newText)
        {
            ViewModel.SearchTerm = newText;
            return true;
        }
    }
}
