using MvvmCross.Core.ViewModels;

namespace MelbeTo.Core.Presentation
{
    /// <summary>
    /// Service for controlling the presentation of ViewModels in several windows
    /// </summary>
    public interface IPresenterService
    {
        /// <summary>
        /// Changes the presentation window based upon a hint
        /// </summary>
        /// <param name="hint">Hint.</param>
        void ChangePresentation(MvxPresentationHint hint);
    }
}
