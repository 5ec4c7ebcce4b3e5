using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using MvvmCross.Platform.Platform;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
	/// <summary>
	/// Temperature question that takes probe readings through TempDecimal or typed text through
	/// TempAnswer. A reading is final once a countdown ends with no jump upward, which then
	/// publishes TempCapturedMessage.
	/// </summary>
	public class TempQuestionViewModel : BaseChildQuestionViewModel
	{
		private Timer _timer;
		private string _tempAnswer;
		public string TempAnswer
		{
			get
			{
				// Blank text reads as empty. "-", text with a "." and text that is not yet a
				// number are returned as typed so the user can keep entering a negative or
				// decimal number. Anything else is reformatted, e.g. "1234" shows as "1,234".
				if (string.IsNullOrWhiteSpace(_tempAnswer) || _tempAnswer.Equals("-"))
					return _tempAnswer?.Trim();

				if (_tempAnswer.Contains("."))
					return _tempAnswer;

				double value;
				if (!double.TryParse(_tempAnswer, out value))
					return _tempAnswer;
				return value.ToString("#,##0.######");
			}
			set
			{
				// The field is set before Validate runs. Validate may assign TempAnswer again with
				// the last character removed, which re-enters this setter, so "12ab" becomes "12a"
				// and then "12".
				_tempAnswer = value;
				RaisePropertyChanged(() => TempAnswer);

				Validate();
				UpdateColorScheme();
			}
		}

		/// <summary>
		/// -99 means no reading has been accepted yet; SetPreviousTemp tests for it.
		/// </summary>
		private decimal _prevTemp = -99;
		public decimal PrevTemp
		{
			get
			{
				return _prevTemp;
			}
			set
			{
				_prevTemp = value;
				RaisePropertyChanged(() => PrevTemp);
			}
		}

		/// <summary>
		/// -99 means no probe reading has arrived; SetPreviousTemp ignores that value.
		/// </summary>
		private decimal _tempDecimal = -99;
		public decimal TempDecimal
		{
			get
			{
				return _tempDecimal;
			}
			set
			{
				_tempDecimal = value;
				RaisePropertyChanged(() => TempDecimal);

				//Check to see if temp is stable
				SetPreviousTemp();
			}
		}

		private string _status;
		public string Status
		{
			get { return _status; }
			set
			{
				_status = value;
				RaisePropertyChanged(() => Status);
			}
		}

		private string _connectButton;
		public string ConnectButton
		{
			get { return _connectButton; }
			set
			{
				_connectButton = value;
				RaisePropertyChanged(() => ConnectButton);
			}
		}

		private bool _connected;
		public bool Connected
		{
			get
			{
				return _connected;
			}
			set
			{
				_connected = value;
				RaisePropertyChanged(() => Connected);

				// Keeps the button and status labels in step with the connection state.
				ProbeConnect();
			}
		}

		private bool _override;
		public bool Override
		{
			get { return _override; }
			set
			{
				_override = value;
				RaisePropertyChanged(() => Override);
			}
		}

		private bool _timeout;
		public bool Timeout
		{
			get { return _timeout; }
			set
			{
				_timeout = value;
				RaisePropertyChanged(() => Timeout);
			}
		}

		private Guid _guid;
		public Guid UniqueId
		{
			get
			{
				return _guid;
			}

			set
			{
				_guid = value;
				RaisePropertyChanged(() => UniqueId);
			}
		}

		/// <summary>
		/// Five minutes until SetPreviousTemp replaces it with the configured timeout.
		/// </summary>
		private TimeSpan timeLeft = new TimeSpan(0, 5, 0);
		public TimeSpan TimeLeft
		{
			get { return timeLeft; }
			set { timeLeft = value; }
		}

		private bool _equipmentTemperature;
		public bool EquipmentTemperature
		{
			get { return _equipmentTemperature; }
			set { _equipmentTemperature = value; }
		}


		public TempQuestionViewModel()
		{
			MvxTrace.Trace ("TempQuestionViewModel()");
		}

		/// <summary>
		/// Setups viewModel with selected answers and questions
		/// </summary>
		/// <param name="stringSurveyId">MelbeTo Id of survey.</param>
		/// <param name="id">ID Guid of survey.</param>
		/// <param name="qIndex">Question index.</param>
		/// <param name="questionId">Question identifier.</param>
        /// <param name="isEquipment">If set to <c>true</c> is equipment.</param>
		public void Init(String stringSurveyId, Guid id, int qIndex, long questionId, bool isEquipment = false)
		{
			// Runs first because the steps below read PacketAnswer and Question.
			base.Init(stringSurveyId, id, qIndex, questionId);

			//Check for equipmentTemp
			_equipmentTemperature = isEquipment;
			// SetDefaultAnswer may still leave PacketAnswer null, so it is checked again below.
			if(PacketAnswer == null)
				SetDefaultAnswer();
			
			if (PacketAnswer != null)
			{
							
				var userEntryAnswers = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
				if (userEntryAnswers != null)
				{
					TempAnswer = userEntryAnswers.Answer;
				}
				
				Override = PacketAnswer.TempOverride;

			}

			// An answer that is already present offers "Retry" instead of the probe prompt.
			if (string.IsNullOrEmpty(TempAnswer) == true)
			{
				ConnectButton = "Temperature Probe";
			}
			else
				ConnectButton = "Retry";
		}

		/// <summary>
		/// Sets the default answer.
		/// </summary>
		private void SetDefaultAnswer()
		{
			
			if(Question != null )
			if (Question.DefaultAnswerFlag == true)
			{
				UpdatePacket();
				// UpdatePacket creates a one-entry list when none exists, so index 0 is this
				// question's entry in that case.
				if (PacketAnswer.UserEntryAnswers != null && PacketAnswer.UserEntryAnswers.Count > 0)
				{
					PacketAnswer.UserEntryAnswers[0].Answer = Question.DefaultAnswerValue;
				}
			}
		}


        /// <summary>
        /// Sets the answer
        /// </summary>
        /// <param name="multiSelectPacket">multiple Select Packet.</param>
		public void SetAnswer(Packet multiSelectPacket)
        {
            if (multiSelectPacket != null)
            {
                var userEntryAnswers = multiSelectPacket.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                if (userEntryAnswers != null)
                {
                    TempAnswer = userEntryAnswers.Answer;
                }                
            }
        }

		/// <summary>
		/// Saves the answer data.
		/// </summary>
		public override void SaveData()
		{
			SaveData(false);
		}

		/// <summary>
		/// Saves the answer data.
		/// </summary>
		/// <param name="initialViewSetupSave">If set to <c>true</c> initial view setup save.</param>
		public override void SaveData(Boolean initialViewSetupSave)
		{
			// An empty answer is written only over a packet that already exists, so a cleared
			// temperature does not come back on reload.
			if (IsQuestionAnswered() == true || PacketAnswer != null)
			{
 				UpdatePacket();
				base.SaveData(initialViewSetupSave);
			}
		}

		/// <summary>
		/// Validates the answer
		/// </summary>
		/// <returns><c>true</c>, if temperature is valid, <c>false</c> otherwise.</returns>
		public override Boolean ValidateTemp ()
		{
			return ValidateTemp (false);
		}

		/// <summary>
		/// Validates response
		/// </summary>
		/// <returns><c>true</c>, if temperature is valid, <c>false</c> otherwise.</returns>
		/// <param name="msfo">If set to <c>true</c> msfo.</param>
		public Boolean ValidateTemp(Boolean msfo)
		{
			// An unanswered question counts as valid. An override, or the N/A value "-1000", needs
			// feedback; msfo skips the N/A check. Both "-1000" and "-1,000" are tested because the
			// getter may add a group separator.
			bool isValid = true;
			if (IsQuestionAnswered() == true)
			{
				if (Override && string.IsNullOrEmpty(Feedback))
					isValid = false;
				
				if (!msfo)
				{
					if (string.Equals(TempAnswer, "-1000") || string.Equals(TempAnswer, "-1,000"))
					{
						if (string.IsNullOrEmpty(Feedback))
							isValid = false;
					}
				}
			}

			return isValid;

		}
		


		/// <summary>
		/// Determines whether this questions answered
		/// </summary>
		public override Boolean IsQuestionAnswered()
		{
			return !string.IsNullOrEmpty(TempAnswer);

		}

		private void UpdatePacket()
		{
			base.UpdatePacket();
			// With no entry for this question, one is added. Otherwise the entry whose QuestionId
			// matches is updated.
			if (PacketAnswer.UserEntryAnswers == null || !PacketAnswer.UserEntryAnswers.Any(s => s.QuestionId == Question.QuestionId))
			{
				PacketAnswer.UserEntryAnswers = PacketAnswer.UserEntryAnswers ?? new List<PacketUserEntryAnswer>();
				PacketAnswer.TempOverride = Override;
				
				var answer = new PacketUserEntryAnswer
				{
					QuestionId = Question.QuestionId,
					UserEntryAnswerType = PacketUserEntryAnswerType.Quantity,
					Answer = TempAnswer
				};

				PacketAnswer.UserEntryAnswers.Add(answer);
			}
			else
			{
				var userEntryAnswer = PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
				userEntryAnswer.Answer = TempAnswer;
				
				PacketAnswer.TempOverride = Override;
			}
		}


		private void UpdateColorScheme()
		{
			if (!string.IsNullOrEmpty(TempAnswer))
			{
				AnswerViewColor = Color.SelectedAnswerView;
				AnswerTextColor = Color.SelectedAnswerFont;
			}
			else
			{
				AnswerViewColor = Color.White;
				AnswerTextColor = Color.SelectedAnswerFont;
			}
		}

		/// <summary>
		/// Validate the answer
		/// </summary>
		private void Validate()
		{
			// "-" alone is accepted as the start of a negative number. Other unparsable text loses
			// its last character and shows an error.
			if (_tempAnswer != null)
			{
				var input = _tempAnswer.Trim();
				double value;

				// check if it is an empty string and don't remove it
				if (!double.TryParse(input, out value) && !string.IsNullOrEmpty(input))
				{
					if (input.Equals("-"))
						AlertVisible = false;
					else
					{
						TempAnswer = input.Substring(0, input.Length - 1);
						AlertMessage = "Not a valid number";
						AlertLevel = AlertLevel.Critical;
						AlertVisible = true;
					}
				}
				else
					AlertVisible = false;
				
			}
		}

		private void SetPreviousTemp()
		{
			// After Timeout is set, readings no longer restart the countdown.
			if (_tempDecimal != -99 && Timeout == false)
			{
				// Only the first reading or a rise of more than 0.5 restarts the countdown. With
				// 4.0 accepted, 4.6 restarts it, while 4.4 or any drop leaves it running.
				if (_prevTemp == -99 || _tempDecimal - _prevTemp > .5m)
				{
					if (_timer != null)
						_timer.Dispose();
					// First tick after one second, then once a second.
					_timer = new Timer(OnTick, null, 1000, 1000);
					// The configured timeout is in seconds.
					TimeLeft = new TimeSpan(0, 0, AppContext.GetAppContext().GetTemperatureTimeOut());
					_prevTemp = _tempDecimal;
					// Writes the field directly, so no Override change notification is raised
					// here.
					_override = false;
				}
			}
		}

		private void ProbeConnect()
		{
			if (_connected == true)
			{
				ConnectButton = "Disconnect";
				Status = "HOLD - Getting temp";
			}
			else
			{
				if (string.IsNullOrEmpty(TempAnswer))
				{
					ConnectButton = "Connect";
					Status = "NOT CONNECTED";
				}
				else
				{
					ConnectButton = "Retry";
					Status = "COMPLETE - NOT CONNECTED";
				}
			}
		}

		public void OnTick(Object args)
		{
			// Each tick removes one second; at zero or below the reading is treated as stable. The
			// tick runs on the UI thread, where probe readings arrive, so it cannot interleave with
			// a countdown reset.
			InvokeOnMainThread(() =>
			{
				TimeLeft = timeLeft.Subtract(new TimeSpan(0, 0, 1));

				if (timeLeft.TotalSeconds <= 0)
					ExecuteTimeOut();
				else
					AlertVisible = false;
			});
		}

		private void ExecuteTimeOut()
		{
			// A tick that arrives after the timer was cleared returns here instead of finishing
			// again.
			if (_timer == null)
				return;

			_timer.Dispose();
			_timer = null;

			// Stops SetPreviousTemp from starting another countdown.
			Timeout = true;

			AlertMessage = "Temp has stabilized";
			AlertLevel = AlertLevel.Critical;
			AlertVisible = true;
			Status = "COMPLETE";

			IMvxMessenger service = Mvx.Resolve<IMvxMessenger>();
			var message = new TempCapturedMessage(this, Question.QuestionId);
			service.Publish(message);
		}

		private MvxCommand _addNoteCommand;
		/// <summary>
		/// Defines a command for adding a note
		/// </summary>
		public ICommand AddNoteCommand
		{
			get
			{
				// Created once on first access and reused.
				_addNoteCommand = _addNoteCommand ?? new MvxCommand(AddNote);
				return _addNoteCommand;
			}
		}

		/// <summary>
		/// Adds a note
		/// </summary>
		public void AddNote()
		{
			var qID = QuestionId.ToString();
			
			// Ids "-1" and "0" open the notes screen directly. Any other id publishes a message
			// carrying UniqueId.
			if((string.IsNullOrEmpty(qID) == true) || (string.Equals(qID, "-1") == true) || (string.Equals(qID, "0") == true))
			{
				ShowViewModel<AddNotesQuestionViewModel>(new { stringSurveyId = SurveyId, id = Id, questionIndex = QuestionIndex, feedback = Feedback});	
			}
			else
			{
				IMvxMessenger service = Mvx.Resolve<IMvxMessenger>();
				var message = new AddNoteCommandMessage (this, qID, UniqueId);
				service.Publish (message);
			}
		}

		private MvxCommand _naCommand;
		/// <summary>
		/// Defines a command for Not Applicable answers
		/// </summary>
		public ICommand NACommand
		{
			get
			{
				_naCommand = _naCommand ?? new MvxCommand(NASelected);
				return _naCommand;
			}
		}

		/// <summary>
		/// Sets the default answer for N/A
		/// </summary>
		public void NASelected()
		{
			// "-1000" is the N/A value that ValidateTemp requires feedback for.
			TempAnswer = "-1000";
			Status = "DEFAULT TEMP FOR N/A";
		}
	}
}
