/*
 * Places the location chooser in the slideout host's content frame. Its layout is inflated through
 * the base fragment, and an alert dialog is then bound to this fragment.
 */
using Android.OS;
using Android.Runtime;
using MvvmCross.Droid.Shared.Attributes;
using MelbeTo.Core;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    /// <summary>
    /// Location choice in the slideout host's content frame: search, nearest and all locations
    /// come from the fragment_choose_location bindings.
    /// </summary>
    [MvxFragment(typeof(SlideoutNavigationViewModel), Resource.Id.content_frame, true)]
    [Register("melbeto.droid.fragments.ChooseLocationFragment")]
    public class ChooseLocationFragment : BaseFragment<ChooseLocationViewModel>
    {
        protected BindableAlertDialog _alert;

        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_choose_location; }
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // The dialog is made from the inflated view's context and bound after inflation, so
            // each new view gets its own dialog.
            _alert = new BindableAlertDialog(view.Context);

            _alert.BindTo<ChooseLocationFragment, ChooseLocationViewModel>(this);

            return view;
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The title is set after the base setup, on the toolbar inside this fragment's own
            // layout.
            view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar).Title = "Choose Location";
        }
    }
}
