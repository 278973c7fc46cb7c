using calvaVan.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace calvaVan {
	/// <summary>
	/// Holds one shared HistoryData for the whole process, created once by the static constructor
	/// before any member is used.
	/// </summary>
	public static class History {
		static History() {
			_historyObject = new HistoryData();
		}
		private static HistoryData _historyObject { get; set; }
		/// <summary>
		/// Returns null both for null input and otherwise, so callers get no entries from it yet.
		/// </summary>
		private static List<HistoryData> Paste(this DataGridView dgv, string data) {
			if (data == null || dgv == null) {
				return null;
			}

			return null;
		}
		public static void EditCells(this DataGridView dgv, string data = null, EditMode action = EditMode.Paste) {
		}

		private static void CommitData(this DataGridView dgv, List<HistoryData> dic) {
			if (dic == null) {
				return;
			}
		}
	}
}
