/*
 * Releases a task and cancellation source held by the caller, through ref parameters, optionally
 * cancelling first. The source is disposed only once cancellation was requested, and the task only
 * once it has completed or faulted. Both references are nulled in finally, even when disposal
 * throws.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;



namespace calvaVan.Tasks {
	public static class TaskUtility {
		public static void Dispose<T>(ref Task<T> task, ref CancellationTokenSource TokenSource, bool cancel = false, [CallerMemberName] string call = null) {
			try {
				if (TokenSource != null) {
					if (cancel) {
						TokenSource.Cancel();
						Thread.Sleep(1);
					}

					if (TokenSource.IsCancellationRequested) {
						TokenSource.Dispose();
					}
				}

				if (task != null) {
					if (!(task.IsCompleted == false && task.IsCanceled == false) || task.IsFaulted) {
						task.Dispose();
					}
				}
			}
			catch (Exception) {
				Console.WriteLine("むり => TaskUtility.Dispose");
			}
			finally {
				task = null;
				TokenSource = null;
			}
		}
	}
}
