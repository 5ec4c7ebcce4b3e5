/*
 * Shows the question_list layout with a search box that filters through the view model. Every text
 * change is copied into the view model's SearchTerm. The search view starts expanded rather than
 * as an icon, and it is not focusable.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using MelbeTo.Common;
using MelbeTo.Core.ViewModels;

using MvvmCross.Droid.Support.V7.AppCompat;


namespace MelbeTo.Droid
{
	[Activity (Label = "Melbeto",
		Theme="@style/AppTheme",
		LaunchMode = Android.Content.PM.LaunchMode.Standard,
		Name = "com.melbeto.droid.activities.MultipleChoiceListActivity")]
    public class MultipleChoiceListActivity : MvxCachingFragmentCompatActivity<MultipleChoiceListViewModel>, SearchView.IOnQueryTextListener
    {
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.question_list);

            var searchView =
            FindViewById<SearchView>(Resource.Id.searchView);


            searchView.SetOnQueryTextListener(this);
            searchView.SetIconifiedByDefault(false);
            searchView.Focusable = false;

        }

        public bool OnQueryTextSubmit(string query)
        {
            // Returning false leaves submit to the search view's default handling.
            return false;
        }

        public bool OnQueryTextChange(string newText)
        {
            ViewModel.SearchTerm = newText;
            // Returning true marks the change as handled after SearchTerm takes the new text,
            // including an empty string when the box is cleared.
            return true;
        }
    }
}
