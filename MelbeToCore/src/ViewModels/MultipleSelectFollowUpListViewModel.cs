using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Diagnostics;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Platform.UI;
using MvvmCross.Platform.Platform;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    /// <summary>
    /// Each instance stands for one numbered product entry (Index) of its parent question and owns
    /// the six messenger subscriptions made in its constructor. ChooseDone, a ChoosePrevious that
    /// passes its checks, and Dispose release them.
    /// </summary>
    public class MultipleSelectFollowUpListViewModel : BaseChildQuestionViewModel
    {
		/// <summary>
		/// These tokens keep their subscriptions registered with the MvvmCross messenger, so they
		/// stay in fields for the life of the screen rather than in locals.
		/// </summary>
		private MvxSubscriptionToken _productSelectToken;
        private MvxSubscriptionToken _addNoteCommandToken;
        private MvxSubscriptionToken _noteAddedToken;
        private MvxSubscriptionToken _reloadAttachmentImagesSelected;
        private readonly MvxSubscriptionToken _closeProductToken;
        /// <summary>
        /// Resolved once in the constructor and used by SetMedia to turn stored media file names
        /// into full paths inside the survey folder.
        /// </summary>
        private readonly IMvxFileStore _fileStore;
        private MvxSubscriptionToken _videoTakenMsgToken;
        private MvxSubscriptionToken _showReferenceImagesSelected;

		/// <summary>
		/// Child question view models shown under the product picker, in the order Init adds them:
		/// the equipment temperature child first when present, then the child questions by
		/// SortOrder. CreateOrUpdatePacket walks this list to collect the answers.
		/// </summary>
		private IList<MvxViewModel> _productViewModels = new List<MvxViewModel>();
        public IList<MvxViewModel> ProductViewModels { get { return _productViewModels; } set { _productViewModels = value; RaisePropertyChanged(() => ProductViewModels); } }

		/// <summary>
		/// Null until a product is chosen, either through Init from its productId argument or
		/// through a ProductSelectUpdatedMessage. Validate, AddNote and the temperature checks all
		/// read it.
		/// </summary>
		private ProductListVO _selectedProduct;
        public ProductListVO SelectedProduct { get { return _selectedProduct; } set { _selectedProduct = value; RaisePropertyChanged(() => SelectedProduct); } }
        private string _selectedProductName;

        /// <summary>
        /// The getter works the name out from SelectedProduct and does not read
        /// _selectedProductName, so assigning this property only raises the change notice.
        /// </summary>
        public string SelectedProductName
        {
            get
            {
                if (this.SelectedProduct == null)
                {
                    // Placeholder text shown in the picker while SelectedProduct is null.
                    return "CHOOSE ITEM";
                }
                return this.SelectedProduct.Name;
            }
            set { _selectedProductName = value; RaisePropertyChanged(() => SelectedProductName); }
        }
        private string _allSelectedProducts;
        /// <summary>
        /// Selection string received by Init and passed on unchanged to ProductListViewModel by
        /// ChooseProduct.
        /// </summary>
        public string AllSelectedProducts { get { return _allSelectedProducts; } set { _allSelectedProducts = value; RaisePropertyChanged(() => AllSelectedProducts); } }

        private IList<ProductListVO> _productList = new List<ProductListVO>();
        public IList<ProductListVO> ProductList { get { return _productList; } set { _productList = value; RaisePropertyChanged(() => ProductList); } }

        /// <summary>
        /// Filled by Init with the 1-based numbers 1 to productsAddedCount. For example, a count of
        /// 3 gives [1, 2, 3], and a count of 0 or less leaves it empty.
        /// </summary>
        private IList<int> _sortIndex;
        public IList<int> SortIndex { get { return _sortIndex; } set { this._sortIndex = value; RaisePropertyChanged(() => SortIndex); } }

        private int _index;
        /// <summary>
        /// Number of this product entry within the parent question. MarkNoteView matches incoming
        /// notes against it, AddNote passes it to the notes screen, and the update message sent on
        /// exit carries it back.
        /// </summary>
        public int Index { get { return this._index; }
            set {
                this._index = value;
                RaisePropertyChanged(() => Index);
                // Rebuilds IndexString each time the index changes. For example, Index 2 gives
                // "Item Number 2".
                this.Update();
            }
        }

        private bool _warning;
        /// <summary>
        /// Set to true by the temperature checks when a reading is out of range but a note explains
        /// it. ChooseDone and ChoosePrevious then go on even though AlertVisible is true. The
        /// setter raises no change notice.
        /// </summary>
        public bool Warning { get {return this._warning;}
            set{
				this._warning = value;
			}
        }

        String _indexString = "";
        private Boolean _validTemp = true;

        /// <summary>
        /// Starts true and is cleared by the temperature checks in CreateOrUpdatePacket. ChooseDone
        /// returns without saving the screen's exit when it is false, and ChoosePrevious closes
        /// without publishing.
        /// </summary>
        public Boolean TempValid { get {return this._validTemp;}
            set{ 
				_validTemp = value;
			}
        }

        /// <summary>
        /// Resource names for the footer buttons. setNotesImage switches the notes button between
        /// its normal and active image depending on whether a note exists.
        /// </summary>
        private string _notesImage = "res:question_notes_btn_normal";
        private string _previousImage = "res:question_previous_btn_normal";
        private string _nextImage = "res:question_next_btn_normal";

        public String IndexString { get {return this._indexString;} set {this._indexString = value;RaisePropertyChanged(() => IndexString);}}

        /// <summary>
        /// Init gives it a fresh Guid and copies it into the temperature children, so
        /// AddNoteCommandMethod can tell this entry's messages apart from those of other entries of
        /// the same question.
        /// </summary>
        private Guid _guid;
        public Guid UniqueId { get { return this._guid; } set { this._guid = value; RaisePropertyChanged(() => UniqueId); } }

        /// <summary>
        /// The backing field is also set directly by Init and CreateOrUpdatePacket, without a
        /// change notice, when a temperature child exists. While it is true, ChooseProduct does
        /// nothing.
        /// </summary>
        private bool _tempQuestion;
        public bool TempQuestion { get { return this._tempQuestion; } set { this._tempQuestion = value; RaisePropertyChanged(() => TempQuestion); } }

        private bool _equipmentTempQuestion;
        public bool EquipmentTempQuestion { get { return this._equipmentTempQuestion; } set { this._equipmentTempQuestion = value; RaisePropertyChanged(() => EquipmentTempQuestion); } }

        /// <summary>
        /// Subscriptions are made here, before Init runs, so the handlers become live as soon as
        /// the instance exists.
        /// </summary>
        public MultipleSelectFollowUpListViewModel()
        {
            MvxTrace.Trace("MultipleSelectFollowUpListViewModel()");

            var messenger = Mvx.Resolve<IMvxMessenger>();
            _productSelectToken = messenger.Subscribe<ProductSelectUpdatedMessage>(this.ProductSelectUpdated);
            _noteAddedToken = messenger.Subscribe<NoteAddedMessage>(this.MarkNoteView);
            _reloadAttachmentImagesSelected = messenger.Subscribe<ReloadAttachmentImagesMessage>(this.ReloadAttachmentImagesMessageReceived);
            _showReferenceImagesSelected = messenger.Subscribe<ShowReferenceImagesMessage>(this.ShowReferenceImagesMessageReceived);
            _videoTakenMsgToken = messenger.Subscribe<VideoTakenMessage>(this.VideoTaken);
            _addNoteCommandToken = messenger.Subscribe<AddNoteCommandMessage>(this.AddNoteCommandMethod);
            _fileStore = Mvx.Resolve<IMvxFileStore>();
        }

        /// <summary>
        /// Both the question id and UniqueId must match. Other instances open for the same question
        /// therefore ignore a note request meant for this entry.
        /// </summary>
        public void AddNoteCommandMethod(AddNoteCommandMessage message) {
            if (String.Equals(message.QuestionId, this.Question.QuestionId) && UniqueId == message.UniqueId)
            {
                this.AddNote();
            }
        }

        /// <summary>
        /// Takes a note only when it comes from the multi-select follow-up flow and matches both
        /// the chosen product's name and this entry's Index. For example, with Index 2 and product
        /// "A", a note for Index 1 or for product "B" is ignored. A null SelectedProduct ignores
        /// every note.
        /// </summary>
        public void MarkNoteView(NoteAddedMessage message) {

            if (this.SelectedProduct != null && message.MultiSelectWithFollowUp && String.Equals(message.ProductName, this.SelectedProduct.Name) && message.Index == this.Index) { 
                // The button image is switched first, from the same text that then becomes
                // Feedback.
                setNotesImage(message.FeedbackText);
                this.Feedback = message.FeedbackText;
            }
        }

        
        /// <summary>
        /// Accepts the video only if the message's survey and question index match the survey and
        /// the question the session is on now, so a video recorded for another question is not
        /// attached here.
        /// </summary>
        private void VideoTaken(VideoTakenMessage msg)
        {
            var currentIndex = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(this.Question.SurveyId, this.LocationId);


            var surveyId = this.Question.SurveyId;

            if (String.Equals(surveyId, msg.SurveyId) && currentIndex == msg.CurrentQuestionIndex)
            {
				LocalMediaList.Add(msg.FileName);

				// SetMedia rebuilds ImagesList from LocalMediaList, so the new file appears in the
				// uploads popup and its badge count.
				SetMedia();

                RaisePropertyChanged("IsImageViewBadgeViewHidden");
                RaisePropertyChanged("IsImageViewBadgeViewVisible");
            }
        }

        /// <summary>
        /// Opens the reference-image popup for the question named in the message. The lookup goes
        /// through AllQuestionList, so the id may belong to any question in the survey.
        /// </summary>
        private void ShowReferenceImagesMessageReceived(ShowReferenceImagesMessage message) {

            this.showReferenceImages(message.QuestionId);
        }

        /// <summary>
        /// When no question has the given id, nothing changes and the popup stays as it was.
        /// </summary>
        private void showReferenceImages(string questionId)
        {
            var q = this.AllQuestionList.FirstOrDefault(x => String.Equals(x.QuestionId, questionId));

            if (q != null)
            {
                // The flag and _showReferenceQuestion are written to their fields directly.
                // ChooseItem reads them to decide which image names and start index to pass to the
                // detail screen.
                _showingReferenceImages = true;
                this.IsImageViewPopupHidden = false;
                this.ImagesPopViewTitleText = "Reference Images";
                _showReferenceQuestion = q;

                var tmpList = new List<MediaEntity>();
                foreach (var im in q.ImageList)
                {
                    try
                    {
                        // Reference images are looked up in a local folder named from the current
                        // survey and the requested question, not at the stored image address.
                        var tmpFolder = Constants.ReferenceImagesFolderName(this.Question.SurveyId, questionId);

                        // Keeps the text after the last '/'. For example, "a/b/c.jpg" gives
                        // "c.jpg". With no '/', LastIndexOf returns -1, so the whole name is kept.
                        var tmpFileName = im.ImageName.Substring(im.ImageName.LastIndexOf("/") + 1, im.ImageName.Length - im.ImageName.LastIndexOf("/") - 1);

                        var tmpPath = Mvx.Resolve<IMvxFileStore>().PathCombine(tmpFolder, tmpFileName);

                        tmpList.Add(new MediaEntity() { URL = tmpPath });
                    }
                    catch
                    {
                        ///broken line keep going.
                    }
                }

                // Assigning the whole list, rather than adding to the old one, is what raises the
                // badge and count notices in the ImagesList setter.
                this.ImagesList = tmpList;
   
            }
        }

        private void setNotesImage(String feedback)
        {
            // A null or empty note shows the normal button. Any text, even whitespace, shows the
            // active button.
            if (String.IsNullOrEmpty(feedback))
            {
                this.NotesImage = "res:question_notes_btn_normal";
            }
            else
            {
                this.NotesImage = "res:question_notes_btn_active";
            }
        }


        /// <summary>
        /// Applies the product from the message as given, with no check of question, entry or
        /// survey, and switches the answer to the selected colours.
        /// </summary>
        private void ProductSelectUpdated(ProductSelectUpdatedMessage message)
        {
            this.SelectedProduct = message.SelectedProduct;
            this.AnswerTextColor = Color.SelectedAnswerFont;
            this.AnswerViewColor = Color.SelectedAnswerView;
            // The name is worked out from SelectedProduct, so its change notice has to be raised
            // separately.
            RaisePropertyChanged("SelectedProductName");
        }

        /// <summary>
        /// Navigation entry point. The arguments name the survey, the question, the entry number
        /// and an optional preselected product. equipmentTemp adds a temperature child whose range
        /// comes from the equipment record.
        /// </summary>
        public void Init(String stringSurveyId, Guid id, String selectedItems, int questionIndex, string productId, string productName, int productsAddedCount, int productIndex, long questionId, bool equipmentTemp = false)
        {

			this.EquipmentTempQuestion = equipmentTemp;

            // PacketAnswer is read from the shared slot both before and after the base Init call,
            // so the shared packet is what remains in PacketAnswer after that call.
            this.PacketAnswer = AppContext.GetAppContext().MultiSelectPacket;

            // The code below reads Question, AllQuestionList, SurveyId, Id and QuestionIndex, so
            // it has to run after this call.
            Init(stringSurveyId, id, questionIndex, questionId);

			this.PacketAnswer = AppContext.GetAppContext().MultiSelectPacket;

            this.IsImageViewPopupHidden = true;

            this.AllSelectedProducts = selectedItems;

            this.SortIndex = new List<Int32>();

            // Adds one number per product already added. A try/catch around each Add lets the loop
            // continue past any failure.
            for (var i = 1; i <= productsAddedCount; i++)
            {
                try
                {
                    this.SortIndex.Add(i);
                }
                catch
                {

                }
            }

            // Setting Index also builds IndexString through Update.
            this.Index = productIndex;

            // A productId of null or "0" means no product is preselected, and SelectedProduct
            // stays null until the user picks one.
            if (productId != null && productId != "0")
            {
                this.SelectedProduct = new ProductListVO() { Name = productName, ProductId = productId };
                this.AnswerTextColor = Color.SelectedAnswerFont;
                this.AnswerViewColor = Color.SelectedAnswerView;
            }

            // Products are listed by SortOrder, then by Name. For example, (2,"B"), (1,"C") and
            // (1,"A") list as A, C, B. The preselected product gets only name and id from the
            // arguments, so its temperature range is copied from the matching product here.
            foreach (var answer in this.Question.ProductList.OrderBy(x => x.SortOrder).ThenBy(x => x.Name).ToList())
            {
                try
                {
                    if (this.SelectedProduct != null && answer.ProductId == this.SelectedProduct.ProductId)
                    {
                        this.SelectedProduct.MaxTemp = answer.MaxTemp;
                        this.SelectedProduct.MinTemp = answer.MinTemp;
                    }

                    var tmpProduct = new ProductListVO()
                    {
                        Name = answer.Name,
                        ProductId = answer.ProductId,
                        MaxTemp = answer.MaxTemp,
                        MinTemp = answer.MinTemp
                    };

                    // An entry that throws while being copied is skipped and the rest are still
                    // listed.
                    this.ProductList.Add(tmpProduct);
                }
                catch
                {

                }
            }


			// For equipment questions, the temperature range comes from the equipment record whose
			// id is the selected product id converted to an int. This replaces the range copied
			// from the product list. It needs SelectedProduct set from productId above.
			if (this.EquipmentTempQuestion == true)
			{
				var tmpEquipment = AppContext.GetAppContext().GetEquipment(Convert.ToInt32(this.SelectedProduct.ProductId));

				if (tmpEquipment != null)
				{
                    this.SelectedProduct.MinTemp = Convert.ToDecimal(tmpEquipment.MinTemperature);
                    this.SelectedProduct.MaxTemp = Convert.ToDecimal(tmpEquipment.MaxTemperature);
				}
			}

            /**
             * CrateViewModels
             * Sets DataContext of created views based on child Question's AnswerType.
             * Creates Views based on current QuestionList and childQuestionId.
             * Adds those views to the ProductViewModels which is the DataTemplate for the Parent Question View. 
               */

            var childQuestions = this.AllQuestionList.Where(source => source.ParentQuestionId.ToString() == this.Question.QuestionId).ToList();

            // A new list is assigned through the property, so the view gets one change notice and
            // rebinds.
            this.ProductViewModels = new List<MvxViewModel>();


            // A packet left in the shared slot, for example by an earlier save that did not move
            // on, restores the note, the notes button and the media list. Without a packet, both
            // the note and the media list are emptied.
            if (this.PacketAnswer != null)
            {
                this.Feedback = this.PacketAnswer.FeedbackText;
                this.setNotesImage(this.Feedback);

                this.LocalMediaList = this.PacketAnswer.Media;

				SetMedia();
            }
            else
            {
                this.Feedback = null;
				LocalMediaList.Clear();
            }

            // Generated before any child is created, so every temperature child gets the same id
            // as this entry.
            this.UniqueId = Guid.NewGuid();

			// The equipment temperature child is created from this question's own index and id
			// rather than from a child question, and it is added first. Setting _tempQuestion
			// disables ChooseProduct, because the equipment fixes the product.
			if (equipmentTemp)
			{
				var viewModel = new TempQuestionViewModel();
				viewModel.Init(this.SurveyId, this.Id, this.QuestionIndex, this.QuestionId, true);
				viewModel.UniqueId = this.UniqueId;

				if (this.PacketAnswer != null)
				{
					viewModel.SetAnswer(this.PacketAnswer);
				}

				this.ProductViewModels.Add(viewModel);
				this._tempQuestion = true;
				this.EquipmentTempQuestion = true;
			}

            // Position counter passed to each child. It advances for every child question,
            // including unsupported answer types and children whose creation threw. For example,
            // child types [Date, unknown, Numeric] get positions 0 and 2.
            var tmpQuestionIndex = 0;
            foreach (var question in childQuestions.OrderBy(s => s.SortOrder).ToList())
            {
                try
                {
                    // Each child is initialised with its ParentQuestionId, which is this
                    // question's id, together with its position. Any stored answers are loaded
                    // from the shared packet through SetAnswer.
                    if (question.AnswerTypeId == (long)AnswerType.FreeFromText)
                    {
                        var viewModel = new GeneralQuestionViewModel();
                        viewModel.Init(this.SurveyId, this.Id, tmpQuestionIndex, question.ParentQuestionId);

                        if (this.PacketAnswer != null)
                        {
                            viewModel.SetAnswer(this.PacketAnswer);
                        }

                        this.ProductViewModels.Add(viewModel);
                    }
                    else if (question.AnswerTypeId == (long)AnswerType.Date)
                    {
                        var viewModel = new DateQuestionViewModel();
                        viewModel.Init(this.SurveyId, this.Id, tmpQuestionIndex, question.ParentQuestionId);

                        if (this.PacketAnswer != null)
                        {
                            viewModel.SetAnswer(this.PacketAnswer);
                        }

                        this.ProductViewModels.Add(viewModel);
                    }
                    else if (question.AnswerTypeId == (long)AnswerType.Currency)
                    {
                        var viewModel = new CurrencyQuestionViewModel();
                        viewModel.Init(this.SurveyId, this.Id, tmpQuestionIndex, question.ParentQuestionId);

                        if (this.PacketAnswer != null)
                        {
                            viewModel.SetAnswer(this.PacketAnswer);
                        }
                        this.ProductViewModels.Add(viewModel);
                    }
					else if (question.AnswerTypeId == (long)AnswerType.Numeric)
					{
						var viewModel = new NumericQuestionViewModel();
						viewModel.Init(this.SurveyId, this.Id, tmpQuestionIndex, question.ParentQuestionId);

						if (this.PacketAnswer != null)
						{
							viewModel.SetAnswer(this.PacketAnswer);
						}
						this.ProductViewModels.Add(viewModel);
					}
					else if (question.AnswerTypeId == (long)AnswerType.Temp)
                    {
                        // Unlike the equipment case, this child is initialised with false. It also
                        // gets this entry's UniqueId and marks the entry as having a temperature
                        // question.
                        var viewModel = new TempQuestionViewModel();
                        viewModel.Init(this.SurveyId, this.Id, tmpQuestionIndex, question.ParentQuestionId, false);
                        viewModel.UniqueId = this.UniqueId;

                        if (this.PacketAnswer != null)
                        {
                            viewModel.SetAnswer(this.PacketAnswer);
                        }

                        this.ProductViewModels.Add(viewModel);
                        _tempQuestion = true;
                    }
                    else if (question.AnswerTypeId == (long)AnswerType.MultipleChoice || question.AnswerTypeId == (long)AnswerType.Scale)
                    {
                        var viewModel = new MultipleChoiceQuestionViewModel();
                        viewModel.Init(this.SurveyId, this.Id, tmpQuestionIndex, question.ParentQuestionId);

                        if (this.PacketAnswer != null)
                        {
                            viewModel.SetAnswer(this.PacketAnswer);
                        }

                        this.ProductViewModels.Add(viewModel);
                    }
                    // An answer type matching none of the branches adds no view model but still
                    // uses a position.
                    tmpQuestionIndex++;
                }
                catch
                {
                    // The counter also advances on failure, so the children after it keep their
                    // positions.
                    tmpQuestionIndex++;
                }

            }
        }

        /**
         *      COMMANDS
         */ 

        //Header Go Back Button command
        private MvxCommand _chooseBackCommand;
        /// <summary>
        /// Each command is created on first read and then cached, so a bound view sees the same
        /// instance on every read.
        /// </summary>
        public ICommand ChooseBackCommand
        {
            get
            {
                // Back leaves without saving: see ChooseBack.
                _chooseBackCommand = _chooseBackCommand ?? new MvxCommand(this.ChooseBack);
                return _chooseBackCommand;

            }
        }
        //Header Next Button Command
        private MvxCommand _chooseDoneCommand;
        public ICommand ChooseDoneCommand
        {
            get
            {
                _chooseDoneCommand = _chooseDoneCommand ?? new MvxCommand(this.ChooseDone);
                return _chooseDoneCommand;

            }
        }
        //Footer Previous Button Command
        private MvxCommand _choosePreviousCommand;
        public ICommand ChoosePreviousCommand
        {
            get
            {
                _choosePreviousCommand = _choosePreviousCommand ?? new MvxCommand(this.ChoosePrevious);
                return _choosePreviousCommand;

            }
        }


        /// <summary>
        /// Receives the tapped image from the popup list. ChooseItem opens it in the detail viewer.
        /// </summary>
        private MvxCommand<MediaEntity> _chooseItemCommand;
        public ICommand ChooseItemCommand
        {
            get
            {
                _chooseItemCommand = _chooseItemCommand ?? new MvxCommand<MediaEntity>(this.ChooseItem);
                return _chooseItemCommand;

            }
        }

        /// <summary>
        /// product chosen, navigate to product List Scren
        /// </summary>
        private MvxCommand<ProductListVO> _chooseProductCommand;
        /// <summary>
        /// Opens the product list screen unless a temperature question fixes the product.
        /// </summary>
        public ICommand ChooseProductCommand
        {
            get
            {
                _chooseProductCommand = _chooseProductCommand ?? new MvxCommand<ProductListVO>(this.ChooseProduct);
                return _chooseProductCommand;

            }
        }

        //'Add Note' Command
        private MvxCommand _addNoteCommand;
        public ICommand AddNoteCommand
        {
            get
            {
                _addNoteCommand = _addNoteCommand ?? new MvxCommand(this.AddNote);
                return _addNoteCommand;
            }
        }

        /// <summary>
        /// Opens the notes screen for this entry. It passes the product name and Index so that the
        /// NoteAddedMessage that comes back is matched by MarkNoteView.
        /// </summary>
        public void AddNote()
        {
            // Validate(false) raises an alert when no product is chosen. The return below
            // therefore guarantees SelectedProduct is non-null when its name and id are read.
            Validate(false);

            if (this.AlertVisible)
            {
                return;
            }

            var session = AppContext.GetAppContext().UserSessionState;

			var currentIndex = session.GetCurrentSurveyQuestionIndex(this.SurveyId, this.LocationId);

            // Notes are not offered on the last question of the survey: nothing is opened there.
            var isLast = session.IsLastQuestionInSurvey(this.SurveyId, this.LocationId, currentIndex);

			string text = this.Feedback;

            if (!isLast)
            {
				this.ShowViewModel<AddNotesQuestionViewModel>(new { stringSurveyId = this.SurveyId, id = this.Id, questionIndex = currentIndex, feedback = text, multiSelectWithFollowUp = true, productName = this.SelectedProduct.Name, index = this.Index, productid = this.SelectedProduct.ProductId });
            }
        }


 
        private MvxCommand _showAttachmentsCommand;
        public ICommand ShowAttachmentsCommand
        {
            get
            {
                _showAttachmentsCommand = _showAttachmentsCommand ?? new MvxCommand(this.showAttachments);
                return _showAttachmentsCommand;
            }
        }


        /// <summary>
        /// A new command is returned on each read. The handler creates LocalMediaList if it is
        /// null, appends the picked file name and rebuilds ImagesList.
        /// </summary>
        public ICommand SelectedPicture
        {
            get
            {
                return new MvxCommand<string>(selectedFileName =>
                {
					if (LocalMediaList == null)
					{
						LocalMediaList = new List<string>();
					}

					LocalMediaList.Add(selectedFileName);

                    SetMedia();

                    RaisePropertyChanged("IsImageViewBadgeViewHidden");
                    RaisePropertyChanged("IsImageViewBadgeViewVisible");
                });
            }
        }

        /// <summary>
        /// Opens the video player only when the view passes exactly two strings. Any other input
        /// does nothing.
        /// </summary>
        public ICommand ShowAndroidVideoActivityCommand
        {
            get
            {
                return new MvxCommand<String[]>(stringArray =>
                {
                    // The array must hold exactly the file's path and then its folder.
                    if (stringArray != null && stringArray.Length == 2)
                    {
                        this.ShowViewModel<AndroidVideoViewModel>(new { filename = stringArray[0], directory = stringArray[1] });
                    }
                });
            }
        }

        /// <summary>
        /// True hides the media popup. showAttachments and showReferenceImages set it to false, and
        /// CloseImagePopup sets it back to true.
        /// </summary>
        private bool _isImageViewPopupHidden;
        public bool IsImageViewPopupHidden {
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
        /// A stored flag set from outside. The badge state worked out from the image count is in
        /// IsImageViewBadgeViewHidden and IsImageViewBadgeViewVisible.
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

        private String _imagesPopViewTitleText;
        public String ImagesPopViewTitleText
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
        /// Reads the field rather than ImagesList, so asking for the count does not create an empty
        /// list. A null list reports "0".
        /// </summary>
        public String ImagesPopViewBadgeCount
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
        /// Hidden for both a null and an empty list. For example, 0 images hides the badge and 1
        /// image shows it.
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

        private List<MediaEntity> _imagesList;
        /// <summary>
        /// The getter creates an empty list on first read. Only the setter raises the list, badge
        /// and count notices, so adding items to the current list in place does not refresh the
        /// badge.
        /// </summary>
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
                RaisePropertyChanged(() => IsImageViewBadgeViewVisible);
                RaisePropertyChanged(() => ImagesPopViewBadgeCount);
            }
        }

        private bool _showingReferenceImages;
        /// <summary>
        /// Chooses between reference-image mode and uploads mode in ChooseItem. showReferenceImages
        /// and showAttachments write the field directly, without a notice.
        /// </summary>
        public bool ShowingReferenceImages { get { return this._showingReferenceImages; }
            set { 
                this._showingReferenceImages = value;
                RaisePropertyChanged(() => ShowingReferenceImages);
            }

        }

        private Question _showReferenceQuestion;
        /// <summary>
        /// The question whose reference images are shown. ChooseItem uses its ImageList and its
        /// SortOrder.
        /// </summary>
        public Question ShowReferenceQuestion { get { return this._showReferenceQuestion; }
            set { 
                this._showReferenceQuestion = value;
                RaisePropertyChanged(() => ShowReferenceQuestion);
            }
        
        }

        /// <summary>
        /// Counts only top-level questions, those with ParentQuestionId 0, so follow-up children do
        /// not inflate the progress totals.
        /// </summary>
        public int QuestionCount
        {
            get
            {
                return this.QuestionList.Where(source => source.ParentQuestionId == 0).ToList().Count;
            }
        }

        /// <summary>
        /// Worked out on every read from the session's 0-based question index. A value set through
        /// the setter is overwritten by the next read.
        /// </summary>
        private String _progressLabelText;
        public String ProgressLabelText
        {
            get
            {
                var index = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(SurveyId, LocationId) + 1;
                var count = this.QuestionCount;

                // Keeps the label from going past the total. For example, with index 4 (0-based)
                // and 4 questions, 5 is capped to give "4 of 4".
                if (index > count)
                {
                    index = count;
                }

                this._progressLabelText = index + " of " + count;

                return _progressLabelText;

            }
            set { this._progressLabelText = value; RaisePropertyChanged(() => ProgressLabelText); }
        }

        /// <summary>
        /// Bound button images. NotesImage is switched by setNotesImage, and the previous and next
        /// images keep their initial resources unless set from outside.
        /// </summary>
        public String NotesImage
        {
            get { return _notesImage; }
            set { _notesImage = value; RaisePropertyChanged(() => NotesImage); }
        }

        public String PreviousImage
        {
            get { return _previousImage; }
            set { _previousImage = value; RaisePropertyChanged(() => PreviousImage); }
        }

        public String NextImage
        {
            get { return _nextImage; }
            set { _nextImage = value; RaisePropertyChanged(() => NextImage); }
        }

        private MvxCommand _closeImagePopViewButtonClickedCommand;
        public ICommand CloseImagePopViewButtonClickedCommand
        {
            get
            {
                _closeImagePopViewButtonClickedCommand = _closeImagePopViewButtonClickedCommand ?? new MvxCommand(this.CloseImagePopup);
                return _closeImagePopViewButtonClickedCommand;
            }
        }

        /// <summary>
        /// Hides the popup and rebuilds ImagesList from LocalMediaList, so the badge reflects
        /// uploads rather than reference images after the popup closes.
        /// </summary>
        private void CloseImagePopup()
        {
            this.IsImageViewPopupHidden = true;
            SetMedia();
        }

        private float _currentProgressIndex;
        /// <summary>
        /// Progress fraction for the bar. For example, 0-based index 1 of 4 top-level questions
        /// gives 2 / 4 = 0.5. With no top-level questions, float division gives infinity instead of
        /// throwing.
        /// </summary>
        public float CurrentProgressIndex
        {
            get
            {
                var index = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(SurveyId, LocationId) + 1;
                var count = this.QuestionList.Where(source => source.ParentQuestionId == 0).ToList().Count;


                this._currentProgressIndex = (float)index / (float)count;
                return _currentProgressIndex;
            }
            set
            {
                _currentProgressIndex = value; RaisePropertyChanged(() => CurrentProgressIndex);
            }
        }

        private int _androidProgressIndex;
        /// <summary>
        /// 1-based version of CurrentSelectedIndex, recomputed on each read. For example, index 0
        /// gives 1.
        /// </summary>
        public int AndroidProgressIndex
        {
            get
            {
                _androidProgressIndex = this.CurrentSelectedIndex + 1;
                return _androidProgressIndex;
            }
            set
            {
                _androidProgressIndex = value;
                RaisePropertyChanged(() => AndroidProgressIndex);
            }
        }

        /// <summary>
        /// The 0-based question index held by the user session for this survey and location.
        /// </summary>
        public int CurrentSelectedIndex
        {
            get
            {
                return AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(SurveyId, LocationId);
            }
        }

        /// <summary>
        /// Fixed colours for the progress bar's filled part and its track.
        /// </summary>
        public MvxColor ProgressTintColor { get { return Color.LightBlue; } }

        public MvxColor TrackTintColor { get { return Color.DarkBlue; } }


        /**
         * 
         * Private small helper methods
         */

        private void showAttachments()
        {
			// Leaves reference-image mode so that ChooseItem browses the uploads. Both fields are
			// written directly, without notices.
			this._showingReferenceImages = false;
			this._showReferenceQuestion = null;

            this.ImagesPopViewTitleText = "Uploads";

            this.SetMedia();
            this.IsImageViewPopupHidden = false;
        }

        /// <summary>
        /// Builds the popup's image list from LocalMediaList. Each bare file name is joined to the
        /// folder of this survey and entry. For example, "img1.jpg" becomes
        /// PathCombine(surveyFolder, "img1.jpg").
        /// </summary>
        public void SetMedia()
        {
            var session = AppContext.GetAppContext().UserSessionState;
            var currentIndex = session.GetCurrentSurveyQuestionIndex(this.SurveyId, this.LocationId);
            var isLast = session.IsLastQuestionInSurvey(this.SurveyId, this.LocationId, currentIndex);

			var tmpMedia = new List<MediaEntity>();

			// On the last question of the survey, the list is set to empty, so no uploads are
			// shown.
			if (isLast)
			{
				this.ImagesList = tmpMedia;
				return;
			}

            // LocalMediaList has to be non-null here, because enumerating a null list throws
            // before the per-item try starts.
            foreach (var media in this.LocalMediaList)
            {
				try
				{
					tmpMedia.Add(new MediaEntity() { URL = _fileStore.PathCombine(Constants.SurveyFolderName(this.SurveyId, this.Id), media) });
				}
				catch
				{
					///Broken line.  keep going gracefully
				}
            }

            this.ImagesList = tmpMedia;
        }


        /// <summary>
        /// Leaves without saving or publishing. The shared packet is dropped, so the next entry
        /// starts without this entry's unsaved answers.
        /// </summary>
        private void ChooseBack()
        {
            AppContext.GetAppContext().MultiSelectPacket = null;

            this.Close(this);
        }

        /// <summary>
        /// Saves and leaves only when the checks allow it. Stale alert state is cleared first, so
        /// CreateOrUpdatePacket decides alone whether AlertVisible, Warning and TempValid block the
        /// exit.
        /// </summary>
        private void ChooseDone()
        {
            this.AlertVisible = false;
            this.AlertMessage = null;
			this.Warning = false;

            this.CreateOrUpdatePacket();

            if (!this.TempValid)
            {
                return;
            }

            // An alert blocks the exit unless it is a warning, meaning an out-of-range reading
            // explained by a note.
            if (this.AlertVisible && !this.Warning)
            {
                return;
            }
              
            // The packet was just stored by CreateOrUpdatePacket. It leaves the shared slot here
            // but still travels in the published message as PacketAnswer.
            AppContext.GetAppContext().MultiSelectPacket = null;


			// Subscriptions are released before publishing, so this screen's handlers do not react
			// to messages sent after it leaves.
			_productSelectToken.Dispose();
            _noteAddedToken.Dispose();
            _reloadAttachmentImagesSelected.Dispose();
            _showReferenceImagesSelected.Dispose();
            _videoTakenMsgToken.Dispose();
            _addNoteCommandToken.Dispose();

            var messenger = Mvx.Resolve<IMvxMessenger>();
            var message = new MultipleSelectFollowUpUpdatedMessage(this, this.PacketAnswer, this.Index, true);
            if (this.AlertMessage != null)
            {
                // Only the out-of-range temperature messages contain these words. For example, "X
                // is above the recommended temp of 5" sets InRange to false, while the message is
                // still published because Warning is true.
                if (this.AlertMessage.Contains("above") || this.AlertMessage.Contains("below"))
                {
                    message.InRange = false;
                }
            }

            // The message is published after Close, with this instance, its packet and its Index.
            this.Close(this);
            messenger.Publish(message);
        }


        /// <summary>
        /// Like ChooseDone, but with isBack set to true. Checks that depend on isBack then record
        /// TempValid without showing their alert.
        /// </summary>
        private void ChoosePrevious()
        {
            this.AlertVisible = false;
            this.Warning = false;

            this.CreateOrUpdatePacket(true);

            // A blocking alert or a failed temperature check drops the shared packet and closes
            // without publishing. The subscriptions stay until Dispose.
            if ((this.AlertVisible && !this.Warning) || !this.TempValid)
            {
                this.AlertVisible = false;
                this.Warning = false;

                AppContext.GetAppContext().MultiSelectPacket = null;
                this.Close(this);
                return;
            }

            AppContext.GetAppContext().MultiSelectPacket = null;

            _productSelectToken.Dispose();
            _noteAddedToken.Dispose();
            _reloadAttachmentImagesSelected.Dispose();
            _showReferenceImagesSelected.Dispose();
            _videoTakenMsgToken.Dispose();
            _addNoteCommandToken.Dispose();


            this.Close(this);

            var messenger = Mvx.Resolve<IMvxMessenger>();
            var message = new MultipleSelectFollowUpUpdatedMessage(this, this.PacketAnswer, this.Index, true);
            messenger.Publish(message);

            //Go back to previous screen
            this.Close(this);
        }

        /// <summary>
        /// Does nothing when a temperature child exists. Otherwise the product list screen opens
        /// with the current product, if any, so the list can show it as chosen.
        /// </summary>
        private void ChooseProduct(ProductListVO product)
        {
			if (!this._tempQuestion)
			{
				string productId = null;
				string name = null;
				if (this.SelectedProduct != null)
				{
					productId = this.SelectedProduct.ProductId;
					name = this.SelectedProduct.Name;
				}


                this.ShowViewModel<ProductListViewModel>(new { stringSurveyId = this.SurveyId, selectedItems = this.AllSelectedProducts, id = this.Id, questionIndex = this.QuestionIndex, productId = productId, productName = name });
            }
        }

        /// <summary>
        /// Opens the detail viewer on the tapped image. It passes every image name of the current
        /// mode joined with commas, for example "a.jpg,b.jpg".
        /// </summary>
        private void ChooseItem(MediaEntity selectedItem)
        {
            string[] imagesList = null;

            if (this.ShowingReferenceImages) {

                // Reference mode passes the stored image names of the reference question, while
                // uploads mode passes the bare local file names.
                imagesList = this._showReferenceQuestion.ImageList.Select(s => s.ImageName).ToArray();
            }
            else {
                imagesList = this.LocalMediaList.ToArray();
            }

            int selectedIndex = 0;

            // In reference mode the start index comes from the reference question's SortOrder
            // minus one. For example, SortOrder 3 gives 2. Uploads start at 0.
            if (this.ShowingReferenceImages && this.ShowReferenceQuestion != null)
            {
                selectedIndex = this.ShowReferenceQuestion.SortOrder -1;
            }

            var guid = this.Id.ToString();


            this.ShowViewModel<DetailImagesViewModel>(new { stringSurveyId = this.SurveyId, parentquestionId = this.Question.QuestionId, displayReferenceImages = this.ShowingReferenceImages, imageURL = String.Join(",", imagesList), guid = guid, questionIndex = selectedIndex, selectedImageURI = selectedItem.URL });


            // Closing the popup also rebuilds ImagesList from the uploads.
            this.CloseImagePopup();
        }


        /// <summary>
        /// Messages for other surveys are ignored. A deleted image is removed from the uploads by
        /// file name and the uploads popup is reopened. Any other reload just closes the popup.
        /// </summary>
        private void ReloadAttachmentImagesMessageReceived(ReloadAttachmentImagesMessage message) {

            if (!String.Equals(message.SurveyId, this.SurveyId))
            {
                return;
            }

            if (!string.IsNullOrEmpty(message.DeletedImageURI))
            {
                // Keeps the text after the last '/'. For example, ".../survey/abc.jpg" gives
                // "abc.jpg", which matches the bare names held in LocalMediaList. A name that is
                // not in the list is left alone by Remove.
                var fileName = message.DeletedImageURI.Substring(message.DeletedImageURI.LastIndexOf("/") + 1, message.DeletedImageURI.Length - message.DeletedImageURI.LastIndexOf("/")- 1);

                this.LocalMediaList.Remove(fileName);

                this.showAttachments();
                return;
            }

            this.CloseImagePopup();
        }


        /// <summary>
        /// Writes this entry into the shared packet. The order is: product check, picture check,
        /// reload of the shared packet, the product answer, media and note, one entry per child
        /// answer with the temperature checks, and finally storing the packet back. isBack keeps
        /// most temperature alerts from being shown.
        /// </summary>
        private void CreateOrUpdatePacket(bool isBack = false)
        {
            // A missing product returns before anything is written, so the shared packet is left
            // as it was.
            this.Validate(isBack);

            if (this.AlertVisible)
            {
                return;
            }

            // ValidatePicture resets AlertVisible and Warning first, so only its own result is
            // tested next.
            this.ValidatePicture();


            if (this.AlertVisible)
            {
                return;
            }


			// The lines below dereference PacketAnswer, so it has to be non-null after
			// UpdatePacket.
			this.PacketAnswer = AppContext.GetAppContext().MultiSelectPacket;

			this.UpdatePacket();

			PacketAnswer packet = null;

			if (this.PacketAnswer.Answers != null)
			{

				// The product answer for this entry is found by this question's id.
				packet = this.PacketAnswer.Answers.FirstOrDefault(s => s.QuestionId == this.Question.QuestionId);
			}


            //If there is no packet setup a new one.
            if (packet == null)
            {
                this.PacketAnswer.Answers = this.PacketAnswer.Answers ?? new List<PacketAnswer>();
                packet = new PacketAnswer();
            }

            packet.QuestionId = this.Question.QuestionId;
            packet.QuestionText = this.Question.QuestionText;
            packet.AnswerTypeId = this.Question.AnswerTypeId.ToString();
            packet.ProductId = this.SelectedProduct.ProductId;
            packet.ProductText = this.SelectedProduct.Name;
            packet.AnswerType = PacketAnswerType.Product;


            //Save the answer to the packet.
            if (this.PacketAnswer.Answers.Contains(packet))
            {
                this.PacketAnswer.Answers.Remove(packet);
            }
            this.PacketAnswer.Answers.Add(packet);

            // The media list is copied before LocalMediaList is cleared at the end of this method. LocalMediaList
            // may be the same list as PacketAnswer.Media, which Init assigns by reference, so the
            // copy must come first.
            this.PacketAnswer.Media = new List<string>(this.LocalMediaList);

            // A note is written only when it is non-empty, so an empty note keeps any FeedbackText
            // already in the packet.
            if (!String.IsNullOrEmpty(this.Feedback))
            {
                this.PacketAnswer.FeedbackText = new String(this.Feedback.ToCharArray());
            }

            // Each supported child type adds a UserEntryAnswer keyed by its question id, or
            // updates the Answer of an existing one. An empty answer skips the child, and any
            // entry stored earlier stays unchanged.
            foreach (var childQuestion in this.ProductViewModels)
            {
                // An exception in one child skips the rest of that child's handling. The loop then
                // goes on with the next child.
                try
                {


                    if (childQuestion is GeneralQuestionViewModel)
                    {
                        var tempViewModel = (GeneralQuestionViewModel)childQuestion;

                        if (!String.IsNullOrEmpty(tempViewModel.Answer))
                        {
                            if (this.PacketAnswer.UserEntryAnswers == null || this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId) == null)
                            {
                                if (this.PacketAnswer.UserEntryAnswers == null)
                                {
                                    this.PacketAnswer.UserEntryAnswers = new List<PacketUserEntryAnswer>();
                                }
                                var viewModelPacket = new PacketUserEntryAnswer();
                                viewModelPacket.QuestionId = tempViewModel.Question.QuestionId;
                                viewModelPacket.QuestionText = tempViewModel.Question.QuestionText;
                                viewModelPacket.AnswerTypeId = tempViewModel.Question.AnswerTypeId.ToString();
								viewModelPacket.UserEntryAnswerType = PacketUserEntryAnswerType.FreeFormText;
                                viewModelPacket.Answer = tempViewModel.Answer;


                                this.PacketAnswer.UserEntryAnswers.Add(viewModelPacket);
                            }
                            else
                            {

                                this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId).Answer = tempViewModel.Answer;
                            }
                        }
                    }
                    else if (childQuestion is CurrencyQuestionViewModel)
                    {
                        var tempViewModel = (CurrencyQuestionViewModel)childQuestion;

                        // Currency answers are stored with the Price entry type.
                        if (!String.IsNullOrEmpty(tempViewModel.DecimalAnswer))
                        {
                            if (this.PacketAnswer.UserEntryAnswers == null || this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId) == null)
                            {
                                if (this.PacketAnswer.UserEntryAnswers == null)
                                {
                                    this.PacketAnswer.UserEntryAnswers = new List<PacketUserEntryAnswer>();
                                }
                                var viewModelPacket = new PacketUserEntryAnswer();
                                viewModelPacket.QuestionId = tempViewModel.Question.QuestionId;
                                viewModelPacket.QuestionText = tempViewModel.Question.QuestionText;
                                viewModelPacket.AnswerTypeId = tempViewModel.Question.AnswerTypeId.ToString();
                                viewModelPacket.UserEntryAnswerType = PacketUserEntryAnswerType.Price;
                                viewModelPacket.Answer = tempViewModel.DecimalAnswer;


                                this.PacketAnswer.UserEntryAnswers.Add(viewModelPacket);
                            }
                            else
                            {
                                this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId).Answer = tempViewModel.DecimalAnswer;
                            }
                        }
                    }
                    else if (childQuestion is NumericQuestionViewModel)
                    {
                        var tempViewModel = (NumericQuestionViewModel)childQuestion;

                        // Numeric answers are stored with the Quantity entry type.
                        if (!String.IsNullOrEmpty(tempViewModel.NumberAnswer))
                        {
                            if (this.PacketAnswer.UserEntryAnswers == null || this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId) == null)
                            {
                                if (this.PacketAnswer.UserEntryAnswers == null)
                                {
                                    this.PacketAnswer.UserEntryAnswers = new List<PacketUserEntryAnswer>();
                                }
                                var viewModelPacket = new PacketUserEntryAnswer();
                                viewModelPacket.QuestionId = tempViewModel.Question.QuestionId;
                                viewModelPacket.QuestionText = tempViewModel.Question.QuestionText;
                                viewModelPacket.AnswerTypeId = tempViewModel.Question.AnswerTypeId.ToString();
                                viewModelPacket.UserEntryAnswerType = PacketUserEntryAnswerType.Quantity;
                                viewModelPacket.Answer = tempViewModel.NumberAnswer;


                                this.PacketAnswer.UserEntryAnswers.Add(viewModelPacket);
                            }
                            else
                            {
                                this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId).Answer = tempViewModel.NumberAnswer;
                            }
                        }
                    }
                    else if (childQuestion is TempQuestionViewModel)
                    {
                        // Finding a temperature child also disables ChooseProduct for this entry.
                        _tempQuestion = true;
                        var tempViewModel = (TempQuestionViewModel)childQuestion;

                        // A reading is present. TempValid starts out true, and each check below
                        // can clear it.
                        if (!string.IsNullOrEmpty(tempViewModel.TempAnswer))
                        {
                            this.TempValid = true;

                            // An override needs a note. Without one, the entry is blocked with a
                            // critical alert, which is shown only when not going back.
                            if (tempViewModel.Override && String.IsNullOrEmpty(Feedback))
                            {
                                this.AlertMessage = "The temperature was overriden and no note was entered explaining why";
                                this.AlertLevel = AlertLevel.Critical;

                                if (!isBack)
                                {
                                    this.AlertVisible = true;
                                }

                                this.TempValid = false;
                                this.Warning = false;

                                this.TempValid = false;
                            }
                            else if (!string.Equals(tempViewModel.TempAnswer, "-1000") && !string.Equals(tempViewModel.TempAnswer, "-1,000"))
                            {
                                // The sentinel "-1000" (or "-1,000" with a group separator) is
                                // excluded from the range checks. The not-applicable check below treats it as a
                                // temperature marked not applicable, so it is never compared with
                                // MaxTemp or MinTemp.
                                if (SelectedProduct.MaxTemp.HasValue && Convert.ToDecimal(tempViewModel.TempAnswer) > SelectedProduct.MaxTemp)
                                {
                                    // For example, with MaxTemp 5 and a reading of "7" and no
                                    // note, TempValid becomes false and the message asks for
                                    // corrective action. With a note, Warning becomes true, and
                                    // ChooseDone goes on and sends InRange false.
                                    if (string.IsNullOrEmpty(Feedback))
                                    {
                                        this.AlertMessage = this.SelectedProduct.Name + " is above the recommended temp of " + this.SelectedProduct.MaxTemp + ". Please add corrective action.";

                                        this.Warning = false;
                                        this.TempValid = false;
                                    }
                                    else
                                    {
                                        this.AlertMessage = this.SelectedProduct.Name + " is above the recommended temp of " + this.SelectedProduct.MaxTemp;
                                        this.Warning = true;
                                    }

                                    this.AlertLevel = AlertLevel.Critical;

                                    if (!isBack)
                                    {
                                        this.AlertVisible = true;
                                    }
                                }
                            }

                            // This check runs even after the override or maximum branch has set a
                            // message, so its message replaces the earlier one when both apply.
                            if (!string.Equals(tempViewModel.TempAnswer, "-1000") && !string.Equals(tempViewModel.TempAnswer, "-1,000"))
                            {
                                if (SelectedProduct.MinTemp.HasValue && Convert.ToDecimal(tempViewModel.TempAnswer) < SelectedProduct.MinTemp)
                                {
                                    // For example, with MinTemp 0 and a reading of "-3" and no
                                    // note, the entry is blocked. With a note, it passes as a
                                    // warning.
                                    if (string.IsNullOrEmpty(Feedback))
                                    {
                                        this.AlertMessage = this.SelectedProduct.Name + " is below the recommended temp of " + this.SelectedProduct.MinTemp + ". Please add corrective action.";

                                        this.Warning = false;
                                        this.TempValid = false;
                                    }
                                    else
                                    {
                                        this.AlertMessage = this.SelectedProduct.Name + " is below the recommended temp of " + this.SelectedProduct.MinTemp;
                                        this.Warning = true;
                                    }
                                    this.AlertLevel = AlertLevel.Critical;
                                    this.AlertVisible = true;


                                    if (!isBack)
                                    {
                                        this.AlertVisible = true;
                                    }
                                }
                            }


                            // The sentinel reading needs a note. Without one, TempValid becomes
                            // false, and the alert is shown only when not going back.
                            if (string.Equals(tempViewModel.TempAnswer, "-1000") || string.Equals(tempViewModel.TempAnswer, "-1,000"))
                            {
                                if (String.IsNullOrEmpty(Feedback))
                                {
                                    this.AlertMessage = "The temperature was marked not applicable and no note was entered explaining why";
                                    this.AlertLevel = AlertLevel.Critical;
                                    this.TempValid = false;

                                    if (!isBack)
                                    {
                                        this.AlertVisible = true;
                                    }

                                    this.Warning = false;
                                }
                            }

                            // The reading is stored with the Quantity entry type. The override
                            // flag is copied to the packet whether the entry is new or updated.
                            if (this.PacketAnswer.UserEntryAnswers == null || this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId) == null)
                            {
                                if (this.PacketAnswer.UserEntryAnswers == null)
                                {
                                    this.PacketAnswer.UserEntryAnswers = new List<PacketUserEntryAnswer>();
                                }
                                var viewModelPacket = new PacketUserEntryAnswer();
                                viewModelPacket.QuestionId = tempViewModel.Question.QuestionId;
                                viewModelPacket.QuestionText = tempViewModel.Question.QuestionText;
                                viewModelPacket.AnswerTypeId = tempViewModel.Question.AnswerTypeId.ToString();
                                viewModelPacket.UserEntryAnswerType = PacketUserEntryAnswerType.Quantity;
                                viewModelPacket.Answer = tempViewModel.TempAnswer;

                                this.PacketAnswer.TempOverride = tempViewModel.Override;
                                this.PacketAnswer.UserEntryAnswers.Add(viewModelPacket);
                            }
                            else
                            {
                                this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId).Answer = tempViewModel.TempAnswer;
                                this.PacketAnswer.TempOverride = tempViewModel.Override;

                            }
                        }
                        else
                        {
                            // No reading at all blocks the entry. The alert text and visibility
                            // are set only when not going back.
                            this.TempValid = false;


                            if (!isBack)
                            {
                                this.AlertMessage = "No Temperature reading found. Please record temperature.";
                                this.AlertVisible = true;
                                this.Warning = false;
                                this.AlertLevel = AlertLevel.Critical;
                            }
                        }
                    }
                    else if (childQuestion is DateQuestionViewModel)
                    {
                        var tempViewModel = (DateQuestionViewModel)childQuestion;

                        // Dates are stored as their string form with the FreeFormText entry type.
                        if (!String.IsNullOrEmpty(tempViewModel.DateAnswerString))
                        {
                            if (this.PacketAnswer.UserEntryAnswers == null || this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId) == null)
                            {
                                if (this.PacketAnswer.UserEntryAnswers == null)
                                {
                                    this.PacketAnswer.UserEntryAnswers = new List<PacketUserEntryAnswer>();
                                }
                                var viewModelPacket = new PacketUserEntryAnswer();
                                viewModelPacket.QuestionId = tempViewModel.Question.QuestionId;
                                viewModelPacket.QuestionText = tempViewModel.Question.QuestionText;
                                viewModelPacket.AnswerTypeId = tempViewModel.Question.AnswerTypeId.ToString();
                                viewModelPacket.UserEntryAnswerType = PacketUserEntryAnswerType.FreeFormText;
                                viewModelPacket.Answer = tempViewModel.DateAnswerString;


                                this.PacketAnswer.UserEntryAnswers.Add(viewModelPacket);
                            }
                            else
                            {
                                this.PacketAnswer.UserEntryAnswers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId).Answer = tempViewModel.DateAnswerString;

                            }
                        }
                    }
                    else if (childQuestion is MultipleChoiceQuestionViewModel)
                    {
                        var tempViewModel = (MultipleChoiceQuestionViewModel)childQuestion;

                        // Only the first selected item is read. Unlike the other child types, the
                        // answer goes into Answers as a General answer. An empty selection throws
                        // here and is skipped by the catch.
                        if (!String.IsNullOrEmpty(tempViewModel.SelectedItem[0].AnswerId))
                        {
                            if (this.PacketAnswer.Answers == null || this.PacketAnswer.Answers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId) == null)
                            {
                                if (this.PacketAnswer.Answers == null)
                                {
                                    this.PacketAnswer.Answers = new List<PacketAnswer>();
                                }
                                var viewModelPacket = new PacketAnswer();
                                viewModelPacket.QuestionId = tempViewModel.Question.QuestionId;
                                viewModelPacket.QuestionText = tempViewModel.Question.QuestionText;
                                viewModelPacket.AnswerTypeId = tempViewModel.Question.AnswerTypeId.ToString();
                                viewModelPacket.AnswerId = tempViewModel.SelectedItem[0].AnswerId;
                                viewModelPacket.AnswerText = tempViewModel.SelectedItem[0].Name;
                                viewModelPacket.AnswerType = PacketAnswerType.General;


                                this.PacketAnswer.Answers.Add(viewModelPacket);
                            }
                            else
                            {
                                var tmpPacket =  this.PacketAnswer.Answers.FirstOrDefault(s => s.QuestionId == tempViewModel.Question.QuestionId);
                                tmpPacket.QuestionId = tempViewModel.Question.QuestionId;
                                tmpPacket.QuestionText = tempViewModel.Question.QuestionText;
                                tmpPacket.AnswerTypeId = tempViewModel.Question.AnswerTypeId.ToString();
                                tmpPacket.AnswerId = tempViewModel.SelectedItem[0].AnswerId;
                                tmpPacket.AnswerText = tempViewModel.SelectedItem[0].Name;
                                tmpPacket.AnswerType = PacketAnswerType.General;
                            }
                        }
                    }
                }
                catch
                {

                }
            }

			// Stored even when a temperature check failed, so the answers entered so far stay in
			// the shared slot. The caller then either clears it on exit or keeps it for a later
			// attempt.
			AppContext.GetAppContext().MultiSelectPacket = this.PacketAnswer;

            // Feedback and media are cleared after a save that lets the screen move on, so they
            // are not carried over to the next product entry. A save the checks stop keeps them.
            if (this.TempValid && (!this.AlertVisible || this.Warning))
            {
                this.Feedback = null;
                this.LocalMediaList.Clear();
            }

            //Your packet answer has been updated and saved.
        }

        /// <summary>
        /// The &amp;&amp; binds tighter than ||, so the test reads as "no product, or (no product
        /// id and not going back)". For example, going back with a product whose id is null passes,
        /// while a null product fails in both directions.
        /// </summary>
        private void Validate(bool back = false)
        {
            if (this.SelectedProduct == null || this.SelectedProduct.ProductId == null && !back)
            {
                this.AlertMessage = "Please choose a product";
                this.AlertLevel = AlertLevel.Critical;
                this.AlertVisible = true;
                return;
            }

            this.AlertVisible = false;
        }

        /// <summary>
        /// A required picture is satisfied either by a note or by at least one media file. A
        /// question with no RequirePicture value never asks for one.
        /// </summary>
        private void ValidatePicture()
        {
            this.AlertVisible = false;
            this.Warning = false;

            if (this.Question.RequirePicture.HasValue)
            {
                if (this.Question.RequirePicture.Value && string.IsNullOrEmpty(this.Feedback))
                {
					if (LocalMediaList == null || LocalMediaList.Count == 0)
					{
						this.AlertMessage = "This question requires a picture.  If you are unable to take a picture please add a note stating a reason.";
						this.AlertLevel = AlertLevel.Critical;

						this.AlertVisible = true;
						return;
					}
                }
            }
            this.AlertVisible = false;
        }

        /// <summary>
        /// The text shown above this entry's answers. Index's setter calls this.
        /// </summary>
        private void Update()
        {
            this.IndexString = "Item Number " + this.Index;
        }

		/// <summary>
		/// Disposes the six subscription tokens, then each child view model, all of which are
		/// taken to be BaseChildQuestionViewModel.
		/// </summary>
		public override void Dispose()
		{
			// The same six tokens are released here as in ChooseDone and ChoosePrevious.
			_productSelectToken.Dispose();
			_noteAddedToken.Dispose();
			_reloadAttachmentImagesSelected.Dispose();
			_showReferenceImagesSelected.Dispose();
			_videoTakenMsgToken.Dispose();
			_addNoteCommandToken.Dispose();

			foreach (var vm in this.ProductViewModels) {
				// Null entries in ProductViewModels are skipped. Every other child is disposed
				// along with this entry.
				if (vm != null)
				{
					((BaseChildQuestionViewModel)vm).Dispose();
				}
			}
		}

    }
}
