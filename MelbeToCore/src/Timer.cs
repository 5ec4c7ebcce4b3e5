using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace MelbeTo.Core
{
   /// <summary>
   /// Repeating timer: after dueTime ms, runs the callback, then waits period ms, until cancelled.
   /// </summary>
   public sealed class Timer : CancellationTokenSource, IDisposable
	{
		public Timer(TimerCallback callback, object state, int dueTime, int period)
		{
			Task
				.Delay(dueTime, Token)
				.ContinueWith(
					async (t, s) =>
					{
						var tuple = (Tuple<TimerCallback, object>)s;

						// Cancellation is checked only between runs; a callback already started
						// always finishes. A run that throws is reported and the next one follows.
						while (true)
						{
							if (IsCancellationRequested)
							{
								break;
							}

							try
							{
								await Task.Run(() => tuple.Item1(tuple.Item2));
							}
							catch (Exception ex)
							{
								Crashes.TrackError(ex);
							}

							await Task.Delay(period);
						}
					}, Tuple.Create(callback, state),
					CancellationToken.None,
					TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.OnlyOnRanToCompletion,
					TaskScheduler.Default);
		}

		/// <summary>
		/// Dispose only cancels, so the loop stops after its current wait.
		/// </summary>
		public new void Dispose()
		{
			Cancel();
		}
	}
}
