/*
 * Launch screen view model that only traces its creation and keeps the sync service passed in
 * through constructor injection.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using Acr.DeviceInfo;
using MvvmCross.Plugins.Messenger;
using Plugin.Settings;
using Xamarin;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Services;
using MelbeTo.Core.Helpers;

namespace MelbeTo.Core.ViewModels
{
    public class LaunchScreenViewModel : MvxViewModel
    {
        ISyncService _syncService;

        /// <summary>
        /// Both services are supplied by the MvvmCross container when the view model is created.
        /// </summary>
        public LaunchScreenViewModel(ISyncService SyncService, IReachabilityService reachabilityService)
        {
            MvxTrace.Trace("LaunchScreenViewModel()");

            _syncService = SyncService;

        }
    }
}
