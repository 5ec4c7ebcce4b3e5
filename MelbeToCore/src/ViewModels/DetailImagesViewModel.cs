/*
 * Shows one question's images one at a time, either the question's reference images or the
 * attachments saved in a survey folder. Init takes a comma-separated list of image entries and
 * picks the starting row by matching the file name of the selected URI. It then fills ImagesList
 * with local file paths. SelectedRow drives the "n of m" label. Deleting an image removes its file
 * and list entry and publishes ReloadAttachmentImagesMessage with the deleted path. Going back
 * publishes the same message with a null URL and then closes. Init must run before the commands,
 * because they use the survey id and list it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using System.Windows.Input;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
	public class DetailImagesViewModel : BaseViewModel
	{
        private string _surveyId;
        private long _parentQuestionId;
        private bool _displayReferenceImages;
        private List<MediaEntity> _imagesList;
        /// <summary>
        /// Raw entries from the comma-separated imageURL argument. For reference images only the
        /// text after the last '/' is used; for attachments the whole entry is joined to the survey
        /// folder.
        /// </summary>
        private string[] _imageURLS;
        private String _selectedImageURL;
        /// <summary>
        /// Zero-based index into ImagesList. It is -1 after Init when no entry matches the selected
        /// file name, which makes ImagesCountLabel read "0 of n".
        /// </summary>
        private int _selectedRow;
        private Guid _guid;
        private Question _question;
        MvxCommand _chooseBackCommand;
        private MvxCommand _deleteImageCommand;
        private MvxCommand<int> _selectedRowChangedCommand;
        private int _questionIndex;

        public DetailImagesViewModel()
        {

        }

        public bool DisplayReferenceImages
        {
            get { return _displayReferenceImages; }
            set { _displayReferenceImages = value; }
        }

        /// <summary>
        /// The getter creates an empty list on first read so bindings never get null. The setter
        /// also refreshes ImagesCountLabel, whose count comes from this list.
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
                RaisePropertyChanged(() => ImagesCountLabel);
            }
        }

        public String[] ImageURLS
        {
            get { return _imageURLS; }
            set
            {
                _imageURLS = value;
            }
        }
        public String selectedImageURL
        {
            get { return _selectedImageURL; }
            set { _selectedImageURL = value; }
        }
        public int SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                _selectedRow = value;
                RaisePropertyChanged(() => SelectedRow);
                RaisePropertyChanged(() => ImagesCountLabel);
            }
        }

        public Guid GUID
        {
            get { return _guid; }
            set
            {
                _guid = value;
            }
        }

        public Question Question
        {
            get
            {
                return _question;
            }
            set
            {
                _question = value;
                RaisePropertyChanged(() => Question);
            }
        }

        public int QuestionIndex
        {
            get { return _questionIndex; }
            set { _questionIndex = value; RaisePropertyChanged(() => QuestionIndex); }
        }

        /// <summary>
        /// Reads the field rather than the property, so a list never set still reports "No Images".
        /// Otherwise it gives a one-based position: SelectedRow 2 with 5 images gives "3 of 5".
        /// </summary>
        public String ImagesCountLabel
        {
            get
            {
                if (_imagesList == null || _imagesList.Count == 0)
                {
                    return "No Images";
                }
                return (_selectedRow + 1).ToString() + " of " + _imagesList.Count.ToString();
            }
        }

        /// <summary>
        /// Split(',') does not trim, so "a.jpg, b.jpg" yields " b.jpg" with a leading space. guid
        /// must be a parseable Guid, or Guid.Parse throws FormatException. selectedImageURI must be
        /// non-null.
        /// </summary>
        public void Init(String stringSurveyId, long parentquestionId, bool displayReferenceImages, String imageURL, String guid, int questionIndex, String selectedImageURI)
        {
            _surveyId = stringSurveyId;
            _parentQuestionId = parentquestionId;
            _imageURLS = imageURL.Split(',');
            _guid = Guid.Parse(guid);
            _questionIndex = questionIndex;
            DisplayReferenceImages = displayReferenceImages;
            selectedImageURL = selectedImageURI;
            // Keeps the text after the last '/': "x/img/a.jpg" gives "a.jpg". With no '/',
            // LastIndexOf returns -1 and the whole string is kept.
            string tempImageName = selectedImageURI.Substring(selectedImageURI.LastIndexOf("/") + 1, selectedImageURI.Length - selectedImageURI.LastIndexOf("/") - 1);
            // The starting row is the entry that ends with that file name (reference images are
            // URLs), or -1 if there is none.
            SelectedRow = Array.FindIndex(_imageURLS, s => s.EndsWith(tempImageName));
            if (displayReferenceImages)
            {
                loadReferenceImages();
            }
            else
            {
                loadAttachments();
            }
        }

        /// <summary>
        /// Picks the child question of _parentQuestionId at position QuestionIndex in SortOrder,
        /// because the reference folder comes from that question's survey and question ids. When no
        /// data or no such index exists, Question is left unchanged, so the loop below relies on a
        /// matching question having been found.
        /// </summary>
        private void loadReferenceImages()
        {
            var appContext = AppContext.GetAppContext();
            QuestionAnswersInitData qaData = appContext.UserSessionState.GetQuestions(_surveyId, LocationId);
            if (qaData != null)
            {
                List<Question> qList = qaData.QuestionList.Where(s => s.ParentQuestionId == _parentQuestionId).OrderBy(s => s.SortOrder).ToList();
                if (qList != null)
                {
                    if (qList.Count > 0)
                    {
                        if (QuestionIndex < qList.Count)
                        {
                            Question = qList[QuestionIndex];
                        }
                    }
                }
            }

            List<MediaEntity> imageList = new List<MediaEntity>();

            // Each URL becomes a local path: the file of the same name inside the question's
            // reference-images folder, joined by the file store.
            foreach (string url in ImageURLS)
            {
                var referenceImagesFolderName = Constants.ReferenceImagesFolderName(Question.SurveyId, Question.QuestionId);
                var imageName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
                var filePath = Mvx.Resolve<IMvxFileStore>().PathCombine(referenceImagesFolderName, imageName);

                var image = new MediaEntity() { URL = filePath };
                imageList.Add(image);
            }
            ImagesList = imageList;
        }

        /// <summary>
        /// Entries are treated as file names relative to the folder Constants builds from _surveyId
        /// and _guid.
        /// </summary>
        private void loadAttachments()
        {
            var fileStore = Mvx.Resolve<IMvxFileStore>();
            //need to load the attachments vs the reference images
            List<MediaEntity> imageList = new List<MediaEntity>();
            foreach (string url in ImageURLS)
            {
                imageList.Add(new MediaEntity() { URL = fileStore.PathCombine(Constants.SurveyFolderName(_surveyId, _guid), url) });
            }
            ImagesList = imageList;
        }

        public ICommand ChooseBackCommand
        {
            get
            {
                // Created once on first read and cached, so every binding gets the same command
                // instance.
                _chooseBackCommand = _chooseBackCommand ?? new MvxCommand(ChooseBack);
                return _chooseBackCommand;
            }
        }

        public ICommand DeleteImageCommand
        {
            get
            {
                _deleteImageCommand = _deleteImageCommand ?? new MvxCommand(DeleteImage);
                return _deleteImageCommand;
            }
        }

        public ICommand SelectedRowChangedCommand
        {
            get
            {
                _selectedRowChangedCommand = _selectedRowChangedCommand ?? new MvxCommand<int>(SelectedRowChanged);
                return _selectedRowChangedCommand;
            }
        }

        public void SelectedRowChanged(int row)
        {
            SelectedRow = row;
        }

        /// <summary>
        /// Removes the file at SelectedRow from storage and the entry from the list, so SelectedRow
        /// must be a valid index. The selection then moves back one, clamped at 0. Deleting row 0
        /// of 3 leaves row 0; deleting row 2 of 3 leaves row 1.
        /// </summary>
        private void DeleteImage()
        {
            List<MediaEntity> list = ImagesList;
            MediaEntity item = list[SelectedRow];
            var fileStore = Mvx.Resolve<IMvxFileStore>();
            fileStore.DeleteFile(fileStore.NativePath(item.URL));
            list.RemoveAt(SelectedRow);
            // This is the same list instance. It is reassigned only so the setter raises change
            // notifications for ImagesList and ImagesCountLabel.
            ImagesList = list;
            SelectedRow = SelectedRow - 1;
            if (SelectedRow == -1)
            {
                SelectedRow = 0;
            }
            var messenger = Mvx.Resolve<IMvxMessenger>();
            // The URL sent is the folder-joined path stored in the MediaEntity, not the raw entry
            // from ImageURLS.
            var imageMessage = new ReloadAttachmentImagesMessage(this, item.URL, _surveyId);
            messenger.Publish(imageMessage);
        }

        private void ChooseBack()
        {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            // Same message as DeleteImage, but with a null URL and no file removed, so listeners
            // reload before this view closes.
            var imageMessage = new ReloadAttachmentImagesMessage(this, null, _surveyId);
            messenger.Publish(imageMessage);
            Close(this);
        }


	}
}
