/*
 * Gives the shared question-page base a multiple-choice layout and a view model typed as
 * MultipleChoiceQuestionViewModel. Its lifecycle overrides only pass through to the base.
 */
using Android.Runtime;
using MvvmCross.Droid.Support.V4;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    /// <summary>
    /// Question page for one answer out of several; all behaviour comes from the layout bindings
    /// and the base class.
    /// </summary>
    [Register("melbeto.droid.fragments.MultipleChoiceQuestionFragment")]
    public class MultipleChoiceQuestionFragment : BaseQuestionFragment<MultipleChoiceQuestionViewModel>
    {
        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_multiple_choice_question; }
        }

        public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle bundle)
        {
           // Unlike the pages with an alert dialog, this page creates no binding set, so nothing
           // here binds beyond what the layout declares.
           return base.OnCreateView(inflater, container, bundle);
        }

        /// <summary>
        /// Declared with new rather than override, it forwards reads and writes to the base, giving
        /// the typed view model without casts.
        /// </summary>
        public new MultipleChoiceQuestionViewModel ViewModel
        {
            get { return base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
