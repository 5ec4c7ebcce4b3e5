/*
 * Lists the products authorized at the current location and filters them by a search term. Init
 * fills ItemList, preferring the app context's cached AuthorizedItemsForLocation over a repository
 * query, and starts Results as that same list; each change to SearchTerm reruns Update, which
 * rebuilds Results from ItemList. Selecting an item navigates to the detail screen with its
 * product id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class LocationAuthorizedItemListViewModel : BaseViewModel
    {
		#region Private Variables

        private IUserProductRepository _userProductRepository;
        private IList<UserProductDetails> _itemList;
        private IList<UserProductDetails> _results;
        /// <summary>
        /// Starts as an empty string, which Update treats as no filter, so Results equals ItemList
        /// until a term is entered.
        /// </summary>
        private string _searchTerm = "";

        private MvxCommand<UserProductDetails> _viewItemDetailCommand;
		private MvxCommand _cancelCommand;

        #endregion

		#region Constructor

        public LocationAuthorizedItemListViewModel()
        {
            MvxTrace.Trace("LocationAuthorizedItemListViewModel()");
            _userProductRepository = Mvx.Resolve<IUserProductRepository>();
        }

		#endregion

		#region Properties	

        public IList<UserProductDetails> ItemList
        {
            get { return _itemList; }
            set { _itemList = value; RaisePropertyChanged(() => ItemList); }
        }

		public string LocationNameLabel 
		{
			get { return UserLocation.Name + " - Authorized Items"; }
		}

        public string SearchTerm
        {
            get { return _searchTerm; }
            // Setting the term refilters at once; the SearchTerm notification is raised before
            // Update replaces Results.
            set { _searchTerm = value; RaisePropertyChanged(() => SearchTerm); Update(); }
        }
        public IList<UserProductDetails> Results
        {
            get { return _results; }
            set { _results = value; RaisePropertyChanged(() => Results); }
        }

        public void Init()
        {
			// When HierarchySettings is absent the screen closes without loading anything, even if
			// a cached item list exists.
			if ( AppContext.GetAppContext().HierarchySettings != null )
			{
	            if (AppContext.GetAppContext().AuthorizedItemsForLocation != null)
	            {
	                ItemList = AppContext.GetAppContext().AuthorizedItemsForLocation.Values.ToList();
	            }
	            else
	            {
	                ItemList = _userProductRepository.GetProducts(AppContext.GetAppContext().UserSettings.UserId, AppContext.GetAppContext().HierarchySettings);
	            }
				// Results shares the same list instance as ItemList until a search term produces a
				// filtered copy.
				Results = ItemList;
			}
			else
			{
				Close (this);
			}
        }

		public ICommand AuthorizedItemsCommand
		{
			get
			{
				_viewItemDetailCommand = _viewItemDetailCommand ?? new MvxCommand<UserProductDetails>(ViewItemDetail);
				return _viewItemDetailCommand;
			}
		}

		public ICommand CancelCommand
		{
			get
			{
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

        private void ViewItemDetail(UserProductDetails ai)
        {
            if (ai != null) 
            {
                // The anonymous object's itemId member is matched by name to the detail view
                // model's Init(long itemId) parameter.
                this.ShowViewModel<LocationAuthorizedItemDetailViewModel>(new { itemId = ai.ProductId });
            }
        }

        private void Update()
        {
            // "*" is treated like an empty term and restores the full list.
            if (_searchTerm.Equals("") || _searchTerm.Equals("*"))
            {
                Results = ItemList;
            }
            else
            {
                // Case-insensitive substring match on the product name, or whatever
                // IsCategorySkuUPCInProduct reports for the raw term; for example "cola" keeps
                // "Diet Cola". ToList makes Results a new list and leaves ItemList unchanged.
                Results = ItemList.Where(value => value.ProductName.ToUpper().Contains(_searchTerm.ToUpper())  || value.IsCategorySkuUPCInProduct(_searchTerm)).ToList();
            }
        }

        #endregion
    }
}
