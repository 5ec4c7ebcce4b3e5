/*
 * Lists past surveys and offers per-row actions in a custom dialog. Tapping a row reads that row's
 * status and survey name from the view model and fills up to three option slots plus a cancel
 * slot. Status 0 gives resend and email, status 1 adds delete, and any other status gives go to,
 * email and delete. Each option runs a view model command with the row position and dismisses the
 * dialog. The update control asks for confirmation before it runs the sync command. A nested
 * dialog fragment builds the same choices with a standard alert dialog.
 */
using Android.App;
using Android.Widget;
using Android.OS;

using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Shared.Attributes;

using MelbeTo.Core.ViewModels;
using Android.Views;
using Android.Content;

namespace MelbeTo.Droid
{
	[Activity (Label = "Melbeto",
		Theme="@style/AppTheme",
		LaunchMode = Android.Content.PM.LaunchMode.Standard,
		Name = "com.melbeto.droid.activities.HistoryActivity")]
    public class HistoryActivity : MvxCachingFragmentCompatActivity<HistoryViewModel>
    {
        protected Android.App.ProgressDialog progress;

        /// <summary>
        /// Dialog fragment offering the history actions for a row. It keeps the view model and
        /// position it was given in its constructor, so it carries no state through a Bundle: one
        /// the platform recreates closes at once.
        /// </summary>
        public class HistoryDialogFragment: Android.Support.V4.App.DialogFragment
        {
            /// <summary>
            /// These are set only by the three-argument constructor. The parameterless constructor
            /// leaves them null and zero.
            /// </summary>
            readonly HistoryViewModel _viewModel;
            readonly Context _context;
            readonly int _position;

            /// <summary>
            /// The platform recreates a shown dialog fragment through this constructor after a
            /// rotation or a restart.
            /// </summary>
            public HistoryDialogFragment()
            {
            }

            public HistoryDialogFragment(Context context, BaseViewModel vm, int position)
            {
                _context = context;
                // The cast throws if the view model passed in is not a HistoryViewModel.
                _viewModel = (HistoryViewModel)vm;
                _position = position;
            }

            /// <summary>A recreated fragment has no view model, so it shows no dialog and goes.</summary>
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                if (_viewModel == null)
                {
                    // Turning ShowsDialog off before Dismiss means no dialog is built, so
                    // OnCreateDialog never calls GetStatus on a null view model.
                    ShowsDialog = false;
                    Dismiss();
                }
            }

