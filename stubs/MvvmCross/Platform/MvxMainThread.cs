// Stand-in for the MVVM framework's main-thread dispatching: the platform registers an
// IMvxMainThreadDispatcher in Mvx; without one, actions run inline on the calling thread.
using System;

namespace MvvmCross.Platform.Core
{
	public interface IMvxMainThreadDispatcher
	{
		/// <summary>Runs the action on the UI thread (inline when already on it, queued otherwise).</summary>
		void RunOnMainThread (Action action);
	}

	public static class MvxMainThread
	{
		public static void Run (Action action)
		{
			IMvxMainThreadDispatcher dispatcher;
			if (Mvx.TryResolve (out dispatcher))
				dispatcher.RunOnMainThread (action);
			else
				action ();
		}
	}
}
