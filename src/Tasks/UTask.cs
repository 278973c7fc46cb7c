/*
 * Disposes tasks and cancellation sources through ref parameters and clears the caller's
 * variables, and runs an action on a control's thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace calvaVan.Tasks {
    public class UTask {
		public static void Dispose<T>(ref Task<T> task) {
			// A null or unfinished task is left as it is, variable included; exceptions from
			// Dispose are swallowed.
			if (task == null || !task.IsCompleted) return;

			try {
				task?.Dispose();
				task = null;
			}
			catch (Exception) { }
		}

		public static void Dispose(ref Task task) {
			if (task == null || !task.IsCompleted) return;

			try {
				task?.Dispose();
				task = null;
			}
			catch (Exception) { }
		}

		public static void Dispose<T>(ref Task<T> task, ref CancellationTokenSource cts, bool cancel = false) {
			try {
				if (cts != null) {
					if (cancel) {
						// キャンセル必要
						cts.Cancel();
						// 時間稼ぎ
						Thread.Sleep(1);
					}

					// The source is disposed only once cancellation has been requested, here or
					// earlier.
					if (cts.IsCancellationRequested) {
						// Task中止
						cts.Dispose();
					}
				}

				// taskがcancelされていない ? => taskが完了していない : Taskがうまっていない => Dispose() 
				if (task != null) {
					// The test holds for any completed task, canceled and faulted included, so a
					// running task is not disposed; the finally block still clears both variables.
					if (!(!task.IsCompleted && !task.IsCanceled) || task.IsFaulted) {
						// Taskの例外状態を含む...
						task.Dispose();
					}
				}
			}
			catch (Exception) {
				Console.WriteLine("むり => TaskUtility.Dispose");
			}
			finally {
				task = null;
				cts = null;
			}
		}

		public static void Dispose(ref Task task, ref CancellationTokenSource cts, bool cancel = false) {
			if (task == null && cts == null) return;
			try {
				if (cts != null) {
					if (cancel) {
						// キャンセル必要
						cts.Cancel();
						// 時間稼ぎ
						Thread.Sleep(1);
					}

					if (cts.IsCancellationRequested) {
						// Task中止
						cts.Dispose();
					}
				}

				// taskがcancelされていない ? => taskが完了していない : Taskがうまっていない => Dispose() 
				if (task != null) {
					if (!(!task.IsCompleted && !task.IsCanceled) || task.IsFaulted) {
						task.Dispose();
					}
				}
			}
			catch (Exception) { }
			finally {
				task = null;
				cts = null;
			}
		}

		/// <summary>
		/// A pool thread calls Invoke, which runs the action on the control's thread and waits
		/// until it finishes; a null control does nothing.
		/// </summary>
		public static async Task Run(Control? ctrl, Action action) {
			using Task task = Task.Run(() => ctrl?.Invoke(action));
			await task;
		}
	}
}
