/*
 * Shows a group of follow-up questions on one screen and lets the user attach photos and videos to
 * the survey. OnCreate adds one fragment for each entry in ProductViewModels, wires the photo and
 * video icons, and binds the alert and the image popup to the view model. Photos are taken through
 * CrossMedia, moved into the survey folder and handed straight to SelectedPicture. Videos go
 * through the system capture activity, after a runtime permission request where needed. They come
 * back in OnActivityResult, which moves the clip, writes a thumbnail and publishes a
 * VideoTakenMessage. Both kinds of media are stored under the folder built from SurveyId and Id.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Core.Helpers;
using MelbeTo.Core.ViewModels;
using MelbeTo.Droid.Fragments;
using Constants = MelbeTo.Common.Constants;

using Plugin.Media;
using Path = System.IO.Path;
using Exception = System.Exception;
using Stream = System.IO.Stream;
using FileStream = System.IO.FileStream;
using Android.Support.V7.Widget;
using MvvmCross.Platform;
using MelbeTo.Common;
using Acr.DeviceInfo;

namespace MelbeTo.Droid
{
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.MultipleSelectFollowUpListActivity")]
    public class MultipleSelectFollowUpListActivity : MvxCachingFragmentCompatActivity<MultipleSelectFollowUpListViewModel>
    {
        /// <summary>
        /// The dialog is driven only by the bindings set up in OnCreate; the handlers show it by
        /// setting AlertMessage and AlertVisible on the view model.
        /// </summary>
        protected BindableAlertDialog _alert;
        /// <summary>
        /// All four permissions are checked and requested together, and video capture starts only
        /// when every one of them is granted.
        /// </summary>
        private readonly string[] PermissionsMedia = { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.Camera,  Android.Manifest.Permission.RecordAudio };
        /// <summary>
        /// Each code is matched in its own callback: REQUEST_VIDEO_CODE in OnActivityResult and
        /// RequestMediaAndStorageAccessId in OnRequestPermissionsResult. Results with any other
        /// code are ignored there.
        /// </summary>
        const int REQUEST_VIDEO_CODE = 1001;
        const int RequestMediaAndStorageAccessId = 1002;
        protected override void OnStart()
        {
            base.OnStart();
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // CrossMedia is initialised before either icon can be tapped, so the availability
            // checks in the handlers can use it.
            CrossMedia.Current.Initialize();

            SetContentView(Resource.Layout.MultipleSelectSurveyFollowUpQuestionPage);

            _alert = new BindableAlertDialog(this);

            // ProductViewModels is read once here, so questions added to it later get no row on
            // this screen.
            BuildFollowUpQuestions();

            var surveyLayout = (LinearLayout)this.FindViewById(Resource.Id.SurveyLayout);
            surveyLayout.RequestFocus();

            var takePictureIcon = (LinearLayout)this.FindViewById(Resource.Id.TakePictureIconubQuestion);
            takePictureIcon.Click += async (sender, args) =>
            {
                try
                {
                    // Both checks must pass. A missing camera or missing photo support shows a
                    // critical alert and ends the handler before any folder is created.
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        ViewModel.AlertLevel = AlertLevel.Critical;
                        ViewModel.AlertTitle = "melbeTo";
                        ViewModel.AlertMessage = "This device is not able to capture photos. Please confirm the device camera is available and functional.";
                        ViewModel.AlertVisible = true;
                        return;
                    }

                    var _fileStore = MvvmCross.Platform.Mvx.Resolve<IMvxFileStore>();
                    // The "N" format gives 32 hex digits with no hyphens, so each photo gets a
                    // unique name: Image, then those digits, then .jpg.
                    var randomFileName = "Image" + System.Guid.NewGuid().ToString("N") + ".jpg";
                    // The survey folder name is computed the same way for the capture options and
                    // for the move target, so the photo ends up in that folder under
                    // randomFileName.
                    _fileStore.EnsureFolderExists(Constants.SurveyFolderName(ViewModel.SurveyId, ViewModel.Id));
                    var savedImagePath = _fileStore.PathCombine(Constants.SurveyFolderName(ViewModel.SurveyId, ViewModel.Id), randomFileName);

                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        Directory = Constants.SurveyFolderName(ViewModel.SurveyId, ViewModel.Id),
                        Name = randomFileName,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                    });

                    // CrossMedia returns null when the user backs out of the camera; nothing is
                    // saved in that case.
                    if (file == null)
                        return;

                    // Move the image to the desired file location
                    if (_fileStore.TryMove(file.Path, savedImagePath, true))
                    {
                        //Update UI
                        RunOnUiThread(() =>
                        {
                            // Only the file name goes to the view model; the full location is the
                            // survey folder plus this name. If TryMove fails, the photo is not
                            // passed on and no alert is shown.
                            ViewModel.SelectedPicture.Execute(randomFileName);
                        });
                    }
                }
                catch (Exception)
                {
                    // Any exception from the checks, the file store or the capture ends up here.
                    // AlertTitle is not set on this path, so the dialog keeps whatever title it
                    // had.
                    ViewModel.AlertLevel = AlertLevel.Critical;
                    ViewModel.AlertMessage = "The photo could not be saved. Please try again.";
                    ViewModel.AlertVisible = true;
                }
            };

            var recyclerView = (MvxRecyclerView)this.FindViewById(Resource.Id.Images);
            // The attached media are laid out as one horizontal strip.
            RecyclerView.LayoutManager layout = new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false);
            recyclerView.SetLayoutManager(layout);
            // A video plays in the video screen; a picture opens in the image viewer.
            recyclerView.ItemClick = new MvvmCross.Core.ViewModels.MvxCommand<MelbeTo.Common.Entities.MediaEntity>(item =>
            {
                // The suffix test is case-sensitive, so only names ending in lowercase .mov, as
                // this activity writes them, play as video. The video command gets a two-item
                // array: the file name, then the survey folder.
                if (item.URL.EndsWith(".mov"))
                    ViewModel.ShowAndroidVideoActivityCommand.Execute(new[] { item.URL, Constants.SurveyFolderName(ViewModel.SurveyId, ViewModel.Id) });
                else
                    ViewModel.ChooseItemCommand.Execute(item);
            });

            var takeVideoIcon = (LinearLayout)this.FindViewById(Resource.Id.TakeVideoIconubQuestion);
            takeVideoIcon.Click += (sender, args) =>
            {
                // Same critical alert as the photo path, but it checks for video support.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
                {
                    ViewModel.AlertLevel = AlertLevel.Critical;
                    ViewModel.AlertTitle = "melbeTo";
                    ViewModel.AlertMessage = "This device is not able to capture videos. Please confirm the device camera is available and functional.";
                    ViewModel.AlertVisible = true;
                    return;
                }

                //For API 23 and above, we need explicit permissions checks
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    // Below API 23 permissions are granted at install time, so capture starts
                    // without any runtime check.
                    var mediaIntent = new Intent(MediaStore.ActionVideoCapture);
                    StartActivityForResult(mediaIntent, REQUEST_VIDEO_CODE);
                    return;
                }

                // A single missing permission is enough to request all four again, including any
                // already granted.
                var hasPermission = true;
                foreach (var p in PermissionsMedia)
                {
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, p) != Permission.Granted)
                    {
                        hasPermission = false;
                        break;
                    }
                }
                if (hasPermission)
                {
                    var mediaIntent = new Intent(MediaStore.ActionVideoCapture);
                    StartActivityForResult(mediaIntent, REQUEST_VIDEO_CODE);
                }
                else
                {
                    // if not show a dialog to get permission
                    Android.Support.V4.App.ActivityCompat.RequestPermissions(this, PermissionsMedia, RequestMediaAndStorageAccessId);
                }
            };

            var bindingSet = this.CreateBindingSet<MultipleSelectFollowUpListActivity, MultipleSelectFollowUpListViewModel>();

            // Only visibility and message are bound to the dialog.
            bindingSet.Bind(_alert).For(p => p.Visible).To(vm => vm.AlertVisible);
            bindingSet.Bind(_alert).For(p => p.Message).To(vm => vm.AlertMessage);


            var imageContainer = (LinearLayout)this.FindViewById(Resource.Id.imageViewPopupContainer);
            var closeImagePopViewButton = (Button)this.FindViewById(Resource.Id.CloseImagePopButton);
            var imagePopViewTitleText = (TextView)this.FindViewById(Resource.Id.imagePopViewTitle);
            // The popup container's visibility follows IsImageViewPopupHidden through the
            // BooleanVisibilityNegative conversion; the badge's visibility and text follow its own
            // two properties.
            bindingSet.Bind(imageContainer).For(v => v.Visibility).To(vm => vm.IsImageViewPopupHidden).WithConversion("BooleanVisibilityNegative");
            bindingSet.Bind(closeImagePopViewButton).To(vm => vm.CloseImagePopViewButtonClickedCommand);
            bindingSet.Bind(imagePopViewTitleText).To(vm => vm.ImagesPopViewTitleText);

            var badgeCount = (TextView)this.FindViewById(Resource.Id.ImagePopViewBadge);
            bindingSet.Bind(badgeCount).For(v => v.Visibility).To(vm => vm.IsImageViewBadgeViewHidden).WithConversion("BooleanVisibilityNegative");
            bindingSet.Bind(badgeCount).For(v => v.Text).To(vm => vm.ImagesPopViewBadgeCount);


            // The bindings declared above take effect only when Apply runs, so any new binding
            // must be declared before this call.
            bindingSet.Apply();

        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // grantResults is not read. Each permission is checked again directly, so capture
            // starts only if all four are now granted. Any denial ends here with no message.
            if (requestCode == RequestMediaAndStorageAccessId)
            {
                var hasPermission = true;
                foreach (var p in PermissionsMedia)
                {
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, p) != Permission.Granted)
                    {
                        hasPermission = false;
                        break;
                    }
                }
                if (hasPermission)
                {
                    var mediaIntent = new Intent(MediaStore.ActionVideoCapture);

                    StartActivityForResult(mediaIntent, REQUEST_VIDEO_CODE);
                }
            }

        }


        /// <summary>
        /// Resolves a capture result URI to a file system path so it can be moved with the file
        /// store. Returns null for a URI with no scheme or a content URI the media store has no row
        /// for; unknown schemes fall back to the URI path.
        /// </summary>
        public string GetRealPathFromURI(Android.Net.Uri contentUri)
        {
            if (string.IsNullOrWhiteSpace(contentUri.Scheme))
                return null;

            switch (contentUri.Scheme.ToLower())
            {
                case "file":
                    return contentUri.Path;

                case "content":

                    string columnName = MediaStore.Video.VideoColumns.Data;
                    string[] columns = { columnName };

                    // The content case asks the media store for the video data column. A null
                    // cursor or a cursor with no rows returns null, and GetColumnIndexOrThrow
                    // throws if the column is missing.
                    var cursor = this.ManagedQuery(contentUri, columns, null, null, null);
                    if (cursor == null)
                        return null;
                    var columnIndex = cursor.GetColumnIndexOrThrow(columnName);
                    if (!cursor.MoveToFirst())
                        return null;
                    return cursor.GetString(columnIndex);

                default:
                    return contentUri.Path;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Any result with this code is handled whenever it carries a URI, whatever resultCode
            // says.
            if (requestCode == REQUEST_VIDEO_CODE)
            {
                if (data?.Data != null)
                {
                    var _fileStore = MvvmCross.Platform.Mvx.Resolve<IMvxFileStore>();
                    Android.Net.Uri uri = data.Data;

                    if (string.IsNullOrWhiteSpace(uri.Scheme))
                        return;
                    // A null path from GetRealPathFromURI is passed to TryMove as it is.
                    string currentFilePath = GetRealPathFromURI(uri);
                    var randomFileName = "Video" + System.Guid.NewGuid().ToString("N") + ".mov";
                    _fileStore.EnsureFolderExists(Constants.SurveyFolderName(ViewModel.SurveyId, ViewModel.Id));

                    // Unlike the photo target, this path is converted to a native path before the
                    // move.
                    string savedVideoPath = _fileStore.NativePath(_fileStore.PathCombine(Constants.SurveyFolderName(ViewModel.SurveyId, ViewModel.Id), randomFileName));

                    // Move the video to the desired file location
                    if (_fileStore.TryMove(currentFilePath, savedVideoPath, true))
                    {
                        //Extract a frame of the video and save it to a file
                        //To be used as the thumbnail of the video
                        var thumbFileName = randomFileName.Replace(".mov", ".png");
                        // Thumbnails go into a shared thumbnail folder, not the survey folder, and
                        // are named after the video: VideoX.mov becomes VideoX.png, since the hex
                        // GUID contains no other ".mov".
                        _fileStore.EnsureFolderExists(Constants.ThumbnailDirectoryName);
                        string thumbUrl = _fileStore.PathCombine(Constants.ThumbnailDirectoryName, thumbFileName);
                        // MicroKind asks the platform for its smallest thumbnail size.
                        Bitmap thumbnail = ThumbnailUtils.CreateVideoThumbnail(_fileStore.NativePath(savedVideoPath), ThumbnailKind.MicroKind);

                        // A clip the extractor cannot decode gives no frame; the video is still
                        // announced, without a thumbnail.
                        if (thumbnail != null)
                        {
                            var ms = new FileStream(_fileStore.NativePath(thumbUrl), System.IO.FileMode.Create);
                            // PNG is lossless, so Android ignores the quality value 100.
                            thumbnail.Compress(Bitmap.CompressFormat.Png, 100, ms);
                            ms.Close();
                        }

                        //Update UI
                        var messenger = MvvmCross.Platform.Mvx.Resolve<IMvxMessenger>();
                        // The message carries the file name, SurveyId and CurrentSelectedIndex, so
                        // subscribers can attach the clip to the question that is selected when
                        // the result arrives.
                        messenger.Publish(new VideoTakenMessage(this, randomFileName, ViewModel.SurveyId, ViewModel.CurrentSelectedIndex));
                    }
                }
            }
        }

        private void BuildFollowUpQuestions()
        {
            var questions = ViewModel.ProductViewModels;

            var container = (LinearLayout)this.FindViewById(Resource.Id.multipleSelectFollowUpQuestionsContainer);
            // index starts at 1 and only grows, so the divider test is true for every question,
            // and a 2-pixel line comes before each row, the first one included.
            var index = 1;

            foreach (var question in questions)
            {
                if (index > 0)
                {
                    var line = new LinearLayout(this);
                    line.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 2);
                    line.SetBackgroundColor(Android.Graphics.Color.ParseColor("#EFF2F5"));
                    container.AddView(line);
                }

                // Every entry must be a BaseChildQuestionViewModel: for any other type the as-cast
                // gives null and this line throws.
                int rowHeight = (int)(question as BaseChildQuestionViewModel).FollowUpRowHeight;

                if (!string.IsNullOrEmpty((question as BaseChildQuestionViewModel).Question.InstructionText))
                    rowHeight += 100;

                // On a non-tablet the height is tripled. For example, a FollowUpRowHeight of 200
                // plus 100 for instruction text gives 300 on a tablet and 900 on a phone.
                if (!Acr.DeviceInfo.DeviceInfo.Hardware.IsTablet)
                    rowHeight = rowHeight * 3;

                var questionFrame = new FrameLayout(this);
                questionFrame.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, rowHeight);
                // The fragment transaction needs this id to find its container; ids 1, 2, 3 follow
                // the question order. Replace puts the new fragment in place of one the platform
                // restored into the same frame when it recreated the activity.
                questionFrame.Id = index;

                // The counter shows the position against the total, for example "3 of 5" for the
                // third of five questions.
                var itemCount = index + " of " + questions.Count;
                BaseQuestionFragment questionFragment = null;

                // Type names are matched by substring, in this order, so a name containing two of
                // these strings takes the first matching branch. A type that matches none gets an
                // empty frame.
                if (question.GetType().Name.Contains("GeneralQuestionViewModel"))
                {
                    questionFragment = new GeneralQuestionFragment { ViewModel = (GeneralQuestionViewModel)question };

                    // Commit only schedules the transaction. It runs after the frame has been
                    // added to the container below, and only then can the frame's id be found.
                    this.SupportFragmentManager
                        .BeginTransaction()
                        .Replace(questionFrame.Id, questionFragment, "Question" + index)
                        .Commit();
                }
                else if (question.GetType().Name.Contains("NumericQuestionViewModel"))
                {
                    questionFragment = new NumericQuestionFragment { ViewModel = (NumericQuestionViewModel)question };

                    this.SupportFragmentManager
                        .BeginTransaction()
                        .Replace(questionFrame.Id, questionFragment, "Question" + index)
                        .Commit();
                }
                else if (question.GetType().Name.Contains("DateQuestionViewModel"))
                {
                    questionFragment = new DateQuestionFragment { ViewModel = (DateQuestionViewModel)question };

                    this.SupportFragmentManager
                        .BeginTransaction()
                        .Replace(questionFrame.Id, questionFragment, "Question" + index)
                        .Commit();
                }
                else if (question.GetType().Name.Contains("CurrencyQuestionViewModel"))
                {
                    questionFragment = new CurrencyQuestionFragment { ViewModel = (CurrencyQuestionViewModel)question };
                    this.SupportFragmentManager
                        .BeginTransaction()
                        .Replace(questionFrame.Id, questionFragment, "Question" + index)
                        .Commit();
                }
                else if (question.GetType().Name.Contains("TempQuestionViewModel"))
                {
                    questionFragment = new TempQuestionFragment { ViewModel = (TempQuestionViewModel)question };
                    this.SupportFragmentManager
                        .BeginTransaction()
                        .Replace(questionFrame.Id, questionFragment, "Question" + index)
                        .Commit();
                }
                else if (question.GetType().Name.Contains("MultipleChoiceQuestionViewModel"))
                {
                    questionFragment = new MultipleChoiceQuestionFragment { ViewModel = (MultipleChoiceQuestionViewModel)question };
                    this.SupportFragmentManager
                        .BeginTransaction()
                        .Replace(questionFrame.Id, questionFragment, "Question" + index)
                        .Commit();
                }

                // The counter is set on the fragment right away, before its transaction runs.
                if (questionFragment != null)
                    questionFragment.SetMultiSelectCounter(itemCount);

                // Frames are added in question order, so ids 1, 2, 3 match their visual order.
                container.AddView(questionFrame);

                index++;
            }
        }
    }
}
