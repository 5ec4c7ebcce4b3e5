using Android.OS;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using System;
using System.Globalization;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    [Register("melbeto.droid.fragments.DateQuestionFragment")]
    public class DateQuestionFragment : BaseQuestionFragment<DateQuestionViewModel>, Android.App.DatePickerDialog.IOnDateSetListener
    {
        private EditText datePickerText;

        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_date_question; }
        }

        public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle bundle)
        {
            var view = base.OnCreateView(inflater, container, bundle);

            datePickerText = view.FindViewById<EditText>(Resource.Id.editCommentText);
            // Not focusable, so the keyboard never opens; tapping opens the date picker instead.
            datePickerText.Focusable = false;
            datePickerText.Click += delegate (object e, EventArgs o) {
                string defaultText = datePickerText.Text;
                if (String.IsNullOrEmpty(defaultText))
                {
                    // When empty, the picker starts at today, written as month/day/year like the
                    // view model's answer text.
                    defaultText = String.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateTime.Now);
                }
                // The text is the view model's invariant month/day/year in any culture, so it is
                // read with that format, not the culture's own date order.
                var newFragment = new DatePickerDialogFragment(Activity, DateTime.ParseExact(defaultText, "MM/dd/yyyy", CultureInfo.InvariantCulture), this);
                newFragment.Show(FragmentManager, "date");
            };

            var set = this.CreateBindingSet<DateQuestionFragment, DateQuestionViewModel>();
            set.Bind(datePickerText).To(vm => vm.DateAnswerString);
            set.Apply();

            return view;
        }

        public new DateQuestionViewModel ViewModel
        {
            get { return base.ViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Receives the date chosen in the picker and stores it on the view model.
        /// </summary>
        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // in java monthOfYear is a 0-11 int so January = 0
            var date = new DateTime(year, monthOfYear + 1, dayOfMonth);

            ViewModel.DateAnswer = date;
        }

        /// <summary>
        /// Opens a platform date picker at the given date and reports the result to the listener.
        /// </summary>
        public class DatePickerDialogFragment : Android.Support.V4.App.DialogFragment
        {
            private readonly Context _context;
            private DateTime _date;
            private readonly Android.App.DatePickerDialog.IOnDateSetListener _listener;

            /// <summary>
            /// The platform recreates a shown dialog fragment through this constructor after a
            /// rotation or a restart.
            /// </summary>
            public DatePickerDialogFragment()
            {
            }

            public DatePickerDialogFragment(Context context, DateTime date, Android.App.DatePickerDialog.IOnDateSetListener listener)
            {
                _context = context;
                _date = date;
                _listener = listener;
            }

            /// <summary>
            /// A recreated fragment has no date or listener, so it shows no picker and goes; the
            /// field opens a new one on the next tap.
            /// </summary>
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                if (_listener == null)
                {
                    ShowsDialog = false;
                    Dismiss();
                }
            }

            public override Dialog OnCreateDialog(Bundle savedState)
            {
                // Android months run from 0 to 11, so one is subtracted here and added back in
                // OnDateSet.
                return new DatePickerDialog(_context, _listener, _date.Year, _date.Month - 1, _date.Day);
            }
        }
    }
}
