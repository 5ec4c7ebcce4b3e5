/*
 * Shows a numeric-answer question page. Its one addition to the base view is a dialog tied by
 * binding to the view model: AlertVisible decides whether it shows, and AlertMessage supplies its
 * text.
 */
using Android.OS;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Binding.Droid.Views;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    [Register("melbeto.droid.fragments.NumericQuestionFragment")]
    public class NumericQuestionFragment : BaseQuestionFragment<NumericQuestionViewModel>
    {
        /// <summary>
        /// Dialog driven entirely by bindings: the view model's AlertVisible and AlertMessage show
        /// and fill it.
        /// </summary>
        protected BindableAlertDialog _alert;

        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_numeric_question; }
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle bundle)
        {
            // The dialog needs the view's context, so the base has to produce the view before the
            // dialog is made.
            var view = base.OnCreateView(inflater, container, bundle);

            // Built per view with the new view's context, so a rebuilt view gets its own dialog.
            _alert = new BindableAlertDialog(view.Context, ViewModel);

            // Both bindings target the _alert made just above. Neither property follows the view
            // model until Apply runs after the Bind calls.
            var set = this.CreateBindingSet<NumericQuestionFragment, NumericQuestionViewModel>();
            set.Bind(_alert).For(p => p.Visible).To(vm => vm.AlertVisible);
            set.Bind(_alert).For(p => p.Message).To(vm => vm.AlertMessage);
            set.Apply();

            return view;
        }

        /// <summary>
        /// Hides the base property and forwards to it, so reads and writes reach the base's view
        /// model with the narrower type.
        /// </summary>
        public new NumericQuestionViewModel ViewModel
        {
            get { return base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
