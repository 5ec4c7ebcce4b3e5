// Stand-in for the MVVM framework's trace (MvxTrace): messages go to the
// System.Diagnostics trace listeners only.
namespace MvvmCross.Platform.Platform
{
	public static class MvxTrace
	{
		public static void Trace (string message)
		{
			System.Diagnostics.Trace.WriteLine (message, "Mvx");
		}
	}
}
