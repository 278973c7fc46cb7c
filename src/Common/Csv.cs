/*
 * Reads comma- or tab-separated files into CSVDB rows and moves DataGridView contents to and from
 * such files. Read takes filtered lines from Log.ReadLines and splits each with the shared regex.
 * It then strips every double quote and drops rows with fewer than two fields. Count and View both
 * build on Read. Save writes a grid out through Log.Write. View rebuilds a grid from a file and
 * takes the first kept row as its column headers.
 */
using calvaVan.Controls;
using calvaVan.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace calvaVan.Common
{
    public static class CSV
    {
        /// <summary>
        /// Built once in the static constructor and shared by every call to Read.
        /// </summary>
        internal static readonly Regex _regex;

        /// <summary>
        /// Fields are split on either commas or tabs. A field in quotes keeps its commas and tabs,
        /// and ends at a quote followed by a comma, a tab or the line end.
        /// </summary>
        static CSV()
            => _regex = new Regex("(?<=^|,|\\t)(?:\"(?:[^\"]|\"(?!,|\\t|$))*\"(?=,|\\t|$)|[^,\\t]*)");

        /// <summary>
        /// 指定numberスキップしてcsvの行数を返す
        /// </summary>
        /// <param name="csv"></param>
        /// <param name="skip"></param>
        /// <returns></returns>
        public static int Count(string csv, int skip = 0)
        {
            // Counts rows after Read's filtering and skip, so blank lines, comment lines and
            // one-field lines are not counted.
            return Read(csv, skip).Count;
        }

        /// <summary>
        /// 指定したcsvファイルを読んで、List(CSVDB)を返す
        /// </summary>
        /// <param name="csv"></param>
        /// <param name="skip"></param>
        /// <returns></returns>
        public static List<CSVDB> Read(string csv, int skip = 0)
        {
            // Lines starting with //, # or ; are already removed by Log.ReadLines. For example,
            // a,"b,c" splits into a and "b,c", and removing quotes gives a and b,c. The skip
            // applies after filtering, so it counts kept rows, not file lines. A missing file
            // gives an empty list.
            return Log.ReadLines(csv, CharCode.ShiftJIS)
                .Where(s => s.Length > 0)
                .Select(s => _regex.Matches(s).Cast<Match>().Select(m => m.Value.Replace("\"", "")).ToArray())
                .Where(l => l.Length >= 2)
                .Select(l => new CSVDB { Column1 = l[0], Column2 = l[1], Columns = l.ToList() })
                .Skip(skip)
                .ToList();
        }

        /// <summary>
        /// CSVファイルを保存する
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="csv"></param>
        public static void Save(this DataGridView dgv, string csv)
        {
            // A grid with no columns or no rows shows an error box and writes nothing.
            if (dgv.ColumnCount == 0 || dgv.RowCount == 0)
            {
                Melvomex3MessageBox.Show("データがありません", "エラー", MessageBoxButtons.OK, MessageBoxDefaultButton.Button2);
                return;
            }
            List<object> csvBuilder = new List<object>();
            // Every header and cell is wrapped in double quotes, so a comma inside a value stays
            // in one field when Read splits the line again.
            var csvHeader = dgv.Columns.Cast<DataGridViewColumn>().Select(c => $"\"{c.HeaderText}\"");
            var header = string.Join(",", csvHeader);
            csvBuilder.Add(header + Const.CRLF);

            // The grid's placeholder row for new entries is left out.
            var rows = dgv.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r =>
            {
                // A null cell is written as "", so the later values in that row keep their columns.
                var cells = r.Cells.Cast<DataGridViewCell>().Select(c => $"\"{c.Value}\"");
                return string.Join(",", cells);
            });
            // Rows are joined with CRLF, so no line break follows the last row.
            var records = string.Join(Const.CRLF, rows);
            csvBuilder.Add(records);

            var tsv = StringUtility.Combine(csvBuilder, "");
            // The two-string Write overload is chosen, with its Shift-JIS default, and it replaces
            // any existing file.
            Log.Write(csv, tsv);
        }

        /// <summary>
        /// CSVファイルをDataGridViewに表示する
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="csv"></param>
        public static int View(this DataGridView dgv, string csv)
        {
            if (dgv == null)
            {
                throw new ArgumentNullException();
            }
            int count = 0;

            // No skip here, so the first kept row becomes the header.
            var lines = Read(csv, 0);
            if (lines.Count == 0) return count;

            CSVDB head = lines.First();
            // Existing columns and rows are cleared only once the file has yielded at least one
            // row, so an empty or missing file leaves the grid as it was.
            dgv.Columns.Clear();
            dgv.Rows.Clear();
            dgv.RowHeadersWidth = 46;
            foreach (var l in head.Columns)           // ヘッダー作成
            {
                // Each header value serves as both the column name and its header text.
                var index = dgv.Columns.Add(l, l);
                // With Programmatic sort mode, clicking a header does not sort the column by
                // itself.
                dgv.Columns[index].SortMode = DataGridViewColumnSortMode.Programmatic;
            }
            if (lines.Count > 1)
            {
                foreach (var l in lines.Skip(1))                // 以降行作成
                {
                    // Each row's fields fill cells from the first column on.
                    dgv.Rows.Add(l.Columns.ToArray());
                    DataGridViewUtility.ClearCurrentCell(dgv);
                    count++;
                }
            }
            // Counts data rows only, so a file holding just a header row returns 0.
            return count;
        }
    }

    /// <summary>
    /// One parsed line: Column1 and Column2 hold the first two fields and Columns holds every
    /// field, those two included.
    /// </summary>
    public class CSVDB
    {
        public string Column1 { get; set; }
        public string Column2 { get; set; }
        public List<string> Columns { get; set; }

        public CSVDB() { }

        /// <summary>
        /// Builds a two-field row whose Columns list holds the same two values.
        /// </summary>
        public CSVDB(string c1, string c2)
        {
            Column1 = c1;
            Column2 = c2;
            Columns = new List<string> { Column1, Column2 };
        }

        public override string ToString()
        {
            // Shows the first two fields and how many fields the row has.
            return $"{Column1}, {Column2}, {Columns.Count}";
        }
    }
}
