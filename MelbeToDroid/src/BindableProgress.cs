/*
 * Shows a progress dialog with a title and message while Visible is true, so a binding can toggle
 * it. Setting Visible to true builds and shows a new ProgressDialog from the current ProgressTitle
 * and ProgressMessage, which are read only at that moment. Setting it to false dismisses the
 * dialog and drops the reference, and Destroy does the same when a dialog is open.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace MelbeTo.Droid
{
    public class BindableProgress
    {
        private ProgressDialog _progressDialog;
        private Context _context;

        public string ProgressTitle
        {
            get;
            set;
        }

        public string ProgressMessage
        {
            get;
            set;
        }

        public bool Visible
        {
            get { return (_progressDialog != null); }
            set
            {
                // A repeated value is ignored, so true never stacks two dialogs and false with no
                // dialog never dismisses null.
                if (value == Visible)
                    return;

                if (value)
                {
                    _progressDialog = new ProgressDialog(_context);
                    _progressDialog.SetTitle(ProgressTitle);
                    _progressDialog.SetMessage(ProgressMessage);
                    _progressDialog.Show();
                }
                else
                {
                    _progressDialog.Dismiss();
                    _progressDialog = null;
                }
            }
        }

        public BindableProgress(Context context)
        {
            _context = context;
        }

        public void Destroy()
        {
            if (_progressDialog != null)
            {
                _progressDialog.Dismiss();
                _progressDialog = null;
            }
        }
    }
}
