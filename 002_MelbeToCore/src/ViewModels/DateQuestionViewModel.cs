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
    /// <summary>
    /// Date answer screen. DateAnswerString stays null until DateAnswer is assigned, so the initial
    /// DateTime.Now is neither shown nor counted as an answer.
    /// </summary>
    public class DateQuestionViewModel : BaseChildQuestionViewModel
    {
        #region private fields
        private string _answerString;
        private DateTime _dateAnswer = DateTime.Now;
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
                // Runs on every assignment, even of the same value, and only ever switches the
                // look to the selected state.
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

            // The default is written only when no packet answer exists yet; the block below then
            // reads it back through DateAnswer.
            if (PacketAnswer == null)
                SetDefaultAnswer();

            if (PacketAnswer != null)
            {

                PacketUserEntryAnswer answer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                if (answer != null && !string.IsNullOrEmpty(answer.Answer))
                {
                    // Empty text is skipped because Convert.ToDateTime throws FormatException on
                    // it; parsing uses the current culture.
                    DateAnswer = Convert.ToDateTime(answer.Answer);
                }
            }
        }

        private void SetDefaultAnswer()
        {
            if (Question != null && Question.DefaultAnswerFlag)
            {
                if (Question.DefaultAnswerDate.HasValue)
                {
                    UpdatePacket();
                    if (PacketAnswer.UserEntryAnswers != null && PacketAnswer.UserEntryAnswers.Count > 0)
                    {
                        // When the list was empty, index 0 is the entry UpdatePacket has just
                        // added. The nullable date's ToString uses the current culture, as does
                        // the parse in Init.
                        PacketAnswer.UserEntryAnswers[0].Answer = Question.DefaultAnswerDate.ToString();
                    }
                }
            }
        }

        public void SetAnswer(Packet datePacket)
        {
            if (datePacket != null)
            {
                PacketUserEntryAnswer answer = datePacket.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);

                if (answer != null)
                {
                    // Answer must hold date text the current culture can parse; a null Answer
                    // yields DateTime.MinValue.
                    DateAnswer = Convert.ToDateTime(answer.Answer);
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
            if (PacketAnswer.UserEntryAnswers == null
                || PacketAnswer.UserEntryAnswers.Count == 0)
            {
                PacketAnswer.UserEntryAnswers = new List<PacketUserEntryAnswer>();
                PacketUserEntryAnswer userEntryAnswer = new PacketUserEntryAnswer();
                userEntryAnswer.QuestionId = Question.QuestionId;
                userEntryAnswer.UserEntryAnswerType = PacketUserEntryAnswerType.FreeFormText;
                userEntryAnswer.Answer = DateAnswerString;
                PacketAnswer.UserEntryAnswers.Add(userEntryAnswer);
            }
            else
            {
                // Requires an entry with this QuestionId in the non-empty list.
                PacketUserEntryAnswer answer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                answer.Answer = DateAnswerString;

            }

        }

        private void Update()
        {
            // The '/' becomes the current culture's date separator: month 3, day 5 gives 03/05/
            // plus the year in en-US, 03.05. plus the year in de-DE.
            DateAnswerString = String.Format("{0:MM/dd/yyyy}", DateAnswer);
            AnswerTextColor = Core.Helpers.Color.SelectedAnswerFont;
            AnswerViewColor = Core.Helpers.Color.SelectedAnswerView;
            CalendarImage = "res:question_calendar_icon_selected";
        }
    }
}
