/*
 * A DataGridView subclass that takes its colours from a theme Style, builds its columns from a
 * DGVProperties bundle, and keeps its own row selection in _selectedRowIndex, _selectionStartIndex
 * and _selectedIndexes. Mouse and key handlers update those fields and then call RowSelected,
 * which recolours every row through RowSelected_Core. Shift and Ctrl state is recorded in
 * OnKeyDown and OnPreviewKeyDown, cleared in OnKeyUp, and read by OnMouseDown. Row colours come
 * from a DgvCellColorItem that SetViewProperties rebuilds from the theme. Further helpers move or
 * swap rows, keep the selected row in view, resize columns and write the grid to a delimited text
 * file.
 */
using calvaVan.Collections;
using calvaVan.Common;
using calvaVan.Common.Data;
using calvaVan.Tasks;

using calvaVan.Global;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public class Melvomex3DataGridView : DataGridView
    {
        /// <summary>
        /// Theme key passed to Theme.Get by the Style setter and by SetViewProperties to pick every
        /// colour.
        /// </summary>
        private Style _style;
        /// <summary>
        /// Even and alternate row colours that GetCellColor returns to restore rows that are not
        /// selected; SetViewProperties replaces it on each call.
        /// </summary>
        private DgvCellColorItem _dgvCellColorItem = new DgvCellColorItem();
        /// <summary>
        /// Moving end of a Shift+Up/Down range: each key press shifts it by one row, and the range
        /// runs from it to _selectedRowIndex.
        /// </summary>
        private int _selectionStartIndex = 0;
        /// <summary>
        /// Row last pressed or selected through RowSelected(int); -1 means none. It is also the
        /// fixed end for Shift and drag ranges.
        /// </summary>
        private int _selectedRowIndex = -1;
        /// <summary>
        /// Row indexes currently painted as selected; IsMultiSelected is true when it holds more
        /// than one.
        /// </summary>
        private List<int> _selectedIndexes = new List<int>();
        private DGVProperties _dgvProp = new DGVProperties();
        /// <summary>
        /// Mouse-down location; OnMouseMove measures against it to tell when a drag has moved more
        /// than half a row.
        /// </summary>
        private Point _point;
        /// <summary>
        /// Set on a multi-select mouse down and cleared on mouse up; OnMouseMove does nothing while
        /// it is false.
        /// </summary>
        private bool _isDrag = false;
        /// <summary>
        /// Modifier state captured in the key handlers and cleared in OnKeyUp; OnMouseDown reads
        /// both to choose range or toggle selection.
        /// </summary>
        private bool _isShiftKey = false;
        private bool _isCtrlKey = false;

        
         /// <summary>
         /// Windows message in which the control is asked for the brush that paints its scroll bar
         /// background; WndProc answers it.
         /// </summary>
         private const int WM_CTLCOLORSCROLLBAR = 0x0137;
         /// <summary>
         /// GDI brush made in the Style setter from the theme's BackColorSub and handed back for
         /// WM_CTLCOLORSCROLLBAR.
         /// </summary>
         private IntPtr _brushBarTrack;

        public int SelectedRowIndex => _selectedRowIndex;

        /// <summary>
        /// Set by Initialize from the same flag that switches edit mode, row headers, adding and
        /// deleting rows and column generation.
        /// </summary>
        public bool Editable { get; set; }

        /// <summary>
        /// When false, OnMouseDown and OnMouseMove skip the custom selection handling, including
        /// header-click sorting.
        /// </summary>
        public bool MultiSelectable { get; set; } = true;

        /// <summary>
        /// Chooses which colour GetCellColor returns.
        /// </summary>
        public enum RequestColor
        {
            BackColor,
            ForeColor
        }

        /// <summary>
        /// Raised after RowSelected_Core has recoloured the rows, whether one row or several are
        /// selected.
        /// </summary>
        public event RowMultiSelectedEventHandler RowMultiSelected;

        public bool IsMultiSelected => _selectedIndexes.Count > 1;

        public List<int> SelectedIndexes => _selectedIndexes;

        /// <summary>
        /// Setting a style re-applies the theme colours through SetViewProperties with the current
        /// Bolder flag and creates a new scroll bar brush.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Style Style
        {
            get => _style;
            set
            {
                _style = value;
                SetViewProperties(_dgvProp.Bolder);

                // バーのカラーを作成
                var theme = Theme.Get(Style);
                // ToWin32 converts the colour to the COLORREF value that CreateSolidBrush expects.
                _brushBarTrack = WindowsApi.CreateSolidBrush(ColorTranslator.ToWin32(theme.BackColorSub));
            }
        }

        public DataGridViewCustomType StyleType { get; set; }

        public ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// Assigning a bundle rebuilds the grid through Initialize; a null value is stored, but
        /// Initialize then returns without changes.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)] 
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DGVProperties ViewDesign
        {
            get => _dgvProp;
            set
            {
                _dgvProp = value;
                Initialize(_dgvProp);
            }
        }

        /// <summary>
        /// True when _selectedRowIndex points at an existing row; the non-short-circuit &amp;
        /// evaluates all three tests. With RowCount 5, index 4 passes and 5 fails.
        /// </summary>
        public bool IsEnableRnage => RowCount > 0 & _selectedRowIndex >= 0 & _selectedRowIndex < RowCount;

        public Melvomex3DataGridView()
        {
            // Double buffering starts off; Initialize turns it on when its doubleBuffer argument
            // is true.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
        }

        public Melvomex3DataGridView(DGVProperties dataGridViewStyle) : this()
        {
            Initialize(dataGridViewStyle);
        }

        protected override void WndProc(ref Message m)
        {
            // Putting the brush in m.Result makes Windows paint the scroll bar track in the theme
            // colour; this message does not reach the base handler.
            if (m.Msg == WM_CTLCOLORSCROLLBAR)
            {
                // 任意のブラシを返してスクロールバーの背景を任意の色に
                // はみ出し部分もキレイにこのコントロール内だけにしてくれるので安心してOK
                m.Result = _brushBarTrack;
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
        }

        protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e)
        {
            base.OnRowsAdded(e);
        }

        protected void Initialize(DGVProperties dgvprop)
        {
            // A null bundle leaves the grid unchanged.
            if (dgvprop == null) return;

            Initialize(dgvprop.Editable,
                       dgvprop.Columns,
                       dgvprop.CheckBox,
                       dgvprop.Bolder,
                       dgvprop.DoubleBuffer,
                       dgvprop.Style,
                       dgvprop.Dock,
                       dgvprop.CellBorderStyle,
                       dgvprop.Type);
        }

        /// <summary>
        /// Applies all of a grid's settings in one pass: theme and edit flags, header and row
        /// sizing, then it removes existing columns and rows and adds the checkbox column and the
        /// named text columns.
        /// </summary>
        protected void Initialize(bool editable, List<string> columns, bool checkBox, bool bolder, bool doubleBuffer,
                               Style style, DockStyle dock, DataGridViewCellBorderStyle cellBorderStyle, DataGridViewCustomType dataGridViewStyleType)
        {
            // This only turns buffering on; false leaves the current setting in place.
            if (doubleBuffer)
            {
                // ちらつき防止
                SetStyle(ControlStyles.OptimizedDoubleBuffer, doubleBuffer);
            }

            {
                // Assigning Style runs its setter, which already calls SetViewProperties with
                // _dgvProp.Bolder; the call below then re-applies the styles with this method's
                // bolder argument.
                Style = style;
                StyleType = dataGridViewStyleType;
                Editable = editable;

                SetViewProperties(bolder);
                
                Dock = dock;
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;           // clip board copy
                // Editable grids enter edit mode as soon as a cell becomes current; read-only ones
                // edit only from code.
                EditMode = editable ? DataGridViewEditMode.EditOnEnter : DataGridViewEditMode.EditProgrammatically;
                ShowCellToolTips = true;

                // cell line or row line
                DataGridViewHeaderBorderStyle dataGridViewHeaderBorderStyle = cellBorderStyle == DataGridViewCellBorderStyle.None
                                                                            ? DataGridViewHeaderBorderStyle.None
                                                                            : DataGridViewHeaderBorderStyle.Single;
                // header hight
                int height = (int)(Font.Size * 3.2);
                {
                    EnableHeadersVisualStyles = false;
                    AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;                              // The columns fill up auto
                    AutoGenerateColumns = editable;                                                          // Generate automatically columns
                    RowHeadersVisible = editable;                                                            // Display the Rows headers
                    AllowUserToResizeColumns = true;
                    // Header and row height are 3.2 times the font size, truncated: a 9pt font
                    // gives 28.8, so 28 pixels.
                    ColumnHeadersHeight = height;
                    ColumnHeadersBorderStyle = dataGridViewHeaderBorderStyle;      // Single or None
                    ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                    RowHeadersBorderStyle = dataGridViewHeaderBorderStyle;
                    AllowUserToAddRows = editable;
                    AllowUserToDeleteRows = editable;
                    // New rows take the header height; ScrollingAdjust divides the control height
                    // by this value to count the visible rows.
                    RowTemplate.Height = height;
                    AllowUserToResizeRows = false;
                }
                CellBorderStyle = cellBorderStyle;
                // Existing columns and rows are removed, so calling Initialize again on a filled
                // grid starts from empty.
                if (Columns.Count > 0)
                {
                    Columns.Clear();
                }
                if (RowCount > 0)
                {
                    Rows.Clear();
                }
                if (checkBox)
                {
                    // The checkbox column goes first, so when it is present the named columns
                    // start at index 1.
                    Columns.Add(GetCheckBox());
                }

                // 列の追加
                if (columns == null || columns.Count == 0)
                {
                    // With no column names the method ends here, keeping the checkbox column if
                    // one was added and skipping ClearCurrentCell.
                    return;
                }
                for (int i = 0; i < columns.Count; i++)
                {
                    // Each name becomes both the column name and its header text. Built-in header
                    // sorting is turned off for the column, and OnMouseDown handles header clicks
                    // instead.
                    int index = Columns.Add(columns[i], columns[i]);
                    Columns[index].SortMode = DataGridViewColumnSortMode.NotSortable;
                    // Columns are read-only unless the grid is editable.
                    Columns[index].ReadOnly = !editable;
                }

                // default
                ClearCurrentCell();
            }
        }

        /// <summary>
        /// Builds every cell style from the theme of the current Style. Column headers use the main
        /// colours and a bold font. Plain rows use the Sub colours, alternating rows the main
        /// colours, and selected cells the selection colours. bolder switches the body font to
        /// bold.
        /// </summary>
        public void SetViewProperties(bool bolder = false)
        {
            float fontSize = Font.Size;
            FontFamily fontFamily = Font.FontFamily;
            FontStyle fontStyle = bolder ? FontStyle.Bold : FontStyle.Regular;

            var theme = Theme.Get(Style);
            var baseBackColor   = theme.BackColorSub;
            var baseForeColor   = theme.ForeColorSub;
            var backColor       = theme.BackColor;
            var foreColor       = theme.ForeColor;
            var selectedBackColor = theme.SelectionBackColor;
            var selectedForeColor = theme.SelectionForeColor;
            // セルの色情報を更新
            _dgvCellColorItem = new DgvCellColorItem(baseBackColor, backColor, baseForeColor, foreColor);

            // 枠線
            if (BorderStyle != BorderStyle.None)
            {
                // Draws a one-pixel frame in the sub fore colour around the control on paint;
                // Width - 1 and Height - 1 keep the right and bottom edges inside the control.
                Paint += (s, e) =>
                {
                    using (var pen = new Pen(baseForeColor))
                    {
                        e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, Width - 1, Height - 1));
                    }
                };
            }

            {
                // 背景色
                BackgroundColor     = baseBackColor;
                ForeColor           = baseForeColor;

                // グリッド線の色
                GridColor           = baseBackColor;

                // 列の属性
                ColumnHeadersDefaultCellStyle = null;
                // Each style is set to null before the new one is assigned. The header font is
                // bold whatever bolder is.
                ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle()
                {
                    Font = new Font(Font.FontFamily, Font.Size, FontStyle.Bold),
                    BackColor = backColor,
                    ForeColor = foreColor,
                    Alignment = DataGridViewContentAlignment.MiddleCenter,
                    WrapMode = DataGridViewTriState.False
                };

                // 行の属性
                RowHeadersDefaultCellStyle = null;
                RowHeadersDefaultCellStyle = new DataGridViewCellStyle()
                {
                    BackColor = baseBackColor,
                    ForeColor = baseForeColor,
                    Alignment = DataGridViewContentAlignment.MiddleLeft,
                    WrapMode = DataGridViewTriState.False
                };

                // デフォルトセルの属性
                DefaultCellStyle = null;
                DefaultCellStyle = new DataGridViewCellStyle()
                {
                    Font = new Font(fontFamily, fontSize, fontStyle),
                    BackColor = baseBackColor,
                    ForeColor = baseForeColor,
                    SelectionBackColor = selectedBackColor,
                    SelectionForeColor = selectedForeColor,
                    Alignment = DataGridViewContentAlignment.MiddleLeft,
                    WrapMode = DataGridViewTriState.False
                };

                // 交互
                AlternatingRowsDefaultCellStyle = null;
                AlternatingRowsDefaultCellStyle = new DataGridViewCellStyle()
                {
                    BackColor = backColor,
                    ForeColor = foreColor,
                    Alignment = DataGridViewContentAlignment.MiddleLeft,
                    WrapMode = DataGridViewTriState.False
                };
                // Repaints at once so the new colours show without waiting for another
                // invalidation.
                Refresh();
            }
        }

        /// <summary>
        /// Returns a new custom checkbox column on each call. It sizes to its cells with a 50-pixel
        /// minimum, and a fill weight of 10 against the default 100 gives the text columns most of
        /// the width.
        /// </summary>
        public DataGridViewCheckBoxColumn GetCheckBox()
        {
            return new CustomDataGridViewCheckBoxColumn()
            {
                FillWeight = 10,
                Width = 50,
                MinimumWidth = 50,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells
            };
        }

        /// <summary>
        /// Sorts on one column with the grid's built-in sort.
        /// </summary>
        public void Sorting(DataGridViewColumn column, ListSortDirection direction = ListSortDirection.Ascending)
        {
            Sort(column, direction);
        }

        public void Sorting(ListSortDirection direction = ListSortDirection.Ascending)
        {
            // Sorts all rows with CustomComparer in the given direction; OnMouseDown calls this on
            // a header click.
            Sort(new CustomComparer(direction));
        }

        /// <summary>
        /// Empties the selection list and, for an index of 0 or more, puts that single row back in
        /// it.
        /// </summary>
        public void SelectedIndexesClear(int index = -1)
        {
            _selectedIndexes.Clear();
            if (index >= 0)
            {
                _selectedIndexes.Add(index);
            }
        }

        /// <summary>
        /// Paints each row whose index appears in idx as selected, leaving _selectedRowIndex and
        /// _selectionStartIndex unchanged. Contains runs once per row.
        /// </summary>
        public void RowSelected(IEnumerable<int> idx)
        {
            if (RowCount == 0) return;
            idx.ToList().Sort();
            RowSelected_Core(r => idx.Contains(r.Index));
        }

        /// <summary>
        /// Makes one row the sole selection: sets both selection indexes, resets the list to that
        /// row and repaints. With -1 the list is emptied and no row is highlighted.
        /// </summary>
        public void RowSelected(int index = -1)
        {
            if (RowCount == 0) return;

            _selectedRowIndex = index;
            _selectionStartIndex = index;
            SelectedIndexesClear(_selectedRowIndex);

            RowSelected_Core(r => r.Index == index);
        }

        /// <summary>
        /// Clears the grid's own selection, then walks every row on the task runner. Matching rows
        /// get the default selection colours and are marked selected through SetSelectedRowCore;
        /// the others get their even or odd colours from GetCellColor.
        /// </summary>
        private void RowSelected_Core(Predicate<DataGridViewRow> predicate)
        {
            if (RowCount == 0) return;

            ClearSelection();

            UTaskEx.TaskRun(this, () =>
            {
                Color backColor, foreColor;

                foreach (DataGridViewRow r in Rows)
                {
                    if (predicate(r))
                    {
                        backColor = DefaultCellStyle.SelectionBackColor;
                        foreColor = DefaultCellStyle.SelectionForeColor;
                        SetSelectedRowCore(r.Index, true);
                    }
                    else
                    {
                        backColor = GetCellColor(r.Index, RequestColor.BackColor);
                        foreColor = GetCellColor(r.Index, RequestColor.ForeColor);
                    }

                    // A row's selection colours are set equal to its plain colours, so the grid's
                    // own selection does not change how a row looks; the highlight comes from
                    // these row styles.
                    r.DefaultCellStyle.BackColor = backColor;
                    r.DefaultCellStyle.SelectionBackColor = backColor;
                    r.DefaultCellStyle.SelectionForeColor = foreColor;
                    r.DefaultCellStyle.ForeColor = foreColor;
                }

                // Listeners are told once the colours are set; ClearCurrentCell then drops the
                // grid selection that SetSelectedRowCore made, while the row styles keep the
                // highlight.
                RowMultiSelected?.Invoke(this, new EventArgs());
                ClearCurrentCell();
            });
        }

        /// <summary>
        /// Even indexes return the ForeColor or BackColor of _dgvCellColorItem, and odd ones the
        /// Alternate pair: row 3 asking for BackColor gets BackColorAlternate. In C#, -1 % 2 is -1,
        /// so index -1 takes the odd branch.
        /// </summary>
        public Color GetCellColor(int index = 0, RequestColor requestColor = RequestColor.BackColor)
        {
            return index % 2 == 0
                    ? requestColor == RequestColor.ForeColor ? _dgvCellColorItem.ForeColor : _dgvCellColorItem.BackColor
                    : requestColor == RequestColor.ForeColor ? _dgvCellColorItem.ForeColorAlternate : _dgvCellColorItem.BackColorAlternate;
        }

        /// <summary>
        /// Updates _selectedIndexes for a modified click. Shift replaces the list with the range
        /// from its first entry to the pressed row, Ctrl adds or removes the pressed row, and
        /// otherwise the list holds only the pressed row. An empty list is left as it is.
        /// </summary>
        private void RowSelected_Multi()
        {
            if (_selectedIndexes.Count == 0) return;
            else if (_isShiftKey)
            {
                // Shift is checked before Ctrl, so it wins when both are held; the list's first
                // entry is the fixed end of the range.
                _selectedIndexes = GetRange(_selectedIndexes[0], SelectedRowIndex);
            }
            else if (_isCtrlKey)
            {
                if (_selectedIndexes.Contains(SelectedRowIndex))
                {
                    _selectedIndexes.Remove(SelectedRowIndex);
                }
                else
                {
                    _selectedIndexes.Add(SelectedRowIndex);
                }
            }
            else
            {
                SelectedIndexesClear(SelectedRowIndex);
            }
        }

        /// <summary>
        /// Copies the result of Collection.GetRange into a new list; OnMouseMove and Shift+arrow
        /// pass the moving end first and _selectedRowIndex second.
        /// </summary>
        public List<int> GetRange(int from, int to)
        {
            return Collection.GetRange(from, to).ToList();
        }

        /// <summary>
        /// to clear current cell
        /// </summary>
        public void ClearCurrentCell()
        {
            ClearSelection();
        }

        /// <summary>
        /// Hides each column whose index is in the list and shows every other column. An empty or
        /// null list, or a grid with no columns, changes nothing.
        /// </summary>
        public void SetColumnsVisible(List<int> list)
        {
            if (ColumnCount == 0 || list == null || list.Count == 0) return;

            foreach(DataGridViewColumn c in Columns)
            {
                c.Visible = !list.Contains(c.Index);
            }
        }

        /// <summary>
        /// Scrolls so that row index stays in view. rCountDisplay is the number of whole rows that
        /// fit, minus one: Height 300 with rows of 28 gives 9. With the top at row 10, a row 1 to 6
        /// below the top is left alone. A row at or above the top becomes the first shown row. Row
        /// 20 (distance 10) makes row 13 the first shown.
        /// </summary>
        public void ScrollingAdjust(int index)
        {
            int tFirstIndex = FirstDisplayedScrollingRowIndex;
            int rCountDisplay = Height / RowTemplate.Height - 1;
            int distance = index - tFirstIndex;

            // 表示領域内か
            if (distance > 0 && distance < rCountDisplay - 2) return;

            // ３行目に表示させる為
            int rowIndex = index - (distance <= 0 ? 0 : rCountDisplay - 2);

            // A negative target, such as index -1 at the top, leaves the scroll position as it is.
            if (rowIndex < 0) return;
            FirstDisplayedScrollingRowIndex = rowIndex;
        }

        /// <summary>
        /// Moves the selection one row up (before) or down, staying put at either end, then selects
        /// that row and scrolls to it. It returns the new index, or -1 for an empty grid. From no
        /// selection (-1), a down move selects row 0.
        /// </summary>
        public int FocusMoveRow(int index, bool before = false)
        {
            if (RowCount == 0) return -1;

            // focus move
            if (before)
            {
                if (index - 1 >= 0)
                {
                    index--;
                }
            }
            else
            {
                if (index + 1 < RowCount)
                {
                    index++;
                }
            }

            {
                // preview row selected
                RowSelected(index);

                // reserve focus
                ScrollingAdjust(index);
            }

            return index;
        }

        /// <summary>
        /// Swaps the values of row index with those of the row above (forwards) or below, then
        /// selects and scrolls to the moved row. From index 3 with forwards, rows 2 and 3 exchange
        /// values and 2 is returned. At either end, or for an out-of-range index, index comes back
        /// unchanged.
        /// </summary>
        public int ChangeOrderRows(int index, bool forwards = false)
        {
            // 選択されているRowの移動
            object[] selectedRow = GetCellsValue(index);
            if (selectedRow == null) return index;

            bool drag = false;
            int tmpIndex = index;
            if (forwards)
            {
                if (index - 1 >= 0)
                {
                    drag = true;
                    index--;
                }
            }
            else
            {
                if (index + 1 < RowCount)
                {
                    drag = true;
                    index++;
                }
            }

            if (drag)
            {
                object[] row = GetCellsValue(index);
                for (int i = 0; i < selectedRow.Length; i++)
                {
                    // Values are copied cell by cell rather than rows being moved, so row styles
                    // and other row-level settings stay where they were.
                    this[i, index].Value = selectedRow[i];
                }
                for (int i = 0; i < row.Length; i++)
                {
                    this[i, tmpIndex].Value = row[i];
                }
                RowSelected(index);

                // reserve focus
                ScrollingAdjust(index);
            }

            return index;
        }

        /// <summary>
        /// Returns the values of all cells in a row in column order, or null for an index outside 0
        /// to RowCount - 1.
        /// </summary>
        public object[] GetCellsValue(int selectedRowIndex)
        {
            if (selectedRowIndex < 0 || selectedRowIndex >= RowCount)
            {
                return null;
            }
            return Rows[selectedRowIndex].Cells.Cast<DataGridViewCell>().Select(r => r.Value).ToArray();
        }

        /// <summary>
        /// Measures text as its byte count in Const.InternalEncoding, so characters that take more
        /// bytes count for more; null gives 0.
        /// </summary>
        public static int GetStringWidth(string text)
        {
            return text == null ? 0 : Encoding.GetEncoding(Const.InternalEncoding).GetByteCount(text);
        }

        /// <summary>
        /// Auto-sizes each visible column with the grid's default mode; hidden columns keep their
        /// width.
        /// </summary>
        public void AutoResizeColumnsEx()
        {
            Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToList().ForEach(c =>
            {
                AutoResizeColumn(c.Index);
            });
        }

        public void AutoResizeSpecifyColumn(int index = 0)
        {
            // An out-of-range index falls back to column 0, and a hidden column is not resized.
            index = (index < 0 || index >= ColumnCount) ? 0 : index;
            {
                DataGridViewColumn col = Columns[index];
                if (col.Visible)
                {
                    AutoResizeColumn(col.Index, DataGridViewAutoSizeColumnMode.AllCells);
                }
            }
        }

        /// <summary>
        /// Picks columns from the first row: visible cells are ordered by the length of their text,
        /// and the first ColumnCount - 1 are taken. Starting with the shortest, a cell's column is
        /// resized only when its index is one more than the last resized column. With the order 2,
        /// 0, 3, columns 2 and 3 are resized and 0 is skipped.
        /// </summary>
        public void AutoReSizeColumns()
        {
            if (RowCount == 0) return;

            int count = -1;
            Rows[0].Cells.Cast<DataGridViewCell>().Where(c => c.Visible).OrderBy(c => string.Format("{0}", c.Value).Length).Take(ColumnCount - 1).ForEach(c =>
            {
                if (count == -1) count = c.ColumnIndex;
                if (c.ColumnIndex != count) return;
                count++;

                AutoResizeSpecifyColumn(c.ColumnIndex);
            });
        }

        /// <summary>
        /// Writes the grid as delimited text in UTF-8 through Log.Write: a quoted header line, then
        /// each row except the new-entry row. An empty grid shows an error box and writes nothing.
        /// </summary>
        public void Save(string path, string separator = ",", bool needQuarto = true)
        {
            if (ColumnCount == 0 || RowCount == 0)
            {
                Melvomex3MessageBox.Show("データがありません", "エラー", MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                return;
            }

            var list = new List<object>();

            // header
            var header = Columns.Cast<DataGridViewColumn>().Select(c => "\"" + c.HeaderText.Replace("\"", "\"\"") + "\"");
            // Header names are quoted even when needQuarto is false. The header ends in CRLF and
            // rows are joined with CRLF, so there is no line break after the last row.
            string headerText = string.Join(separator, header) + Const.CRLF;
            list.Add(headerText);

            // body
            var body = Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r =>
            {
                // The row for a new entry is left out; null cells are written as empty fields, and
                // quotes inside a quoted field are doubled.
                var cells = r.Cells.Cast<DataGridViewCell>().Select(c => needQuarto ? string.Format("\"{0}\"", $"{c.Value}".Replace("\"", "\"\"")) : string.Format("{0}", c.Value));
                return string.Join(separator, cells);
            });
            // Cells of hidden columns are written too; with needQuarto false, values are written
            // as they are, without escaping.
            list.Add(string.Join(Const.CRLF, body));

            // save
            Log.Write(path, string.Join(string.Empty, list), CharCode.UTF8);
        }

        #region "event"

        /// <summary>
        /// Starts a click or drag selection. It records the hit row as both selection indexes and
        /// updates the list, through RowSelected_Multi for Shift or Ctrl or else by resetting it to
        /// the pressed row. Then it repaints and handles header clicks.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The SizeWE cursor shows that a column border is being dragged, so no selection is
            // made.
            if (Cursor.Current == Cursors.SizeWE) return;

            if (!MultiSelectable) return;

            // マルチセレクト用
            _isDrag = true;
            _point = e.Location;

            // clicked cell & index
            var range = HitTest(e.X, e.Y);
            _selectedRowIndex = range.RowIndex;
            _selectionStartIndex = range.RowIndex;

            // RowSelected_Multi reads the _selectedRowIndex set just above.
            if (_isShiftKey || _isCtrlKey)
            {
                // shift or ctrl の場合
                RowSelected_Multi();
            }
            else
            {
                // 左クリック、または選択範囲外
                if (e.Button == MouseButtons.Left || !_selectedIndexes.Contains(SelectedRowIndex))
                {
                    // A left click, or a right click outside the current selection, resets the
                    // selection to the pressed row. A right click inside the selection keeps it.
                    // On a header (row -1) the list is emptied.
                    SelectedIndexesClear(SelectedRowIndex);
                }
            }

            // セレクト
            RowSelected(_selectedIndexes);

            // カスタマイズ以外かつ右クリック以外
            if (StyleType != DataGridViewCustomType.Customize && e.Button != MouseButtons.Right)
            {
                // A header hit (row -1, column 0 or more) flips SortDirection, sorts every row and
                // clears the selection. Starting from the default Ascending, the first click sorts
                // descending.
                if (range.ColumnIndex >= 0 && range.RowIndex == -1)
                {
                    // sort direction
                    SortDirection = SortDirection == ListSortDirection.Descending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                    Sorting(SortDirection);

                    RowSelected(-1);
                }
            }
        }

        /// <summary>
        /// While dragging, once the pointer is more than half a row from the press point, selects
        /// the range from the row under the pointer to the pressed row, unless that row is already
        /// selected.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!MultiSelectable || !_isDrag) return;

            _isDrag = true;

            // 選択されているセルの座標
            var range = HitTest(e.X, e.Y);
            // マウスが掴んだ場所から上方向に評価
            if (Math.Abs(_point.Y - e.Location.Y) > RowTemplate.Height / 2)
            {
                // 該当セル内になければ
                if (!_selectedIndexes.Contains(range.RowIndex))
                {
                    // 選択範囲を算出
                    _selectedIndexes = GetRange(range.RowIndex, SelectedRowIndex);

                    // セレクト
                    RowSelected(_selectedIndexes);
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _isDrag = false;
        }

        /// <summary>
        /// The base raises KeyDown; the modifier state is recorded here and arrow key work is done
        /// in OnPreviewKeyDown.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            _isShiftKey = e.Shift;
            _isCtrlKey = e.Control;
        }
        
        /// <summary>
        /// Handles Up and Down. With Shift, the moving end steps one row and the selection becomes
        /// the range from it to _selectedRowIndex; a step above row 0 is ignored. Without Shift,
        /// the single selection moves one row.
        /// </summary>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            _isShiftKey = e.Shift;
            _isCtrlKey = e.Control;

            // if shift key is pushd
            if (_isShiftKey)
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                    case Keys.Down:

                        // selected index
                        int sIndex = e.KeyCode == Keys.Up ? _selectionStartIndex - 1 : _selectionStartIndex + 1;

                        // 範囲内か
                        if (sIndex < 0) break;

                        // 新規で開始地点を指定
                        _selectionStartIndex = sIndex;

                        // 範囲で返す
                        RowSelected(_selectedIndexes = GetRange(sIndex, SelectedRowIndex));

                        // focus reservation
                        ScrollingAdjust(sIndex);
                        break;
                }
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                    case Keys.Down:
                        // form up or down
                        FocusMoveRow(SelectedRowIndex, e.KeyCode == Keys.Up);
                        break;
                }
            }
        }

        /// <summary>
        /// Each modifier flag is cleared only when its own key is released.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode == Keys.ShiftKey) _isShiftKey = false;
            if (e.KeyCode == Keys.ControlKey) _isCtrlKey = false;
        }

        /// <summary>
        /// Paints each row header cell (column -1) with the normal parts plus a 1-based row number
        /// aligned right, so row 0 shows 1. Other cells are left to the grid.
        /// </summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.ColumnIndex >= 0 || e.RowIndex < 0) return;

            e.Paint(e.ClipBounds, DataGridViewPaintParts.All);
            {
                TextRenderer.DrawText(e.Graphics, string.Format("{0}", (e.RowIndex + 1)),
                                      new Font(Font.FontFamily, Font.Size, FontStyle.Regular),
                                      e.CellBounds, calvaVan.Common.UColor.GetAdjustColor(ForeColor, 100), TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                // Handled stops the grid from painting the header cell again over the number.
                e.Handled = true;
            }
        }
        #endregion
    }
}
