// Stand-in for the MVVM framework's view presenter: the platform registers one in Mvx and
// receives every navigation request of the view models.
using MvvmCross.Core.ViewModels;

namespace MvvmCross.Core.Navigation
{
	public interface IMvxViewPresenter
	{
		/// <summary>Opens the view for request.ViewModelType (view model built by MvxViewModelLoader).</summary>
		void Show (MvxViewModelRequest request);

		/// <summary>Closes the view showing this view model.</summary>
		void Close (IMvxViewModel viewModel);

		void ChangePresentation (MvxPresentationHint hint);
	}
}
