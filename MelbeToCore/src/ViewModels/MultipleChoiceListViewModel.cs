/*
 * Shows a searchable list of one question's possible answers and returns the choice through the
 * messenger. Init reuses the base setup for the survey and question, fills Items from the
 * question's AnswerList and preselects the answer the packet already holds for this question.
 * Setting a search term narrows Results. Picking an item publishes a MultipleChoiceUpdatedMessage
 * with the answer's text and id; going back publishes one with no answer; both then close the
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;

using System.Windows.Input;

using MelbeTo.Core.Helpers;
using MelbeTo.Core.Services;

using MelbeTo.Common.Entities;

namespace MelbeTo.Core.ViewModels
{
    public class MultipleChoiceListViewModel : BaseChildQuestionViewModel
    {

        private Guid _id;
        public Guid Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        private string _surveyId;
        public string SurveyId
        {
            get { return _surveyId; }
            set
            {
                _surveyId = value;
                RaisePropertyChanged(() => SurveyId);
            }
        }

        private List<QuestionHasAnswer> _items;
        public List<QuestionHasAnswer> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        private QuestionHasAnswer _selectedItem;
        public QuestionHasAnswer SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        private String _searchTerm = "";
        public String SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                _searchTerm = value;
                RaisePropertyChanged(() => SearchTerm);
                Update();
            }
        }

        private List<QuestionHasAnswer> _results;
        public List<QuestionHasAnswer> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                RaisePropertyChanged(() => Results);
            }
        }

        /// <summary>
        /// Empty or "*" shows every answer; any other term keeps answers whose AnswerText contains
        /// it, matched case-sensitively.
        /// </summary>
        private void Update()
        {
            if ((_searchTerm.Equals("")) || (_searchTerm.Equals("*")))
            {
                Results = Items;
                return;
            }
            Results = Items.Where(value => (value.AnswerText.Contains(_searchTerm))).ToList();
        }

        public MultipleChoiceListViewModel()
        {
            MvxTrace.Trace("MultipleChoiceListViewModel()");
        }

        /// <summary>
        /// Calls the four-argument Init overload first, before Question and PacketAnswer are read
        /// below.
        /// </summary>
        public void Init(string stringSurveyId, Guid id, int questionIndex, string selectedItem, long questionId)
        {
            Init(stringSurveyId, id, questionIndex, questionId);

            Items = Question.AnswerList;
            Results = Items;

            // Restores an earlier answer: the packet answer with this question's id is matched to
            // an item by AnswerId; no match leaves SelectedItem null.
            if (PacketAnswer != null)
            {
                var packetAnswer = PacketAnswer.Answers.FirstOrDefault( s => s.QuestionId == Question.QuestionId);
                if (packetAnswer != null)
                {
                    SelectedItem = Items.FirstOrDefault( s => s.AnswerId == packetAnswer.AnswerId);
                }
            }

        }


        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        private MvxCommand<QuestionHasAnswer> _chooseItemCommand;
        public ICommand ChooseItemCommand
        {
            get
            { 
                _chooseItemCommand = _chooseItemCommand ?? new MvxCommand<QuestionHasAnswer>(ChooseItem);
                return _chooseItemCommand;
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        private MvxCommand _chooseBackCommand;
        public ICommand ChooseBackCommand
        {
            get
                {
                _chooseBackCommand = _chooseBackCommand ?? new MvxCommand(ChooseBack);
                return _chooseBackCommand;
             }
        }

        /// <summary>
        /// A null selection closes without publishing anything; otherwise the answer is wrapped in
        /// an AnswerListVO and published with this question's id before closing.
        /// </summary>
        private void ChooseItem(QuestionHasAnswer selectedItem)
        {
            if (selectedItem != null)
            {
                AnswerListVO item = new AnswerListVO { Name = selectedItem.AnswerText, AnswerId = selectedItem.AnswerId };
                // Send message back
                var messenger = Mvx.Resolve<IMvxMessenger>();
                var message = new MultipleChoiceUpdatedMessage(this, item, Question.QuestionId);
                messenger.Publish(message);
            }
            Close(this);
        }

        /// <summary>
        /// Publishes the message with a null answer for this question before closing, so going back
        /// still sends a message to listeners.
        /// </summary>
        private void ChooseBack()
        {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            var message = new MultipleChoiceUpdatedMessage(this, null, Question.QuestionId);
            messenger.Publish(message);
            Close(this);
        }

    }
}
