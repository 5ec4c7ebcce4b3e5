/*
 * Shows one choice for a survey question, picked on a separate list screen, and mirrors it into
 * the packet's Answers list. After Init, SelectedItem holds one entry: the stored answer for this
 * question, which may be a default SetDefaultAnswer has just written, or a placeholder without an
 * AnswerId. ChooseItem opens MultipleChoiceListViewModel. The pick returns as a
 * MultipleChoiceUpdatedMessage through the messenger subscription made in the constructor and
 * released in Dispose, and replaces that entry. SaveData writes to the packet only when the shown
 * entry has an AnswerId.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

using MelbeTo.Core.Helpers;
using MelbeTo.Core.Services;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MvvmCross.Plugins.Messenger;

namespace MelbeTo.Core.ViewModels
{
    public class MultipleChoiceQuestionViewModel : BaseChildQuestionViewModel
    {
        /// <summary>
        /// Keeps the messenger subscription made in the constructor for the life of the view model;
        /// Dispose releases it.
        /// </summary>
        private readonly MvxSubscriptionToken _multiChoiceToken;
        private MvxCommand _chooseItemCommand;

        #region MultipleChoice Properties

        public ObservableCollection<AnswerListVO> SelectedItem 
        {
            get 
            {
                return _selectedItem;
            }
            set 
            {
                _selectedItem = value;
                this.RaisePropertyChanged(() => SelectedItem);
            }
        }
        private ObservableCollection<AnswerListVO> _selectedItem = new ObservableCollection<AnswerListVO>();
        #endregion

        public MultipleChoiceQuestionViewModel() 
        {
            MvxTrace.Trace("MultipleChoiceQuestionViewModel()");
            var messenger = Mvx.Resolve<IMvxMessenger>();
            _multiChoiceToken = messenger.Subscribe<MultipleChoiceUpdatedMessage>(MultiChoiceUpdated);
        }

        private void MultiChoiceUpdated(MultipleChoiceUpdatedMessage message)
        {
            // Messages for other questions are ignored. The list is cleared first so it keeps a
            // single entry: the chosen answer in selected colors, or, when SelectedAnswer is null,
            // the placeholder with no AnswerId, which IsQuestionAnswered treats as unanswered.
            if (string.Equals(Question.QuestionId,message.QuestionId))
            {
                SelectedItem.Clear();
                if (message.SelectedAnswer != null)
                {
                    SelectedItem.Add(new AnswerListVO { AnswerId = message.SelectedAnswer.AnswerId, Name = message.SelectedAnswer.Name });
                    SelectedItem[0].AnswerBackgroundColor = Core.Helpers.Color.SelectedAnswerView;
                    SelectedItem[0].AnswerTextColor = Core.Helpers.Color.SelectedAnswerFont;
                }
                else
                {
                    SelectedItem.Add(new AnswerListVO { Name = "SELECT AN ANSWER" });
                    SelectedItem[0].AnswerBackgroundColor = Core.Helpers.Color.UnSelectedAnswerView;
                    SelectedItem[0].AnswerTextColor = Core.Helpers.Color.UnSelectedAnswerFont;
                }
            }
        }

        public void Init(string stringSurveyId, Guid id, int questionIndex, long questionId)
        {
            base.Init(stringSurveyId, id, questionIndex, questionId);

            if (PacketAnswer == null)
                SetDefaultAnswer();

            // Flips the sign of the inherited AnswerConstraint on every call, so its value depends
            // on how many times Init has run.
            AnswerConstraint *= -1;

            if (PacketAnswer != null)
            {
                PacketAnswer answer = PacketAnswer.Answers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                if (answer != null)
                {
                    SelectedItem.Add(new AnswerListVO { AnswerId = answer.AnswerId, Name = answer.AnswerText });
                    SelectedItem[0].AnswerBackgroundColor = Core.Helpers.Color.SelectedAnswerView;
                    SelectedItem[0].AnswerTextColor = Core.Helpers.Color.SelectedAnswerFont;
                }
            }
            // This placeholder keeps whatever colors AnswerListVO starts with, and it makes sure
            // SelectedItem[0] exists for IsQuestionAnswered and ChooseItem.
            if (SelectedItem.Count == 0)
            {
                SelectedItem.Add(new AnswerListVO { Name = "SELECT AN ANSWER" });
            }
        }
        private void SetDefaultAnswer()
        {
            if (Question != null && Question.DefaultAnswerFlag)
            {
                // SelectedItem is still empty here, so UpdatePacket leaves the entry without id or
                // text. When the list was empty it builds a new one-entry list, which index 0 then
                // refers to.
                UpdatePacket();
                if (PacketAnswer.Answers != null && PacketAnswer.Answers.Count > 0)
                {
                    PacketAnswer.Answers[0].AnswerId = Question.DefaultTagMasterId.ToString();
                    // The default id is compared as text, so a DefaultTagMasterId of 7 matches the
                    // answer whose AnswerId is "7"; with no match the entry keeps the id but gets
                    // no text.
                    QuestionHasAnswer answer = Question.AnswerList.FirstOrDefault(s => s.AnswerId == Question.DefaultTagMasterId.ToString());
                    if (answer != null)
                    {
                        PacketAnswer.Answers[0].AnswerText = answer.AnswerText;
                    }
                }
            }
        }
        public void SetAnswer(Packet multiSelectPacket)
        {
            if (multiSelectPacket != null)
            {
                PacketAnswer answer = multiSelectPacket.Answers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);

                if (answer != null)
                {
                    // Replaces the shown choice with the packet's answer for this question; a
                    // packet without one leaves the current choice as it is.
                    SelectedItem.Clear();
                    SelectedItem.Add(new AnswerListVO { AnswerId = answer.AnswerId, Name = answer.AnswerText });
                    SelectedItem[0].AnswerBackgroundColor = Core.Helpers.Color.SelectedAnswerView;
                    SelectedItem[0].AnswerTextColor = Core.Helpers.Color.SelectedAnswerFont;
                }
            }
        }
        public ICommand ChooseItemCommand
        {
            get
            {
                _chooseItemCommand = _chooseItemCommand ?? new MvxCommand(ChooseItem);
                return _chooseItemCommand;
            }
        }

        /// <summary>
        /// Opens the list screen with the current AnswerId and passes Question.ParentQuestionId as
        /// its questionId; the new choice comes back through MultipleChoiceUpdatedMessage.
        /// </summary>
        private void ChooseItem()
        {
            // selectedItem is null while the placeholder is shown.
            ShowViewModel<MultipleChoiceListViewModel>(new { stringSurveyId = SurveyId, id = Id, questionIndex = QuestionIndex, selectedItem = SelectedItem[0].AnswerId, questionId = Question.ParentQuestionId });
        }

        public override void SaveData()
        {
            this.SaveData(false);
        }
        public override void Dispose()
        {
            _multiChoiceToken.Dispose();
        }

        public override void SaveData(bool initialViewSetupSave)
        {
            if (IsQuestionAnswered())
            {
                UpdatePacket();
                base.SaveData(initialViewSetupSave);
            }
        }

        public override bool IsQuestionAnswered()
        {
            // Needs at least one entry, which Init provides; the placeholder has no AnswerId and
            // so counts as unanswered.
            return !String.IsNullOrEmpty(SelectedItem[0].AnswerId);
        }
             
        private void UpdatePacket()
        {
            base.UpdatePacket();

            // A null or empty list is replaced by a fresh list holding one General entry for this
            // question; otherwise the entry matching this question is updated in place.
            if (PacketAnswer.Answers == null
                || PacketAnswer.Answers.Count == 0)
            {
                PacketAnswer.Answers = new List<PacketAnswer>();
                PacketAnswer answer = new PacketAnswer();
                answer.QuestionId = Question.QuestionId;
                if (SelectedItem != null && SelectedItem.Count > 0)
                {
                    answer.AnswerId = SelectedItem[0].AnswerId;
                    answer.AnswerText = SelectedItem[0].Name;
                }
                answer.AnswerType = PacketAnswerType.General;
                PacketAnswer.Answers.Add(answer);
            }
            else
            {
                PacketAnswer answer = PacketAnswer.Answers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                answer.QuestionId = Question.QuestionId;

                // With no shown item, the stored id and text keep their previous values.
                if (SelectedItem != null && SelectedItem.Count > 0)
                {
                    answer.AnswerId = SelectedItem[0].AnswerId;
                    answer.AnswerText = SelectedItem[0].Name;
                }
                answer.AnswerType = PacketAnswerType.General;
            }
        }
    }
}
