using Android.App;
using MvvmCross.Platform.Platform;

namespace MelbeTo.Droid
{
    /// <summary>
    /// Created once per process before any activity: runs Setup, so every activity finds the app
    /// initialized.
    /// </summary>
    [Application(Label = "melbeTo", Theme = "@style/AppTheme")]
    public class MainApplication : Application
    {
        public override void OnCreate()
        {
            base.OnCreate();

            MvxTrace.Trace("MainApplication.OnCreate()");
            new Setup(this).Initialize();
        }
    }
}
