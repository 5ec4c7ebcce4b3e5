namespace MelbeTo.Core.ViewModels
{
    /// <summary>
    /// Intro viewmodel.
    /// </summary>
    public class AboutViewModel : BaseViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutViewModel"/> class.
        /// </summary>
        public AboutViewModel()
        {
        }

    }
}
