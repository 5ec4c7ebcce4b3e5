/*
 * Final survey screen: its send button runs two checks in order before it executes
 * CompleteSurveyCommand. A non-empty picture validation message shows a dialog with only a back
 * button and stops there. Unanswered questions show a dialog that offers both submit and back, so
 * the user may still send. Both dialogs reuse one message layout and hide the views they do not
 * need; with no problems found, the command runs at once.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using System;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    [Register("melbeto.droid.fragments.CompleteSurveyFragment")]
    public class CompleteSurveyFragment : MvxFragment<CompleteSurveyViewModel>
    {
        /// <summary>
        /// Not an override, since this class derives from MvxFragment directly; only its own
        /// OnCreateView reads it.
        /// </summary>
        protected int FragmentId => Resource.Layout.fragment_complete_survey;

        public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The base result is dropped; the returned view comes from BindingInflate so its
            // bindings belong to this fragment.
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(FragmentId, null);

            // The handler is attached to each newly created view, so it reads ViewModel at click
            // time rather than at creation.
            view.FindViewById<TextView>(Resource.Id.sendSurveyButton).Click += delegate(object sender, EventArgs e)
            {
                // Any non-empty string counts as a failure and is shown to the user word for word.
                string validation = ViewModel.GetValidatedPictures();
                if(!string.IsNullOrEmpty(validation))
                {
                    Dialog tempDialog = new Dialog(view.Context, Resource.Style.dialog_untheme);
                    tempDialog.SetContentView(Resource.Layout.dialog_message);
                    TextView messageTextView = (TextView)tempDialog.FindViewById(Resource.Id.messageTextView);
                    TextView titleTextView = (TextView)tempDialog.FindViewById(Resource.Id.titleTextView);
                    TextView submitTextView = (TextView)tempDialog.FindViewById(Resource.Id.submitTextView);
                    TextView autoByTextView = (TextView)tempDialog.FindViewById(Resource.Id.autoByTextView);
                    TextView backTextView = (TextView)tempDialog.FindViewById(Resource.Id.cancelTextView);
                    messageTextView.Text = validation ;
                    // Title, submit and auto-by views are hidden, so back is the only action
                    // offered.
                    titleTextView.Visibility = Android.Views.ViewStates.Gone;
                    submitTextView.Visibility = Android.Views.ViewStates.Gone;
                    autoByTextView.Visibility = Android.Views.ViewStates.Gone;

                    CreateBackButton(backTextView, tempDialog);
                    tempDialog.Show();
					// Returning here blocks sending entirely; a picture problem cannot be
					// overridden, unlike unanswered questions below.
					return;
                }

                int numberAnswered = ViewModel.GetNumberOfQuestionsAnswered();
                int numberOfQuestions = ViewModel.GetNumberOfQuestions();
                // For example, with 10 questions and 7 answered the message reads "You have not
                // answered\n 3 of 10 questions", and submit still lets the user send.
                if (numberAnswered < numberOfQuestions)
                {
                    Dialog tempDialog = new Dialog(view.Context, Resource.Style.dialog_untheme);
                    tempDialog.SetContentView(Resource.Layout.dialog_message);
                    TextView messageTextView = (TextView)tempDialog.FindViewById(Resource.Id.messageTextView);
                    TextView titleTextView = (TextView)tempDialog.FindViewById(Resource.Id.titleTextView);
                    TextView submitTextView = (TextView)tempDialog.FindViewById(Resource.Id.submitTextView);
                    TextView autoBytextView = (TextView)tempDialog.FindViewById(Resource.Id.autoByTextView);
                    TextView cancelTextView = (TextView)tempDialog.FindViewById(Resource.Id.cancelTextView);
					messageTextView.Text = "You have not answered\n " + (numberOfQuestions - numberAnswered) + " of " + numberOfQuestions + " questions";
					CreateSubmitButton(submitTextView, tempDialog);
                    titleTextView.Visibility = Android.Views.ViewStates.Gone;
                    autoBytextView.Visibility = Android.Views.ViewStates.Gone;
                    CreateBackButton(cancelTextView, tempDialog);
                    tempDialog.Show();
					return;
                }
                // at this point all questions have been answered and validated
                ViewModel.CompleteSurveyCommand.Execute(0);
				return;
            };

            return view;
        }

		/// <summary>
		/// Submit runs the same command with the same argument as the direct path, then closes the
		/// dialog.
		/// </summary>
		private void CreateSubmitButton(TextView tv, Dialog tempDialog)
		{
			tv.Text = "SUBMIT";
            tv.Click += delegate(object e, EventArgs o)
            {
                ViewModel.CompleteSurveyCommand.Execute(0);
                tempDialog.Dismiss();
                return;
            };
        }

		/// <summary>
		/// Back only closes the dialog and leaves the survey unsent.
		/// </summary>
		private void CreateBackButton(TextView tv, Dialog tempDialog)
		{
            tv.Text = "BACK";
            tv.Click += delegate (object e, EventArgs o)
            {
                tempDialog.Dismiss();
                return;
            };
        }

        public new CompleteSurveyViewModel ViewModel
        {
            get { return base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
