/*
 * Shows a currency-amount question page. The base class supplies the view, and a text watcher
 * keeps the cursor at the end of the amount field. An alert dialog's visibility and message are
 * bound to the view model's AlertVisible and AlertMessage.
 */
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    [Register("melbeto.droid.fragments.CurrencyQuestionFragment")]
    public class CurrencyQuestionFragment : BaseQuestionFragment<CurrencyQuestionViewModel>
    {
        /// <summary>
        /// A new dialog is made in each OnCreateView with that view's context, and the binding set
        /// there keeps its Visible and Message in step with the view model.
        /// </summary>
        protected BindableAlertDialog _alert;

        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_currency_question; }
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle bundle)
        {
            // The base must produce the view first, because both the EditText and the dialog's
            // context are taken from it.
            var view = base.OnCreateView(inflater, container, bundle);

            _alert = new BindableAlertDialog(view.Context, ViewModel);

            // The layout must contain this id; otherwise editText is null and adding the watcher
            // throws.
            EditText editText = view.FindViewById<EditText>(Resource.Id.editCommentText);
            // Keeps the cursor at the end of the text after every change to the amount.
            editText.AddTextChangedListener(new CurrencyUpdater { CurrencyText = editText });

            // Binding only takes effect at Apply, and _alert has to exist before Bind, which is
            // why it is built above.
            var set = this.CreateBindingSet<CurrencyQuestionFragment, CurrencyQuestionViewModel>();
            set.Bind(_alert).For(p => p.Visible).To(vm => vm.AlertVisible);
            set.Bind(_alert).For(p => p.Message).To(vm => vm.AlertMessage);
            set.Apply();

            return view;
        }

        /// <summary>
        /// Hides the base property and forwards both ways to it, so code here gets
        /// CurrencyQuestionViewModel members without a cast.
        /// </summary>
        public new CurrencyQuestionViewModel ViewModel
        {
            get { return base.ViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Text watcher that only moves the cursor; the other callbacks do nothing.
        /// </summary>
        private class CurrencyUpdater : Java.Lang.Object, ITextWatcher
        {
            /// <summary>
            /// Set through the object initializer before the watcher is registered, so
            /// AfterTextChanged never reads it as null.
            /// </summary>
            public EditText CurrencyText;

            public void AfterTextChanged(IEditable s)
            {
                // Setting the selection does not change the text, so this does not fire the
                // watcher again.
                CurrencyText.SetSelection(CurrencyText.Text.Length);
            }

            /// <summary>
            /// Left empty because ITextWatcher requires all three callbacks.
            /// </summary>
            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
            {               
            }

            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {
            }
        }
    }
}
