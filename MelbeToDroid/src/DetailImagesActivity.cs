using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;
using MelbeTo.Common.Entities;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid
{
    /// <summary>
    /// A question's reference images or a survey's attached pictures; tapping one selects it, and
    /// DELETE (attachments only) removes the selected one.
    /// </summary>
    [Activity(Label = "Melbeto", Theme = "@style/AppTheme", LaunchMode = LaunchMode.Standard, Name = "com.melbeto.droid.activities.DetailImagesActivity")]
    public class DetailImagesActivity : MvxCachingFragmentCompatActivity<DetailImagesViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.detail_images);

            FindViewById<MvxListView>(Resource.Id.images).ItemClick = new MvxCommand<MediaEntity>(item =>
                ViewModel.SelectedRowChangedCommand.Execute(ViewModel.ImagesList.IndexOf(item)));
        }
    }
}