            public override Dialog OnCreateDialog(Bundle savedInstanceState)
            {
                int status = _viewModel.GetStatus(_position);
                string surveyName = _viewModel.GetSurveyName(_position);

                AlertDialog.Builder builder = new AlertDialog.Builder(this.Context);
                // This matches the list dialog's mapping. Status 0 has a cancel negative button
                // that only closes, while other statuses put delete there instead.
                if (status == 0)
                {
                    builder.SetMessage(surveyName + " - Click anywhere outside the dialog to cancel").SetPositiveButton("RESEND", (sender, e) => { _viewModel.ChooseResendCommand.Execute(_position); })
                        .SetNeutralButton("EMAIL SUPPORT", (sender, e) => { _viewModel.ChooseEmailCommand.Execute(_position); })
                           .SetNegativeButton("CANCEL", (sender, e) => { });
                }
                else if (status == 1)
                {
                    builder.SetMessage(surveyName + " - Click anywhere outside the dialog to cancel").SetPositiveButton("RESEND", (sender, e) => { _viewModel.ChooseResendCommand.Execute(_position); })
                        .SetNeutralButton("EMAIL SUPPORT", (sender, e) => { _viewModel.ChooseEmailCommand.Execute(_position); })
                           .SetNegativeButton("DELETE", (sender, e) => { _viewModel.DeleteCommand.Execute(_position); });
                }
                else
                {
                    builder.SetMessage(surveyName + " - Click anywhere outside the dialog to cancel").SetPositiveButton("GO TO", (sender, e) => { _viewModel.IncompleteCommand.Execute(_position); })
                        .SetNeutralButton("EMAIL SUPPORT", (sender, e) => { _viewModel.ChooseEmailCommand.Execute(_position); })
                           .SetNegativeButton("DELETE", (sender, e) => { _viewModel.DeleteCommand.Execute(_position); });                        
                }

                return builder.Create();
            }
        }


        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.history);

            var listView = FindViewById<ListView>(Resource.Id.historyListView);
            listView.ItemClick += listView_ItemClick;

            // The update control is a LinearLayout that acts as a button.
            var button = FindViewById<LinearLayout>(Resource.Id.updateHistory);

            button.Click += (object sender, System.EventArgs e) => {
                // The dialog_alert layout holds a title, three option slots and a cancel slot.
                // This confirmation uses only the first slot, labelled OK, and hides the rest.
                Dialog alert = new Dialog(this, Resource.Style.Dialog);
                alert.SetContentView(Resource.Layout.dialog_alert);

                TextView text = (TextView)alert.FindViewById(Resource.Id.alertTitle);
                text.Text = "This could take a couple of minutes...";

                TextView option1 = (TextView)alert.FindViewById(Resource.Id.option1);
                TextView option2 = (TextView)alert.FindViewById(Resource.Id.option2);
                TextView option3 = (TextView)alert.FindViewById(Resource.Id.option3);
                TextView cancel = (TextView)alert.FindViewById(Resource.Id.cancelOption);

                option1.Text = "OK";
                option1.Click += (object sender2, System.EventArgs e2) =>
                {
                    // The confirmation closes before the sync command starts.
                    alert.Dismiss();
                    ViewModel.SyncCommand.Execute(null);
                };

                option2.Visibility = Android.Views.ViewStates.Gone;
                option3.Visibility = Android.Views.ViewStates.Gone;
                cancel.Visibility = Android.Views.ViewStates.Gone;
                alert.Show();
            };

        }

        /// <summary>
        /// Each tap builds a fresh dialog. The Click handlers added by the Create methods therefore
        /// never pile up on reused views.
        /// </summary>
        void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Dialog alert = new Dialog(this, Resource.Style.Dialog);
            alert.SetContentView(Resource.Layout.dialog_alert);

            TextView text = (TextView) alert.FindViewById(Resource.Id.alertTitle);
            TextView option1 = (TextView) alert.FindViewById(Resource.Id.option1);
            TextView option2 = (TextView)alert.FindViewById(Resource.Id.option2);
            TextView option3 = (TextView)alert.FindViewById(Resource.Id.option3);
            TextView cancel = (TextView)alert.FindViewById(Resource.Id.cancelOption);

            // e.Position is the tapped row, and it indexes the view model's history for both the
            // status and the name.
            int status = ViewModel.GetStatus(e.Position);
            string surveyName = ViewModel.GetSurveyName(e.Position);
          
            text.Text = surveyName;

            if (status == 0)
            {
                CreateResendButton(option1, e.Position, alert);
                CreateEmailButton(option2, e.Position, alert);
                // Status 0 offers no delete, so the third slot is hidden.
                option3.Visibility = Android.Views.ViewStates.Gone;
            }
            else if (status == 1)
            {
                CreateResendButton(option1, e.Position, alert);
                CreateEmailButton(option2, e.Position, alert);
                CreateDeleteButton(option3, e.Position, alert);
            }
            else
            {                
                CreateGoToButton(option1, e.Position, alert);
                CreateEmailButton(option2, e.Position, alert);
                CreateDeleteButton(option3, e.Position, alert);                
            }

            // The cancel slot is always shown and only dismisses the dialog.
            CreateCancelButton(cancel, e.Position, alert);
            alert.Show();

        }

        /// <summary>
        /// Each Create method sets a slot's label and adds a Click handler that captures the row
        /// position and the dialog. Resend dismisses before running its command, while go to, email
        /// and delete run the command first.
        /// </summary>
        private void CreateResendButton(TextView tv, int position, Dialog tempDialog)
        {
            tv.Text = "RESEND";            

            tv.Click += (object e, System.EventArgs o) =>
            {
                tempDialog.Dismiss();
                ViewModel.ChooseResendCommand.Execute(position);
            };
        }

        private void CreateEmailButton(TextView tv, int position, Dialog tempDialog)
        {
            tv.Text = "EMAIL SUPPORT";            

            tv.Click += (object e, System.EventArgs o) =>
            {
                ViewModel.ChooseEmailCommand.Execute(position);
                tempDialog.Dismiss();
            };
        }

        private void CreateGoToButton(TextView tv, int position, Dialog tempDialog)
        {
            tv.Text = "GO TO";

            tv.Click += (object e, System.EventArgs o) =>
            {
                ViewModel.IncompleteCommand.Execute(position);
                tempDialog.Dismiss();
            };
        }

        private void CreateDeleteButton(TextView tv, int position, Dialog tempDialog)
        {
            tv.Text = "DELETE";

            tv.Click += (object e, System.EventArgs o) =>
            {
                ViewModel.DeleteCommand.Execute(position);
                tempDialog.Dismiss();
            };
        }

        private void CreateCancelButton(TextView tv, int position, Dialog tempDialog)
        {
            tv.Text = "CANCEL";

            tv.Click += (object e, System.EventArgs o) =>
            {
                tempDialog.Dismiss();
            };
        }
    }
}
