/*
 * Backs one screen of follow-up (child) survey questions: Init reads route values and session data
 * to choose which child question to show, loads its answer packet and sizes the follow-up row from
 * the question's content. The answer is held in PacketAnswer, while Feedback and LocalMediaList
 * hold what the user edits; UpdatePacket creates the packet on first use and SaveData copies the
 * edits back into it. SaveData then writes the packet into the user session state under the Id,
 * SurveyId and question id. SaveAllPersistedAnswers copies session packets into persisted answers,
 * which Init reads back when the session has no packet. Subclasses override SaveData,
 * ValidateTemp, IsQuestionAnswered and Dispose to supply answer-type behaviour.
 */
using System;
using System.Collections.Generic;
using MelbeTo.Core.Helpers;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System.Linq;
using AppContext = MelbeTo.Core.Helpers.AppContext;
using MelbeTo.Common.Entities;
using MelbeTo.Common;
using MvvmCross.Platform.UI;

namespace MelbeTo.Core.ViewModels
{
    /// <summary>
    /// Shared base for child question view models; Init must run before Question is read, because
    /// ReferencePicturePath, RequirePictureLabel, UpdatePacket and SaveData all dereference it.
    /// </summary>
    public class BaseChildQuestionViewModel : BaseViewModel
    {
        private string _surveyId;
        private Guid _id;
        /// <summary>
        /// Holds -1 until Init assigns the parent question id passed to the screen.
        /// </summary>
        private long _questionId = -1;
        private readonly IMvxFileStore _fileStore;

        /// <summary>
        /// Resolved in the constructor but not read by any member of this class.
        /// </summary>
        private IPersistedAnswerRepository _persistedAnswerRepo;

        public Guid Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public string SurveyId
        {
            get { return _surveyId; }
            set
            {
                _surveyId = value;
                RaisePropertyChanged(() => SurveyId);
            }
        }
        public long QuestionId
        {
            get { return _questionId; }
            set
            {
                _questionId = value;
                RaisePropertyChanged(() => QuestionId);
            }
        }

        private string _surveyName;
        public string SurveyName
        {
            get { return _surveyName; }
            set
            {
                _surveyName = value;
                RaisePropertyChanged(() => SurveyName);
            }
        }

        private Question _question;
        /// <summary>
        /// The setter reads ImageList.Count, so assigning a Question whose ImageList is null throws
        /// before the change is raised.
        /// </summary>
        public Question Question
        {
            get { return _question; }
            set
            {
                _question = value;
                var n = _question.ImageList.Count;
                RaisePropertyChanged(() => Question);
            }
        }
        private int _questionIndex;
        public int QuestionIndex
        {
            get { return _questionIndex; }
            set
            {
                _questionIndex = value;
                RaisePropertyChanged(() => QuestionIndex);
            }
        }

        private Packet _packetAnswer;
        public Packet PacketAnswer
        {
            get { return _packetAnswer; }
            set
            {
                _packetAnswer = value;
                RaisePropertyChanged(() => PacketAnswer);
            }
        }

        private string _feedback;
        public string Feedback
        {
            get { return _feedback; }
            set
            {
                _feedback = value;
                RaisePropertyChanged(() => Feedback);
            }
        }

        private byte[] _latestPictureBytes;
        public byte[] LatestPictureBytes
        {
            get { return _latestPictureBytes; }
            set
            {
                _latestPictureBytes = value;
                RaisePropertyChanged(() => LatestPictureBytes);

            }
        }

        /// <summary>
        /// Recomputed on every get: it takes the ImageName of the first image whose DeleteFlag is
        /// false. If there is no such image, the last value set or computed is returned.
        /// </summary>
        private string _referencePicturePath;
        public string ReferencePicturePath
        {
            get
            {
                if (Question.ImageList.Count > 0)
                {
                    List<QuestionHasImage> qList = Question.ImageList.Where(n => n.DeleteFlag == false).ToList();
                    if (qList.Count > 0)
                    {
                        _referencePicturePath = qList[0].ImageName;
                    }

                }
                return _referencePicturePath;
            }
            set
            {
                _referencePicturePath = value;
                RaisePropertyChanged(() => ReferencePicturePath);
            }
        }

