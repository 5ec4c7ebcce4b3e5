/*
 * Shows a video whose asset URL comes from the navigation bundle, and closes when the back command
 * runs.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using System.Windows.Input;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;

namespace MelbeTo.Core.ViewModels
{
	public class VideoPlaybackViewModel : BaseViewModel
	{
        private string _assetURL;
        MvxCommand _chooseBackCommand;

        public VideoPlaybackViewModel()
        {

        }

        public string AssetURL
        {
            get
            {
                return _assetURL;
            }
            set
            {
                _assetURL = value;
                RaisePropertyChanged(() => AssetURL);
            }
        }

        /// <summary>
        /// The bundle must carry the "assetURL" key; the Data dictionary's indexer throws
        /// KeyNotFoundException when it is missing. Setting the property notifies the view of the
        /// URL.
        /// </summary>
        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
			AssetURL = parameters.Data["assetURL"];
        }

        public ICommand ChooseBackCommand
        {
            get
            {
                _chooseBackCommand = _chooseBackCommand ?? new MvxCommand(ChooseBack);
                return _chooseBackCommand;
            }
        }

        private void ChooseBack()
        {
            Close(this);
        }
	}
}
