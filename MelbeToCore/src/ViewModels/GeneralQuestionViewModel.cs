/*
 * Backs a free-text survey question: it keeps the typed answer, copies it into the shared answer
 * packet, and sets the colours and the short label shown for it. Init fills the answer from the
 * packet held by the base class. When no packet exists yet and the question is flagged for a
 * default, it seeds that default first. SetAnswer can load the answer from another packet instead.
 * Every change to Answer runs Update, which trims the text to 500 characters and rebuilds the
 * label and colours, and SaveData writes the answer back through UpdatePacket before the base
 * class saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform.Platform;
using MelbeTo.Core.Repositories;
using MelbeTo.Core.Services;
using MelbeTo.Common.Entities;
using MelbeTo.Common;
using MelbeTo.Core.Helpers;



namespace MelbeTo.Core.ViewModels
{
    public class GeneralQuestionViewModel : BaseChildQuestionViewModel
    {
        private string _answer;

        public string Answer
        {
            get { return _answer; }
            set
            {
                _answer = value;
                RaisePropertyChanged(() => Answer);
                // When Update truncates, it sets Answer again and re-enters this setter once with
                // the shortened text. At 500 characters nothing more is cut, so the recursion
                // stops there.
                Update();
            }
        }	

        public string AnswerLabel
        {
            get { return _answerLabel; }
            set
            {
                _answerLabel = value;
                RaisePropertyChanged(() => AnswerLabel);
            }
        }	

		private string _answerLabel = "TYPE YOUR ANSWER HERE";   	

        public GeneralQuestionViewModel()
        {
            MvxTrace.Trace("GeneralQuestionViewModel()");
        }

        public void Init(string stringSurveyId, Guid id, int questionIndex, long questionId)
        {
            base.Init(stringSurveyId, id, questionIndex, questionId);

            // With no packet yet, a question flagged for a default answer gets a packet created
            // and seeded, so the next check can load that default.
            if (PacketAnswer == null)
            {
                SetDefaultAnswer();
            }

            if (PacketAnswer != null)
            {
                // Only the entry whose QuestionId matches this question is read, and assigning
                // Answer runs Update through the setter.
                var packetUserEntryAnswer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                if (packetUserEntryAnswer != null)
                {
                    Answer = packetUserEntryAnswer.Answer;
                    AnswerViewColor = MelbeTo.Core.Helpers.Color.SelectedAnswerView;
                    AnswerTextColor = MelbeTo.Core.Helpers.Color.SelectedAnswerFont;
                }
            }
            // Runs again so the placeholder and unselected colours apply when no matching entry
            // was found and Answer stayed unset.
            Update();
        }

        private void SetDefaultAnswer()
        {
            if (Question != null)
            {
                if (Question.DefaultAnswerFlag)
                {
                    // PacketAnswer is dereferenced right after this call, so base.UpdatePacket
                    // must leave a packet in place. The entry added here holds the current Answer
                    // until the default value overwrites the first entry of the list.
                    UpdatePacket();
                    if (this.PacketAnswer.UserEntryAnswers != null && this.PacketAnswer.UserEntryAnswers.Count > 0)
                    {
                        this.PacketAnswer.UserEntryAnswers[0].Answer = Question.DefaultAnswerValue;
                    }
                }
            }
        }
        public void SetAnswer(Packet textPacket)
        {
            // A null packet, or one with no entry for this question, leaves the current answer and
            // colours as they were.
            if (textPacket != null)
            {
                PacketUserEntryAnswer packetUserEntryAnswer = textPacket.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                if (packetUserEntryAnswer != null)
                {
                    Answer = packetUserEntryAnswer.Answer;
                    AnswerViewColor = MelbeTo.Core.Helpers.Color.SelectedAnswerView;
                    AnswerTextColor = MelbeTo.Core.Helpers.Color.SelectedAnswerFont;
                }
            }
        }

        public override void SaveData()
        {
            SaveData(false);
        }

        public override void SaveData(bool initialViewSetupSave)
        {
            // An empty answer is saved only over a packet that already exists, so clearing an
            // answer stored earlier clears it in the packet too.
            if (IsQuestionAnswered() || PacketAnswer != null)
            {
                UpdatePacket();
                base.SaveData(initialViewSetupSave);
            }
        }


        public override bool IsQuestionAnswered()
        {
            // Whitespace-only text counts as answered; only null or empty text does not.
            if (string.IsNullOrEmpty(Answer))
            {
                return false;
            }
            return true;
        }

        private void UpdatePacket()
        {
            base.UpdatePacket();
            // Either adds one FreeFormText entry for this question, creating the list first if
            // needed, or overwrites the first existing entry with the same QuestionId, so repeated
            // saves add no duplicates.
            if (PacketAnswer.UserEntryAnswers == null || !PacketAnswer.UserEntryAnswers.Any(s => s.QuestionId == Question.QuestionId))
            {
                PacketAnswer.UserEntryAnswers = PacketAnswer.UserEntryAnswers ?? new List<PacketUserEntryAnswer>();
                PacketUserEntryAnswer entry = new PacketUserEntryAnswer();
                entry.QuestionId = Question.QuestionId;
                entry.UserEntryAnswerType = PacketUserEntryAnswerType.FreeFormText;
                entry.Answer = Answer;
                PacketAnswer.UserEntryAnswers.Add(entry);
            }
            else
            {
                var packetUserEntryAnswer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                packetUserEntryAnswer.Answer = Answer;
            }
        }

        private void Update()
        {
            // An empty answer puts back the unselected colours and the placeholder.
            if (!string.IsNullOrEmpty(Answer))
            {
                AnswerViewColor = MelbeTo.Core.Helpers.Color.SelectedAnswerView;
                AnswerTextColor = MelbeTo.Core.Helpers.Color.SelectedAnswerFont;

                // Anything past 500 characters is cut off, whether typed, pasted or loaded.
                if(Answer.Length > 500)
                {
                    Answer = Answer.Substring(0, 500);
                }

                // Example: a 120-character answer shows its first 50 characters plus "...", 53
                // characters in all, while an answer of 50 or fewer characters is shown whole.
                if (Answer.Length > 50)
                {
                    AnswerLabel = Answer.Substring(0, 50) + "...";
                }
                else
                {
                    AnswerLabel = Answer;
                }
            }
            else
            {
                AnswerViewColor = MelbeTo.Core.Helpers.Color.UnSelectedAnswerView;
                AnswerTextColor = MelbeTo.Core.Helpers.Color.UnSelectedAnswerFont;
                AnswerLabel = "TYPE YOUR ANSWER HERE";
            }
        }
    }
}
