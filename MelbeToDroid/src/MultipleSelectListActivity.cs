/*
 * Shows the multiple_select_list layout, with a search box and a list that allows several rows to
 * be checked. Each search text change goes to the view model's SearchTerm. Tapping a row flips the
 * checkbox inside that row's view.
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
		Name = "com.melbeto.droid.activities.MultipleSelectListActivity")]
    public class MultipleSelectListActivity : MvxCachingFragmentCompatActivity<MultipleSelectListViewModel>, SearchView.IOnQueryTextListener
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.multiple_select_list);

            var searchView =
            FindViewById<SearchView>(Resource.Id.searchView);

            var listView =
                FindViewById<ListView>(Resource.Id.listView);

            searchView.SetOnQueryTextListener(this);
            searchView.SetIconifiedByDefault(false);
            searchView.Focusable = false;

            // Multiple choice mode lets the list hold more than one checked row at once.
            listView.ChoiceMode = ChoiceMode.Multiple;

            listView.ItemClick += listView_ItemClick;

        }

        void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {

            // The row layout must contain multipleCheckbox, or this lookup returns null and the
            // toggle below throws.
            var checkMultiple = e.View.FindViewById<CheckBox>(Resource.Id.multipleCheckbox);
            checkMultiple.Checked = !checkMultiple.Checked;

        }

        public bool OnQueryTextSubmit(string query)
        {
            // Returning false leaves submit to the search view's default handling.
            return false;
        }

        public bool OnQueryTextChange(string newText)
        {
            // Every change, including clearing the box, is passed on as the new search term.
            ViewModel.SearchTerm = newText;
            return true;
        }
    }
}
