/*
 * Handles a currency answer: typed text is checked as a number after removing "$" and outer
 * spaces, reshaped till-style, formatted in the current culture, and kept as text. Init, SetAnswer
 * and typing all go through the DecimalAnswer setter, so every value follows the same path of
 * validating, formatting and colouring. SaveData writes only once there is an answer. It calls
 * UpdatePacket, which adds or updates a Price entry for this QuestionId in the packet, and then
 * the base save. UpdateColorScheme sets IsAnswered, the colours and the icon from whether the
 * answer has text.
 */
using System;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MelbeTo.Core.Helpers;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using System.Linq;
using System.Collections.Generic;

namespace MelbeTo.Core.ViewModels
{
    public class CurrencyQuestionViewModel : BaseChildQuestionViewModel
    {
        #region private fields
        /// <summary>
        /// Holds the last accepted, formatted text. It stays null until the first valid input, so
        /// IsQuestionAnswered is false until then.
        /// </summary>
        private string _decimalAnswer;
        private string _oldDecimalAnswer;
        /// <summary>
        /// Changed only by UpdateColorScheme, so it follows whether DecimalAnswer has text.
        /// </summary>
        private bool _isAnswered;
        #endregion
        #region properties
        public string DecimalAnswer
        {

            get
            {
                return _decimalAnswer;
            }

            // Rejected input (null, empty or not a number) leaves the stored value untouched, but
            // the change is still raised so the bound field shows the last accepted text again.
            // Clearing the field therefore keeps the old answer.
            set
            {
                if (Validate(value))
                {
                    // ConvertToCurrency assigns OldDecimalAnswer again with the same previous
                    // value, because _decimalAnswer has not changed yet, so the change is raised
                    // twice.
                    OldDecimalAnswer = _decimalAnswer;
                    _decimalAnswer = ConvertToCurrency(value);
                    UpdateColorScheme();
                }
                this.RaisePropertyChanged(() => DecimalAnswer);
            }
        }

        public string OldDecimalAnswer
        {
            get { return _oldDecimalAnswer; }
            set
            {
                _oldDecimalAnswer = value;
                this.RaisePropertyChanged(() => OldDecimalAnswer);
            }
        }

        public bool IsAnswered
        {
            get { return _isAnswered; }
            set
            {
                _isAnswered = value;
                this.RaisePropertyChanged(() => IsAnswered);
            }
        }



        public string CurrencyImage
        {
            get { return _currencyImage; }
            set
            {
                this._currencyImage = value;
                this.RaisePropertyChanged(() => CurrencyImage);
            }
        }

        /// <summary>
        /// Starts with the same icon as the unselected branch of UpdateColorScheme.
        /// </summary>
        private string _currencyImage = "res:question_currency_icon_normal";
        #endregion
        public CurrencyQuestionViewModel()
        {
            MvxTrace.Trace("CurrencyQuestionViewModel()");
        }

        public void Init(string stringSurveyId, Guid id, int questionIndex, long questionId)
        {
            // The base call runs first because Question and PacketAnswer must be set before they
            // are read below.
            base.Init(stringSurveyId, id, questionIndex, questionId);
            if (PacketAnswer == null)
                SetDefaultAnswer();

            if (PacketAnswer != null)
            {
                PacketUserEntryAnswer answer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                if (answer != null)
                {
                    // Goes through the setter so stored text is validated, formatted and coloured;
                    // text that already has two decimals passes ConvertToCurrency unchanged.
                    DecimalAnswer = answer.Answer;
                }
            }
        }

        private void SetDefaultAnswer()
        {
            if (Question != null && Question.DefaultAnswerFlag)
            {
                UpdatePacket();
                // When the list was empty, index 0 is the entry UpdatePacket has just added for
                // this question.
                if (PacketAnswer.UserEntryAnswers != null && PacketAnswer.UserEntryAnswers.Count > 0)
                {
                    // Written raw, bypassing Validate; it is formatted only when Init reads it
                    // back through DecimalAnswer.
                    PacketAnswer.UserEntryAnswers[0].Answer = Question.DefaultAnswerValue;
                }
            }
        }
        public void SetAnswer(Packet multiSelectPacket)
        {
            if (multiSelectPacket != null)
            {
                // Matching on QuestionId picks this question's entry out of a packet that may hold
                // several. If there is no match, the current answer is kept.
                PacketUserEntryAnswer answer = multiSelectPacket.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);

                if (answer != null)
                {
                    DecimalAnswer = answer.Answer;
                }
            }
        }
        public override void SaveData()
        {
            this.SaveData(false);
        }

        public override void SaveData(bool initialViewSetupSave)
        {
            // An unanswered question writes nothing, so no empty Price entry is ever created.
            if (IsQuestionAnswered())
            {
                UpdatePacket();
                base.SaveData(initialViewSetupSave);
            }
        }

