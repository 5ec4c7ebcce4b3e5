/*
 * Runs one survey as a series of question pages. Init loads the survey and its questions from the
 * shared session state, builds one child page per top-level question according to its answer type,
 * and appends a completion page; SetUpQuestionLayout then refreshes progress, button images and
 * the media list. The current page index is not kept here: members that need it read it from the
 * session state, keyed by survey id and LocationId, so navigation writes the new index there,
 * saves the session and publishes ShowSelectedQuestionViewModelMessage, which SetLayout receives.
 * Messenger subscriptions taken in the constructor and in Init route note, video, picture and
 * reference-image events to the child page at the current index. Navigation and exit run Validate,
 * ValidatePicture and the child's ValidateTemp before SaveData, and Dispose releases the
 * subscriptions and the children once the survey is left, deleted or ready for upload.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Platform.UI;
using MvvmCross.Platform.Platform;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    /// <summary>
    /// Binding surface for the survey question screen: the string image properties hold resource
    /// names that the view turns into button images, and the bool and count properties are computed
    /// on read from the session state and the current child page.
    /// </summary>
    public class BaseQuestionViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts at the normal notes icon; SetNotesImage later switches it among normal (no note),
        /// active (note present) and inactive (current page is a multi-select follow-up page).
        /// </summary>
        private string _notesImage = "res:question_notes_btn_normal";
        public string NotesImage
        {
            get
            {
                return _notesImage;
            }
            set
            {
                _notesImage = value;
                RaisePropertyChanged(() => NotesImage);
            }
        }
        /// <summary>
        /// SetQuestionImage switches this between the normal and inactive uploads icons, together
        /// with PhotoImage and VideoImage.
        /// </summary>
        private string _uploadsImage = "res:question_uploads_btn_normal";
        public string UploadsImage
        {
            get
            {
                return _uploadsImage;
            }
            set
            {
                _uploadsImage = value;
                RaisePropertyChanged(() => UploadsImage);
            }
        }

        private string _photoImage = "res:question_camera_button_normal";
        public string PhotoImage
        {
            get
            {
                return _photoImage;
            }
            set
            {
                _photoImage = value;
                RaisePropertyChanged(() => PhotoImage);
            }
        }

        private string _videoImage = "res:question_videos_btn_normal";
        public string VideoImage
        {
            get
            {
                return _videoImage;
            }
            set
            {
                _videoImage = value;
                RaisePropertyChanged(() => VideoImage);
            }
        }

        /// <summary>
        /// Set by SetUpQuestionLayout: disabled on the first page and normal elsewhere, including
        /// the completion page.
        /// </summary>
        private string _previousImage = "res:question_previous_btn_normal";
        public string PreviousImage
        {
            get
            {
                return _previousImage;
            }
            set
            {
                _previousImage = value;
                RaisePropertyChanged(() => PreviousImage);
            }
        }

        /// <summary>
        /// Set by SetUpQuestionLayout: disabled once the current index is the last entry of
        /// ViewModels (the completion page) and normal before it.
        /// </summary>
        private string _nextImage = "res:question_next_btn_normal";
        public string NextImage
        {
            get
            {
                return _nextImage;
            }
            set
            {
                _nextImage = value;
                RaisePropertyChanged(() => NextImage);
            }
        }

        /// <summary>
        /// Reads the current index from the session state on each call, so the answer follows
        /// navigation without any cached state here. It returns false when the index is outside
        /// ViewModels (for example -1, or 3 when there are 3 pages) or when the page's runtime type
        /// is exactly MultipleSelectFollowUpQuestionViewModel; the exact Type comparison means a
        /// subclass of that type would still count as true.
        /// </summary>
        private bool IsCurrentChildQuestionViewModelNotMultiSelectWithFollowUp()
        {
            int currentIndex = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
            if (currentIndex < 0 || currentIndex >= ViewModels.Count)
            {
                return false;
            }
            if (ViewModels[currentIndex].GetType().Equals(typeof(MultipleSelectFollowUpQuestionViewModel)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The four enable flags below have no backing field and no notification of their own; the
        /// view only re-reads them when SetLayout raises their names after a page change.
        /// </summary>
        public bool IsVideosButtonEnabled
        {
            get
            {
                return IsCurrentChildQuestionViewModelNotMultiSelectWithFollowUp();
            }
        }

        public bool IsPhotosButtonEnabled
        {
            get
            {
                return IsCurrentChildQuestionViewModelNotMultiSelectWithFollowUp();
            }
        }

        public bool IsUploadsButtonEnabled
        {
            get
            {
                return IsCurrentChildQuestionViewModelNotMultiSelectWithFollowUp();
            }
        }

        public bool IsNoteButtonEnabled
        {
            get
            {
                return IsCurrentChildQuestionViewModelNotMultiSelectWithFollowUp();
            }
        }

        /// <summary>
        /// Together with the inherited LocationId, this id keys every session-state lookup for the
        /// current index, the question list and the messenger key used by SetLayout.
        /// </summary>
        private string _surveyId;
        public string SurveyId
        {
            get { return _surveyId; }
            set
            {
                _surveyId = value;
                RaisePropertyChanged(() => SurveyId);
            }
        }

        private Guid _id;
        public Guid Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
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

        /// <summary>
        /// The setter reads value.ImageList, so assigning null throws a NullReferenceException
        /// before any change notification is raised.
        /// </summary>
        private Question _question;
        public Question Question
        {
            get { return _question; }
            set
            {
                _question = value;
                int imageCount = _question.ImageList.Count;
                RaisePropertyChanged(() => Question);
            }
        }

        /// <summary>
        /// Holds a packet for the host itself; the note icon in SetUpQuestionLayout is driven by
        /// the current child's PacketAnswer, not by this one.
        /// </summary>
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

        /// <summary>
        /// Resolved once in the constructor and used by SetMedia only to combine folder and file
        /// names into media paths.
        /// </summary>
        private readonly IMvxFileStore _fileStore;

        /// <summary>
        /// One page per built top-level question followed by a CompleteSurveyViewModel; positions
        /// here match the index stored in the session state, and most members cast the entry at
        /// that index to BaseChildQuestionViewModel.
        /// </summary>
        public List<MvvmCross.Core.ViewModels.MvxViewModel> ViewModels
        {
            get { return _viewModels; }
            set
            {
                _viewModels = value;
                RaisePropertyChanged("ViewModels");
            }
        }

        /// <summary>
        /// The MvvmCross messenger keeps subscriptions weakly by default, so these tokens must stay
        /// referenced for the handlers to keep firing; Dispose releases them to stop delivery.
        /// </summary>
        private readonly MvxSubscriptionToken _noteAddedToken;
        private readonly MvxSubscriptionToken _setLayoutToken;
        private readonly MvxSubscriptionToken _showReferenceImagesSelected;
        private readonly MvxSubscriptionToken _reloadAttachmentImagesSelected;
        /// <summary>
        /// The video token is only assigned in Init, so it stays null until Init has run, while the
        /// other five are taken in the constructor.
        /// </summary>
        private MvxSubscriptionToken _surveyReadyToUpload;
        private MvxSubscriptionToken _videoTakenMsgToken;
        /// <summary>
        /// Used once in Init to load the persisted answers for the location, territory and survey
        /// into the shared AppContext.
        /// </summary>
        private IPersistedAnswerRepository _persistedAnswerRepo;

        /// <summary>
        /// Resolves the file store, answer repository and messenger from the MvvmCross container
        /// and subscribes to five message types. Several hosts can be alive at once and each
        /// receives every message, so most handlers first compare the message's survey, id or key
        /// with this instance before acting.
        /// </summary>
        public BaseQuestionViewModel()
            : base()
        {
            MvxTrace.Trace("BaseQuestionViewModel()");
            _fileStore = Mvx.Resolve<IMvxFileStore>();
            _persistedAnswerRepo = Mvx.Resolve<IPersistedAnswerRepository>();

            var messenger = Mvx.Resolve<IMvxMessenger>();

            _noteAddedToken = messenger.Subscribe<NoteAddedMessage>(MarkNoteView);
            _setLayoutToken = messenger.Subscribe<ShowSelectedQuestionViewModelMessage>(SetLayout);
            _showReferenceImagesSelected = messenger.Subscribe<ShowReferenceImagesMessage>(ShowReferenceImagesMessageReceived); // show reference images
            _reloadAttachmentImagesSelected = messenger.Subscribe<ReloadAttachmentImagesMessage>(ReloadAttachmentImagesMessageReceived);
            _surveyReadyToUpload = messenger.Subscribe<SurveyReadyForUpload>(SurveyCompleteHandler);
            MvxTrace.Trace("End BaseQuestionViewModel()");
        }

        /// <summary>
        /// Ignores reloads for other surveys. When a deleted image URI is given, its file name (the
        /// part after the last '/') is removed from the current child's LocalMediaList; closing the
        /// popup afterwards rebuilds ImagesList so the badge count drops. If the URI has no '/',
        /// LastIndexOf returns -1 and the whole string is taken as the name.
        /// </summary>
        private void ReloadAttachmentImagesMessageReceived(ReloadAttachmentImagesMessage message)
        {
            if (!string.Equals(message.SurveyId, _surveyId))
            {
                return;
            }
            if (!string.IsNullOrEmpty(message.DeletedImageURI))
            {
                int currentIndex = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
                // Start is the index after the last '/', and the length runs to the end of the
                // string: for "a/b/c.jpg" the last '/' is at 3, so start is 4, length is 9 - 3 - 1
                // = 5, giving "c.jpg".
                var fileName = message.DeletedImageURI.Substring(message.DeletedImageURI.LastIndexOf("/") + 1, message.DeletedImageURI.Length - message.DeletedImageURI.LastIndexOf("/") - 1);
                ((BaseChildQuestionViewModel)ViewModels[currentIndex]).LocalMediaList.Remove(fileName);
            }
            CloseImagePopup();
        }

        /// <summary>
        /// A new command is built on every read. It adds the picture's file name to the child at
        /// the index given in the parameter object, not the index from the session state, then
        /// refreshes the media list and badge flags. When the list is null or the index is out of
        /// range, nothing is added and a warning is reported through App Center Crashes with the
        /// user name; no exception reaches the caller.
        /// </summary>
        public ICommand SelectedPicture
        {
            get
            {
                return new MvxCommand<PictureParameterObject>((parameters) =>
                {
                    if (ViewModels != null && ViewModels.Count > parameters.CurrentSelectedIndex && parameters.CurrentSelectedIndex >= 0)
                    {
                        ((BaseChildQuestionViewModel)ViewModels[parameters.CurrentSelectedIndex]).LocalMediaList.Add(parameters.RandomFileName);
                        SetMedia();
                        RaisePropertyChanged("IsImageViewBadgeViewHidden");
                        RaisePropertyChanged("IsImageViewBadgeViewVisible");

                    }
                    else
                    {
                        Exception ex = new Exception("The Picture was not added to question." + parameters.RandomFileName);
                        Dictionary<string, string> ErrorProps = new Dictionary<string, string>();
                        ErrorProps.Add("Sevirity", "Warning");
                        ErrorProps.Add("UserName", AppContext.GetAppContext().UserSettings.UserName);
                        Crashes.TrackError(ex, ErrorProps);
                    }
                });

            }
        }

        /// <summary>
        /// Expects exactly two strings, file name then directory, passed to the video page as its
        /// navigation parameters; a null array or any other length does nothing.
        /// </summary>
        public ICommand ShowAndroidVideoActivityCommand
        {
            get
            {
                return new MvxCommand<string[]>((stringArray) =>
                {
                    if (stringArray != null)
                    {
                        if (stringArray.Length == 2)
                        {
                            ShowViewModel<AndroidVideoViewModel>(new { filename = stringArray[0], directory = stringArray[1] });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Reports an analytics event named after the runtime type, so each derived page reports
        /// under its own type name.
        /// </summary>
        public override void Start()
        {
            base.Start();
            Analytics.TrackEvent(this.GetType().ToString());
        }

        /// <summary>
        /// Commands are created lazily with ??, so every read returns the same instance the view
        /// first bound to.
        /// </summary>
        private MvxCommand _closeImagePopViewButtonClickedCommand;

        public ICommand CloseImagePopViewButtonClickedCommand
        {
            get
            {
                _closeImagePopViewButtonClickedCommand = _closeImagePopViewButtonClickedCommand ?? new MvxCommand(CloseImagePopup);
                return _closeImagePopViewButtonClickedCommand;
            }
        }

        /// <summary>
        /// Hides the popup and rebuilds ImagesList from the uploads, so after reference images were
        /// shown the badge returns to the upload count.
        /// </summary>
        private void CloseImagePopup()
        {
            IsImageViewPopupHidden = true;
            SetMedia();
        }

        private MvxCommand _showAttachmentsCommand;
        public ICommand ShowAttachmentsCommand
        {
            get
            {
                _showAttachmentsCommand = _showAttachmentsCommand ?? new MvxCommand(showAttachments);
                return _showAttachmentsCommand;
            }
        }

        /// <summary>
        /// Sets the reference flag through the field, so no ShowingReferenceImages notification is
        /// raised; the upload list is loaded before the popup is made visible.
        /// </summary>
        private void showAttachments()
        {
            _showingReferenceImages = false;
            ImagesPopViewTitleText = "Uploads";
            SetMedia();
            IsImageViewPopupHidden = false;
        }

        /// <summary>
        /// Builds ImagesList from the current child's LocalMediaList, one MediaEntity per file,
        /// each path made from the survey folder for that child's Id and the file name. An index at
        /// or past the end of ViewModels yields an empty list. Any exception, such as a negative
        /// index, null ViewModels or a failed cast, is swallowed and leaves ImagesList as it was.
        /// Assigning ImagesList raises the badge properties too.
        /// </summary>
        public void SetMedia()
        {
            try
            {
                int currentIndex = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);

                List<MediaEntity> imagemediaList = new List<MediaEntity>();
                if (currentIndex >= ViewModels.Count)
                {
                    ImagesList = imagemediaList;
                    return;
                }

                foreach (string answerImageName in ((BaseChildQuestionViewModel)ViewModels[currentIndex]).LocalMediaList)
                {
                    imagemediaList.Add(new MediaEntity { URL = _fileStore.PathCombine(Constants.SurveyFolderName(_surveyId, ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Id), answerImageName) });
                }

                ImagesList = imagemediaList;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lazily created command that opens the reference-image popup for this host's own survey
        /// and id.
        /// </summary>
        private MvxCommand _showReferenceImagesCommand;
        public ICommand ShowReferencesCommand
        {
            get
            {
                _showReferenceImagesCommand = _showReferenceImagesCommand ?? new MvxCommand(showReferenceImages);
                return _showReferenceImagesCommand;
            }
        }

        /// <summary>
        /// Passes this instance's own ids, so the match check in the two-argument overload always
        /// passes on this path.
        /// </summary>
        void showReferenceImages()
        {
            showReferenceImages(SurveyId, Id);
        }

        /// <summary>
        /// Acts only when both the survey id and the Guid match this host, so a message meant for
        /// another open survey is ignored. It sets the reference flag through the field, shows the
        /// popup with its title, and maps every entry of the current question's ImageList, with no
        /// DeleteFlag filter, to a path inside the reference-images folder for that question. Each
        /// image is wrapped in its own try, so a bad name drops only that entry. A current index
        /// outside ViewModels throws here.
        /// </summary>
        void showReferenceImages(string messageSurveyId, Guid messageId)
        {
            if (!string.Equals(messageSurveyId, SurveyId) || messageId != Id)
            {
                return;
            }
            _showingReferenceImages = true;
            IsImageViewPopupHidden = false;
            ImagesPopViewTitleText = "Reference Images";
            int currentIndex = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
            List<MediaEntity> imagemediaList = new List<MediaEntity>();
            foreach (QuestionHasImage image in ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Question.ImageList)
            {
                try
                {
                    string surveyId = ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Question.SurveyId;
                    string questionId = ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Question.QuestionId;
                    string surveyFolderName = Constants.ReferenceImagesFolderName(surveyId, questionId);

                    // Keeps only the part after the last '/', as in the reload handler: "x/y.png"
                    // becomes "y.png".
                    var imageName = image.ImageName.Substring(image.ImageName.LastIndexOf("/") + 1, image.ImageName.Length - image.ImageName.LastIndexOf("/") - 1);

                    string fileName = Mvx.Resolve<IMvxFileStore>().PathCombine(surveyFolderName, imageName);
                    imagemediaList.Add(new MediaEntity { URL = fileName });
                }
                catch
                {

                }

            }

            ImagesList = imagemediaList;
        }

        /// <summary>
        /// Last value found or set; the getter recomputes it from Question on each read.
        /// </summary>
        private string _referencePicturePath;

        /// <summary>
        /// Returns the name of the first image whose DeleteFlag is false: for images [A deleted, B,
        /// C] it returns B. When there is no such image, the previous value is returned unchanged.
        /// Question must be non-null, since its ImageList is read first.
        /// </summary>
        public string ReferencePicturePath
        {
            get
            {
                if (Question.ImageList.Count > 0)
                {
                    List<QuestionHasImage> list = Question.ImageList.Where(n => !n.DeleteFlag).ToList();
                    if (list.Count > 0)
                        _referencePicturePath = list[0].ImageName;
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
        /// Counts questions with ParentQuestionId 0, the same filter Init uses to choose which
        /// questions get pages, so follow-up child questions do not add to the total.
        /// </summary>
        public int QuestionCount
        {
            get
            {
                return QuestionList.Where(source => source.ParentQuestionId == 0).ToList().Count;
            }
        }

        /// <summary>
        /// Shows the 1-based position clamped to the total: with 5 questions, index 2 shows "3 of
        /// 5", and the completion page at index 5 gives 6, clamped to "5 of 5". A value written
        /// through the setter is replaced on the next read, so the setter mainly serves to raise
        /// the notification.
        /// </summary>
        private string _progressLabelText;
        public string ProgressLabelText
        {
            get
            {
                int currentIndex = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(this._surveyId, this.LocationId) + 1;
                int questionCount = QuestionCount;
                if (currentIndex > questionCount)
                {
                    currentIndex = questionCount;
                }
                _progressLabelText = currentIndex.ToString() + " of " + questionCount.ToString();
                return _progressLabelText;
            }
            set
            {
                _progressLabelText = value;
                RaisePropertyChanged(() => ProgressLabelText);
            }
        }

        private string _imagesPopViewTitleText;
        public string ImagesPopViewTitleText
        {
            get
            {
                return _imagesPopViewTitleText;
            }
            set
            {
                _imagesPopViewTitleText = value;
                RaisePropertyChanged(() => ImagesPopViewTitleText);
            }
        }

        /// <summary>
        /// Reads the field directly, so it answers "0" while no list has been assigned, without
        /// creating one.
        /// </summary>
        public string ImagesPopViewBadgeCount
        {
            get
            {
                if (_imagesList == null)
                {
                    return "0";
                }
                return _imagesList.Count.ToString();
            }
        }

        /// <summary>
        /// Hidden when no list has been assigned or it is empty; the Visible form below is its
        /// negation.
        /// </summary>
        public bool IsImageViewBadgeViewHidden
        {
            get
            {
                if (_imagesList == null || _imagesList.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsImageViewBadgeViewVisible
        {
            get
            {
                return !IsImageViewBadgeViewHidden;
            }
        }

        /// <summary>
        /// The getter creates an empty list on first read. The setter also raises the three badge
        /// properties, since they are computed from this field and would otherwise show stale
        /// values.
        /// </summary>
        private List<MediaEntity> _imagesList;
        public List<MediaEntity> ImagesList
        {
            get
            {
                if (_imagesList == null)
                {
                    _imagesList = new List<MediaEntity>();
                }
                return _imagesList;
            }
            set
            {
                _imagesList = value;
                RaisePropertyChanged(() => ImagesList);
                RaisePropertyChanged(() => IsImageViewBadgeViewHidden);
                RaisePropertyChanged(() => ImagesPopViewBadgeCount);
                RaisePropertyChanged(() => IsImageViewBadgeViewVisible);

            }
        }

        /// <summary>
        /// Init stores the session's questions here ordered by SortOrder, including child
        /// questions, which QuestionCount filters out.
        /// </summary>
        private List<Question> _questionList;
        public List<Question> QuestionList
        {
            get
            {
                return _questionList;
            }
            set
            {
                _questionList = value;
                RaisePropertyChanged(() => QuestionList);
            }
        }

        /// <summary>
        /// Computed on each read as (index + 1) divided by the top-level question count in float
        /// arithmetic: index 2 of 4 questions gives 0.75. Unlike ProgressLabelText it is not
        /// clamped, so the completion page at index 4 gives 1.25. A zero count divides a float by
        /// zero and gives infinity rather than throwing.
        /// </summary>
        private float _currentProgressIndex;
        public float CurrentProgressIndex
        {
            get
            {
                int currentIndex = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(this._surveyId, this.LocationId) + 1;
                int questionCount = QuestionList.Where(source => source.ParentQuestionId == 0).ToList().Count;
                _currentProgressIndex = (float)currentIndex / (float)questionCount;
                return _currentProgressIndex;
            }
            set
            {
                _currentProgressIndex = value;
                RaisePropertyChanged(() => CurrentProgressIndex);

            }
        }

        /// <summary>
        /// Fixed colors from the Helpers palette for the progress bar's filled and unfilled parts.
        /// </summary>
        public MvxColor ProgressTintColor
        {
            get
            {
                return Helpers.Color.LightBlue;
            }
        }

        public MvxColor TrackTintColor
        {
            get
            {
                return Helpers.Color.DarkBlue;
            }
        }

        private int _androidProgressIndex;

        /// <summary>
        /// The 0-based current page index, read from the session state on every access rather than
        /// cached.
        /// </summary>
        public int CurrentSelectedIndex
        {
            get
            {
                return AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(this.SurveyId, this.LocationId);
            }
        }

        /// <summary>
        /// The same index shifted to 1-based (index 2 reads as 3) and not clamped; a setter value
        /// is overwritten on the next read.
        /// </summary>
        public int AndroidProgressIndex
        {
            get
            {
                _androidProgressIndex = CurrentSelectedIndex + 1;
                return _androidProgressIndex;
            }
            set
            {
                _androidProgressIndex = value;
                RaisePropertyChanged(() => AndroidProgressIndex);

            }
        }

        /// <summary>
        /// Decides which list ChooseItem sends to the detail page: reference image names when true,
        /// local media file names when false. The popup methods write the field directly, so those
        /// changes raise no notification.
        /// </summary>
        private bool _showingReferenceImages;
        public bool ShowingReferenceImages
        {
            get
            {
                return _showingReferenceImages;
            }
            set
            {
                _showingReferenceImages = value;
                RaisePropertyChanged(() => ShowingReferenceImages);
            }
        }


        /// <summary>
        /// Init sets this to true so the popup starts hidden; showAttachments and
        /// showReferenceImages set it to false, and CloseImagePopup sets it back to true.
        /// </summary>
        private bool _isImageViewPopupHidden;
        public bool IsImageViewPopupHidden
        {
            get
            {
                return _isImageViewPopupHidden;
            }
            set
            {
                _isImageViewPopupHidden = value;
                RaisePropertyChanged(() => IsImageViewPopupHidden);
            }
        }
        /// <summary>
        /// A stored flag set only through its setter, independent of the computed
        /// IsImageViewBadgeViewHidden, which follows ImagesList.
        /// </summary>
        private bool _isImageViewBadgeHidden;
        public bool IsImageViewBadgeHidden
        {
            get
            {
                return _isImageViewBadgeHidden;
            }
            set
            {
                _isImageViewBadgeHidden = value;
                RaisePropertyChanged(() => IsImageViewBadgeHidden);
            }
        }

        /// <summary>
        /// Assigned directly in Init, so building the pages raises no ViewModels notification.
        /// </summary>
        private List<MvxViewModel> _viewModels;

        private MvxCommand _nextQuestionCommand;
        public ICommand NextQuestionCommand
        {
            get
            {
                _nextQuestionCommand = _nextQuestionCommand ?? new MvxCommand(ProcessNextQuestion);
                return _nextQuestionCommand;
            }
        }

        private MvxCommand _addNoteCommand;
        public ICommand AddNoteCommand
        {
            get
            {
                _addNoteCommand = _addNoteCommand ?? new MvxCommand(AddNote);
                return _addNoteCommand;
            }
        }

        private MvxCommand _questionNavCommand;
        public ICommand QuestionNavCommand
        {
            get
            {
                _questionNavCommand = _questionNavCommand ?? new MvxCommand(QuestionNav);
                return _questionNavCommand;
            }
        }

        /// <summary>
        /// The int parameter selects the exit mode handled by ExitSurvey: 0 saves and leaves, 1
        /// deletes the survey's local progress and leaves.
        /// </summary>
        private MvxCommand<int> _exitSurveyCommand;
        public ICommand ExitSurveyCommand
        {
            get
            {
                _exitSurveyCommand = _exitSurveyCommand ?? new MvxCommand<int>(ExitSurvey);
                return _exitSurveyCommand;
            }
        }

        /// <summary>
        /// this is to show allthe Survey List
        /// </summary>
        private MvxCommand _showSurveyListCommand;
        public ICommand ShowSurveyListCommand
        {
            get
            {
                _showSurveyListCommand = _showSurveyListCommand ?? new MvxCommand(ShowSurveyList);
                return _showSurveyListCommand;
            }
        }

        /// <summary>
        /// Receives the MediaEntity tapped in the popup list and opens the detail image page for
        /// it.
        /// </summary>
        private MvxCommand<MediaEntity> _chooseItemCommand;
        public ICommand ChooseItemCommand
        {
            get
            {
                _chooseItemCommand = _chooseItemCommand ?? new MvxCommand<MediaEntity>(ChooseItem);
                return _chooseItemCommand;
            }
        }

        private MvxCommand _showLocationAccountCommand;
        public ICommand ShowLocationAccountCommand
        {
            get
            {
                _showLocationAccountCommand = _showLocationAccountCommand ?? new MvxCommand(ChooseLocAccount);
                return _showLocationAccountCommand;
            }
        }

        private void ChooseLocAccount()
        {
            ShowViewModel<LocationAccountViewModel>();
        }

        /// <summary>
        /// Reloads QuestionList from the session state and sets Question from the current child
        /// when the index is inside QuestionList; otherwise Question keeps its previous value. It
        /// then picks reference image names or local media names by ShowingReferenceImages, joins
        /// them with commas so they travel as one navigation parameter, opens the detail page at
        /// the tapped URL, and closes the popup. Question must be non-null, since its
        /// ParentQuestionId is sent.
        /// </summary>
        private void ChooseItem(MediaEntity selectedItem)
        {
            UserSessionState sessionState = AppContext.GetAppContext().UserSessionState;
            int currentIndex = sessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
            QuestionAnswersInitData questionList = sessionState.GetQuestions(this.SurveyId, LocationId);
            if (questionList != null)
            {
                this.QuestionList = questionList.QuestionList;
                if (QuestionList != null && QuestionList.Count > 0)
                {
                    if (currentIndex < QuestionList.Count)
                    {
                        this.Question = ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Question;
                    }
                }
            }
            string[] stringArray = null;
            if (ShowingReferenceImages)
            {
                stringArray = ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Question.ImageList.Select(s => s.ImageName).ToArray();
            }
            else
            {
                stringArray = ((BaseChildQuestionViewModel)ViewModels[currentIndex]).LocalMediaList.ToArray();
            }
            // Navigation parameters are passed as simple values, so the Guid travels as its string
            // form.
            string guid = Id.ToString();

            ShowViewModel<DetailImagesViewModel>(new
            {
                stringSurveyId = SurveyId,
                parentquestionId = Question.ParentQuestionId,
                displayReferenceImages = ShowingReferenceImages,
                imageURL = string.Join(",", stringArray),
                guid = guid,
                questionIndex = currentIndex,
                selectedImageURI = selectedItem.URL
            });

            CloseImagePopup();
        }

        /// <summary>
        /// Disposes only when both the survey id and the Guid match this host, so finishing one
        /// survey leaves other open hosts subscribed.
        /// </summary>
        public void SurveyCompleteHandler(SurveyReadyForUpload message)
        {
            if (message.SurveyId == SurveyId && message.Id == Id)
            {
                Dispose();
            }
        }

        /// <summary>
        /// this is the handler to receive from the BaseChildQuestionViewModel class as to Reference Image has been selected
        /// </summary>
        private void ShowReferenceImagesMessageReceived(ShowReferenceImagesMessage message)
        {
            // The two-argument overload drops the request unless the message's survey id and Guid
            // match this host.
            showReferenceImages(message.SurveyId, message.Id);
        }

        /// <summary>
        /// Subscribed in Init. Acts only when the message is for this survey and for the page
        /// currently shown, so a video recorded for an earlier page is dropped. An out-of-range
        /// index is reported as a warning rather than thrown; in both cases the media list and
        /// badge flags are refreshed.
        /// </summary>
        private void VideoTaken(VideoTakenMessage msg)
        {
            int currentIndex = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);

            if (string.Equals(_surveyId, msg.SurveyId) && currentIndex == msg.CurrentQuestionIndex)
            {
                if (currentIndex >= 0 && currentIndex < ViewModels.Count)
                {
                    ((BaseChildQuestionViewModel)ViewModels[currentIndex]).LocalMediaList.Add(msg.FileName);
                }
                else
                {
                    Exception ex = new Exception("Video taken field to complete. " + currentIndex + " is out of range of view models " + ViewModels.Count);
                    Dictionary<string, string> ErrorProps = new Dictionary<string, string>();
                    ErrorProps.Add("Sevirity", "Warning");
                    ErrorProps.Add("UserName", AppContext.GetAppContext().UserSettings.UserName);
                    Crashes.TrackError(ex, ErrorProps);
                }
                SetMedia();
                RaisePropertyChanged("IsImageViewBadgeViewHidden");
                RaisePropertyChanged("IsImageViewBadgeViewVisible");
            }
        }

        /// <summary>
        /// Stays put on the last question. Otherwise it runs the three checks in order (answer
        /// present when a note or media exists, required picture, temperature note), and the first
        /// failure shows its warning and returns with nothing saved. After saving the page it
        /// publishes TempCapturedMessage, stores the next index, refreshes the layout, saves the
        /// session and publishes the page-change message with the recomputed last flag.
        /// </summary>
        public void ProcessNextQuestion()
        {
            UserSessionState sessionState = AppContext.GetAppContext().UserSessionState;
            int currentIndex = sessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
            bool isLastQuestion = sessionState.IsLastQuestionInSurvey(_surveyId, LocationId, currentIndex);
            if (isLastQuestion)
            {
                return;
            }
            if (!Validate(currentIndex))
            {
                AlertMessage = "You have added a note, picture, and/or video, but did not answer the question. Please answer question before proceeding.";
                AlertLevel = AlertLevel.Warning;
                AlertVisible = true;
                return;
            }
            if (!ValidatePicture(currentIndex))
            {
                AlertMessage = "This question requires a picture.  If you are unable to take a picture please add a note stating a reason.";
                AlertLevel = AlertLevel.Warning;
                AlertVisible = true;
                return;
            }
            if (!((BaseChildQuestionViewModel)ViewModels[currentIndex]).ValidateTemp())
            {
                AlertMessage = "The temperature was overriden or marked not applicable and no note was entered explaining why";
                AlertLevel = AlertLevel.Warning;
                AlertVisible = true;
                return;
            }

            ((BaseChildQuestionViewModel)ViewModels[currentIndex]).SaveData();

            //This publishes a message to any subscribers that the temp has been captured
            var messenger = Mvx.Resolve<IMvxMessenger>();
            var tempMessage = new TempCapturedMessage(this, ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Question.QuestionId);
            messenger.Publish<TempCapturedMessage>(tempMessage);

            // The pre-increment writes the new index and updates the local at once (2 becomes 3),
            // so the layout refresh and the last-question check below see the new page.
            sessionState.SetLastAnsweredQuestionIndex(_surveyId, LocationId, ++currentIndex);
            SetUpQuestionLayout();
            AppContext.GetAppContext().SaveUserSession();

            isLastQuestion = sessionState.IsLastQuestionInSurvey(_surveyId, LocationId, currentIndex);
            // The key is the survey id followed by LocationId as text, so survey "abc" at location
            // 12 gives "abc12"; SetLayout compares it to decide whether a page-change message is
            // for this host.
            string key = _surveyId + LocationId.ToString();
            // Hosts whose key matches refresh in SetLayout, including this one, which re-runs the
            // layout.
            var message = new ShowSelectedQuestionViewModelMessage(this, currentIndex, isLastQuestion, key);
            messenger.Publish<ShowSelectedQuestionViewModelMessage>(message);
        }

        /// <summary>
        /// Does nothing on the first page. It runs the same three checks as ProcessNextQuestion,
        /// saves only when the current page is not the completion page, then stores the previous
        /// index, refreshes, saves the session and publishes the change with the last flag false,
        /// since a page before another page cannot be last. The whole body sits in one try, so any
        /// exception ends the move silently.
        /// </summary>
        public void ProcessPreviousQuestion()
        {
            try
            {
                UserSessionState sessionState = AppContext.GetAppContext().UserSessionState;
                int currentIndex = sessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
                if (currentIndex == 0) { return; }
                if (!Validate(currentIndex))
                {
                    AlertMessage = "You have added a note, picture, and/or video, but did not answer the question. Please answer question before proceeding.";
                    AlertLevel = AlertLevel.Warning;
                    AlertVisible = true;
                    return;
                }

                if (!ValidatePicture(currentIndex))
                {
                    AlertMessage = "This question requires a picture.  If you are unable to take a picture please add a note stating a reason.";
                    AlertLevel = AlertLevel.Warning;
                    AlertVisible = true;
                    return;
                }
                if (!((BaseChildQuestionViewModel)ViewModels[currentIndex]).ValidateTemp())
                {
                    AlertMessage = "The temperature was overriden or marked not applicable and no note was entered explaining why";
                    AlertLevel = AlertLevel.Warning;
                    AlertVisible = true;
                    return;
                }



                // With 5 pages (4 questions plus completion) at index 4, 4 + 1 < 5 is false, so
                // the completion page is neither saved nor announced; at index 3 the page is
                // saved.
                if (CurrentSelectedIndex + 1 < _viewModels.Count)
                {
                    ((BaseChildQuestionViewModel)ViewModels[currentIndex]).SaveData();

                    //This publishes a message to any subscribers that the temp has been captured
                    var tempMessenger = Mvx.Resolve<IMvxMessenger>();
                    var tempMessage = new TempCapturedMessage(this, ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Question.QuestionId);
                    tempMessenger.Publish<TempCapturedMessage>(tempMessage);
                }

                // The pre-decrement moves from index 3 to 2 and keeps the local in step for the
                // message below.
                sessionState.SetLastAnsweredQuestionIndex(_surveyId, LocationId, --currentIndex);
                SetUpQuestionLayout();
                var question = QuestionList[currentIndex];
                AppContext.GetAppContext().SaveUserSession();

                string key = _surveyId + LocationId.ToString();
                var messenger = Mvx.Resolve<IMvxMessenger>();
                var message = new ShowSelectedQuestionViewModelMessage(this, currentIndex, false, key);
                messenger.Publish<ShowSelectedQuestionViewModelMessage>(message);
            }
            catch { }
        }

        private MvxCommand _previousQuestionCommand;
        public ICommand PreviousQuestionCommand
        {
            get
            {
                _previousQuestionCommand = _previousQuestionCommand ?? new MvxCommand(ProcessPreviousQuestion);
                return _previousQuestionCommand;
            }
        }

        /// <summary>
        /// Opens the notes page with the current child's feedback text unless the current page is
        /// the last; the edited note comes back through NoteAddedMessage and is applied in
        /// MarkNoteView.
        /// </summary>
        public void AddNote()
        {
            UserSessionState sessionState = AppContext.GetAppContext().UserSessionState;
            int currentIndex = sessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
            string feedback = ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Feedback;
            bool isLast = sessionState.IsLastQuestionInSurvey(_surveyId, LocationId, currentIndex);
            if (!isLast)
            {
                ShowViewModel<AddNotesQuestionViewModel>(new { stringSurveyId = this.SurveyId, id = this.Id, questionIndex = currentIndex, feedback = feedback });
            }
        }

        /// <summary>
        /// Runs the answer and picture checks, though not the temperature check, saves the page
        /// unless it is last, and opens the question list page with the current index, even on the
        /// last page.
        /// </summary>
        public void QuestionNav()
        {
            UserSessionState sessionState = AppContext.GetAppContext().UserSessionState;
            int currentIndex = sessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
            bool isLast = sessionState.IsLastQuestionInSurvey(_surveyId, LocationId, currentIndex);
            if (!Validate(currentIndex))
            {
                AlertMessage = "You have added a note, picture, and/or video, but did not answer the question. Please answer question before proceeding.";
                AlertLevel = AlertLevel.Warning;
                AlertVisible = true;
                return;
            }
            if (!ValidatePicture(currentIndex))
            {
                AlertMessage = "This question requires a picture.  If you are unable to take a picture please add a note stating a reason.";
                AlertLevel = AlertLevel.Warning;
                AlertVisible = true;
                return;
            }
            if (!isLast)
            {
                ((BaseChildQuestionViewModel)ViewModels[currentIndex]).SaveData();
            }
            ShowViewModel<NavigationQuestionListViewModel>(new { stringSurveyId = this.SurveyId, id = this.Id, questionIndex = currentIndex });
        }

        //Note added from notes survey page to the NoteAddedMessage should be received
        public void MarkNoteView(NoteAddedMessage message)
        {
            // Notes from multi-select follow-up pages are handled elsewhere and skipped here. The
            // message carries no survey id, so the note is applied to this host's current page.
            if (!message.MultiSelectWithFollowUp)
            {
                int currentIndex = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
                if (currentIndex < 0 || currentIndex >= ViewModels.Count)
                {
                    return;
                }
                // The icon is updated before the feedback is stored on the child; both use the
                // same text, so the order does not change the result.
                SetNotesImage(message.FeedbackText);
                ((BaseChildQuestionViewModel)ViewModels[currentIndex]).Feedback = message.FeedbackText;
            }
        }

        /// <summary>
        /// Reacts only to page-change messages whose key matches this survey and location. It
        /// refreshes the layout, then raises the four enable flags, which otherwise never notify.
        /// </summary>
        public void SetLayout(ShowSelectedQuestionViewModelMessage message)
        {
            string key = _surveyId + LocationId.ToString();
            if (!string.Equals(key, message.Key))
            {
                return;
            }
            SetUpQuestionLayout();
            RaisePropertyChanged("IsVideosButtonEnabled");
            RaisePropertyChanged("IsPhotosButtonEnabled");
            RaisePropertyChanged("IsUploadsButtonEnabled");
            RaisePropertyChanged("IsNoteButtonEnabled");
        }

        /// <summary>
        /// Action 0 validates like the navigation commands, saves the page unless it is last, saves
        /// the session, disposes and returns to the survey list. Action 1 removes this survey's
        /// index, packets, survey and questions from the session, saves it, deletes the survey's
        /// local media folder with its contents, disposes, clears the pages and returns to the
        /// list. Any other value does nothing.
        /// </summary>
        public void ExitSurvey(int action)
        {
            if (action == 0)
            {
                UserSessionState sessionState = AppContext.GetAppContext().UserSessionState;
                int currentIndex = sessionState.GetCurrentSurveyQuestionIndex(_surveyId, LocationId);
                bool isLast = sessionState.IsLastQuestionInSurvey(_surveyId, LocationId, currentIndex);
                if (!Validate(currentIndex))
                {
                    AlertMessage = "You have added a note, picture, and/or video, but did not answer the question. Please answer question before proceeding.";
                    AlertLevel = AlertLevel.Warning;
                    AlertVisible = true;
                    return;
                }
                if (!ValidatePicture(currentIndex))
                {
                    AlertMessage = "This question requires a picture.  If you are unable to take a picture please add a note stating a reason.";
                    AlertLevel = AlertLevel.Warning;
                    AlertVisible = true;
                    return;
                }
                if (!((BaseChildQuestionViewModel)ViewModels[currentIndex]).ValidateTemp())
                {
                    AlertMessage = "The temperature was overriden or marked not applicable and no note was entered explaining why";
                    AlertLevel = AlertLevel.Warning;
                    AlertVisible = true;
                    return;
                }
                if (!isLast)
                {
                    ((BaseChildQuestionViewModel)ViewModels[currentIndex]).SaveData();
                }
                AppContext.GetAppContext().SaveUserSession();
                // Disposing before navigating stops this host from reacting to messages raised
                // while or after the survey list is shown.
                Dispose();
                ShowSurveyList();
            }
            else if (action == 1)//IF YOU WANT TO DELETE
            {
                UserSessionState sessionState = AppContext.GetAppContext().UserSessionState;
                // All session entries are removed before the single SaveUserSession call, so the
                // stored session is written without this survey in one step.
                sessionState.RemoveCurrentSurveyQuestionIndex(_surveyId, LocationId);
                sessionState.RemoveSurveyPacketList(_id);
                sessionState.RemoveSurveyAndQuestions(_surveyId, LocationId);
                AppContext.GetAppContext().SaveUserSession();

                //Delete the Local pictures Images
                IMvxFileStore fileStore = Mvx.Resolve<IMvxFileStore>();
                // The folder is deleted only when it exists; the true argument removes it
                // recursively with all captured media.
                if (fileStore.FolderExists(Constants.SurveyFolderName(SurveyId, Id)))
                {

                    fileStore.DeleteFolder(Constants.SurveyFolderName(SurveyId, Id), true);
                }

                // Dispose iterates ViewModels to dispose each child, so it has to run before the
                // list is cleared.
                Dispose();
                //clear the list
                if (ViewModels != null && ViewModels.Count > 0)
                    ViewModels.Clear();

                ShowSurveyList();
            }
        }

        /// <summary>
        /// MvvmCross calls Init with navigation parameters matched by name, stringSurveyId and id.
        /// It subscribes to video messages, stores the ids, hides the popup, and when
        /// HierarchySettings exist checks for a zero location, territory or survey id, sending the
        /// user to location choice and reporting the case, then loads persisted answers. A missing
        /// survey also leads to location choice. Otherwise it builds the pages and lays out the
        /// first one.
        /// </summary>
        public void Init(string stringSurveyId, Guid id)
        {
            MvxTrace.Trace("BaseQuestionViewModel Init");
            var messenger = Mvx.Resolve<IMvxMessenger>();
            _videoTakenMsgToken = messenger.Subscribe<VideoTakenMessage>(VideoTaken); // video taken message

            SurveyId = stringSurveyId;
            Id = id;

            IsImageViewPopupHidden = true;
            UserSessionState sessionState = AppContext.GetAppContext().UserSessionState;

            if (AppContext.GetAppContext().HierarchySettings != null)
            {
                try
                {
                    // Each zero-id check has its own try, so a failure in one, including in
                    // ChooseLocationView, is reported and the next check still runs.
                    if (this.LocationId == 0)
                    {
                        ChooseLocationView();
                        Exception ex = new Exception("locationId=0");
                        Dictionary<string, string> ErrorProps = new Dictionary<string, string>();
                        ErrorProps.Add("Sevirity", "Warning");
                        ErrorProps.Add("UserName", AppContext.GetAppContext().UserSettings.UserName);
                        Crashes.TrackError(ex, ErrorProps);
                    }
                }
                catch (Exception inner)
                {
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("Sevirity", "Warning");
                    props.Add("UserName", AppContext.GetAppContext().UserSettings.UserName);
                    Crashes.TrackError(inner, props);
                }
                try
                {
                    if (this.TerritoryId == 0)
                    {
                        ChooseLocationView();
                        Exception ex = new Exception("TerritoryId = 0");
                        Dictionary<string, string> props = new Dictionary<string, string>();
                        props.Add("Severity", "Error");
                        Crashes.TrackError(ex, props);
                    }
                }
                catch (Exception inner)
                {
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("Severity", "Error");
                    Crashes.TrackError(inner, props);
                }
                try
                {
                    // SurveyId is a string, so this compares text; a null SurveyId throws here and
                    // is reported by the catch below.
                    if (this.SurveyId.ToString() == "0")
                    {
                        ChooseLocationView();
                    }
                }
                catch (Exception inner)
                {
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("Severity", "Err0r");
                    Crashes.TrackError(inner, props);
                }
                // Loaded onto the shared AppContext before the pages below are built.
                AppContext.GetAppContext().PersistedAnswers = _persistedAnswerRepo.PersistedAnswersBySurveyId(LocationId, TerritoryId, SurveyId);
            }
            // The survey is looked up by the string id passed in, with the inherited LocationId;
            // null means the session has no such survey for this location.
            Survey survey = sessionState.GetSurvey(stringSurveyId, LocationId);
            if (survey == null)
            {
                ChooseLocationView();
                return;
            }
            this.SurveyName = survey.SurveyName;
            QuestionAnswersInitData questionList = sessionState.GetQuestions(this.SurveyId, LocationId);
            if (questionList != null)
            {
                // Page order follows SortOrder, and count below is each top-level question's
                // position in that order.
                this.QuestionList = questionList.QuestionList.OrderBy(s => s.SortOrder).ToList();
                this._viewModels = new List<MvvmCross.Core.ViewModels.MvxViewModel>();
                // With no questions the page list stays empty and SetUpQuestionLayout is not
                // called, so layout images keep their starting values.
                if (QuestionList.Count == 0)
                {
                    return;
                }
                // Passed to each child's Init as its position among top-level questions; the catch
                // also advances it, so one failing question does not shift the positions of the
                // ones after it.
                int count = 0;
                foreach (var question in QuestionList)
                {
                    try
                    {
                        // Follow-up questions get no page of their own and are reached through
                        // their parent's page.
                        if (question.ParentQuestionId != 0)
                            continue;

                        // A product-level question that has children, found by comparing each
                        // child's ParentQuestionId as text with this QuestionId, becomes a
                        // multi-select follow-up page with false. This test comes before the
                        // answer-type checks, so it wins whatever the answer type is.
                        if (question.ProductLevelQuestionFlag && QuestionList.Where(source => source.ParentQuestionId.ToString() == question.QuestionId).ToList().Count > 0)
                        {
                            MultipleSelectFollowUpQuestionViewModel item = new MultipleSelectFollowUpQuestionViewModel();
                            item.Init(this._surveyId, this._id, count, 0, false);
                            item.SaveData(true);
                            this._viewModels.Add(item);
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.FreeFromText)
                        {
                            GeneralQuestionViewModel item = new GeneralQuestionViewModel();
                            item.Init(this._surveyId, this._id, count, 0);
                            item.SaveData(true);
                            this._viewModels.Add(item);
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.Date)
                        {
                            DateQuestionViewModel item = new DateQuestionViewModel();
                            item.Init(this._surveyId, this._id, count, 0);
                            item.SaveData(true);
                            this._viewModels.Add(item);
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.Currency)
                        {
                            CurrencyQuestionViewModel item = new CurrencyQuestionViewModel();
                            item.Init(this._surveyId, this._id, count, 0);
                            item.SaveData(true);
                            this._viewModels.Add(item);
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.Numeric)
                        {
                            NumericQuestionViewModel item = new NumericQuestionViewModel();
                            item.Init(this._surveyId, this._id, count, 0);
                            item.SaveData(true);
                            this._viewModels.Add(item);
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.Temp)
                        {
                            TempQuestionViewModel item = new TempQuestionViewModel();
                            item.Init(_surveyId, _id, count, 0, false);
                            item.SaveData(true);
                            _viewModels.Add(item);
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.MultipleChoice || question.AnswerTypeId == (long)AnswerType.Scale)
                        {
                            MultipleChoiceQuestionViewModel item = new MultipleChoiceQuestionViewModel();
                            item.Init(this._surveyId, this._id, count, 0);
                            item.SaveData(true);
                            this._viewModels.Add(item);
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.MultipleSelect)
                        {
                            MultipleSelectQuestionViewModel item = new MultipleSelectQuestionViewModel();
                            item.Init(this._surveyId, this._id, count, 0);
                            item.SaveData(true);
                            this._viewModels.Add(item);
                        }
                        else if (question.AnswerTypeId == (long)AnswerType.EquipmetnTemp)
                        {
                            MultipleSelectFollowUpQuestionViewModel item = new MultipleSelectFollowUpQuestionViewModel();
                            item.Init(this._surveyId, this._id, count, 0, true);
                            item.SaveData(true);
                            this._viewModels.Add(item);
                        }
                        count++;
                    }
                    catch
                    {
                        count++;
                    }
                }
                // The completion page is appended only when at least one question page was built,
                // so an empty list stays empty.
                if (this.ViewModels.Count > 0)
                {
                    CompleteSurveyViewModel item = new CompleteSurveyViewModel();
                    item.Init(this._surveyId, this._id);
                    this._viewModels.Add(item);
                }
                SetUpQuestionLayout();
            }
            MvxTrace.Trace("End BaseQuestionViewModel Init");
        }

        /// <summary>
        /// Refreshes the media list and the three progress properties, then the buttons. With 5
        /// pages, index 4 is the completion page: Next is disabled, Previous stays normal, and the
        /// notes and media images keep their last values. Before that, Next is normal, Previous is
        /// disabled only at index 0, and the notes icon and media images are set for the current
        /// page.
        /// </summary>
        private void SetUpQuestionLayout()
        {
            SetMedia();
            RaisePropertyChanged(() => CurrentProgressIndex);
            RaisePropertyChanged(() => ProgressLabelText);
            RaisePropertyChanged(() => AndroidProgressIndex);
            if (CurrentSelectedIndex + 1 >= _viewModels.Count)
            {
                NextImage = "res:question_next_btn_disabled";
                PreviousImage = "res:question_previous_btn_normal";
            }
            else
            {
                NextImage = "res:question_next_btn_normal";
                if (CurrentSelectedIndex == 0)
                {
                    PreviousImage = "res:question_previous_btn_disabled";
                }
                else
                {
                    PreviousImage = "res:question_previous_btn_normal";
                }

                // The note icon follows the saved packet's FeedbackText; with no packet it is
                // shown as having no note.
                Packet packet = ((BaseChildQuestionViewModel)ViewModels[CurrentSelectedIndex]).PacketAnswer;
                if (packet != null)
                {
                    SetNotesImage(packet.FeedbackText);
                }
                else
                {
                    SetNotesImage(null);
                }
                SetQuestionImage();
            }
        }

        /// <summary>
        /// The inactive state wins over any note text, so a follow-up page shows the inactive icon
        /// even when it has feedback; otherwise empty or null text gives normal and any text gives
        /// active.
        /// </summary>
        private void SetNotesImage(string feedback)
        {
            if (!IsCurrentChildQuestionViewModelNotMultiSelectWithFollowUp())
            {
                NotesImage = "res:question_notes_btn_inactive";
                return;
            }

            if (string.IsNullOrEmpty(feedback))
            {
                NotesImage = "res:question_notes_btn_normal";
                return;
            }
            NotesImage = "res:question_notes_btn_active";
        }

        /// <summary>
        /// The uploads, camera and video icons switch together: normal on ordinary pages, inactive
        /// on multi-select follow-up pages or when the index is out of range.
        /// </summary>
        private void SetQuestionImage()
        {
            if (IsCurrentChildQuestionViewModelNotMultiSelectWithFollowUp())
            {
                UploadsImage = "res:question_uploads_btn_normal";
                PhotoImage = "res:question_camera_button_normal";
                VideoImage = "res:question_videos_btn_normal";
                return;
            }

            UploadsImage = "res:question_uploads_btn_inactive";
            PhotoImage = "res:question_camera_btn_inactive";
            VideoImage = "res:question_videos_btn_inactive";
        }

        /// <summary>
        /// Clears any alert first. It fails only when the page at the index has a note or at least
        /// one media file but IsQuestionAnswered is false; an untouched page passes, and an
        /// out-of-range index passes too.
        /// </summary>
        private bool Validate(int questionIndex)
        {
            AlertVisible = false;
            if (questionIndex >= 0 && questionIndex < _viewModels.Count)
            {
                BaseChildQuestionViewModel question = (BaseChildQuestionViewModel)_viewModels[questionIndex];
                if (!string.IsNullOrEmpty(question.Feedback) || (question.LocalMediaList != null && question.LocalMediaList.Count > 0))
                {
                    if (!question.IsQuestionAnswered())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Pages that are multi-select follow-up pages, or an out-of-range current index, are
        /// exempt. The range stops before the final entry, so the completion page is never checked.
        /// It fails only when the question is answered, RequirePicture is true, there is no note
        /// and there are no media files, so a note explaining a missing picture lets it pass;
        /// unanswered pages are left to Validate.
        /// </summary>
        private bool ValidatePicture(int questionIndex)
        {
            if (!IsCurrentChildQuestionViewModelNotMultiSelectWithFollowUp())
            {
                return true;
            }
            AlertVisible = false;
            if (questionIndex >= 0 && questionIndex < _viewModels.Count - 1)
            {
                BaseChildQuestionViewModel question = (BaseChildQuestionViewModel)_viewModels[questionIndex];
                if (question.IsQuestionAnswered())
                {
                    if (question.Question.RequirePicture != null)
                    {
                        if (question.Question.RequirePicture.Value && string.IsNullOrEmpty(question.Feedback))
                        {
                            if (question.LocalMediaList == null || question.LocalMediaList.Count == 0)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Releases the six subscriptions, then disposes each child page. Each child sits in its
        /// own try, so a failing cast or Dispose skips only that child. The video token is assigned
        /// in Init, so this relies on Init having run.
        /// </summary>
        private void Dispose()
        {
            _noteAddedToken.Dispose();
            _setLayoutToken.Dispose();
            _showReferenceImagesSelected.Dispose();
            _reloadAttachmentImagesSelected.Dispose();
            _surveyReadyToUpload.Dispose();
            _videoTakenMsgToken.Dispose();

            foreach (MvxViewModel viewModel in ViewModels)
            {
                try
                {
                    if (viewModel != null)
                    {
                        ((BaseChildQuestionViewModel)viewModel).Dispose();
                    }
                }
                catch { }
            }
        }
    }
}
