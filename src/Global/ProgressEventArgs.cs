/*
 * Progress event data: a value and count, a completion flag, a message, a time, an attached object
 * and an exception.
 */
using System;
using calvaVan.Apps;

namespace calvaVan.Global {
	public class ProgressEventArgs : EventArgs {
		public ProgressEventArgs() { }
		public long Value {
			get;
			set;
		}

		public bool Completed {
			get;
			set;
		}

		public Time Time {
			get;
			set;
		} = new Time();

		/// <summary>
		/// Starts empty, so ToString never shows null text. Completed true, Value 5 and Message
		/// "done" print as "True) 5, done".
		/// </summary>
		public string Message {
			get;
			set;
		} = string.Empty;

		public object? Object {
			get;
			set;
		}

		public long Count {
			get;
			set;
		}

		public Exception? Exception {
			get;
			set;
		}

		/// <summary>
		/// イベント ログをコンソールに出力したい時用の実装.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
			=> $"{Completed}) {Value}, {Message}";
	}
}
