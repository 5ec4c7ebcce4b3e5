/*
 * Keeps a numeric answer as text and mirrors it into the packet's UserEntryAnswers as a Quantity
 * entry. Every assignment to NumberAnswer runs Validate and then recolors the answer view, whether
 * the text is typed or loaded by Init, SetAnswer or a default. Validate drops trailing characters
 * until the text is acceptable and raises an alert. The getter re-formats whole numbers, so the
 * text read back and saved can differ from the text set.
 */
using System;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MelbeTo.Core.Helpers;
using MelbeTo.Common;
using System.Collections.Generic;
using MelbeTo.Core.Services;
using MelbeTo.Common.Entities;
using System.Linq;

namespace MelbeTo.Core.ViewModels
{
    public class NumericQuestionViewModel : BaseChildQuestionViewModel
    {
        #region private fields
        private string _numberAnswer;
        #endregion
        #region properties
        public string NumberAnswer
        {

            // Blank text reads as empty. A lone "-", text with a '.' and text that is not yet
            // a number are returned raw so partial entry survives typing; "12." would otherwise
            // parse to 12 and lose the point, and "1.0" would lose the zero.
            get
            {
                // Null stays null and whitespace-only text reads as empty, so IsQuestionAnswered
                // treats it as unanswered.
                if (string.IsNullOrWhiteSpace(_numberAnswer) || _numberAnswer.Equals("-")) {
                    return _numberAnswer?.Trim();
                }
                if (_numberAnswer.Contains(".")) {
                    return _numberAnswer;
                }
                Double result;
                if (!Double.TryParse(_numberAnswer, out result)) {
                    return _numberAnswer;
                }
                // Whole-number text is re-formatted with group separators in the current culture,
                // so "1234567" reads as "1,234,567" in an English culture; this formatted text is
                // what gets saved.
                return result.ToString("#,##0.######");
            }

            set
            {
                _numberAnswer = value;
                this.RaisePropertyChanged(() => NumberAnswer);
                // Validate may set NumberAnswer again with shorter text before the colors are
                // updated, so this color step sees the corrected text.
                Validate();
                UpdateColorScheme();
            }
        }
        #endregion
        public NumericQuestionViewModel() 
        {
            MvxTrace.Trace("NumericQuestionViewModel()");
        }

        public void Init(string stringSurveyId, Guid id, int qIndex, long questionId)
        {
            base.Init(stringSurveyId, id, qIndex, questionId);

            if (PacketAnswer == null)
                SetDefaultAnswer();

            if (PacketAnswer != null)
            {
                PacketUserEntryAnswer answer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                if (answer != null)
                {
                    NumberAnswer =  answer.Answer;
                }
            }
        }

        private void SetDefaultAnswer()
        {
            if (Question != null && Question.DefaultAnswerFlag)
            {
                UpdatePacket();
                if (PacketAnswer.UserEntryAnswers != null && PacketAnswer.UserEntryAnswers.Count > 0)
                {
                    // The default value is stored as given, without the check Validate applies;
                    // Init then loads it through the NumberAnswer setter, where it is validated.
                    PacketAnswer.UserEntryAnswers[0].Answer = Question.DefaultAnswerValue;
                }
            }
        }

        public void SetAnswer(Packet multiSelectPacket)
        {
            if (multiSelectPacket != null)
            {
                PacketUserEntryAnswer answer = multiSelectPacket.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);

                if (answer != null)
                {
                    NumberAnswer = answer.Answer;
                }
            }
        }

        public override void SaveData()
        {
            this.SaveData(false);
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
            return !String.IsNullOrEmpty(NumberAnswer);
        }

        #region private functions

        private void UpdatePacket()
        {
            base.UpdatePacket();
            if (PacketAnswer.UserEntryAnswers == null
                || !PacketAnswer.UserEntryAnswers.Any(s => s.QuestionId == Question.QuestionId))
            {
                PacketAnswer.UserEntryAnswers = PacketAnswer.UserEntryAnswers ?? new List<PacketUserEntryAnswer>();
                PacketUserEntryAnswer userEntryAnswer = new PacketUserEntryAnswer();
                userEntryAnswer.QuestionId = Question.QuestionId;
                userEntryAnswer.UserEntryAnswerType = PacketUserEntryAnswerType.Quantity;
                userEntryAnswer.Answer = NumberAnswer;
                PacketAnswer.UserEntryAnswers.Add(userEntryAnswer);
            }
            else
            {
                PacketUserEntryAnswer answer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                answer.Answer = NumberAnswer;
            }
        }
        private void UpdateColorScheme()
        {
            // Any non-empty text, even a lone "-", gets the selected colors.
            if (!String.IsNullOrEmpty(NumberAnswer))
            {
                AnswerViewColor = Core.Helpers.Color.SelectedAnswerView;
                AnswerTextColor = Core.Helpers.Color.SelectedAnswerFont;
            }
            else
            {
                AnswerViewColor = Core.Helpers.Color.UnSelectedAnswerView;
                AnswerTextColor = Core.Helpers.Color.UnSelectedAnswerFont;
            }
        }

        private void Validate()
        {
            // Null text skips the check and leaves the alert as it was.
            if (_numberAnswer == null) {
                return;
            }
            string s = _numberAnswer.Trim();
            double result;
            // Empty text and text double.TryParse accepts pass and hide the alert; a lone "-" also
            // hides it, so a negative number can be started.
            if (!(double.TryParse(s, out result) || string.IsNullOrEmpty(s))) {
                if (s.Equals("-")) {
                    AlertVisible = false;
                    return;
                }
                // Drops the last character and sets the property again, which re-runs Validate.
                // "12a" becomes "12", whose inner call hides the alert before this call shows it
                // again, so the alert stays visible. Invalid text loses one character per call
                // until it parses, is empty or is a lone "-".
                NumberAnswer = s.Substring(0, s.Length - 1);
                AlertMessage = "Not a valid number";
                AlertLevel = AlertLevel.Critical;
                AlertVisible = true;
                return;
            }
            AlertVisible = false;
            return;

		}
        #endregion
    }
}
