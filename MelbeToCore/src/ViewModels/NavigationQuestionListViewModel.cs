/*
 * Builds the jump-to-question list for a survey and sends the user to the question they pick. Init
 * walks QuestionList, keeps only top-level questions (ParentQuestionId 0) and numbers them from 1.
 * It marks the one at questionIndex as current and takes an answered flag and a short answer text
 * from the session packet, then appends a final "Survey Complete" row. ChooseItem turns the
 * 1-based number back into a 0-based index, stores it as the last answered index, saves the
 * session, publishes a ShowSelectedQuestionViewModelMessage and closes. ChooseBack only closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Platform;

using MelbeTo.Core.Helpers;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using MelbeTo.Common.Entities;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class NavigationQuestionListViewModel : BaseChildQuestionViewModel
    {
        private List<NavigationQuestionVO> _items;

        private MvxCommand<NavigationQuestionVO> _chooseItemCommand;
        private MvxCommand _chooseBackCommand;

        public List<NavigationQuestionVO> Items
        {
            get { return _items; }
            set { _items = value; RaisePropertyChanged(() => Items); }
        }

        public NavigationQuestionListViewModel()
        {
            MvxTrace.Trace("NavigationQuestionListViewModel()"); 
        }

        public void Init(string stringSurveyId, Guid id, int questionIndex, long questionId)
        {
            base.Init(stringSurveyId, id, questionIndex, questionId);

            var userSessionState = AppContext.GetAppContext().UserSessionState;
            Items = new List<NavigationQuestionVO>();
            // Counts only top-level questions, so child questions neither advance the numbering
            // nor take part in the comparison with questionIndex.
            int index = 0;
            foreach (Question question in QuestionList)
            {
                if(question.ParentQuestionId == 0)
                {
                    var navQuestion = new NavigationQuestionVO()
                    {
                        Question =  question.QuestionText,
                        QuestionIndex = index + 1
                    };

                    var packet = userSessionState.GetPacket(this.Id, question.QuestionId);
                    // questionIndex is 0-based while the displayed QuestionIndex is 1-based. For
                    // example, the third top-level question has index 2 and shows as 3.
                    if(index == questionIndex)
                    {
                        navQuestion.IsCurrent = true;
                    }
                    if (packet != null)
                    {
                        // A packet that exists but has not been viewed still counts as unanswered.
                        if (packet.HasBeenViewed)
                        {
                            navQuestion.IsAnswered = true;
                        }
                        else
                        {
                            navQuestion.IsAnswered = false;
                        }

                        // Typed entries are read from UserEntryAnswers, while choice and scale
                        // answers are read from Answers. Any other answer type leaves Answer
                        // unset.
                        if (question.AnswerTypeId == (long)AnswerType.Currency  || question.AnswerTypeId == (long)AnswerType.FreeFromText || question.AnswerTypeId == (long)AnswerType.Date || question.AnswerTypeId == (long)AnswerType.Numeric)
                        {
                            var answer = packet.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == question.QuestionId);
                            if (answer != null)
                            {
                                navQuestion.Answer = answer.Answer;
                            }
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.MultipleChoice || question.AnswerTypeId == (long)AnswerType.Scale)
                        {
                            var answer = packet.Answers.FirstOrDefault(s => s.QuestionId == question.QuestionId);
                            if (answer != null)
                            {
                                navQuestion.Answer = answer.AnswerText;
                            }
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.MultipleSelect)
                        {
                            var answer = packet.Answers.FirstOrDefault(s => s.QuestionId == question.QuestionId);
                            if (answer != null)
                            {
                                // "..." is added to show the first product is only part of the
                                // answer.
                                navQuestion.Answer = answer.ProductText + "...";
                            }
                        }
                    }
                    else
                    {
                        navQuestion.IsAnswered = false;
                    }
                    Items.Add(navQuestion);
                    ++index;
                }
            }
            // Numbered one past the last question. With 5 top-level questions it shows as 6, and
            // ChooseItem turns that into index 5.
            Items.Add(new NavigationQuestionVO() { Question = "Survey Complete", QuestionIndex = index + 1 });
        }

        public ICommand ChooseItemCommand
        {
            get
            { 
                _chooseItemCommand = _chooseItemCommand ?? new MvxCommand<NavigationQuestionVO>(ChooseItem);
                return _chooseItemCommand;
            }
        }

        public ICommand ChooseBackCommand
        {
            get
            {
                _chooseBackCommand = _chooseBackCommand ?? new MvxCommand(ChooseBack);
                return _chooseBackCommand;
            }
        }

        private void ChooseItem(NavigationQuestionVO selectedItem)
        {
            var userSessionState = AppContext.GetAppContext().UserSessionState;
            // Converts back to a 0-based index. The session is saved before the message is
            // published, so the chosen position is already stored when the question is shown.
            userSessionState.SetLastAnsweredQuestionIndex(SurveyId, LocationId, selectedItem.QuestionIndex - 1);
            AppContext.GetAppContext().SaveUserSession();

            var isLastQuestion = userSessionState.IsLastQuestionInSurvey(SurveyId, LocationId, selectedItem.QuestionIndex - 1);

            var key = string.Format("{0}{1}", SurveyId, LocationId);
          

            var mvxMessenger = Mvx.Resolve<IMvxMessenger>();

            // key is SurveyId and LocationId joined with no separator.
            var message = new ShowSelectedQuestionViewModelMessage(this, selectedItem.QuestionIndex - 1, isLastQuestion, key);
            mvxMessenger.Publish(message);

            Close(this);
        }

        private void ChooseBack()
        {
            Close(this);
        }
    }
}