        /// <summary>
        /// Only an explicit true shows the label; null or false give an empty string.
        /// </summary>
        public string RequirePictureLabel
        {
            get
            {
                if (Question.RequirePicture.HasValue)
                {
                    if (Question.RequirePicture.Value)
                    {
                        return "* Requires picture";
                    }
                }

                return String.Empty;
            }
        }
        private List<String> _localMediaList;
        /// <summary>
        /// Created lazily, so binders and UpdatePacket never get null. PacketAnswer.Media is given
        /// this same list instance, so adding items here also changes the packet.
        /// </summary>
        public List<String> LocalMediaList
        {
            get
            {
                if (_localMediaList == null)
                {
                    _localMediaList = new List<string>();
                }
                return _localMediaList;
            }
            set
            {
                _localMediaList = value;
                RaisePropertyChanged(() => LocalMediaList);
            }
        }

        private List<Question> _questionList;
        public List<Question> QuestionList
        {
            get { return _questionList; }
            set
            {
                _questionList = value;
                RaisePropertyChanged(() => QuestionList);
            }
        }
        private List<Question> _allQuestionList;
        public List<Question> AllQuestionList
        {
            get { return _allQuestionList; }
            set
            {
                _allQuestionList = value;
                RaisePropertyChanged(() => AllQuestionList);
            }
        }

        #region ColorProperties
        /// <summary>
        /// Default colours come from the Color helper; views may rebind them when an answer is
        /// selected.
        /// </summary>
        private MvxColor _answerViewColor = Color.UnSelectedAnswerView;
        public MvxColor AnswerViewColor
        {
            get { return _answerViewColor; }
            set
            {
                _answerViewColor = value;
                RaisePropertyChanged(() => AnswerViewColor);
            }
        }

        private MvxColor _answerTextColor = Color.UnSelectedAnswerFont;
        public MvxColor AnswerTextColor
        {
            get { return _answerTextColor; }
            set
            {
                _answerTextColor = value;
                RaisePropertyChanged(() => AnswerTextColor);
            }
        }

        private MvxColor _instructionTextColor = Color.InstructionFont;
        public MvxColor InstructionTextColor
        {
            get { return _instructionTextColor; }
            set
            {
                _instructionTextColor = value;
                RaisePropertyChanged(() => InstructionTextColor);
            }
        }

        private MvxColor _questionTextColor = Color.QuestionFont;
        public MvxColor QuestionTextColor
        {
            get { return _questionTextColor; }
            set
            {
                _questionTextColor = value;
                RaisePropertyChanged(() => QuestionTextColor);
            }
        }
        #endregion

        /// <summary>
        /// Vertical offset for the answer area, set in Init. It is 0 or negative, and lower for
        /// longer instruction text.
        /// </summary>
        private float _answerConstraint;
        public float AnswerConstraint
        {
            get { return _answerConstraint; }
            set
            {
                _answerConstraint = value;
                RaisePropertyChanged(() => AnswerConstraint);
            }
        }

        #region DisplayPreferences
        /// <summary>
        /// Base height of a follow-up row. Init only adds to it, per content found on the question.
        /// </summary>
        private float _followUpRowHeight = 300;

        public float FollowUpRowHeight
        {
            get { return _followUpRowHeight; }
            set 
            {
                _followUpRowHeight = value;
                RaisePropertyChanged(() => FollowUpRowHeight);
            }
        }
        #endregion

        public BaseChildQuestionViewModel()
        {
            MvxTrace.Trace("BaseChildQuestionViewModel()");
            _fileStore = Mvx.Resolve<IMvxFileStore>();
            _persistedAnswerRepo = Mvx.Resolve<IPersistedAnswerRepository>();
        }

