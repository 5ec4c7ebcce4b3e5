/*
 * Lets the user act on one entry of an account history list. Tapping a row builds a custom dialog
 * titled with that entry's name. Its options run the view model's resend, email or delete command
 * for the tapped position, or just close the dialog. The nested HistoryDialogFragment offers the
 * same actions through a standard alert dialog and picks its buttons from the entry's status. It
 * gets its view model and position through its constructor, not through a bundle. No state is kept
 * between taps: each tap captures its position in new handlers.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Core.ViewModels;
using AlertDialog = Android.App.AlertDialog;

namespace MelbeTo.Droid
{
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.AccountHistoryActivity")]
    public class AccountHistoryActivity : MvxCachingFragmentCompatActivity<AccountHistoryViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            // base.OnCreate comes first because the MvvmCross base sets up ViewModel, which the
            // click handler reads on every tap.
            base.OnCreate(bundle);

            // The list view lookup only succeeds once this layout is inflated, so SetContentView
            // must come before FindViewById.
            SetContentView(Resource.Layout.AccountHistoryPage);
            var listView = FindViewById<ListView>(Resource.Id.AccountHistoryList);
            listView.ItemClick += listView_ItemClick;
        }


        /// <summary>
        /// Builds a fresh dialog_alert for each tap: resend, email support, delete and cancel. The
        /// helpers only run their command, so each option also closes the dialog here.
        /// </summary>
        void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // A new Dialog for each tap means the click handlers added below go onto new views and
            // never pile up on those of an earlier tap.
            Dialog alert = new Dialog(this, Resource.Style.Dialog);
            alert.SetContentView(Resource.Layout.dialog_alert);

            TextView text = (TextView)alert.FindViewById(Resource.Id.alertTitle);
            TextView option1 = (TextView)alert.FindViewById(Resource.Id.option1);
            TextView option2 = (TextView)alert.FindViewById(Resource.Id.option2);
            TextView option3 = (TextView)alert.FindViewById(Resource.Id.option3);
            TextView cancel = (TextView)alert.FindViewById(Resource.Id.cancelOption);

            // e.Position is the adapter row index, and the same index goes to every command, so it
            // has to match the view model's own item order.
            text.Text = ViewModel.GetName(e.Position);
            CreateResendButton(option1, e.Position);
            CreateEmailButton(option2, e.Position);
            CreateDeleteButton(option3, e.Position);
            CreateCancelButton(cancel, e.Position, alert);
            foreach (TextView option in new[] { option1, option2, option3 })
                option.Click += (o, a) => alert.Dismiss();

            alert.Show();
        }

        /// <summary>
        /// The handler captures position as it was at the tap, and the command receives that index
        /// even if the list changes before the option is chosen.
        /// </summary>
        private void CreateResendButton(TextView tv, int position)
        {
            tv.Text = "RESEND";
            tv.Click += (e, o) =>
            {
                ViewModel.ChooseResendCommand.Execute(position);
            };
        }

        private void CreateEmailButton(TextView tv, int position)
        {
            tv.Text = "EMAIL SUPPORT";
            tv.Click += (e, o) =>
            {
                ViewModel.ChooseEmailCommand.Execute(position);
            };
        }

        private void CreateDeleteButton(TextView tv, int position)
        {
            tv.Text = "DELETE";
            tv.Click += (e, o) =>
            {
                ViewModel.DeleteCommand.Execute(position);
            };
        }

        /// <summary>
        /// CANCEL runs no command; it only dismisses the dialog passed in.
        /// </summary>
        private void CreateCancelButton(TextView tv, int position, Android.App.Dialog tempDialog)
        {
            tv.Text = "CANCEL";
            tv.Click += (e, o) =>
            {
                tempDialog.Dismiss();
            };
        }

        public class HistoryDialogFragment : Android.Support.V4.App.DialogFragment
        {
            private readonly HistoryViewModel _viewModel;
            private readonly Context _context;
            private readonly int _position;

            /// <summary>
            /// The platform recreates a shown dialog fragment through this constructor after a
            /// rotation or a restart.
            /// </summary>
            public HistoryDialogFragment()
            {
            }

            /// <summary>
            /// vm must be a HistoryViewModel: any other BaseViewModel makes the cast throw
            /// InvalidCastException, and a null passes through as null.
            /// </summary>
            public HistoryDialogFragment(Context context, BaseViewModel vm, int position)
            {
                _context = context;
                _viewModel = (HistoryViewModel)vm;
                _position = position;
            }

            /// <summary>A recreated fragment has no view model, so it shows no dialog and goes.</summary>
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                if (_viewModel == null)
                {
                    ShowsDialog = false;
                    Dismiss();
                }
            }

            /// <summary>
            /// _viewModel is read without a null check; OnCreate turns ShowsDialog off for a
            /// fragment recreated without one.
            /// </summary>
            public override Dialog OnCreateDialog(Bundle savedInstanceState)
            {
                var status = _viewModel.GetStatus(_position);

                var surveyName = _viewModel.GetSurveyName(_position);

                var builder = new AlertDialog.Builder(Context);

                // Status 0 offers RESEND, EMAIL SUPPORT and CANCEL. Status 1 swaps CANCEL for
                // DELETE. Any other value, negatives included, swaps RESEND for GO TO, which runs
                // IncompleteCommand.
                if (status == 0)
                {
                    // An alert dialog button closes the dialog after its handler runs, so the
                    // empty CANCEL handler only closes it, just as a tap outside does.
                    builder.SetMessage(surveyName + " - Click anywhere outside the dialog to cancel")
                        .SetPositiveButton("RESEND", (sender, e) =>
                        {
                            _viewModel.ChooseResendCommand.Execute(_position);
                        })
                        .SetNeutralButton("EMAIL SUPPORT", (sender, e) =>
                        {
                            _viewModel.ChooseEmailCommand.Execute(_position);
                        })
                        .SetNegativeButton("CANCEL", (sender, e) =>
                        {

                        });
                }
                else if (status == 1)
                {
                    builder.SetMessage(surveyName + " - Click anywhere outside the dialog to cancel")
                        .SetPositiveButton("RESEND", (sender, e) =>
                        {
                            _viewModel.ChooseResendCommand.Execute(_position);
                        })
                        .SetNeutralButton("EMAIL SUPPORT", (sender, e) =>
                        {
                            _viewModel.ChooseEmailCommand.Execute(_position);
                        })
                        .SetNegativeButton("DELETE", (sender, e) =>
                        {
                            _viewModel.DeleteCommand.Execute(_position);
                        });
                }
                else
                {
                    builder.SetMessage(surveyName + " - Click anywhere outside the dialog to cancel")
                        .SetPositiveButton("GO TO", (sender, e) =>
                        {
                            _viewModel.IncompleteCommand.Execute(_position);
                        })
                        .SetNeutralButton("EMAIL SUPPORT", (sender, e) =>
                        {
                            _viewModel.ChooseEmailCommand.Execute(_position);
                        })
                        .SetNegativeButton("DELETE", (sender, e) =>
                        {
                            _viewModel.DeleteCommand.Execute(_position);
                        });
                }

                return builder.Create();


            }
        }
    }
}
