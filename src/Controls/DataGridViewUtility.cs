/*
 * Extension methods that configure and operate WinForms DataGridView grids. Initialize applies the
 * layout and calls SetStyle. SetStyle pulls colors from a Theme and stores the row-stripe colors
 * in static fields. GetCellColor reads those fields to paint even and odd rows, and both
 * RowSelected overloads use them to mark highlighted rows. Because the fields are static, the most
 * recent SetStyle call decides the stripe colors for every grid, so SetStyle must run before any
 * row coloring. Further helpers handle row navigation, swapping row values, scrolling and column
 * sizing.
 */
using calvaVan.Common;
using calvaVan.Global;
using calvaVan.Tasks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public static class DataGridViewUtility
    {
        /// <summary>
        /// Even rows use the default pair and odd rows the alternate pair; until SetStyle runs, all
        /// four hold default(Color).
        /// </summary>
        private static Color _defaultBackColor;
        private static Color _defaultForeColor;
        private static Color _alternateBackColor;
        private static Color _alternateForeColor;

        static DataGridViewUtility()
        {

        }

        public static void Initialize(this DataGridView dgv, DataGridViewStyle dgvstyle)
        {
            dgv.Initialize(dgvstyle.Columns, dgvstyle.Editable, dgvstyle.CheckBox, dgvstyle.Bolder, dgvstyle.DoubleBuffer,
                dgvstyle.Style, dgvstyle.Dock, dgvstyle.CellBorderStyle);
        }


        /// <summary>
        /// The style and double buffering are applied first. Any existing columns and rows are then
        /// cleared, so calling this again rebuilds the grid from the given column names.
        /// </summary>
        private static void Initialize(this DataGridView dgv, List<string> columns = null,
            bool editable = false,
            bool checkBox = false,
            bool bolder = false,
            bool isDoubleBuffer = false,
            Style style = Style.Bright,
            DockStyle dock = DockStyle.None,
            DataGridViewCellBorderStyle cellBorderStyle = DataGridViewCellBorderStyle.Single)
        {
            dgv.SetStyle(style, bolder);
            UControl.SetDoubleBuffer(dgv, isDoubleBuffer);
            dgv.Dock = dock;

            dgv.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            dgv.EditMode = editable ? DataGridViewEditMode.EditOnKeystrokeOrF2 : DataGridViewEditMode.EditProgrammatically;
            dgv.ShowCellToolTips = true;
            DataGridViewHeaderBorderStyle headerBorderStyle = cellBorderStyle == DataGridViewCellBorderStyle.None
                ? DataGridViewHeaderBorderStyle.None
                : DataGridViewHeaderBorderStyle.Single;
            // Both header height and row height scale with the font. For example, a 9pt font gives
            // 28.8, which is truncated to 28 pixels.
            int dgvwidth = (int)(dgv.Font.Size * 3.2);

            dgv.EnableHeadersVisualStyles = false;
            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgv.AutoGenerateColumns = editable;
            dgv.RowHeadersVisible = editable;
            dgv.AllowUserToResizeColumns = true;
            dgv.ColumnHeadersHeight = dgvwidth;
            dgv.ColumnHeadersBorderStyle = headerBorderStyle;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgv.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv.ColumnHeadersDefaultCellStyle.Font = new Font(dgv.Font.FontFamily, dgv.Font.Size, FontStyle.Bold);
            dgv.RowHeadersBorderStyle = headerBorderStyle;
            dgv.AllowUserToAddRows = editable;
            dgv.AllowUserToDeleteRows = editable;
            dgv.RowTemplate.Height = dgvwidth;
            dgv.AllowUserToResizeRows = false;
            dgv.CellBorderStyle = cellBorderStyle;

            if (dgv.Columns.Count > 0)
                dgv.Columns.Clear();

            if (dgv.RowCount > 0)
                dgv.Rows.Clear();

            // The check box column is added before the named columns, so it takes index 0 and the
            // named columns follow it.
            if (checkBox)
                dgv.Columns.Add(GetCeckBox());

            if (columns is null || columns.Count == 0)
                return;

            for (int i = 0; i < columns.Count; i++)
            {
                // Each column uses the same text for its Name and its header. Built-in sorting is
                // turned off per column; header sorting in editable grids is handled by the click
                // handler below.
                int index = dgv.Columns.Add(columns[i], columns[i]);
                dgv.Columns[index].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgv.Columns[index].ReadOnly = !editable;
            }

            if (editable)
            {
                dgv.ColumnHeaderMouseClick += (s, e) =>
                {
                    DataGridView datagridView = Common.Convert.ToObject<DataGridView>(s);
                    if (datagridView.Tag == null)
                        datagridView.Tag = false;

                    // Tag stores the next sort direction. On the first click it starts as false,
                    // so the first sort is Descending, the next Ascending, and so on. This means
                    // Tag must hold either null or a bool.
                    ListSortDirection sort = (bool)datagridView.Tag ? ListSortDirection.Ascending : ListSortDirection.Descending;
                    datagridView.Sort(new CustomComparer(sort));
                    datagridView.Tag = !((bool)datagridView.Tag);
                };
            }

            // Clearing the current cell stops the grid from opening with a selected first cell.
            dgv.ClearCurrentCell();
        }

        public static void SetStyle(this DataGridView dgv, Style style, bool bolder = false)
        {
            float size = dgv.Font.Size;
            FontFamily ff = dgv.Font.FontFamily;
            FontStyle fs = bolder ? FontStyle.Bold : FontStyle.Regular;
            Theme theme = Theme.Get(style);
            // Row colors are crossed with the theme: default (even) rows take the theme's "Sub"
            // colors, while alternate rows and column headers take its main colors.
            Color defaultBackColor = theme.BackColorSub;
            Color defaultForeColor = theme.ForeColorSub;
            Color alternateBackColor = theme.BackColor;
            Color alternateForeColor = theme.ForeColor;
            Color selectionBackColor = theme.SelectionBackColor;
            Color selectionForeColor = theme.SelectionForeColor;
            _defaultBackColor = defaultBackColor;
            _defaultForeColor = defaultForeColor;
            _alternateBackColor = alternateBackColor;
            _alternateForeColor = alternateForeColor;

            if (dgv.BorderStyle != BorderStyle.None)
            {
                dgv.Paint += (s, e) =>
                {
                    // The rectangle is inset by one pixel on the right and bottom so that the full
                    // border falls inside the client area.
                    using (Pen borderPen = new Pen(ColorTranslator.FromHtml("#646464")))
                    {
                        e.Graphics.DrawRectangle(borderPen, new Rectangle(0, 0, dgv.Width - 1, dgv.Height - 1));
                    }
                };
            }

            dgv.BackgroundColor = defaultBackColor;
            dgv.ForeColor = defaultForeColor;
            // Setting the grid lines to the background color makes them blend in with even rows.
            dgv.GridColor = defaultBackColor;
            dgv.ColumnHeadersDefaultCellStyle.BackColor = alternateBackColor;
            dgv.ColumnHeadersDefaultCellStyle.ForeColor = alternateForeColor;
            dgv.RowHeadersDefaultCellStyle.BackColor = defaultBackColor;
            dgv.RowHeadersDefaultCellStyle.ForeColor = defaultForeColor;
            dgv.AlternatingRowsDefaultCellStyle.BackColor = alternateBackColor;
            dgv.AlternatingRowsDefaultCellStyle.ForeColor = alternateForeColor;

            dgv.DefaultCellStyle = null;
            dgv.DefaultCellStyle = new DataGridViewCellStyle
            {
                BackColor = defaultBackColor,
                ForeColor = defaultForeColor,
                SelectionBackColor = selectionBackColor,
                SelectionForeColor = selectionForeColor,
                Font = new Font(ff, size, fs)
            };

            // With the default index of -1, no row matches, so this only reapplies the stripe
            // colors to existing rows.
            if (dgv.RowCount > 0)
                RowSelected(dgv);

            dgv.Refresh();
        }

        public static DataGridViewCheckBoxColumn GetCeckBox(string text = "削除")
        {
            // The small FillWeight compared with the default of 100 used by the other columns,
            // together with AllCells sizing and a 50-pixel minimum, keeps this column narrow. Its
            // Name is the given text.
            return new CustomDataGridViewCheckBoxColumn()
            {
                Name = text,
                FillWeight = 10,
                Width = 50,
                MinimumWidth = 50,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells
            };
        }

        public static void Sorting(this DataGridView dgv, DataGridViewColumn column, ListSortDirection direction = ListSortDirection.Ascending)
        {
            dgv.Sort(column, direction);
        }

        /// <summary>
        /// async void, so callers cannot await it and exceptions are not seen by the caller. The
        /// rows are changed on the UI thread, as Melvomex3DataGridView.RowSelected does.
        /// </summary>
        public static async void RowSelected(this DataGridView dgv, List<int> idx)
        {
            if (dgv.RowCount == 0)
                return;

            // Sorts the caller's list in place, so the caller sees the reordered list afterwards.
            idx.Sort();

            await dgv.TaskRun(() =>
            {
                foreach (DataGridViewRow row in dgv.Rows)
                {
                    Color backColor;
                    Color foreColor;
                    if (idx.Contains(row.Index))
                    {
                        backColor = dgv.DefaultCellStyle.SelectionBackColor;
                        foreColor = dgv.DefaultCellStyle.SelectionForeColor;
                    }
                    else
                    {
                        backColor = dgv.GetCellColor(row.Index);
                        foreColor = dgv.GetCellColor(row.Index, RequestColor.ForeColor);
                    }

                    row.DefaultCellStyle.BackColor = backColor;
                    // SelectionBackColor and SelectionForeColor are set to the same values as the
                    // normal colors. As a result, the grid's own selection shows no change, and
                    // only rows in idx appear highlighted.
                    row.DefaultCellStyle.SelectionBackColor = backColor;
                    row.DefaultCellStyle.SelectionForeColor = foreColor;
                    row.DefaultCellStyle.ForeColor = foreColor;
                }
            });
        }

        /// <summary>
        /// The single-index version runs synchronously on the calling thread. It highlights the row
        /// at idx and restores stripe colors on every other row; an idx that matches no row, such
        /// as -1, just restripes the grid.
        /// </summary>
        public static void RowSelected(this DataGridView dgv, int idx = -1)
        {
            if (dgv.RowCount == 0)
                return;

            foreach (DataGridViewRow row in dgv.Rows)
            {
                Color backColor;
                Color foreColor;
                if (row.Index == idx)
                {
                    backColor = dgv.DefaultCellStyle.SelectionBackColor;
                    foreColor = dgv.DefaultCellStyle.SelectionForeColor;
                }
                else
                {
                    backColor = dgv.GetCellColor(row.Index);
                    foreColor = dgv.GetCellColor(row.Index, RequestColor.ForeColor);
                }

                row.DefaultCellStyle.BackColor = backColor;
                row.DefaultCellStyle.SelectionBackColor = backColor;
                row.DefaultCellStyle.SelectionForeColor = foreColor;
                row.DefaultCellStyle.ForeColor = foreColor;
            }
        }

        public static Color GetCellColor(this DataGridView dgv, int index = 0, RequestColor requestColor = RequestColor.BackColor)
        {
            // Row parity chooses the pair: index 4 gets the default colors, and index 3 gets the
            // alternate ones.
            if (index % 2 == 0)
                return requestColor == RequestColor.ForeColor ? _defaultForeColor : _defaultBackColor;
            else
                return requestColor == RequestColor.ForeColor ? _alternateForeColor : _alternateBackColor;
        }

        public static void ClearCurrentCell(this DataGridView dgv)
        {
            dgv.ClearSelection();
            dgv.CurrentCell = null;
        }

        /// <summary>
        /// displayIndex
        /// hiddenを設定するとdisplayIndexが初期化されてしまうので表示非表示のみセットする
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="list"></param>
        public static void SetColumnsVisible(this DataGridView dgv, List<int> list)
        {
            // The list holds the indices of columns to hide, and every other column is shown. A
            // null or empty list leaves all current visibility unchanged, so it cannot be used to
            // show every column.
            if (list is null || list.Count == 0)
                return;

            foreach (DataGridViewColumn column in dgv.Columns)
            {
                column.Visible = !list.Contains(column.Index);
            }
        }

        public static void ScrollingAdjust(this DataGridView dgv, int index)
        {
            int firstDisplayed = dgv.FirstDisplayedScrollingRowIndex;
            // Worked example: a height of 300 with 28-pixel rows gives 10 lines. With row 5 first
            // and index 14, checkLine is 9, which is not below 8, so the first displayed row
            // becomes 14 - 8 = 6. An index at or above the first displayed row, where checkLine is
            // 0 or less, becomes the top row.
            int displayedLines = dgv.Height / dgv.RowTemplate.Height;
            int checkLine = index - firstDisplayed;
            if (checkLine > 0 && checkLine < displayedLines - 2)
                return;

            int result = index - (checkLine <= 0 ? 0 : displayedLines - 2);
            dgv.FirstDisplayedScrollingRowIndex = result;
        }

        /// <summary>
        /// Moves the highlight one row up or down and stays put at either end, then returns the
        /// resulting index. The highlight is drawn through RowSelected colors rather than by
        /// setting CurrentCell.
        /// </summary>
        public static int FocusMoveRow(this DataGridView dgv, int selectedRowIndex, bool before = false)
        {
            if (before)
            {
                if (selectedRowIndex - 1 >= 0)
                    selectedRowIndex--;
            }
            else
            {
                if (selectedRowIndex + 1 < dgv.RowCount)
                    selectedRowIndex++;
            }

            dgv.RowSelected(selectedRowIndex);
            dgv.ScrollingAdjust(selectedRowIndex);
            dgv.Focus();
            return selectedRowIndex;
        }

        /// <summary>
        /// Swaps the cell values of the selected row with the row above or below it, then
        /// highlights and scrolls to the new position. For example, row 2 with before set swaps
        /// rows 1 and 2 and returns 1. An out-of-range index, or a move past either end, returns
        /// the index unchanged without swapping.
        /// </summary>
        public static int ChangeOrderRows(this DataGridView dgv, int selectedRowIndex, bool before = false)
        {
            bool bln = false;
            // focus keeps the original row index so the neighbor's values can be written back into
            // it after selectedRowIndex has moved.
            int focus = selectedRowIndex;
            object[] changeCellsValue = null;

            object[] currentCellsValue = dgv.GetCellsValue(selectedRowIndex);
            if (currentCellsValue is null)
                return selectedRowIndex;


            if (before)
            {
                if (selectedRowIndex - 1 >= 0)
                {
                    bln = true;
                    selectedRowIndex--;
                }
            }
            else
            {
                if (selectedRowIndex + 1 < dgv.RowCount)
                {
                    bln = true;
                    selectedRowIndex++;
                }
            }

            if (bln)
            {
                changeCellsValue = dgv.GetCellsValue(selectedRowIndex);

                for (int i = 0; i < currentCellsValue.Length; i++)
                {
                    dgv[i, selectedRowIndex].Value = currentCellsValue[i];
                }

                for (int i = 0; i < changeCellsValue.Length; i++)
                {
                    dgv[i, focus].Value = changeCellsValue[i];
                }

                dgv.RowSelected(selectedRowIndex);
                dgv.ScrollingAdjust(selectedRowIndex);
            }

            return selectedRowIndex;
        }

        public static object[] GetCellsValue(this DataGridView dgv, int selectedRowIndex)
        {
            // Returns null for any index outside the existing rows, which ChangeOrderRows uses to
            // stop early.
            if (selectedRowIndex < 0 || selectedRowIndex >= dgv.RowCount)
                return null;

            return dgv.Rows[selectedRowIndex].Cells.Cast<DataGridViewCell>().Select(r => r.Value).ToArray();

        }

        public static int GetStringWidth(string text)
        {
            if (text == null) return 0;
            // The width is the byte count under the encoding named by Const.InternalEncoding, not
            // the number of characters; null counts as 0.
            return Encoding.GetEncoding(Const.InternalEncoding).GetByteCount(text);
        }

        public static void AutoResizeColumnsEx(this DataGridView dgv)
        {
            dgv.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToList().ForEach(c =>
            {
                dgv.AutoResizeColumn(c.Index);
            });
        }

        public static void AutoResizeSpecifyColumn(this DataGridView dgv, int index = 0)
        {
            // An out-of-range index falls back to column 0. A hidden column is left unsized.
            index = index >= 0 && index < dgv.ColumnCount ? index : 0;
            DataGridViewColumn c = dgv.Columns[index];
            if (c.Visible)
                dgv.AutoResizeColumn(c.Index, DataGridViewAutoSizeColumnMode.AllCells);
        }

        public static void AutoReSizeColumns(this DataGridView dgv)
        {
            if (dgv.Columns.Count == 0)
                return;

            var cols = dgv.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToList();

            // Only the first visible column is resized.
            AutoResizeSpecifyColumn(dgv, cols[0].Index);

        }

        /// <summary>
        /// Chooses whether GetCellColor returns a row's background color or its text color.
        /// </summary>
        public enum RequestColor
        {
            BackColor,
            ForeColor
        }
    }
}
