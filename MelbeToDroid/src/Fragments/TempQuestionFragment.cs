/*
 * Temperature question page: the base class inflates fragment_temp_question with its bindings,
 * then a dialog follows the view model's alert flag and message, and the reference images button
 * sends a request through the messenger.
 */
using Android.Runtime;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Core.Helpers;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    /// <summary>
    /// A temperature typed in or marked N/A, the override flag and the probe status. Its
    /// reference images button asks the screen showing the question to list them.
    /// </summary>
    [Register("melbeto.droid.fragments.TempQuestionFragment")]
    public class TempQuestionFragment : BaseQuestionFragment<TempQuestionViewModel>
    {
        protected BindableAlertDialog _alert;

        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_temp_question; }
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle bundle)
        {
            var view = base.OnCreateView(inflater, container, bundle);

            // With no view model passed, pressing OK sets AlertVisible to false on the hosting
            // activity's view model.
            _alert = new BindableAlertDialog(view.Context);

            var set = this.CreateBindingSet<TempQuestionFragment, TempQuestionViewModel>();
            set.Bind(_alert).For(p => p.Visible).To(vm => vm.AlertVisible);
            set.Bind(_alert).For(p => p.Message).To(vm => vm.AlertMessage);
            set.Apply();

            // The handler only publishes; a messenger subscriber lists the images, found by the
            // question's id, the survey id and this view model's Id.
            view.FindViewById<Button>(Resource.Id.referenceImages).Click += (sender, args) =>
                Mvx.Resolve<IMvxMessenger>().Publish(new ShowReferenceImagesMessage(this, ViewModel.Question.QuestionId, ViewModel.SurveyId, ViewModel.Id));

            return view;
        }
    }
}