        public override bool IsQuestionAnswered()
        {
            // DecimalAnswer only accepts validated, non-blank text, so this is true from the first
            // accepted value onward.
            return !String.IsNullOrEmpty(DecimalAnswer);
        }
        private void UpdatePacket()
        {
            base.UpdatePacket();
            // An entry is added when the list is missing or has nothing for this question;
            // otherwise the first matching entry is updated in place. This keeps one Price entry
            // per question.
            if (PacketAnswer.UserEntryAnswers == null
                || !PacketAnswer.UserEntryAnswers.Any(s => s.QuestionId == Question.QuestionId))
            {
                // Reuses an existing list so that entries for other questions are kept.
                PacketAnswer.UserEntryAnswers = PacketAnswer.UserEntryAnswers ?? new List<PacketUserEntryAnswer>();
                PacketUserEntryAnswer userEntryAnswer = new PacketUserEntryAnswer();
                userEntryAnswer.QuestionId = Question.QuestionId;
                userEntryAnswer.UserEntryAnswerType = PacketUserEntryAnswerType.Price;
                userEntryAnswer.Answer = DecimalAnswer;
                PacketAnswer.UserEntryAnswers.Add(userEntryAnswer);
            }
            else
            {
                PacketUserEntryAnswer answer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                answer.Answer = DecimalAnswer;
            }
        }

        /// <summary>
        /// Sets the flag, both colours and the icon together, so the view never shows a mix of
        /// selected and unselected states.
        /// </summary>
        private void UpdateColorScheme()
        {
            if (!String.IsNullOrEmpty(DecimalAnswer))
            {
                IsAnswered = true;
                AnswerViewColor = Core.Helpers.Color.SelectedAnswerView;
                AnswerTextColor = Core.Helpers.Color.SelectedAnswerFont;
                CurrencyImage = "res:question_currency_icon_selected";
            }
            else
            {
                IsAnswered = false;
                AnswerViewColor = Core.Helpers.Color.UnSelectedAnswerView;
                AnswerTextColor = Core.Helpers.Color.UnSelectedAnswerFont;
                CurrencyImage = "res:question_currency_icon_normal";
            }
        }

        private bool Validate(string value)
        {
            // Blank text is rejected without an alert, unlike text that is not a number.
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            // "$" and outer spaces are removed before parsing, so "$12.50" passes.
            string decimalVal = value.Trim().Replace("$", string.Empty);
            double decimalVal2;
            // Parses with the current culture's default number styles, so "1,000" passes in en-US.
            bool hasDecimalValue = double.TryParse(decimalVal, out decimalVal2);
            // A lone "$" leaves empty text and is accepted. ConvertToCurrency then turns it into
            // "0.0$", which formats as "$0.00" in en-US.
            if (!hasDecimalValue && (!string.IsNullOrEmpty(decimalVal)))
            {
                AlertMessage = "Not a valid number";
                AlertLevel = AlertLevel.Critical;
                AlertVisible = true;
                return false;
            }

            // A successful parse hides any alert left from an earlier rejected entry.
            AlertVisible = false;
            return true;
        }

        /// <summary>
        /// Digits shift in from the right like a till. A single character c becomes "0.0c", so "5"
        /// gives 0.05.
        /// </summary>
        private string ConvertToCurrency(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            OldDecimalAnswer = DecimalAnswer;
            // "7" becomes "0.07", which formats as "$0.07" in en-US.
            if (value.Length == 1)
            {
                value = "0.0" + value;
            }
            else if (value.Contains(".") && (value.Substring(value.LastIndexOf('.') + 1).Length > 2))
            {
                // When more than two digits follow the last '.', the first of them moves in front
                // of the point: "$0.056" becomes "$00.56", and "$0.567" becomes "$05.67".
                string wholePart = value.Substring(0, value.IndexOf("."));
                char firstDecimalDigit = value[value.IndexOf(".") + 1];
                string remainingDigits = value.Substring(value.LastIndexOf('.') + 2);
                value = wholePart + firstDecimalDigit.ToString() + "." + remainingDigits;
            }
            else
            {
                // Any other input, such as "12" or "1.5", is kept exactly as typed, without
                // currency formatting.
                return value;
            }
            // "$" is stripped because the conversion uses the current culture and does not accept
            // the symbol. For example, "$00.56" converts to 0.56.
            decimal dec = Convert.ToDecimal(value.Replace("$", string.Empty));
            // "{0:C}" uses the current culture's symbol and decimals, so 0.56 gives "$0.56" in
            // en-US.
            return string.Format("{0:C}", dec);
        }
    }
}
