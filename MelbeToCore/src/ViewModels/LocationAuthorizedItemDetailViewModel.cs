/*
 * Shows one authorized product for the current location. Navigation passes an item id to Init,
 * which looks up that product for the signed-in user through the repository resolved in the
 * constructor and publishes it as Item. CancelCommand closes the screen without changes.
 */
using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class LocationAuthorizedItemDetailViewModel : BaseViewModel
    {
		#region Private Variables

        private IUserProductRepository _userProductRepository;
        private UserProductDetails _item;
		private MvxCommand _cancelCommand;

        #endregion

		#region Constructor

        public LocationAuthorizedItemDetailViewModel()
        {
            MvxTrace.Trace("LocationAuthorizedItemDetailViewModel()");
            _userProductRepository = Mvx.Resolve<IUserProductRepository>();
        }

		#endregion

		#region Properties	
		
        public UserProductDetails Item
        {
            get { return _item; }
            set { _item = value; RaisePropertyChanged(() => Item); }
        }

		public string LocationNameLabel 
		{
			// Reads the inherited UserLocation on every access, so the label follows the current
			// location; no change notification is ever raised for it.
			get { return UserLocation.Name + " - Authorized Item"; }
		}

        public void Init(long itemId)
        {
            this.Item = _userProductRepository.GetProduct(AppContext.GetAppContext().UserSettings.UserId, itemId);
        }

		#endregion

		#region ICommands

		public ICommand CancelCommand
		{
			get
			{
				// Created lazily once and then reused, so repeated reads by bindings get the same
				// command instance.
				_cancelCommand = _cancelCommand ?? new MvxCommand(Cancel);
				return _cancelCommand;
			}
		}

		#endregion


		#region Private Methods		
		
		private void Cancel()
        {
            Close(this);
        }

		#endregion
    }
}