        /// <summary>
        /// Builds a packet only when none exists yet, so an existing answer is never overwritten.
        /// It stamps the hierarchy ids, question identity, user, device, current coordinates and a
        /// local timestamp with millisecond precision.
        /// </summary>
        public void UpdatePacket()
        {
            if (PacketAnswer == null)
            {
                PacketAnswer = new Packet();

                PacketAnswer.CompanyId = CompanyId.ToString();
                PacketAnswer.DivisionId = DivisionId.ToString();
                PacketAnswer.TeamId = TeamId.ToString();
                PacketAnswer.TerritoryId = TerritoryId.ToString();
                PacketAnswer.LocationId = LocationId.ToString();

                PacketAnswer.SurveyId = Question.SurveyId;
                PacketAnswer.QuestionId = Question.QuestionId;
                PacketAnswer.QuestionText = Question.QuestionText;
                PacketAnswer.AnswerTypeId = Question.AnswerTypeId.ToString();

                PacketAnswer.UserID = AppContext.GetAppContext().UserSettings.UserId;

                PacketAnswer.Media = LocalMediaList;

                PacketAnswer.DeviceInformation = DeviceInfo;
                PacketAnswer.Latitude = AppContext.GetAppContext().Lat.ToString();
                PacketAnswer.Longitude = AppContext.GetAppContext().Lng.ToString();
                PacketAnswer.CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
        }

        /// <summary>
        /// Both shorter overloads pass addNew false and followUpQuestion false.
        /// </summary>
        public virtual void SaveData(bool initialViewSetupSave) { SaveData(false, false, initialViewSetupSave); }
        public virtual void SaveData() { SaveData(false, false, false); }

        /// <summary>
        /// With followUpQuestion true the packet keeps its own media and feedback and is not
        /// overwritten from this screen. An initial setup save does not mark the packet viewed.
        /// SetPacket runs even when PacketAnswer is null, and it uses _question, so Init must have
        /// set a question.
        /// </summary>
        public virtual void SaveData(bool addNew, bool followUpQuestion, bool initialViewSetupSave)
        {
            if (PacketAnswer != null && !followUpQuestion)
            {
                PacketAnswer.Media = LocalMediaList;
                PacketAnswer.FeedbackText = Feedback;
            }
            if (!initialViewSetupSave && PacketAnswer != null)
            {
                PacketAnswer.HasBeenViewed = true;
            }
            AppContext.GetAppContext().UserSessionState.SetPacket(_id, _surveyId, _question.QuestionId, PacketAnswer, addNew);

        }
        public virtual bool ValidateTemp() { return true; }
        public virtual bool IsQuestionAnswered() { return true; }

        public virtual void Dispose()
        { }


        public override void Start()
        {
            base.Start();
            // Sends the concrete view model type name to App Center Analytics as an event each
            // time the screen starts.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(GetType().ToString());
        }

        /// <summary>
        /// Route values are stored before any check, so they stay set even when Init sends the user
        /// back to location selection.
        /// </summary>
        public void Init(string stringSurveyId, Guid id, int questionIndex, long questionId)
        {
            SurveyId = stringSurveyId;
            Id = id;
            QuestionIndex = questionIndex;
            QuestionId = questionId;

            var userSessionState = AppContext.GetAppContext().UserSessionState;
            // With no location chosen or no hierarchy settings loaded, the user is sent back to
            // choose a location and nothing else loads.
            if (LocationId == 0 || AppContext.GetAppContext().HierarchySettings == null)
            {
                ChooseLocationView();
                return;
            }
            Survey _currentSurvey = userSessionState.GetSurvey(stringSurveyId, LocationId);
            if (_currentSurvey == null)
            {
                ChooseLocationView();
                return;
            }
            SurveyName = _currentSurvey.SurveyName;

            QuestionAnswersInitData initData = userSessionState.GetQuestions(SurveyId, LocationId);
            if (initData != null)
            {
                AllQuestionList = initData.QuestionList;

                // Keeps only the children of the given parent question, ordered by SortOrder.
                // questionIndex selects the child within this list.
                QuestionList = initData.QuestionList
                    .Where(s => s.ParentQuestionId == questionId)
                    .OrderBy(s => s.SortOrder).ToList();

                if (QuestionList != null && QuestionList.Count > 0)
                {
                    // An index at or past the end leaves Question unset; the persisted-answer and
                    // feedback steps below then do nothing.
                    if (questionIndex < QuestionList.Count)
                    {
                        Question = QuestionList[questionIndex];
                        if (Question == null)
                            ChooseLocationView();

                        // A packet already held by the instance wins over the one in the session.
                        if (PacketAnswer == null)
                            PacketAnswer = userSessionState.GetPacket(Id, Question.QuestionId);

                        if (PacketAnswer != null) PacketAnswer.HasBeenViewed = true;

                        if (Question.AnswerTypeId == (long)AnswerType.EquipmetnTemp)//picture as a follow up needs more room
                        {
                            FollowUpRowHeight += 100;
                        }

                        // Height is tuned only for follow-ups. For example, an image, 120
                        // characters of instruction and free-form text give AnswerConstraint -50
                        // then -100, and a height of 300+60+100=460, then +100 = 560.
                        if (Question.ParentQuestionId != 0)
                        {
                            // Inside this branch ParentQuestionId is never 0, so this always sets
                            // -50.
                            AnswerConstraint = Question.ParentQuestionId == 0 ? 0 : -50;
                            if (Question.ImageList != null && Question.ImageList.Count > 0)
                            {
                                FollowUpRowHeight += 60;
                            }
                            if (!String.IsNullOrEmpty(Question.InstructionText))
                            {
                                if (Question.InstructionText.Length < 100)
                                {
                                    FollowUpRowHeight += 50;
                                    AnswerConstraint -= 25;
                                }
                                else if (Question.InstructionText.Length < 250)
                                {
                                    FollowUpRowHeight += 100;
                                    AnswerConstraint -= 50;
                                }
                                else
                                {
                                    FollowUpRowHeight += 125;//question with image and instruction requires alot of space
                                    AnswerConstraint -= 50;
                                }
                            }
                            if (!String.IsNullOrEmpty(Question.QuestionText))
                            {
                                if (Question.QuestionText.Length > 100) FollowUpRowHeight += 50;
                            }
                            if (Question.AnswerTypeId == (long)AnswerType.FreeFromText)//mobile text
                            {
                                // AnswerConstraint is negative here, so this adds its size to the
                                // row height.
                                FollowUpRowHeight += (AnswerConstraint * -1);
                            }
                            else if (Question.AnswerTypeId == (long)AnswerType.Temp)//multi text
                            {
                                FollowUpRowHeight += 100;
                            }
                        }

                    }
                }
            }

            // With no session packet, a question flagged to persist responses reuses the first
            // stored answer for this location, territory, survey and question.
            if (PacketAnswer == null && Question != null)
            {
                if (Question.PersistResponseFlag == true)
                {
                    PersistedAnswer p = AppContext.GetAppContext().GetPersistedAnswer(LocationId, TerritoryId, SurveyId, Question.QuestionId);
                    if (p != null && p.Answer != null && p.Answer.Count > 0)
                    {
                        PacketAnswer = p.Answer[0];
                        if (PacketAnswer != null)
                        {
                            // The reused answer counts as unviewed and gets the current position
                            // and time. Its media list is emptied, so earlier photos are not
                            // carried into the new answer.
                            PacketAnswer.HasBeenViewed = false;
                            PacketAnswer.Latitude = AppContext.GetAppContext().Lat.ToString();
                            PacketAnswer.Longitude = AppContext.GetAppContext().Lng.ToString();
                            PacketAnswer.CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            if (PacketAnswer.Media != null)
                                PacketAnswer.Media.Clear();
                        }
                    }
                }
            }

            // MultipleSelectFollowUpListViewModel instances are excluded; all others copy feedback
            // and media from the packet into the editable properties.
            if (PacketAnswer != null && !(this is MultipleSelectFollowUpListViewModel))
            {
                Feedback = PacketAnswer.FeedbackText;
                LocalMediaList = PacketAnswer.Media;
            }
        }

        /// <summary>
        /// Saves answers only for entries in QuestionList with ParentQuestionId 0 and
        /// PersistResponseFlag set. Init fills QuestionList with the children of its questionId, so
        /// these match only when that id was 0.
        /// </summary>
        public void SaveAllPersistedAnswers()
        {
            if (QuestionList != null && QuestionList.Count > 0)
            {
                foreach (Question nextQuestion in QuestionList)
                {
                    try
                    {
                        if (nextQuestion.ParentQuestionId == 0 && nextQuestion.PersistResponseFlag)
                        {
                            PersistedAnswer p = AppContext.GetAppContext().GetPersistedAnswer(LocationId, TerritoryId, SurveyId, nextQuestion.QuestionId);
                            // No stored record yet, so a new one is keyed by location, territory,
                            // survey and question.
                            if (p == null)
                            {
                                p = new PersistedAnswer();
                                p.LocationId = LocationId;
                                p.TerritoryId = TerritoryId;
                                p.SurveyId = SurveyId;
                                p.QuestionId = nextQuestion.QuestionId;
                            }

                            UserSessionState userSessionState = AppContext.GetAppContext().UserSessionState;

                            // Product-level questions replace the stored list with every session
                            // packet for the question. Other questions keep one copy of the
                            // current packet: an equal packet is removed, then the current one is
                            // appended.
                            if (nextQuestion.ProductLevelQuestionFlag)
                            {
                                var packetList = userSessionState.GetPackets(Id, nextQuestion.QuestionId);
                                p.Answer = packetList;
                            }
                            else
                            {
                                Packet packet = userSessionState.GetPacket(Id, nextQuestion.QuestionId);
                                if (packet != null)
                                {
                                    if (p.Answer.Contains(packet))
                                        p.Answer.Remove(packet);
                                    p.Answer.Add(packet);
                                }
                                else
                                {
                                    // No session packet for this question, so the stored record is
                                    // left unchanged.
                                    continue;
                                }
                            }
                            AppContext.GetAppContext().SetPersistedAnswer(p);
                        }
                    }
                    catch { }
                }
            }

        }
    }
}
