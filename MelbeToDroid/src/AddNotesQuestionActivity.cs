using Android.App;
using Android.Widget;
using Android.OS;
using MelbeTo.Common;
using MelbeTo.Core.ViewModels;

using MvvmCross.Droid.Support.V7.AppCompat;

namespace MelbeTo.Droid
{
	/// <summary>
	/// Screen for entering notes. All content and commands come from the add_notes layout bindings;
	/// a maintenance note for the question is offered when it opens.
	/// </summary>
	[Activity (Label = "Melbeto",
		Theme="@style/AppTheme",
		LaunchMode = Android.Content.PM.LaunchMode.Standard,
		Name = "com.melbeto.droid.activities.AddNotesQuestionActivity")]
    public class AddNotesQuestionActivity : MvxCachingFragmentCompatActivity<AddNotesQuestionViewModel>
    {
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.add_notes);

			// A maintenance note kept for this location and question is offered as the note.
			if (ViewModel.ShowDownloadNote ())
			{
				new AlertDialog.Builder (this)
					.SetTitle ("Maintenance note")
					.SetMessage (ViewModel.MaintenanceNote)
					.SetPositiveButton ("USE", (sender, e) => ViewModel.GetNote ())
					.SetNegativeButton ("NO", (sender, e) => { })
					.Create ()
					.Show ();
			}
		}
    }
}
