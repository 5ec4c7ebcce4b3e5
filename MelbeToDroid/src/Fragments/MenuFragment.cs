using Android.OS;
using Android.Runtime;
using MvvmCross.Droid.Shared.Attributes;
using MelbeTo.Core;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    /// <summary>
    /// The side menu in the slideout host's drawer; its entries are bound in fragment_menu.
    /// </summary>
    [MvxFragment(typeof(SlideoutNavigationViewModel), Resource.Id.navigation_frame, false)]
    [Register("melbeto.droid.fragments.MenuFragment")]
    public class MenuFragment : BaseFragment<MenuViewModel>
    {
        protected BindableAlertDialog _alert;

        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_menu; }
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            _alert = new BindableAlertDialog(view.Context, ViewModel);

            _alert.BindTo<MenuFragment, MenuViewModel>(this);

            return view;
        }

        /// <summary>
        /// The badges and the refresh date are read again when the screen comes back, e.g. from
        /// History or Uploads.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            ViewModel.RaiseAllPropertiesChanged();
        }
    }
}
