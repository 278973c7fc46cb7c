using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace calvaVan.Tasks {
	public static class UTaskEx {
		/// <summary>
		/// Shared by every thread, so the pool threads of ParallelTask see the token that
		/// ParallelCancel cancels.
		/// </summary>
		private static CancellationTokenSource? _cts;
		private static CancellationToken _ctn;

		/// <summary>
		/// void 同期で.
		/// </summary>
		/// <param name="ctrl"></param>
		/// <param name="action"></param>
		/// <returns></returns>
		public static async Task TaskRun(this Control? ctrl, Action? action) {
			// A null or disposed control skips the action silently.
			if (IsDisposed(ctrl)) { return; }
			using Task task = Task.Run(action: () => ctrl?.Invoking(action));
			await task;
		}

		public static void Invoking(this Control ctrl, Action? action) {
			if (IsDisposed(ctrl)) { return; }
			try {
				ctrl?.Invoke(action);
			}
			catch (Exception) {
				Console.WriteLine("ctrlは破棄されました、たぶん.");
			}
		}

		private static bool IsDisposed(Control? ctrl)
			=> ctrl == null || (ctrl != null && ctrl.IsDisposed);

		/// <summary>
		/// 処理を中断させない
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <param name="action"></param>
		/// <param name="cancel"></param>
		public static async void ParallelTask<T>(this IEnumerable<T> source, Action<T> action, Action? cancel = null) {
			_cts = new CancellationTokenSource();
			_ctn = _cts.Token;

			using Task task = Task.Run(action: () => {
				ParallelOptions opt = new ParallelOptions {
					CancellationToken = _ctn
				};
				try {
					Parallel.ForEach(source, opt, f => {
						_ctn.ThrowIfCancellationRequested();
						action.Invoke(f);
					});
				}
				catch (Exception e) {
					Console.WriteLine(e);
					Console.WriteLine("ParallelTask => 中止しました");
				}
				finally {
					cancel?.Invoke();
				}

			});
			await task;

			_cts?.Dispose();
			_cts = null;
		}

		/// <summary>
		/// After this call the running loop sees a canceled token, and the source is released and
		/// cleared.
		/// </summary>
		public static void ParallelCancel() {
			_cts?.Cancel();
			_cts?.Dispose();
			_cts = null;
		}
	}
}
