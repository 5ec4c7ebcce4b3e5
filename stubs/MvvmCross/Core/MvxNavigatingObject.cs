// Stand-in for the MVVM framework's navigating base (ShowViewModel, Close, ChangePresentation).
// Requests go, on the main thread, to the IMvxViewPresenter registered in Mvx.
using System;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
	public abstract class MvxNavigatingObject
	{
		protected void ShowViewModel<TViewModel> () where TViewModel : IMvxViewModel
		{
			ShowViewModel (typeof (TViewModel), null, null, this);
		}

		/// <summary>The object's public properties become the Init parameter values by name.</summary>
		protected void ShowViewModel<TViewModel> (object parameterValuesObject) where TViewModel : IMvxViewModel
		{
			ShowViewModel (typeof (TViewModel), MvxBundle.FromObject (parameterValuesObject), null, this);
		}

		protected void ShowViewModel<TViewModel> (IMvxBundle parameterBundle) where TViewModel : IMvxViewModel
		{
			ShowViewModel (typeof (TViewModel), parameterBundle, null, this);
		}

		protected void ShowViewModel (Type viewModelType)
		{
			ShowViewModel (viewModelType, null, null, this);
		}

		protected void ShowViewModel (Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle, object requestedBy)
		{
			var request = new MvxViewModelRequest (viewModelType, parameterBundle, presentationBundle, requestedBy);
			var presenter = Presenter;
			MvxMainThread.Run (() => presenter.Show (request));
		}

		protected void ChangePresentation (MvxPresentationHint hint)
		{
			var presenter = Presenter;
			MvxMainThread.Run (() => presenter.ChangePresentation (hint));
		}

		protected void Close (IMvxViewModel viewModel)
		{
			var presenter = Presenter;
			MvxMainThread.Run (() => presenter.Close (viewModel));
		}

		static IMvxViewPresenter Presenter {
			get {
				IMvxViewPresenter presenter;
				// A missing presenter throws here, unlike MvvmCross, where navigation goes through
				// the view dispatcher and ShowViewModel returns false when there is none.
				if (!Mvx.TryResolve (out presenter))
					throw new InvalidOperationException ("No IMvxViewPresenter is registered in Mvx: the platform must register one before navigating");
				return presenter;
			}
		}
	}
}
