/*
 * Holds a date answer for one survey question and keeps it in step with the packet answer's
 * UserEntryAnswers. Init lets the base class load the packet, writes a configured default date
 * when no packet answer existed, then parses any stored text for this question into DateAnswer.
 * Each DateAnswer assignment re-formats DateAnswerString and switches to the selected colors and
 * icon. That string is what UpdatePacket stores and IsQuestionAnswered checks, so nothing is saved
 * until a date has been set.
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
using System.Globalization;

namespace MelbeTo.Core.ViewModels
{
    public class DateQuestionViewModel : BaseChildQuestionViewModel
    {
        #region private fields
        private string _answerString;
        /// <summary>
        /// Starts at the current time, but DateAnswerString stays null until the DateAnswer setter
        /// runs, so a question whose date is never set reads as unanswered and is not saved.
        /// </summary>
        private DateTime _dateAnswer = DateTime.Now;
        /// <summary>
        /// Unselected icon key; Update switches it to the selected variant the first time a date is
        /// set.
        /// </summary>
        private string _calendarImage = "res:question_calendar_icon_normal";
        #endregion
        #region properties
        public string DateAnswerString
        {
            get { return _answerString; }
            set
            {
                this._answerString = value;
                this.RaisePropertyChanged(() => DateAnswerString);
            }
        }
        public DateTime DateAnswer
        {
            get { return _dateAnswer; }
            set
            {
                this._dateAnswer = value;
                this.RaisePropertyChanged(() => DateAnswer);
                // Every assignment, including the ones Init and SetAnswer make from stored text,
                // refreshes DateAnswerString and the selected colors and icon.
                Update();
            }
        }
        public string CalendarImage
        {
            get { return this._calendarImage; }

            set
            {
                this._calendarImage = value;
                this.RaisePropertyChanged(() => CalendarImage);
            }
        }
        #endregion

        public DateQuestionViewModel() 
        {
            MvxTrace.Trace("DateQuestionViewModel()");
        }

        public void Init(string stringSurveyId, Guid id, int questionIndex, long questionId)
        {
            base.Init(stringSurveyId, id, questionIndex, questionId);

            // SetDefaultAnswer runs only when no packet answer was loaded; if it leaves one
            // behind, the check below reads the default date it wrote straight back into
            // DateAnswer.
            if (PacketAnswer == null)
                SetDefaultAnswer();

            if (PacketAnswer != null)
            {

                PacketUserEntryAnswer answer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                if (answer != null && !string.IsNullOrEmpty(answer.Answer))
                {
                    // Empty text is skipped because Convert.ToDateTime throws FormatException on
                    // it; parsing uses the invariant culture the text was written in.
                    DateAnswer = Convert.ToDateTime(answer.Answer, CultureInfo.InvariantCulture);
                }
            }
        }

        private void SetDefaultAnswer()
        {
            // A default is written only when the question sets DefaultAnswerFlag and also carries
            // a DefaultAnswerDate; otherwise the packet answer is left untouched.
            if (Question != null && Question.DefaultAnswerFlag)
            {
                if (Question.DefaultAnswerDate.HasValue)
                {
                    // DateAnswerString is still null here, so UpdatePacket stores an entry with no
                    // text, which the next step fills.
                    UpdatePacket();
                    if (PacketAnswer.UserEntryAnswers != null && PacketAnswer.UserEntryAnswers.Count > 0)
                    {
                        // When the list was empty, index 0 is the entry UpdatePacket has just
                        // added. The date is written in the invariant culture, as the parse in
                        // Init reads it.
                        PacketAnswer.UserEntryAnswers[0].Answer = Question.DefaultAnswerDate.Value.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        public void SetAnswer(Packet datePacket)
        {
            if (datePacket != null)
            {
                // Only the entry whose QuestionId matches this question is used; a packet without
                // one leaves the current date unchanged.
                PacketUserEntryAnswer answer = datePacket.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);

                if (answer != null)
                {
                    // Answer must hold date text the invariant culture can parse; a null Answer
                    // yields DateTime.MinValue.
                    DateAnswer = Convert.ToDateTime(answer.Answer, CultureInfo.InvariantCulture);
                }
            }

        }

        public override void SaveData()
        {
            this.SaveData(false);
        }

        public override void SaveData(bool initialViewSetupSave)
        {
            if (IsQuestionAnswered())
            {
                // The packet is brought up to date before the base class saves, so the save sees
                // the current date text.
                UpdatePacket();
                base.SaveData(initialViewSetupSave);
            }
        }

        public override bool IsQuestionAnswered()
        {
            return !String.IsNullOrEmpty(DateAnswerString);
        }

        private void UpdatePacket()
        {
            base.UpdatePacket();
            // Adds a FreeFormText entry when the list is missing or has none for this question;
            // otherwise the matching entry's text is overwritten in place.
            if (PacketAnswer.UserEntryAnswers == null
                || !PacketAnswer.UserEntryAnswers.Any(s => s.QuestionId == Question.QuestionId))
            {
                PacketAnswer.UserEntryAnswers = PacketAnswer.UserEntryAnswers ?? new List<PacketUserEntryAnswer>();
                PacketUserEntryAnswer userEntryAnswer = new PacketUserEntryAnswer();
                userEntryAnswer.QuestionId = Question.QuestionId;
                userEntryAnswer.UserEntryAnswerType = PacketUserEntryAnswerType.FreeFormText;
                userEntryAnswer.Answer = DateAnswerString;
                PacketAnswer.UserEntryAnswers.Add(userEntryAnswer);
            }
            else
            {
                PacketUserEntryAnswer answer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                answer.Answer = DateAnswerString;

            }

        }

        private void Update()
        {
            // Written in the invariant culture, so month 3, day 5 gives 03/05/ plus the year on
            // every device, and Init and SetAnswer read it back the same way.
            DateAnswerString = String.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateAnswer);
            AnswerTextColor = Core.Helpers.Color.SelectedAnswerFont;
            AnswerViewColor = Core.Helpers.Color.SelectedAnswerView;
            CalendarImage = "res:question_calendar_icon_selected";
        }
    }
}
