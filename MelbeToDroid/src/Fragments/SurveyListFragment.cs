/*
 * List of surveys shown in the content frame of the slideout navigation screen. After the base
 * class inflates the layout and installs its toolbar, it initialises the view model and titles the
 * toolbar.
 */
using Android.OS;
using Android.Runtime;
using MvvmCross.Droid.Shared.Attributes;
using MelbeTo.Core;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    [MvxFragment(typeof(SlideoutNavigationViewModel), Resource.Id.content_frame, true)]
    [Register("melbeto.droid.fragments.SurveyListFragment")]
    public class SurveyListFragment : BaseFragment<SurveyListViewModel>
    {
        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_survey_list; }
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Runs for each newly created view, so returning to this fragment calls Init again.
            ViewModel.Init();
            view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar).Title = "Choose Survey";
        }
    }
}
