using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Plugin.Media;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// The survey pager: shows the fragment of the current child view model in questionFrame and
    /// moves to another one when the view model announces it. Next, previous, note, question list,
    /// uploads, reference images and the images pop-up come from the activity_base_question
    /// bindings; photo, video and exit are handled here.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.BaseQuestionActivity")]
    public class BaseQuestionActivity : MvxCachingFragmentCompatActivity<BaseQuestionViewModel>
    {
        const int REQUEST_VIDEO_CODE = 1001;
        const int RequestMediaAndStorageAccessId = 1002;
        private readonly string[] PermissionsMedia = { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.Camera, Android.Manifest.Permission.RecordAudio };

        protected BindableAlertDialog _alert;
        private MvxSubscriptionToken _showQuestionToken;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            CrossMedia.Current.Initialize();

            SetContentView(Resource.Layout.activity_base_question);

            _alert = new BindableAlertDialog(this);
            _alert.BindTo<BaseQuestionActivity, BaseQuestionViewModel>(this);

            FindViewById<Button>(Resource.Id.exitSurvey).Click += (sender, e) => ShowExitDialog();
            FindViewById<Button>(Resource.Id.photo).Click += (sender, e) => TakePhoto();
            FindViewById<Button>(Resource.Id.video).Click += (sender, e) => TakeVideo();
            FindViewById<ListView>(Resource.Id.images).ItemClick += (sender, e) => ChooseMedia(ViewModel.ImagesList[e.Position]);

            // The view model moves the session's index, then announces the question to show.
            _showQuestionToken = Mvx.Resolve<IMvxMessenger>().Subscribe<ShowSelectedQuestionViewModelMessage>(message =>
            {
                if (message.Key == ViewModel.SurveyId + ViewModel.LocationId.ToString())
                    RunOnUiThread(() => ShowQuestion(message.SelectedIndex));
            });

            // Init leaves ViewModels unset when the survey is missing; it has then gone to the
            // location list.
            if (ViewModel.ViewModels != null && ViewModel.ViewModels.Count > 0)
                ShowQuestion(ViewModel.CurrentSelectedIndex);
        }

        /// <summary>
        /// Places the fragment whose BaseQuestionFragment&lt;T&gt; (or MvxFragment&lt;T&gt;) names
        /// the child view model's type, with that child as its view model.
        /// </summary>
        private void ShowQuestion(int index)
        {
            if (index < 0 || index >= ViewModel.ViewModels.Count)
                return;

            var viewModel = ViewModel.ViewModels[index];

            // Reference images are offered only for a question that has some (not on completion).
            var question = (viewModel as BaseChildQuestionViewModel)?.Question;
            FindViewById<Button>(Resource.Id.references).Visibility = question != null && question.ImageList.Count > 0 ? ViewStates.Visible : ViewStates.Gone;

            var fragmentType = GetType().Assembly.GetTypes().First(t => !t.IsAbstract && typeof(MvxFragment).IsAssignableFrom(t)
                && t.BaseType.IsGenericType && t.BaseType.GetGenericArguments()[0] == viewModel.GetType());
            var fragment = (MvxFragment)Activator.CreateInstance(fragmentType);
            fragment.ViewModel = viewModel;
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.questionFrame, fragment, "Question" + index).Commit();
        }

        /// <summary>
        /// A video in the pop-up plays; a picture opens in the detail screen.
        /// </summary>
        private void ChooseMedia(MediaEntity item)
        {
            if (item.URL.EndsWith(".mov"))
                ViewModel.ShowAndroidVideoActivityCommand.Execute(new[] { item.URL, Constants.SurveyFolderName(ViewModel.SurveyId, ViewModel.Id) });
            else
                ViewModel.ChooseItemCommand.Execute(item);
        }

        /// <summary>
        /// SAVE keeps the answers for later, DISCARD removes the session's answers and media.
        /// </summary>
        private void ShowExitDialog()
        {
            new AlertDialog.Builder(this)
                .SetMessage("Do you want to save this survey to finish later?")
                .SetPositiveButton("SAVE", (sender, e) => ViewModel.ExitSurveyCommand.Execute(0))
                .SetNegativeButton("DISCARD", (sender, e) => ViewModel.ExitSurveyCommand.Execute(1))
                .SetNeutralButton("CANCEL", (sender, e) => { })
                .Create()
                .Show();
        }

        public override void OnBackPressed()
        {
            ShowExitDialog();
        }

        /// <summary>
        /// The photo goes to the survey folder under a new name, which the current question keeps.
        /// </summary>
        private async void TakePhoto()
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    ShowAlert("This device is not able to capture photos. Please confirm the device camera is available and functional.");
                    return;
                }

                var fileStore = Mvx.Resolve<IMvxFileStore>();
                var folder = Constants.SurveyFolderName(ViewModel.SurveyId, ViewModel.Id);
                var randomFileName = "Image" + Guid.NewGuid().ToString("N") + ".jpg";
                var index = ViewModel.CurrentSelectedIndex;
                fileStore.EnsureFolderExists(folder);

                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = folder,
                    Name = randomFileName,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                });
                if (file == null)
                    return;

                if (fileStore.TryMove(file.Path, fileStore.PathCombine(folder, randomFileName), true))
                    RunOnUiThread(() => ViewModel.SelectedPicture.Execute(new PictureParameterObject(randomFileName, index)));
            }
            catch (Exception)
            {
                ShowAlert("The photo could not be saved. Please try again.");
            }
        }

        private void TakeVideo()
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
            {
                ShowAlert("This device is not able to capture videos. Please confirm the device camera is available and functional.");
                return;
            }

            if (PermissionsMedia.All(p => Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, p) == Permission.Granted))
                StartActivityForResult(new Intent(MediaStore.ActionVideoCapture), REQUEST_VIDEO_CODE);
            else
                Android.Support.V4.App.ActivityCompat.RequestPermissions(this, PermissionsMedia, RequestMediaAndStorageAccessId);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == RequestMediaAndStorageAccessId && grantResults.All(r => r == Permission.Granted))
                StartActivityForResult(new Intent(MediaStore.ActionVideoCapture), REQUEST_VIDEO_CODE);
        }

        /// <summary>
        /// The recorded video moves to the survey folder; VideoTakenMessage adds it to the current
        /// question.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode != REQUEST_VIDEO_CODE || data?.Data == null || data.Data.Path == null)
                return;

            var fileStore = Mvx.Resolve<IMvxFileStore>();
            var folder = Constants.SurveyFolderName(ViewModel.SurveyId, ViewModel.Id);
            var randomFileName = "Video" + Guid.NewGuid().ToString("N") + ".mov";
            fileStore.EnsureFolderExists(folder);
            if (fileStore.TryMove(data.Data.Path, fileStore.PathCombine(folder, randomFileName), true))
                Mvx.Resolve<IMvxMessenger>().Publish(new VideoTakenMessage(this, randomFileName, ViewModel.SurveyId, ViewModel.CurrentSelectedIndex));
        }

        private void ShowAlert(string message)
        {
            ViewModel.AlertLevel = AlertLevel.Critical;
            ViewModel.AlertMessage = message;
            ViewModel.AlertVisible = true;
        }

        protected override void OnDestroy()
        {
            _showQuestionToken.Dispose();
            _alert.Destroy();
            base.OnDestroy();
        }
    }
}
