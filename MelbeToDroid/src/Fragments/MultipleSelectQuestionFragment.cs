/*
 * Gives the shared question-page base a multiple-select layout and a view model typed as
 * MultipleSelectQuestionViewModel. The view is built and returned by the base alone.
 */
using Android.Runtime;
using MvvmCross.Droid.Support.V4;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    /// <summary>
    /// Question page for several answers; all behaviour comes from the layout bindings and the base
    /// class.
    /// </summary>
    [Register("melbeto.droid.fragments.MultipleSelectQuestionFragment")]
    public class MultipleSelectQuestionFragment : BaseQuestionFragment<MultipleSelectQuestionViewModel>
    {
        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_multiple_select_question; }
        }

        public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle bundle)
        {
            // Returns the base's view untouched, and no binding set is created here, unlike the
            // pages that own an alert dialog.
            return base.OnCreateView(inflater, container, bundle);
        }

        /// <summary>
        /// The new property forwards both ways to the base, so callers get the typed view model
        /// without casting.
        /// </summary>
        public new MultipleSelectQuestionViewModel ViewModel
        {
            get { return base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
