/*
 * Shows a question's products as a searchable list in which several products can be selected. Init
 * builds Items from the question's product list sorted by name, optionally narrowed to products
 * authorized for the location. It marks as selected each product whose name appears in the
 * comma-separated selectedItems string. Results is what the view shows: Items itself when the
 * search is empty or "*", otherwise a filtered collection that Update rebuilds every time
 * SearchTerm is set. ChooseItem toggles a row, ChooseDone publishes the selected Items in a
 * MultipleSelectUpdatedMessage tagged with the question id and closes, and ChooseBack closes
 * without publishing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;

using MvvmCross.Plugins.Messenger;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class MultipleSelectListViewModel : BaseChildQuestionViewModel
    {
        private Guid _id;
        private string _surveyId;
        private ObservableCollection<ProductListVO> _items = new ObservableCollection<ProductListVO>();
        private int[] _selectedIndexes;
        /// <summary>
        /// Starts empty rather than null so that Update can call Equals on it before any search is
        /// typed.
        /// </summary>
        private string _searchTerm = "";
        private ObservableCollection<ProductListVO> _results;
        
        private MvxCommand _chooseBackCommand;
        private MvxCommand _chooseDoneCommand;
        private MvxCommand<int> _chooseItemCommand;

        public Guid Id
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged(() => Id); }
        }

        public string SurveyId
        {
            get { return _surveyId; }
            set { _surveyId = value; RaisePropertyChanged(() => SurveyId); }
        }

        public ObservableCollection<ProductListVO> Items
        {
            get { return _items; }
            set { _items = value; RaisePropertyChanged(() => Items); }
        }

        public int[] SelectedIndexes
        {
            get { return _selectedIndexes; }
            set { _selectedIndexes = value; RaisePropertyChanged(() => SelectedIndexes);}
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
            // Every assignment reruns the filter, including the reset to an empty string that
            // ChooseItem makes.
            set { _searchTerm = value; RaisePropertyChanged(() => SearchTerm); Update(); }
        }

        public ObservableCollection<ProductListVO> Results
        {
            get { return _results; }
            set { _results = value; RaisePropertyChanged(() => Results); }
        }

        private void Update()
        { 
            // Empty or "*" shows the full list by pointing Results at Items itself, not at a copy.
            if (_searchTerm.Equals("") || _searchTerm.Equals("*"))
            {
                Results = Items;
                return;
            }
            
            // Case-insensitive substring match on Name, so "ap" matches both "Apple" and "Grape".
            // The new collection holds the same ProductListVO objects as Items, so toggling
            // IsSelected on a filtered row also changes the row in Items.
            Results = new ObservableCollection<ProductListVO>(Items.Where(value => value.Name.ToLower().Contains(_searchTerm.ToLower())).ToList());
        }

        public MultipleSelectListViewModel()
        {
            MvxTrace.Trace("MultipleSelectListViewModel()");
        }

        public void Init(string stringSurveyId, Guid id, string selectedItems, int questionIndex, long questionId)
        {
            Init(stringSurveyId, id, questionIndex, questionId);

            // Earlier selections are matched by product name, not by id. For example, "Apple,Pear"
            // marks both of those products as selected.
            var itemSelected = selectedItems.Split(',').ToList();
            var products = Question.ProductList.OrderBy(x => x.Name).ToList();     

            // When authorized items are to be shown and the location has an authorized-item map,
            // products whose ProductId is not a key in that map are dropped. A null map leaves the
            // list unfiltered.
            if(IsAuthorizedItemsVisible)
            {
                var authorizedItemsCollection = AppContext.GetAppContext().AuthorizedItemsForLocation;
                if (authorizedItemsCollection != null)
                {
                    products = products.Where(x => authorizedItemsCollection.ContainsKey(x.ProductId)).ToList();
                }
             
            }


            foreach (var product in products)
            {
                var selected = new ProductListVO
                {
                    Name = product.Name,
                    ProductId = product.ProductId,
                };
                if (itemSelected.Contains(selected.Name))
                {
                    selected.IsSelected = true;
                }
                Items.Add(selected);
            }

            // Results starts out as Items, so the whole list shows before any search.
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

        public ICommand ChooseDoneCommand
        {
            get
            {
                _chooseDoneCommand = _chooseDoneCommand ?? new MvxCommand(ChooseDone);
                return _chooseDoneCommand;
            }
        }

        public ICommand ChooseItemCommand
        {
            get
            {
                _chooseItemCommand = _chooseItemCommand ?? new MvxCommand<int>(ChooseItem);
                return _chooseItemCommand;
            }
        }

        private void ChooseBack()
        {
            Close(this);
        }

        private void ChooseDone()
        {
            var mvxMessenger = Mvx.Resolve<IMvxMessenger>();

            // Selections are read from Items, not Results, so selected products hidden by the
            // current search are still included.
            var message = new MultipleSelectUpdatedMessage(this, Items.Where(s => s.IsSelected).ToList(), Question.QuestionId);
            mvxMessenger.Publish(message);

            Close(this);
        }

        private void ChooseItem(int index)
        {
            if (index >= 0 && index < Results.Count)
            {
                // The index is the row in the shown Results, whose items are those of Items. The
                // search is cleared below to show the full list again.
                Results[index].IsSelected = !Results[index].IsSelected;
                SearchTerm = "";
            }

            // Raised even when the index is out of range, in which case nothing else has changed.
            RaiseAllPropertiesChanged();
        }
    }
}
