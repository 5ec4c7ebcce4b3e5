/*
 * Shows the navigation_question_list layout for its NavigationQuestionListViewModel. The activity
 * adds no code of its own beyond setting that layout.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using MelbeTo.Common;

using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
	[Activity (Label = "Melbeto",
		Theme="@style/AppTheme",
		LaunchMode = Android.Content.PM.LaunchMode.Standard,
		Name = "com.melbeto.droid.activities.NavigationQuestionListActivity")]
    public class NavigationQuestionListActivity : MvxCachingFragmentCompatActivity<NavigationQuestionListViewModel>
    {
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.navigation_question_list);
		}
    }
}
