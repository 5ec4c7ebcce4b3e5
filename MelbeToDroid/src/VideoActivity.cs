using Android.App;
using Android.OS;

using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

using MelbeTo.Core.ViewModels;
using Android.Media;
using Android.Widget;
using Android.Net;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Content;

namespace MelbeTo.Droid
{

	/// <summary>
	/// Plays the video its view model names (the file's name in its directory of the file store),
	/// using the standard playback controls.
	/// </summary>
	[Activity (Label = "Melbeto",
		Theme="@style/AppTheme",
		LaunchMode = Android.Content.PM.LaunchMode.Standard,
		Name = "com.melbeto.droid.activities.VideoActivity")]
    public class VideoActivity : MvxCachingFragmentCompatActivity<AndroidVideoViewModel>, MediaPlayer.IOnPreparedListener
	{
		VideoView video;
		MediaController mediaController;

		public VideoActivity()
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.video);

			string uri = Mvx.Resolve<IMvxFileStore>().NativePath(System.IO.Path.Combine(ViewModel.Directory, System.IO.Path.GetFileName(ViewModel.FileName)));

			//Get a reference to our controls
			video = FindViewById<VideoView> (Resource.Id.video);

			mediaController = new MediaController(this);
			mediaController.SetMediaPlayer (video);
			video.SetMediaController(mediaController);

			//Set event handlers
			video.SetOnPreparedListener (this);

			//Show controls if they touch the video.

            video.Touch += (sender, e) =>
            {
                // Only the initial press toggles the controls; move and up events are ignored, so
                // one tap does not toggle them several times.
                if (e.Event.Action != MotionEventActions.Down) return;
                if (!mediaController.IsShown)
                {
                    mediaController.Show();
                    return;
                }

                mediaController.Hide();
            };

            //Display a video in this VideoView
            var uriPath = Android.Net.Uri.Parse(uri);
            video.SetVideoURI(uriPath);

        }

		/// <summary>
		/// The controls are shown once the media is ready, so the user can start playback.
		/// </summary>
		public void OnPrepared (MediaPlayer mp)
		{
			this.mediaController.Show ();
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
		}
	}
}
