/*
 * Lets the user view the app version and change the server setting, which is read and written
 * straight through the Settings helper rather than held in this view model. Init records the value
 * on entry in OldServer, and Save and Done use it to roll the setting back.
 */
using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Location;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using Settings = MelbeTo.Core.Helpers.Settings;

namespace MelbeTo.Core.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
		#region Private Variables

        private readonly Services.IReachabilityService _reachabilityService;
        private MvxCommand _doneCommand;
        private MvxCommand _saveCommand;
        /// <summary>
        /// Holds the server value captured in Init for rollback; empty until Init runs.
        /// </summary>
        private string _oldServer = string.Empty;

        #endregion

		#region Constructor

        public SettingsViewModel()
        {
            MvxTrace.Trace("SettingsViewModel()");
            _reachabilityService = Mvx.Resolve<Services.IReachabilityService>();
        }

		#endregion

		#region Properties	

        public string Server
        {
            get { return Settings.ServerSettings; }
            // Writes the persisted setting at once, with no change notification, so a value bound
            // here is already stored before Save or Done decides whether to keep it.
            set { Settings.ServerSettings = value; }
        }
        public string OldServer
        {
            get { return _oldServer; }
            set { _oldServer = value; }
        }

        public string Version
        {
            get { return Settings.VersionSettings; }
        }

		public void Init()
		{
			this.Init(null);
			// Captured after Init(null), so OldServer holds the setting as stored when the screen
			// opened.
			OldServer = this.Server;
		}
		#endregion

		#region ICommands

        public ICommand DoneCommand
        {
            get
            {
                _doneCommand = _doneCommand ?? new MvxCommand(Done);
                return _doneCommand;
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                _saveCommand = _saveCommand ?? new MvxCommand(Save);
                return _saveCommand;
            }
        }

        #endregion


		#region Private Methods

        private void Done()
        {
            Server = OldServer;
            Close(this);
        }

        /// <summary>
        /// If the host cannot be reached, the setting is restored to the value from Init and the
        /// screen stays open. Done closes without checking and restores the value from Init.
        /// </summary>
        private void Save()
        {
            if (_reachabilityService.IsHostReachable(Server))
            {
                Close(this);
            }
            else
            {
                Server = OldServer;
                // Raised here because the Server setter sends no notification; without it the view
                // would keep showing the rejected value.
                RaisePropertyChanged(() => Server);
            }
        }

        #endregion	

    }
}
