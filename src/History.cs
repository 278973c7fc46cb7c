using calvaVan.Collections;
using System;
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
		/// Splits data into rows at line breaks and cells at tabs, from the current cell rightwards and
		/// downwards, clipped at the grid's columns and rows; null when there is no data or current cell.
		/// </summary>
		private static List<HistoryData> Paste(this DataGridView dgv, string data) {
			if (data == null || dgv == null || dgv.CurrentCell == null) {
				return null;
			}

			var dic = new List<HistoryData>();
			int col = dgv.CurrentCell.ColumnIndex, row = dgv.CurrentCell.RowIndex;
			string[] lines = data.TrimEnd('\r', '\n').Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
			for (int i = 0; i < lines.Length && row + i < dgv.RowCount; i++) {
				string[] cells = lines[i].Split('\t');
				for (int j = 0; j < cells.Length && col + j < dgv.ColumnCount; j++) {
					dic.Add(new HistoryData(new[] { col + j, row + i }, cells[j]));
				}
			}
			return dic;
		}
		public static void EditCells(this DataGridView dgv, string data = null, EditMode action = EditMode.Paste) {
			List<HistoryData> dic = action == EditMode.Paste ? dgv.Paste(data ?? Clipboard.GetText())
				: action == EditMode.Undo ? _historyObject.Back() : _historyObject.Prev();
			dgv.CommitData(dic);
			if (action == EditMode.Paste && dic != null) {
				_historyObject.Add(dic);
			}
			_historyObject.currentAction = action;
		}

		/// <summary>
		/// Writes each entry's Data into its cell and keeps the cell's old value in the entry instead,
		/// so committing the same list again undoes it, and once more redoes it.
		/// </summary>
		private static void CommitData(this DataGridView dgv, List<HistoryData> dic) {
			if (dic == null) {
				return;
			}
			foreach (HistoryData h in dic) {
				DataGridViewCell cell = dgv[h.Address[0], h.Address[1]];
				string old = cell.Value?.ToString();
				cell.Value = h.Data;
				h.Data = old;
			}
		}
	}
}
