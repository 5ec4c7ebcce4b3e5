using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace MelbeTo.Droid.Fragments
{
    /// <summary>
    /// Base for the question pages: inflates the layout named by FragmentId with bindings and
    /// shows the "n of m" counter the host gives it.
    /// </summary>
    public abstract class BaseQuestionFragment : MvxFragment
    {
        private string _multiSelectCounter;

        protected abstract int FragmentId { get; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(FragmentId, null);
            ShowMultiSelectCounter(view);

            return view;
        }

        /// <summary>
        /// The host sets the counter before the fragment's view exists, so it is kept until then.
        /// </summary>
        public void SetMultiSelectCounter(string counter)
        {
            _multiSelectCounter = counter;

            if (View != null)
                ShowMultiSelectCounter(View);
        }

        private void ShowMultiSelectCounter(View view)
        {
            var counterText = view.FindViewById<TextView>(Resource.Id.multiSelectCounter);
            counterText.Text = _multiSelectCounter;
            counterText.Visibility = _multiSelectCounter == null ? ViewStates.Gone : ViewStates.Visible;
        }
    }

    /// <summary>
    /// Gives subclasses a typed ViewModel.
    /// </summary>
    public abstract class BaseQuestionFragment<TViewModel> : BaseQuestionFragment
        where TViewModel : class, MvvmCross.Core.ViewModels.IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
