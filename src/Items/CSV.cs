using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using calvaVan.Common;
using calvaVan.Common.Data;
using calvaVan.Controls;
using calvaVan.Global;

namespace calvaVan.Items
{
    /// <summary>
    /// Reads comma- or tab-separated Shift-JIS text into CsvItem lists and writes a DataGridView
    /// back out as comma-separated text.
    /// </summary>
    public static class CSV
    {
        private static readonly Regex _regexSeparator;
        static CSV()
        {
            // The same field pattern as Common.CSV.Read.
            _regexSeparator = Common.CSV._regex;
        }
        /// <summary>
        /// Fields are split on commas or tabs outside quotes, then their quotes are stripped, so a
        /// quoted field keeps its commas and tabs. Lines with fewer than two fields are dropped
        /// before skip is applied, so skip counts kept lines only.
        /// </summary>
        public static List<CsvItem> Read(string path, int skip = 0)
        {
            return Log
                .ReadLines(path, CharCode.ShiftJIS)
                .Select(s => _regexSeparator.Matches(s).Cast<Match>().Select(m => m.Value.Replace("\"", "").Replace("'", "")).ToArray())
                .Where(l => l.Length >= 2)
                .Select(l => { return new CsvItem() { Cell1 = l[0], Cell2 = l[1], Cells = l.ToList() }; })
                .Skip(skip)
                .ToList();
        }
        public static void Save(this DataGridView dgv, string path, bool isQuarto = true)
        {
            if (dgv.ColumnCount == 0 || dgv.RowCount == 0)
            {
                Melvomex3MessageBox.Show("データがありません", "エラー", MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                return;
            }
            var csv = new List<object>();
            var header = from DataGridViewColumn c in dgv.Columns select "\"" + c.HeaderText + "\"";
            var str = string.Join(",", header);
            // The header line always gets quotes, whatever isQuarto says.
            csv.Add(str += Const.CRLF);
            // A cell with a null or empty Value is written empty, so later fields keep their
            // columns. The new row (AllowUserToAddRows) is not written.
            var rows = from DataGridViewRow r in dgv.Rows
                       where !r.IsNewRow
                       let cols = from DataGridViewCell c in (r.Cells.Cast<DataGridViewCell>())
                                  select isQuarto == true
                                         ? string.Format("\"{0}\"", c.Value)
                                         : string.Format("{0}", c.Value)
                       select string.Join(",", cols);
            var rowstr = rows.Combine(Const.CRLF);
            csv.Add(rowstr);
            Log.Write(path, csv.Combine(""), CharCode.UTF8);
        }
        public static int View(this DataGridView dgv, string path, bool nocolumns = false)
        {
            if (dgv == null)
            {
                throw new ArgumentNullException();
            }

            int count = 0;
            var csvs = CSV.Read(path);
            if(csvs.Count == 0)
            {
                return count;
            }
            // With nocolumns, the first line becomes data and names run Columns0, Columns1, and so
            // on. Its length still sets the column count, so a longer later row can fail on
            // Rows.Add.
            var colNames = nocolumns == true
                         ? csvs[0].Cells.Select((f, i) => string.Format("Columns{0}", i)).ToList()
                         : csvs[0].Cells;
            dgv.Columns.Clear();
            dgv.Rows.Clear();
            dgv.RowHeadersWidth = 46;
            foreach (var item in colNames)
            {
                var index = dgv.Columns.Add(item, item);
                dgv.Columns[index].SortMode = DataGridViewColumnSortMode.Programmatic;
            }
            // Without nocolumns the first line is the header, so a header plus 3 lines gives 3
            // rows; with it every line is a row.
            if (csvs.Count > (nocolumns ? 0 : 1))
            {
                foreach (var csv in csvs.Skip(nocolumns ? 0 : 1))
                {
                    dgv.Rows.Add(csv.Cells.ToArray());
                    count++;
                }
            }
            // Clearing the current cell leaves no cell selected after loading.
            dgv.CurrentCell = null;
            return count;
        }
    }
}
