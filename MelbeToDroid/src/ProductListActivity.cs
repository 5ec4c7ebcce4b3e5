/*
 * Lists products under a search box; every text change sets the view model's SearchTerm, which
 * drives the listing.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.ProductListActivity")]
    public class ProductListActivity : MvxCachingFragmentCompatActivity<ProductListViewModel>, SearchView.IOnQueryTextListener
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ProductListPage);
            var sv = FindViewById<SearchView>(Resource.Id.SearchView);
            sv.SetOnQueryTextListener(this);
            // Not iconified, so the search field is shown expanded rather than as an icon.
            sv.SetIconifiedByDefault(false);
            sv.Focusable = false;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // Returning false lets the SearchView run its default submit action; the search term
            // was already set by the change handler.
            return false;
        }

        public bool OnQueryTextChange(string newText)
        {
            // Every keystroke sets SearchTerm, and clearing the box sets it to an empty string;
            // returning true marks the change as handled.
            ViewModel.SearchTerm = newText;
            return true;
        }
    }
}
