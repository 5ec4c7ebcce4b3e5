/*
 * Shows an Android alert dialog that is driven by three bindable properties, so a view model can
 * open and close it through data binding. BindTo links Message, Level and Visible to the view
 * model's alert properties. Setting Visible to true builds and shows a dialog from the current
 * Message and Level, and setting it to false dismisses that dialog. The only state is the dialog
 * reference, and Visible reports whether it exists. Destroy closes any open dialog when the host
 * goes away.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using MelbeTo.Common;
using MelbeTo.Core.ViewModels;
using MvvmCross.Binding.BindingContext;

namespace MelbeTo.Droid
{
    public class BindableAlertDialog
    {
        /// <summary>
        /// Holds a value exactly while a dialog is on screen, and Visible reads its state from this
        /// field.
        /// </summary>
        private AlertDialog _alertDialog;
        private Context _context;
        /// <summary>
        /// This is optional. When it is given, OK clears the alert on this view model instead of on
        /// the hosting screen's view model.
        /// </summary>
        private BaseViewModel _viewModel;

        public string Message
        {
            get;
            set;
        }

        public AlertLevel Level
        {
            get;
            set;
        }

        public bool Visible
        {
            get { return (_alertDialog != null); }
            set
            {
                // A repeated value is ignored. A binding that sets true twice does not stack a
                // second dialog, and a false with no dialog never reaches Dismiss on null.
                if (value == Visible)
                    return;

                if (value)
                {
                    // OK writes AlertVisible = false back to the view model given (a fragment's),
                    // else to the hosting screen's view model, so the binding and the dialog stay
                    // in step. Hosts of other types get no write-back.
                    _alertDialog = new AlertDialog.Builder(_context)
                             .SetPositiveButton("OK", (o, args) =>
                             {
                                 if (_viewModel != null)
                                     _viewModel.AlertVisible = false;
                                 else if (_context is MvvmCross.Droid.Support.V7.AppCompat.MvxCachingFragmentCompatActivity)
                                     ((_context as MvvmCross.Droid.Support.V7.AppCompat.MvxCachingFragmentCompatActivity).ViewModel as BaseViewModel).AlertVisible = false;
                                 else if (_context is MvvmCross.Droid.Views.MvxActivity)
                                     ((_context as MvvmCross.Droid.Views.MvxActivity).ViewModel as BaseViewModel).AlertVisible = false;
                             }).Create();

                    // Message and Level are read only here, at show time. Changing them while the
                    // dialog is open does not update it.
                    _alertDialog.SetMessage(Message);

                    // Every named level uses the info title except Diagnostic, which uses the
                    // error title. Information, Validation, Debug and Diagnostic get the help
                    // icon, while Warning, Critical and Network get the info icon. Any other value
                    // falls to default, which gives the success title with the help icon.
                    switch (Level)
                    {
                        case AlertLevel.Information:
                            _alertDialog.SetTitle(Resource.String.alert_message_label_info);
                            _alertDialog.SetIcon(Resource.Drawable.Light_Help);
                            break;
                        case AlertLevel.Warning:
                            _alertDialog.SetTitle(Resource.String.alert_message_label_info);
                            _alertDialog.SetIcon(Resource.Drawable.Light_Info);
                            break;
                        case AlertLevel.Critical:
                            _alertDialog.SetTitle(Resource.String.alert_message_label_info);
                            _alertDialog.SetIcon(Resource.Drawable.Light_Info);
                            break;
                        case AlertLevel.Network:
                            _alertDialog.SetTitle(Resource.String.alert_message_label_info);
                            _alertDialog.SetIcon(Resource.Drawable.Light_Info);
                            break;
                        case AlertLevel.Validation:
                            _alertDialog.SetTitle(Resource.String.alert_message_label_info);
                            _alertDialog.SetIcon(Resource.Drawable.Light_Help);
                            break;
                        case AlertLevel.Debug:
                            _alertDialog.SetTitle(Resource.String.alert_message_label_info);
                            _alertDialog.SetIcon(Resource.Drawable.Light_Help);
                            break;
                        case AlertLevel.Diagnostic:
                            _alertDialog.SetTitle(Resource.String.alert_message_label_error);
                            _alertDialog.SetIcon(Resource.Drawable.Light_Help);
                            break;
                        default:
                            _alertDialog.SetTitle(Resource.String.alert_message_label_success);
                            _alertDialog.SetIcon(Resource.Drawable.Light_Help);
                            break;
                    }



                    _alertDialog.Show();
                }
                else
                {
                    // Dismiss releases the window, as the reference is dropped; the next show
                    // builds a fresh dialog.
                    _alertDialog.Dismiss();
                    _alertDialog = null;
                }
            }
        }

        /// <summary>
        /// The context both builds the dialog and, when no view model is passed, serves as the host
        /// whose view model OK clears.
        /// </summary>
        public BindableAlertDialog(Context context, BaseViewModel viewModel = null)
        {
            _context = context;
            _viewModel = viewModel;
        }

        /// <summary>
        /// Closes an open dialog without writing AlertVisible back. With no dialog open, it does
        /// nothing.
        /// </summary>
        public void Destroy()
        {
            if (_alertDialog != null)
            {
                _alertDialog.Dismiss();
                _alertDialog = null;
            }
        }

        /// <summary>
        /// Binds Message, Level and then Visible to the alert of the owner's view model, so the
        /// message and level are set when the dialog opens.
        /// </summary>
        public void BindTo<TOwner, TViewModel>(TOwner owner) where TOwner : class, IMvxBindingContextOwner where TViewModel : BaseViewModel
        {
            var set = owner.CreateBindingSet<TOwner, TViewModel>();
            set.Bind(this).For(p => p.Message).To(vm => vm.AlertMessage);
            set.Bind(this).For(p => p.Level).To(vm => vm.AlertLevel);
            set.Bind(this).For(p => p.Visible).To(vm => vm.AlertVisible);
            // None of the three bindings take effect until Apply runs.
            set.Apply();
        }
    }
}
