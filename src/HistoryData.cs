using calvaVan.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace calvaVan {
	public class HistoryData {
		public HistoryData() {
			actionHistory = new List<List<HistoryData>>();
		}

		public HistoryData(int[] address, string data) {
			// currentIndex is static, so Ids increase across every instance; the first entry built
			// gets Id 0.
			currentIndex++;
			this.Id = currentIndex;
			this.Address = address;
			this.Data = data;
			this.actionHistory = new List<List<HistoryData>>();
		}

		public static int currentIndex = -1;
		public int Id { get; set; }
		public int[] Address { get; set; }
		public string Data { get; set; }

		public List<List<HistoryData>> actionHistory;

		/// <summary>
		/// In the shared holder (parameterless constructor) Id is the position in actionHistory: the count
		/// of actions now applied. Adding drops the actions that could have been redone.
		/// </summary>
		public int Add(List<HistoryData> dic) {
			RemoveRange(actionHistory, Id);
			actionHistory.Add(dic);
			return Id = actionHistory.Count;
		}

		public EditMode currentAction;

		public List<HistoryData> Back() {//undo
			return Id > 0 ? GetValue(--Id) : null;
		}

		public List<HistoryData> Prev() {//redo
			return Id < actionHistory.Count ? GetValue(Id++) : null;
		}

		public List<HistoryData> GetValue(int idx = 0) {
			return idx > -1 && idx < actionHistory.Count ? actionHistory[idx] : null;
		}

		/// <summary>
		/// Removes every entry at index start and above, walking from the end so earlier indexes
		/// stay valid; a start of 0 empties the list.
		/// </summary>
		public void RemoveRange(List<List<HistoryData>> source, int start) {
			for (int i = source.Count - 1; i >= 0; i--) {
				if (i < start) {
					return;
				}
				source.RemoveAt(i);
			}
		}
		public override string ToString() {
			// Address must be non-null, or string.Join throws; for Address {2,3} and Data "x" with
			// Id 5 this gives "5) 2,3, x".
			return string.Format("{0}) {1}, {2}", Id, string.Join(",", Address), Data);
		}
	}
}
