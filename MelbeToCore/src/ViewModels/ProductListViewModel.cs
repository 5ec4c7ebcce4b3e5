/*
 * Lets the user pick a product for a child question, with a search filter over the question's
 * products. Init sorts the question's products by SortOrder, then Name. When authorized items are
 * visible, it drops any product the location does not allow. It also marks the products whose ids
 * appear in a comma-separated list. Items holds the full list and Results holds what the view
 * shows; setting SearchTerm refilters Results. Choosing a product publishes
 * ProductSelectUpdatedMessage and closes. A NextTempProductMessage chooses the product after the
 * one it carries in the same way. Each close path disposes the subscription first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MelbeTo.Core.Helpers;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using System.Windows.Input;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;
using AppContext = MelbeTo.Core.Helpers.AppContext;


namespace MelbeTo.Core.ViewModels
{
    public class ProductListViewModel : BaseChildQuestionViewModel
	{
        /// <summary>
        /// Disposed before each Close so a closed view no longer reacts to NextTempProductMessage.
        /// </summary>
        private readonly MvxSubscriptionToken _nextProductSelected;
        private IList<ProductListVO> _actualPl = new List<ProductListVO>();
        private string _searchTerm = "";
        private IList<ProductListVO> _results;
        private ProductListVO _selectedProduct;
        private MvxCommand _chooseBackCommand;
        private MvxCommand<ProductListVO> _chooseItemCommand;

        public ProductListViewModel()
		{
            var messenger = Mvx.Resolve<IMvxMessenger>();
            _nextProductSelected = messenger.Subscribe<NextTempProductMessage>(NextProductSelected);

            Mvx.Trace("ProductListViewModel()");
		}

        /// <summary>
        /// Init adds to the backing list in place, so no change notice is raised per item; Results
        /// is set once at the end.
        /// </summary>
        public IList<ProductListVO> Items
        {
            get { return _actualPl; }
            set { _actualPl = value; RaisePropertyChanged(() => Items); }
        }

        /// <summary>
        /// Every change refilters at once, so Results follows the text as it is typed.
        /// </summary>
        public string SearchTerm
        {
            get { return _searchTerm; }
            set { 
				_searchTerm = value; 
				RaisePropertyChanged(() => SearchTerm);
                Update();
            }
        }

        public IList<ProductListVO> Results
        {
            get { return _results; }
            set { _results = value; RaisePropertyChanged(() => Results); }
        }

        public ProductListVO SelectedProduct
        {
            get { return _selectedProduct; }
            set
            {
                _selectedProduct = value; RaisePropertyChanged(() => SelectedProduct);
            }
        }

        /// <summary>
        /// An empty string or "*" shows all items, and Results then is the same instance as Items.
        /// Any other term is a case-insensitive substring match on Name, so "ice" matches "Iced
        /// Tea".
        /// </summary>
        private void Update()
        {
            if (_searchTerm.Equals("") || _searchTerm.Equals("*"))
            {
                Results = Items;
                return;
            }
            Results = Items.Where(value => value.Name.ToLower().Contains(_searchTerm.ToLower())).ToList();
        }

        /// <summary>
        /// The base Init runs first, so Question is available below. A productId of 0 means no
        /// current product. Otherwise SelectedProduct is a new object built from the id and name
        /// alone, not an item from the list.
        /// </summary>
        public void Init(String stringSurveyId, Guid id, int questionIndex, int productId, String productName, String selectedItems, long questionId) 
        {
            Init(stringSurveyId, id, questionIndex, questionId);

            // Ids are compared as exact strings, so an entry with spaces, such as " 12", does not
            // match "12".
            List<String> selectedProductIds = selectedItems.Split(',').ToList();

            if (productId != 0)
            {
                SelectedProduct = new ProductListVO() { Name = productName, ProductId = productId.ToString() };
            }

            IList<QuestionHasProduct> qhpList = Question.ProductList.OrderBy(x => x.SortOrder).ThenBy(x=>x.Name).ToList();

            IDictionary<string, UserProductDetails> authItemsSet;

            // The map is read only when IsAuthorizedItemsVisible is true. A null map leaves the
            // list unfiltered rather than empty.
            if (IsAuthorizedItemsVisible &&  (authItemsSet = AppContext.GetAppContext().AuthorizedItemsForLocation) != null)
            {
                qhpList = qhpList.Where(x => authItemsSet.ContainsKey(x.ProductId)).ToList();
            }

            foreach (QuestionHasProduct qhp in qhpList)
            {
                ProductListVO plVO = new ProductListVO()
                {
                    Name = qhp.Name,
                    ProductId = qhp.ProductId,
                    MaxTemp = qhp.MaxTemp,
                    MinTemp = qhp.MinTemp
                };
                
                if (selectedProductIds.Contains(plVO.ProductId)) {
                    plVO.IsSelected = true;
                }

                Items.Add(plVO);
            }

            Results = Items;
        }

        public ICommand ChooseBackCommand
        {
            get
            {
                _chooseBackCommand = _chooseBackCommand ?? new MvxCommand(ChooseBack);
                return _chooseBackCommand;
            }
        }

        public ICommand ChooseItemCommand
        {
            get
            {
                _chooseItemCommand = _chooseItemCommand ?? new MvxCommand<ProductListVO>(ChooseItem);
                return _chooseItemCommand;
            }
        }

        private void ChooseBack()
        {
            _nextProductSelected.Dispose();
            Close(this);
        }

        private void NextProductSelected(NextTempProductMessage msg)
        {
            // Moves to the product after msg.Product. If msg.Product is not in the list, IndexOf
            // gives -1 and the first item is chosen; after the last item there is none to choose.
            var next = _actualPl.ElementAtOrDefault(_actualPl.IndexOf(msg.Product) + 1);
            if (next != null)
                ChooseItem(next);
        }

        /// <summary>
        /// Publishes the chosen product, then disposes the subscription and closes, as ChooseBack
        /// does.
        /// </summary>
        private void ChooseItem(ProductListVO plVO) {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            var productSelectMessage = new ProductSelectUpdatedMessage(this, plVO);
            messenger.Publish(productSelectMessage);
            // Close view
            _nextProductSelected.Dispose();
            Close(this);
        }
    }
}
