/*
 * Collects a free-text note for one question and hands it back through the messenger instead of
 * storing it. Init keeps the survey, question, product and row context. DoneCommand publishes a
 * NoteAddedMessage carrying Feedback with MultiSelectWithFollowUp, ProductName and Index, then
 * closes. CancelCommand closes without publishing. When maintenance notes are switched on in the
 * app context, ShowDownloadNote looks up a stored note for the location, question and product and
 * caches it, and GetNote copies that cached note into Feedback.
 */
using System;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

using MelbeTo.Core.Helpers;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Common.Entities;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class AddNotesQuestionViewModel : BaseChildQuestionViewModel
    {
        private string _feedback;
        private string _productName;
        private int _index;
        private bool _multiSelectWithFollowUp;
        private string _questiontext;
        /// <summary>
        /// Filled only by ShowDownloadNote when it finds a non-empty stored note, so it stays null
        /// until then.
        /// </summary>
        private string _maintenanceNote;
        private long _questionID;
        /// <summary>
        /// Product key for the maintenance note lookup, which is 0 when Init is called without
        /// productid.
        /// </summary>
        private long _ProductId;

        MvxCommand _doneCommand;
        MvxCommand _cancelCommand;
        private IMaintenanceNotesRepository _maintenanceRepository;
        private IQuestionRepository _questionRepository;

        public string Feedback
        {
            get { return _feedback; }
            set
            {
                _feedback = value;
                RaisePropertyChanged(() => Feedback);
            }
        }

        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; RaisePropertyChanged(() => ProductName); }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; RaisePropertyChanged(() => Index); }
        }

        public bool MultiSelectWithFollowUp
        {
            get { return _multiSelectWithFollowUp; }
            set
            {
                _multiSelectWithFollowUp = value;
                RaisePropertyChanged(() => MultiSelectWithFollowUp);
            }
        }

        public string QuestionText
        {
            get { return _questiontext; }
            set { _questiontext = value; RaisePropertyChanged(() => QuestionText); }
        }

        /// <summary>
        /// Read-only view of the note cached by ShowDownloadNote. It has no setter and raises no
        /// change notification of its own.
        /// </summary>
        public string MaintenanceNote
        {
            get { return _maintenanceNote; }
        }
        public AddNotesQuestionViewModel()
        {
            MvxTrace.Trace("AddNotesQuestionViewModel()");
            _maintenanceRepository = Mvx.Resolve<IMaintenanceNotesRepository>();
            _questionRepository = Mvx.Resolve<IQuestionRepository>();
        }

        /// <summary>
        /// Calls the base Init overload first for the shared survey and question context, then
        /// keeps the question id, the product id (default 0) and the row values that SaveData later
        /// sends in its message.
        /// </summary>
        public void Init(string stringSurveyId, Guid id, int questionIndex, string feedback, long questionId, bool multiSelectWithFollowUp, string productName, int index, int productid = 0)
        {
            Init(stringSurveyId, id, questionIndex, questionId);
            this._questionID = questionId;
            Feedback = feedback;
            MultiSelectWithFollowUp = multiSelectWithFollowUp;
            Index = index;
            ProductName = productName;
            _ProductId = productid;
        }

        public ICommand DoneCommand
        {
            get
            {
                // The command is created on first read and the same instance is returned
                // afterwards.
                _doneCommand = _doneCommand ?? new MvxCommand(SaveData);
                return _doneCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                _cancelCommand = _cancelCommand ?? new MvxCommand(Cancel);
                return _cancelCommand;
            }
        }

        /// <summary>
        /// Publishes the note in a NoteAddedMessage with the row context from Init rather than
        /// saving it anywhere, then closes this view.
        /// </summary>
        public override void SaveData()
        {
            var mvxMessenger = Mvx.Resolve<IMvxMessenger>();

            var message = new NoteAddedMessage(this, Feedback, MultiSelectWithFollowUp, ProductName, Index);
            mvxMessenger.Publish(message);

            Close(this);
        }

        private void Cancel()
        {
            Close(this);
        }
        /// <summary>
        /// Copies the loaded maintenance note into Feedback. It is only filled after
        /// ShowDownloadNote has returned true.
        /// </summary>
        public string GetNote()
        {
            Feedback = _maintenanceNote;
            return _maintenanceNote;
        }

        public bool ShowDownloadNote()
        {

            // Returns false without touching either repository when the app context has
            // maintenance notes switched off.
            if (!AppContext.GetAppContext().MaintenanceNote)
                return false;

            var question = _questionRepository.GetQuestion(_questionID);

            var d = _maintenanceRepository.GetMaintenanceNote(LocationId, Convert.ToInt64(Question.QuestionId), _ProductId);    

            // A missing record and a record with an empty note both count as no note, and
            // _maintenanceNote is left as it was.
            if (d != null && d.Note != "")
            {

                _maintenanceNote = d.Note;
                return true;
            }
            return false;

        }
    }
}
