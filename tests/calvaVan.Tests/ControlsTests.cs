/*
 * Drives the themed WinForms controls and helpers of calvaVan on live forms, and checks the
 * colours, selections, files and pixels they produce. Each test builds controls, shows them
 * through Shown, and pumps the message loop of the test thread, which owns every form it creates.
 * Protected handlers are called through Raise by reflection in place of real input; SendKeys and
 * Cursor.Position are used only where the code under test reads the real keyboard or cursor. Pixel
 * and DrawToBitmap read back what a control painted, so colours can be compared with Theme values.
 * Files go to the shared directory Dir, and the static registries of UControl and ControlUtility
 * are read back by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using calvaVan.Controls;
using calvaVan.Tasks;
using Xunit;
using Theme = calvaVan.Controls.Theme;
using Style = calvaVan.Controls.Style;

namespace calvaVan.Tests
{
    /// <summary>
    /// Every form here lives on the xUnit thread without Application.Run, so queued messages, Forms
    /// timers and marshalled calls are handled only while Pump runs.
    /// </summary>
    public class ControlsTests
    {
        /// <summary>
        /// CreateDirectory returns the existing folder if one is there, so reruns reuse it; tests
        /// overwrite their files or delete them first, as view2.txt is before the rename.
        /// </summary>
        static readonly string Dir = Directory.CreateDirectory("/tmp/calvaVan-controls").FullName;

        /// <summary>Runs the message loop of this thread for a while, or until done.</summary>
        static void Pump(int ms = 200, Func<bool> done = null)
        {
            // The deadline is wall-clock time. A null done counts as false and the loop runs the
            // full time; otherwise it returns as soon as done is true. Pump(3000, () => multi >=
            // 1) returns on the first selection or after about 3 s, so a timeout shows up in the
            // next assertion rather than as a hang.
            var end = DateTime.Now.AddMilliseconds(ms);
            // DoEvents handles pending messages, including Forms timer ticks and BeginInvoke
            // callbacks; the 10 ms sleep keeps the loop from spinning a core.
            while (DateTime.Now < end && !(done?.Invoke() ?? false)) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>Calls a control's protected On... handler, as the message loop would.</summary>
        static void Raise(object target, string method, EventArgs e) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { e.GetType() }, null).Invoke(target, new object[] { e });

        /// <summary>
        /// A fixed 900x700 form at (10,10) with manual placement keeps the tests' coordinates
        /// predictable, such as the panel at (300,100) being dragged to (315,107). Show followed by
        /// Pump creates the handles and does the first paint before any assertion. With no
        /// arguments it gives an empty form that serves as a second window.
        /// </summary>
        static Form Shown(params Control[] controls)
        {
            var form = new Form { Size = new Size(900, 700), StartPosition = FormStartPosition.Manual, Location = new Point(10, 10) };
            form.Controls.AddRange(controls);
            form.Show();
            Pump();
            return form;
        }

        /// <summary>
        /// The whole control is drawn into a bitmap of its own size, so x and y are client
        /// coordinates of the control.
        /// </summary>
        static Color Pixel(Control c, int x, int y)
        {
            using (var bmp = new Bitmap(c.Width, c.Height))
            {
                c.DrawToBitmap(bmp, new Rectangle(0, 0, c.Width, c.Height));
                // Color.Equals compares name and state as well as ARGB, so the pixel is rebuilt
                // from its ARGB value to compare equal to the unnamed colours that Rgb returns.
                return Color.FromArgb(bmp.GetPixel(x, y).ToArgb());
            }
        }

        /// <summary>
        /// FromArgb(r, g, b) makes the colour opaque and drops any known name; a named Color.Red
        /// becomes an unnamed (255,255,0,0), which matches a painted pixel.
        /// </summary>
        static Color Rgb(Color c) => Color.FromArgb(c.R, c.G, c.B);

        /// <summary>
        /// Enum combo test data: Apple is expected to show its Description text, Banana its plain
        /// name, and Hidden, marked Browsable(false), to be left out, so the list holds exactly two
        /// items.
        /// </summary>
        enum Fruit
        {
            [Description("りんご")] Apple,
            Banana,
            [Browsable(false)] Hidden,
        }

        /// <summary>
        /// Theme.Get gives one palette per Style, and Theme.Set is expected to walk a form's
        /// controls, including nested ones, and restyle each by its type.
        /// </summary>
        [Fact]
        public void J28_Themes()
        {
            // Every Style value is checked, so a new Style without a chart colour fails here.
            foreach (Style s in Enum.GetValues(typeof(Style)))
                Assert.NotEqual(Color.Empty, Theme.Get(s).ChartColor);
            Assert.False(Theme.Get(Style.Dark).IsBrightness);
            Assert.True(Theme.Get(Style.Bright).IsBrightness);
            Assert.Equal(ColorTranslator.FromHtml("#ff91af"), Theme.Get(Style.Sakura).BackColor);

            var theme = Theme.Get(Style.Dark);
            var button = new Button(); var text = new TextBox { Name = "tbx" }; var list = new ListBox();
            var strip = new StatusStrip(); var tab = new Melvomex3TabControl(); var bar = new Melvomex3ProgressBar();
            var dgv = new Melvomex3DataGridView(); var link = new LinkLabel { Text = "link" };
            tab.TabPages.Add("tab");
            strip.Items.Add("status");
            // The other controls sit inside a docked panel, so Set must recurse into containers to
            // reach them; the strip sits beside the panel, directly on the form.
            var panel = new Panel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { button, text, list, tab, bar, dgv, link });
            using (var form = Shown(panel, strip))
            {
                Theme.Set(form, Style.Dark);
                Pump();
                Assert.IsType<Melvomex3Renderer>(strip.Renderer);
                // Expected and actual are paired by position, so one failure prints both arrays;
                // position 3 pairs theme.BackColorSub with button.BackColor, and position 9
                // expects the grid's Style property itself to become Dark.
                Assert.Equal(new object[] { theme.BackColor, theme.BackColor, theme.BackColorSub, FlatStyle.Flat, theme.ForeColor, BorderStyle.FixedSingle,
                    theme.BackColorSub, theme.SelectionBackColor, theme.ChartColor, Style.Dark, theme.BackColorSub, theme.SelectionBackColor },
                    new object[] { form.BackColor, panel.BackColor, button.BackColor, button.FlatStyle, text.ForeColor, list.BorderStyle,
                    strip.BackColor, tab.BorderColor, bar.BarColor, dgv.Style, dgv.BackgroundColor, link.LinkColor });
                // a single-line box is highlighted while it has the focus
                text.Focus(); Pump();
                // The focused single-line box must take a colour other than BackColorSub and go
                // back to it once the button has the focus. The highlight therefore follows focus
                // events, which arrive only through the Pump after each Focus call.
                Assert.NotEqual(theme.BackColorSub, text.BackColor);
                button.Focus(); Pump();
                Assert.Equal(theme.BackColorSub, text.BackColor);

                // the renderer paints a menu with its colour table
                var menu = new ContextMenuStrip { Renderer = new Melvomex3Renderer(Style.Ocean) };
                // An item gives the menu a non-zero size for the pixel check.
                menu.Items.Add("item");
                menu.Show(form, new Point(20, 20));
                Pump();
                // The colour table is read through its type, so its BackColor is shared. After the
                // Ocean renderer is built, it must hold Ocean's back colour even though the form
                // was themed Dark.
                Assert.Equal(Theme.Get(Style.Ocean).BackColor, Melvomex3ColorTable.BackColor);
                // Three pixels in from the right edge at mid-height is past the item text, where
                // the menu background shows.
                Assert.Equal(Rgb(Melvomex3ColorTable.BackColor), Pixel(menu, menu.Width - 3, menu.Height / 2));
                menu.Close();

                // Common.Theme does the same for its own Style
                Common.Theme.Set(form, Common.Style.Sakura);
                // Common.Theme has its own Style enum; applied to the same form it overrides the
                // Dark colours, and the strip keeps a Melvomex3Renderer.
                Assert.Equal(Common.Theme.Get(Common.Style.Sakura).BackColor, form.BackColor);
                Assert.Equal(Common.Theme.Get(Common.Style.Sakura).BackColorSub, button.BackColor);
                Assert.IsType<Melvomex3Renderer>(strip.Renderer);
            }
        }

        /// <summary>
        /// Themed controls under the Dark style: the menu built from DynamicMenuItem lists, combo
        /// box selection and wheel handling, enum combos, and painting of the progress bar and the
        /// combo's percentage bar.
        /// </summary>
        [Fact]
        public void J29_ThemedControls()
        {
            var button = new Melvomex3Button(Style.Dark) { Text = "ボタン", Bounds = new Rectangle(10, 10, 120, 40) };
            // ChartDisplay.Display turns on the percentage bar that OnDrawItem paints further
            // down.
            var combo = new Melvomex3ComboBox { Bounds = new Rectangle(150, 10, 200, 30), ChartDisplay = ChartDisplay.Display };
            var styles = new Melvomex3ComboBox { Bounds = new Rectangle(370, 10, 200, 30) };
            var date = new Melvomex3DateTimePicker { Bounds = new Rectangle(10, 60, 200, 30) };
            var scroll = new Melvomex3VScrollBar { Bounds = new Rectangle(600, 10, 20, 200), Enabled = false };
            var tab = new Melvomex3TabControl { Bounds = new Rectangle(10, 110, 300, 150) };
            tab.TabPages.Add("一"); tab.TabPages.Add("二");
            var bar = new Melvomex3ProgressBar { Bounds = new Rectangle(10, 280, 300, 30), Value = 50 };
            var cms = new Melvomex3ContextMenuStrip(Style.Dark);
            // After CreateMenu there are five top items, and the added parent is the last of them,
            // so the default list adds four.
            var menus = UControl.GetDefaultMenu();
            // The child is expected to come out checked, with the shortcut from HotKeys.Copy,
            // Ctrl+C.
            menus.Add(new DynamicMenuItem("parent", "親") { Children = { new DynamicMenuItem("child", "子", null, true, true, Global.Const.HotKeys.Copy) } });
            var clicked = new List<object>();
            // The handler records each clicked item's Tag: a default item carries a
            // ContextMenuItems value, and the dynamic item carries its name string.
            cms.CreateMenu(menus, (s, e) => clicked.Add(((ToolStripItem)s).Tag));
            Assert.Equal(5, cms.Items.Count);
            Assert.Equal(Keys.Control | Keys.O, ((ToolStripMenuItem)cms.Items[0]).ShortcutKeys);
            var child = (ToolStripMenuItem)((ToolStripMenuItem)cms.Items[4]).DropDownItems[0];
            Assert.True(child.Checked);
            Assert.Equal(Keys.Control | Keys.C, child.ShortcutKeys);
            // PerformClick runs the handler synchronously, so the list holds Save then "child" in
            // click order.
            cms.Items[2].PerformClick(); child.PerformClick();
            Assert.Equal(new object[] { UControl.ContextMenuItems.Save, "child" }, clicked);

            using (var form = Shown(button, combo, styles, date, scroll, tab, bar))
            {
                Theme.Set(form, Style.Dark);
                // An empty list leaves nothing selected, so SelectedIndex stays -1.
                combo.Initialize(new string[0]);
                Assert.Equal(-1, combo.SelectedIndex);
                combo.Initialize(new[] { "a", "b", "c" }, "a");
                // a wheel notch down moves one item (Mono passes a plain MouseEventArgs)
                Raise(combo, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, -120));
                // A delta of -120 is one standard wheel notch downward, and it must move exactly
                // one item, from "a" to "b".
                Assert.Equal("b", combo.SelectedItem);
                // Initialize with an enum value lists the members of that enum and selects the
                // given one; Style.Dark shows as ダーク, and GetEnumValue maps the selected text back
                // to the member.
                styles.Initialize(Style.Dark);
                Assert.Equal("ダーク", styles.SelectedItem);
                Assert.Equal(Style.Dark, styles.GetEnumValue<Style>());
                // A second Initialize replaces the Style items with Fruit's; the interpolation
                // compares each item by its ToString text.
                styles.Initialize(Fruit.Banana);
                Assert.Equal(new[] { "りんご", "Banana" }, styles.Items.Cast<object>().Select(o => $"{o}"));
                Assert.Equal(Fruit.Banana, styles.GetEnumValue<Fruit>());
                styles.SelectedIndex = 0;
                Assert.Equal(Fruit.Apple, styles.GetEnumValue<Fruit>());

                combo.Items.Clear();
                combo.Items.Add(new ComboBoxItem { Text = "録画", Count = 1234, Parcent = 50 });
                combo.SelectedIndex = 0;
                // The item text puts the count with thousands separators and the percentage with
                // two decimals after the name: 1234 becomes "(1,234)" and 50 becomes "[50.00%]".
                Assert.Equal("録画 (1,234) [50.00%]", combo.Items[0].ToString());
                cms.Show(form, new Point(400, 300));
                tab.SelectedIndex = 1;
                button.Focus();
                // The longer pump lets the shown menu, the new tab page and the focus change all
                // paint before the pixel checks.
                Pump(400);
                // At Value 50 on a 300-pixel bar, x = 10 must be inside the fill and x = 290
                // beyond it, so the fill stops short of the right end.
                Assert.Equal(Rgb(bar.BarColor), Pixel(bar, 10, 15));
                Assert.Equal(Rgb(bar.BackColor), Pixel(bar, 290, 15));
                // the percentage bar is drawn at the right of the item, half its width
                using (var bmp = new Bitmap(200, 30))
                using (var g = Graphics.FromImage(bmp))
                {
                    // Item 0 is drawn straight into a 200x30 bitmap, so pixel coordinates are
                    // those of the item rectangle: x = 150 lies in the right half where the bar
                    // goes, and (60,3) lies left of it near the top edge.
                    Raise(combo, "OnDrawItem", new DrawItemEventArgs(g, combo.Font, new Rectangle(0, 0, 200, 30), 0, DrawItemState.None));
                    Assert.Equal(Rgb(combo.ChartColor), bmp.GetPixel(150, 15));
                    Assert.Equal(Rgb(combo.BackColor), Color.FromArgb(bmp.GetPixel(60, 3).ToArgb()));
                }
                // The context menu shown earlier must still be open after the tab change, the
                // focus change and the pumping.
                Assert.True(cms.Visible);
                cms.Close();
            }
        }

        /// <summary>
        /// With cutOverflow false, a partly hidden cell still gives its whole rectangle; a
        /// rectangle (41,23,100,22) gives the centre (91,34).
        /// </summary>
        static Point CellCenter(DataGridView dgv, int col, int row)
        {
            var r = dgv.GetCellDisplayRectangle(col, row, false);
            return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        /// <summary>
        /// One left click at the point, with zero wheel delta.
        /// </summary>
        static MouseEventArgs Click(Point p, MouseButtons b = MouseButtons.Left) => new MouseEventArgs(b, 1, p.X, p.Y, 0);

        /// <summary>
        /// Grid behaviour: check-box painting, Shift+click range selection coloured on a pool
        /// thread, sorting by the first cell then the next, moving and reordering rows at the ends,
        /// CSV output, and the extension methods on a plain DataGridView.
        /// </summary>
        [Fact]
        public void J30_Grid()
        {
            var theme = Theme.Get(Style.Dark);
            // Editable with CheckBox gives three columns: an unnamed check column first, none
            // read-only, and a data column that cannot be sorted.
            var edit = new Melvomex3DataGridView(new DGVProperties { Editable = true, CheckBox = true, Columns = { "名前", "数" }, Style = Style.Dark });
            var dgv = new Melvomex3DataGridView(new DGVProperties { Columns = { "名前", "数" }, Style = Style.Dark });
            // A plain DataGridView, used to test the extension methods that act on any grid.
            var bars = new DataGridView { Bounds = new Rectangle(0, 400, 600, 200) };
            edit.Bounds = new Rectangle(0, 0, 400, 180); dgv.Bounds = new Rectangle(0, 190, 600, 200);
            var check = (CustomDataGridViewCheckBoxColumn)edit.Columns[0];
            // The 16x16 size is what the painting checks below measure against.
            check.CheckBoxSize = new Size(16, 16);
            Assert.Equal(new[] { "", "名前", "数" }, edit.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.All(edit.Columns.Cast<DataGridViewColumn>(), c => Assert.False(c.ReadOnly));
            Assert.Equal(DataGridViewColumnSortMode.NotSortable, edit.Columns[2].SortMode);
            // Two rows share "a", with 9 before 3, so the sort must fall back to the second cell
            // to put them in order.
            foreach (var r in new[] { new object[] { "b", 2 }, new object[] { "a", 9 }, new object[] { "c", 1 }, new object[] { "a", 3 } })
                dgv.Rows.Add(r);
            edit.Rows.Add(true, "x", 1);
            var keys = new List<Keys>();
            dgv.KeyDown += (s, e) => keys.Add(e.KeyCode);
            int multi = 0;
            // RowMultiSelected fires after each selection has been coloured; the Pump conditions
            // wait on this counter.
            dgv.RowMultiSelected += (g, e) => multi++;
            using (var form = Shown(edit, dgv, bars))
            {
                // the check box is drawn at CheckBoxSize in the middle of its cell
                var cell = edit.GetCellDisplayRectangle(0, 0, false);
                using (var bmp = new Bitmap(edit.Width, edit.Height))
                {
                    edit.DrawToBitmap(bmp, new Rectangle(Point.Empty, edit.Size));
                    // x is the left edge of the 16-pixel box centred in the cell: a 40-pixel cell
                    // gives cell.X + 12. A pixel 3 px left of the box is background and differs
                    // from the box, and one 2 px past its right edge matches the background again,
                    // so the box is no wider than 16.
                    int x = cell.X + (cell.Width - 16) / 2, y = cell.Y + cell.Height / 2;
                    Assert.NotEqual(bmp.GetPixel(x - 3, y), bmp.GetPixel(x, y));
                    Assert.Equal(bmp.GetPixel(x - 3, y), bmp.GetPixel(x + 16 + 2, y));
                }

                // a click on row 1, then Shift and a click on row 3 select rows 1 to 3
                // (each click colours its rows on a pool thread: the first is let finish, as between a user's clicks)
                Raise(dgv, "OnMouseDown", Click(CellCenter(dgv, 0, 1)));
                // The first selection must finish before Shift is pressed, or the second click
                // would start colouring while the first is still running.
                Pump(3000, () => multi >= 1);
                // KeyCode masks off the modifier bits, so Keys.ShiftKey | Keys.Shift reports
                // ShiftKey, and that single key is what the KeyDown handler records.
                Raise(dgv, "OnKeyDown", new KeyEventArgs(Keys.ShiftKey | Keys.Shift));
                Raise(dgv, "OnMouseDown", Click(CellCenter(dgv, 0, 3)));
                Pump(3000, () => multi >= 2);
                Assert.Equal(Keys.ShiftKey, Assert.Single(keys));
                Assert.True(dgv.IsMultiSelected);
                // Rows 1 to 3 are selected inclusive. Selected row 2 takes SelectionBackColor
                // through its DefaultCellStyle, while unselected row 0 keeps BackColorSub, which
                // GetCellColor(0) also returns.
                Assert.Equal(new[] { 1, 2, 3 }, dgv.SelectedIndexes);
                Assert.Equal(theme.SelectionBackColor, dgv.Rows[2].DefaultCellStyle.BackColor);
                Assert.Equal(theme.BackColorSub, dgv.Rows[0].DefaultCellStyle.BackColor);
                Assert.Equal(theme.BackColorSub, dgv.GetCellColor(0));
                Assert.Equal(theme.ForeColor, dgv.GetCellColor(1, Melvomex3DataGridView.RequestColor.ForeColor));
                // Shift+Up from the clicked row 3 keeps rows 2 and 3
                Raise(dgv, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Up | Keys.Shift));
                // Shift+Up moves from the last clicked row 3, keeping rows 2 and 3; row 1 falls
                // back to the colour GetCellColor gives for its index.
                Pump(3000, () => multi >= 3);
                Assert.Equal(new[] { 2, 3 }, dgv.SelectedIndexes);
                Assert.Equal(dgv.GetCellColor(1), dgv.Rows[1].DefaultCellStyle.BackColor);
                // Shift is released so the header click and later moves are not taken as range
                // selection.
                Raise(dgv, "OnKeyUp", new KeyEventArgs(Keys.ShiftKey));

                // CustomComparer sorts by the first cell, then the next
                dgv.Sorting(ListSortDirection.Ascending);
                // Ascending order by name, then by number: the two "a" rows come out 3 then 9,
                // ahead of b2 and c1.
                Assert.Equal(new object[] { "a", 3, "a", 9, "b", 2, "c", 1 }, dgv.Rows.Cast<DataGridViewRow>().SelectMany(r => new[] { r.Cells[0].Value, r.Cells[1].Value }));
                // a header click flips the direction
                Raise(dgv, "OnMouseDown", Click(new Point(CellCenter(dgv, 0, 0).X, dgv.ColumnHeadersHeight / 2)));
                // A header click on the sorted column switches Ascending to Descending; only the
                // first cells are checked, so the order of the two "a" rows is left open.
                Assert.Equal(ListSortDirection.Descending, dgv.SortDirection);
                Assert.Equal(new object[] { "c", "b", "a", "a" }, dgv.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));

                // moves stop at the first and last row
                Assert.Equal(0, dgv.FocusMoveRow(0, true));
                Assert.Equal(3, dgv.FocusMoveRow(3));
                Assert.Equal(2, dgv.FocusMoveRow(3, true));
                // ChangeOrderRows swaps a row with its neighbour and returns its new index. Row 0
                // cannot go up; down from 0, the first two rows of c, b, a, a swap, giving b, c,
                // a, a.
                Assert.Equal(0, dgv.ChangeOrderRows(0, true));
                Assert.Equal(1, dgv.ChangeOrderRows(0));
                Assert.Equal(new object[] { "b", "c", "a", "a" }, dgv.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                Assert.Equal(3, dgv.ChangeOrderRows(3));
                // An index past the rows comes back unchanged.
                Assert.Equal(9, dgv.ChangeOrderRows(9));

                var csv = Path.Combine(Dir, "grid.csv");
                // A row with a null name and a value holding a double quote tests quoting.
                dgv.Rows.Add(null, "4\"");
                dgv.Save(csv);
                // The header comes first and every field is quoted; a null gives "", and the quote
                // in 4" is doubled to "4""". The data rows follow the current grid order.
                Assert.Equal(new[] { "\"名前\",\"数\"", "\"b\",\"2\"", "\"c\",\"1\"", "\"a\",\"9\"", "\"a\",\"3\"", "\"\",\"4\"\"\"" }, File.ReadAllLines(csv));

                // DataGridViewUtility and UDgv on a plain grid
                bars.Initialize(new DataGridViewStyle { Columns = { "進捗" }, CheckBox = true, Style = Style.Ocean, Dock = DockStyle.None });
                Assert.False(bars.Columns[0].ReadOnly);
                Assert.True(bars.Columns[1].ReadOnly);
                Assert.Equal(DataGridViewColumnSortMode.NotSortable, bars.Columns[1].SortMode);
                // Only the check column remains, so the row colour check does not depend on the
                // data column.
                bars.Columns.RemoveAt(1);
                var ocean = Theme.Get(Style.Ocean);
                // On the Ocean style, GetCellColor(1) gives the palette's BackColor.
                Assert.Equal(ocean.BackColor, bars.GetCellColor(1));
                // progress cells paint at Minimum, in between and at Maximum, by default in the bright theme
                bars.Columns.Add(new DataGridViewProgressBarColumn());
                // This bitmap is thrown away, so the first paint of the default progress column
                // only has to complete.
                bars.Rows.Add(false, 50);
                using (var bmp = new Bitmap(bars.Width, bars.Height))
                    bars.DrawToBitmap(bmp, new Rectangle(Point.Empty, bars.Size));
                // A Dark column with Maximum 10 is added, and row 0 gets 0 in it.
                bars.Columns.Add(new DataGridViewProgressBarColumn(Style.Dark) { Maximum = 10 });
                bars[2, 0].Value = 0;
                bars.Rows.Add(false, 100, 5); bars.Rows.Add(true, 0, 10);
                // RowSelected colours the chosen row with SelectionBackColor and the others with
                // BackColorSub.
                bars.RowSelected(1);
                Assert.Equal(ocean.SelectionBackColor, bars.Rows[1].DefaultCellStyle.BackColor);
                Assert.Equal(ocean.BackColorSub, bars.Rows[2].DefaultCellStyle.BackColor);
                // Moving down from the last row, 2, stays at 2.
                Assert.Equal(2, bars.FocusMoveRow(2));
                // Moving row 2 up swaps it with row 1, and its value 10 goes with it; the new
                // column now holds 0, 10 and 5 in rows 0 to 2.
                Assert.Equal(1, bars.ChangeOrderRows(2, true));
                Assert.Equal(10, bars[2, 1].Value);
                // DgvSetStyle restyles an existing grid, giving its background Sakura's
                // BackColorSub.
                bars.DgvSetStyle(Style.Sakura);
                Assert.Equal(Theme.Get(Style.Sakura).BackColorSub, bars.BackgroundColor);
                // SetRowsColor sets the row's selection colour as well, through its
                // DefaultCellStyle.
                bars.Rows[0].SetRowsColor(Color.Red);
                Assert.Equal(Color.Red, bars.Rows[0].DefaultCellStyle.SelectionBackColor);
                bars.Rows.Add(true, 1, null);  // a cell without a value paints as Minimum
                using (var bmp = new Bitmap(bars.Width, bars.Height))
                {
                    bars.DrawToBitmap(bmp, new Rectangle(Point.Empty, bars.Size));
                    // at samples the progress cell at fraction f of its width, inside a 6-pixel
                    // margin on each side: a 100-pixel cell gives X + 14 for 0.1 and X + 85 for
                    // 0.9.
                    Func<int, double, Color> at = (row, f) =>
                    {
                        var r = bars.GetCellDisplayRectangle(2, row, false);
                        return bmp.GetPixel(r.X + 6 + (int)((r.Width - 12) * f), r.Y + r.Height / 2);
                    };
                    // rows 0, 2 and 1 now hold 0, 5 and 10 of 10
                    Assert.Equal(at(1, 0.1), at(2, 0.1));
                    Assert.NotEqual(at(0, 0.1), at(2, 0.1));
                    // At 90%, rows holding 0 and 5 are both unfilled and match, while the full row
                    // differs.
                    Assert.Equal(at(0, 0.9), at(2, 0.9));
                    Assert.NotEqual(at(1, 0.9), at(2, 0.9));
                    // Row 3, whose cell has no value, must match row 0, which holds 0.
                    Assert.Equal(at(0, 0.1), at(3, 0.1));
                }
            }
        }

        /// <summary>
        /// Control helpers: scrolling, the Tag cache, tab lookup, raising a window, captions,
        /// double buffering, dragging, registry cleanup on dispose, file drops, fading, the IME
        /// filter and drawing helpers.
        /// </summary>
        [Fact]
        public void J32_ControlHelpers()
        {
            // Fifty lines in a 60-pixel box give it something to scroll.
            var text = new TextBox { Multiline = true, Bounds = new Rectangle(0, 0, 200, 60), Text = string.Join("\r\n", Enumerable.Range(0, 50)) };
            var tab = new TabControl { Bounds = new Rectangle(0, 100, 200, 100) };
            tab.TabPages.Add("録画"); tab.TabPages.Add("一覧");
            var panel = new Panel { Bounds = new Rectangle(300, 100, 100, 100) };
            var box = new ListBox { Bounds = new Rectangle(300, 300, 100, 100) };
            using (var form = Shown(text, tab, panel, box))
            {
                // Scrolling to the bottom is checked through the caret, which must end after the
                // last character.
                text.ScrollToBottom();
                Assert.Equal(text.TextLength, text.SelectionStart);
                // SetCache stores the index and changed flag on the control; a control with no
                // cache reads as SelectedIndex -1.
                UControl.SetCache(box, true, 3);
                Assert.Equal(3, UControl.GetCache(box).SelectedIndex);
                Assert.True(UControl.GetCache(box).IsChanged);
                Assert.Equal(-1, UControl.GetCache(panel).SelectedIndex);
                // another object in Tag gives way to a new cache
                panel.Tag = "other";
                // Any other object in Tag is treated as no cache, and ControlUtility reads it the
                // same way as UControl.
                Assert.Equal(-1, ControlUtility.GetCache(panel).SelectedIndex);
                // SetCache returns the cache it stored, so its index can be read straight back.
                Assert.Equal(5, UControl.SetCache(panel, false, 5).SelectedIndex);
                // GetTabPage finds a page by its text and gives null when none matches.
                Assert.Same(tab.TabPages[1], UControl.GetTabPage(tab, "一覧"));
                Assert.Null(UControl.GetTabPage(tab, "なし"));
                // raised above another form, a form stays in front
                using (var other = Shown())
                {
                    UControl.BringTopMost(form);
                    // Activation happens through window messages, so each check waits in Pump
                    // until the window becomes the main window.
                    Pump(2000, () => UControl.GetMainWindow() == form);
                    Assert.Same(form, UControl.GetMainWindow());
                    ControlUtility.BringTopMost(other);
                    Pump(2000, () => UControl.GetMainWindow() == other);
                    Assert.Same(other, UControl.GetMainWindow());
                }
                // The form was raised without staying TopMost afterwards.
                Assert.False(form.TopMost);
                form.Caption();
                // the product of the assembly that calls it: under the console runner, calvaVan itself
                Assert.Equal(" - 0.0.0.0", form.Text);
                // DoubleBuffered is protected on Control, so it is read through reflection.
                var buffered = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
                UControl.SetDoubleBuffer(box, true);
                Assert.True((bool)buffered.GetValue(box));

                // a press, a move and a quick release drag the panel and count as a click
                UControl.Mouse(panel);
                // The press is made at the real cursor position in client coordinates, and grab
                // keeps that point. The move is 15 and 7 pixels past it, which shifts the panel
                // from (300,100) to (315,107), and the release at grab is quick enough to count as
                // a click.
                Raise(panel, "OnMouseDown", Click(panel.PointToClient(Control.MousePosition)));
                var grab = panel.PointToClient(Control.MousePosition);
                Raise(panel, "OnMouseMove", Click(new Point(grab.X + 15, grab.Y + 7)));
                Raise(panel, "OnMouseUp", Click(grab));
                Assert.Equal(new Point(315, 107), panel.Location);
                Assert.True(UControl.IsClick());
                // After the release, the same move no longer drags: the drag ends at MouseUp.
                Raise(panel, "OnMouseMove", Click(new Point(grab.X + 15, grab.Y + 7)));
                Assert.Equal(new Point(315, 107), panel.Location);
                // a disposed control leaves the registries (its handle value may come again)
                var gone = new Panel();
                // The panel is put on the form so reading Handle creates a window handle for it.
                form.Controls.Add(gone);
                UControl.Mouse(gone); ControlUtility.Mouse(gone);
                // The handle is read before Dispose, because UControl's registry is keyed by it.
                var handle = gone.Handle;
                gone.Dispose();
                // Both private static registries are read by reflection; the disposed panel must
                // be gone from each, so a later control that gets the same handle value does not
                // inherit its entry.
                Assert.False(((System.Collections.IDictionary)typeof(UControl).GetField("_eventItems", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Contains(handle));
                Assert.DoesNotContain(gone, (List<Control>)typeof(ControlUtility).GetField("_registedItems", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

                // only a file list is taken from a drop
                string[] dropped = null;
                // The callback receives the dropped paths as a string array.
                UControl.DragAndDrop(box, files => dropped = files);
                var data = new DataObject(DataFormats.FileDrop, new[] { "/tmp/a.ts" });
                // The drag allows every effect and starts at None; DragEnter must set Copy for a
                // file list.
                var enter = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                Raise(box, "OnDragEnter", enter);
                Assert.Equal(DragDropEffects.Copy, enter.Effect);
                var textDrop = new DragEventArgs(new DataObject(DataFormats.Text, "x"), 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy);
                Raise(box, "OnDragEnter", textDrop);
                // Text data starts at Copy and must be set to None, so the handler actively
                // refuses data that is not a file list.
                Assert.Equal(DragDropEffects.None, textDrop.Effect);
                // The drop reuses the file-list arguments and must pass the paths through.
                Raise(box, "OnDragDrop", enter);
                Assert.Equal(new[] { "/tmp/a.ts" }, dropped);

                // FadeIn sets Opacity to 0 at once and raises it to 1 while the loop is pumped;
                // FadeOut lowers it to 0 and then runs its callback.
                form.FadeIn(100);
                Assert.Equal(0, form.Opacity);
                Pump(2000, () => form.Opacity == 1);
                Assert.Equal(1, form.Opacity);
                bool faded = false;
                form.FadeOut(100, () => faded = true);
                Pump(2000, () => faded);
                Assert.Equal(0, form.Opacity);

                // the filter sees the messages of the loop; Mono sends no IME composition message
                var ime = new ImeStatus();
                // The messages are built by hand and passed straight to PreFilterMessage, since
                // the loop sends none: the first starts a composition, and the messages pumped
                // between them must not end it.
                var start = Message.Create(form.Handle, 0x010D, IntPtr.Zero, IntPtr.Zero);
                ime.PreFilterMessage(ref start);
                Assert.True(ime.Compositing);
                form.Invalidate(); Pump();
                Assert.True(ime.Compositing);
                var end = Message.Create(form.Handle, 0x010E, IntPtr.Zero, IntPtr.Zero);
                ime.PreFilterMessage(ref end);
                Assert.False(ime.Compositing);
                // The filter is taken off this thread's message loop so later tests run without
                // it.
                Application.RemoveMessageFilter(ime);
            }

            using (var bmp = new Bitmap(20, 100))
            using (var g = Graphics.FromImage(bmp))
            {
                // The smoothing mode is saved to check that FillGradient puts it back.
                var mode = g.SmoothingMode;
                g.FillGradient(new Rectangle(0, 0, 20, 100), Color.Red, Color.Blue, System.Drawing.Drawing2D.LinearGradientMode.Vertical, true);
                // Vertical red to blue: the top row is nearly pure red and the bottom row nearly
                // pure blue.
                Assert.True(bmp.GetPixel(10, 1).R > 240 && bmp.GetPixel(10, 98).B > 230);
                Assert.Equal(mode, g.SmoothingMode);
                // SetSmoothingMode sets antialiasing for both shapes and text.
                g.SetSmoothingMode();
                Assert.Equal(System.Drawing.Drawing2D.SmoothingMode.AntiAlias, g.SmoothingMode);
                Assert.Equal(System.Drawing.Text.TextRenderingHint.AntiAlias, g.TextRenderingHint);
            }
        }

        /// <summary>
        /// Source object for the property grid: the three properties with Description become rows,
        /// Hidden has none and is left out, Size is expected to be formatted "1,234,567 byte", and
        /// the null Memo shows as "no value".
        /// </summary>
        public class Recording
        {
            [Description("名前")] public string Name { get; set; } = "番組";
            [Description("サイズ")] public long Size { get; set; } = 1234567;
            [Description("メモ")] public string Memo { get; set; }
            public int Hidden { get; set; }
        }

        /// <summary>Closes each message box that opens and keeps its caption and text.</summary>
        static System.Windows.Forms.Timer BoxCloser(List<string> seen, Func<Form, bool> then = null)
        {
            // A Forms timer ticks on the UI thread, so it still runs inside the modal loop of an
            // open message box.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // OpenForms is copied because clicking a box closes it, which changes the
                // collection while it is being enumerated.
                foreach (var f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // A message box is recognised by its type name; its private string fields are
                    // read to capture the message, stored as caption, a colon, then the strings
                    // joined by "|". Its first button is clicked to close it.
                    if (f.GetType().Name.Contains("MessageBox"))
                    {
                        var text = f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f)).OfType<string>();
                        seen.Add(f.Text + ":" + string.Join("|", text));
                        f.Controls.OfType<Button>().First().PerformClick();
                    }
                    else if (then != null && then(f)) timer.Stop();
                }
            };
            // The caller disposes the timer through using, which stops it once the guarded call
            // has returned.
            timer.Start();
            return timer;
        }

        /// <summary>
        /// ModalWindow modes: viewing text with font zoom, editing with undo, redo and save,
        /// renaming a file after a confirmation, and grids built from an object's properties or
        /// from a CSV file.
        /// </summary>
        [Fact]
        public void J33_ModalWindow()
        {
            var file = Path.Combine(Dir, "view.txt");
            // The file is written in Shift-JIS so the viewer and editor must read it with that
            // encoding.
            Common.Log.Write(file, "一行目\r\n二行目", Global.CharCode.ShiftJIS);
            using (var main = Shown())
            {
                var view = new ModalWindow();
                view.ViewText(file);
                var box = view.Controls.OfType<TextBox>().Single();
                Assert.Equal("一行目\r\n二行目", box.Text);
                Assert.True(box.ReadOnly);
                float size = box.Font.Size;
                Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Add));
                // Add enlarges the font by 1.2, so 9 pt becomes 10.8; Home returns to the starting
                // size, and Escape disposes the window. Sizes compare to one decimal.
                Assert.Equal(size * 1.2f, box.Font.Size, 1);
                Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Home));
                Assert.Equal(size, box.Font.Size, 1);
                Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                Assert.True(view.IsDisposed);
                view = new ModalWindow();
                // The list overload joins its lines with CRLF.
                view.ViewText(new List<string> { "a", "b" });
                Assert.Equal("a\r\nb", view.Controls.OfType<TextBox>().Single().Text);
                view.Dispose();

                // keys typed, undone and redone as a user does; Ctrl+S writes the file
                // (SendKeys queues a key's release before its character: {END} lets the history take each)
                var edit = new ModalWindow();
                // EditText shows the window; its box only gets keys once it is active.
                edit.EditText(file, Global.CharCode.ShiftJIS);
                box = edit.Controls.OfType<TextBox>().Single();
                // SendKeys types into the active window, so the test waits until the editor is
                // active and its box has the focus.
                Pump(2000, () => Form.ActiveForm == edit && box.Focused);
                foreach (var k in new[] { "a", "{END}", "b", "{END}" }) SendKeys.SendWait(k);
                // Ctrl+Z removes the last typed "b" and Ctrl+Y brings it back, so each key must
                // have entered the history on its own.
                SendKeys.SendWait("^z");
                Assert.Equal("一行目\r\n二行目a", box.Text);
                SendKeys.SendWait("^y");
                Assert.Equal("一行目\r\n二行目ab", box.Text);
                var seen = new List<string>();
                using (BoxCloser(seen))
                    Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.S));
                // Ctrl+S wrote the box text back in Shift-JIS, after exactly one confirmation box
                // captioned 確認.
                Assert.Equal("一行目\r\n二行目ab", Common.Log.Read(file, Global.CharCode.ShiftJIS));
                Assert.StartsWith("確認:", Assert.Single(seen));
                edit.Dispose();

                // a rename of a path of this machine is asked for and done
                seen.Clear();
                // The target is deleted first so the rename can succeed on a rerun.
                File.Delete(Path.Combine(Dir, "view2.txt"));
                var rename = new ModalWindow();
                // ReName blocks in its own modal loop, so this timer types the new name and
                // presses Enter from inside that loop after the window opens.
                var enter = new System.Windows.Forms.Timer { Interval = 300 };
                enter.Tick += (s, e) => { enter.Stop(); box = rename.Controls.OfType<TextBox>().Single(); box.Text = "view2.txt"; Raise(box, "OnKeyPress", new KeyPressEventArgs('\r')); };
                enter.Start();
                using (BoxCloser(seen, f => { if (f != rename || seen.Count == 0) return false; f.Close(); return true; }))
                    rename.ReName(Dir, "view.txt");
                Assert.Contains("ファイル名を変更しますか？", Assert.Single(seen));
                Assert.False(File.Exists(file));
                // After the rename, the old file is gone and the new name exists.
                Assert.True(File.Exists(Path.Combine(Dir, "view2.txt")));

                // the [Description] properties of an object; Esc on the grid closes the window
                var grid = new ModalWindow();
                // One row per described property, holding its description and its formatted value.
                grid.DataGridView(new Recording(), Style.Dark);
                var dgv = grid.Controls.OfType<Melvomex3DataGridView>().Single();
                Assert.Equal(new object[] { "名前", "番組", "サイズ", "1,234,567 byte", "メモ", "no value" }, dgv.Rows.Cast<DataGridViewRow>().SelectMany(r => new[] { r.Cells[0].Value, r.Cells[1].Value }));
                // Escape on the grid disposes the whole window.
                Raise(dgv, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                Assert.True(grid.IsDisposed);

                var csv = Path.Combine(Dir, "view.csv");
                Common.Log.Write(csv, "a,b,c\r\n1,2,3\r\n4,5,6", Global.CharCode.ShiftJIS);
                grid = new ModalWindow();
                // The CSV overload names its columns Columns0, Columns1 and so on, and keeps cell
                // values as strings; the last row reads "4", "5", "6".
                grid.DataGridView(csv);
                dgv = grid.Controls.OfType<Melvomex3DataGridView>().Single();
                Assert.Equal(new[] { "Columns0", "Columns1", "Columns2" }, dgv.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
                Assert.Equal(new object[] { "4", "5", "6" }, dgv.Rows.Cast<DataGridViewRow>().Last().Cells.Cast<DataGridViewCell>().Select(c => c.Value));
                grid.Dispose();
            }
        }

        /// <summary>
        /// The desktop clock: its text format, one clock at a time, snapping to the bottom edge of
        /// the working area, and maximise with Escape back to normal, then closed.
        /// </summary>
        [Fact]
        public void J34_Clock()
        {
            using (var main = Shown())
            {
                // DeskTop shows the clock with the Dark palette; its label text comes from a
                // timer, so clearing it and pumping shows the next update.
                var clock = new Clock(Style.Dark);
                clock.DeskTop();
                Pump(300);
                var label = clock.Controls.OfType<Label>().Single();
                Assert.True(clock.Visible);
                Assert.Equal(Theme.Get(Style.Dark).BackColor, clock.BackColor);
                label.Text = "";
                Pump(300);
                Assert.Matches(@"^\d{4}/\d{2}/\d{2}\(.\) \d{2}:\d{2}:\d{2}$", label.Text);
                var second = new Clock();
                second.DeskTop();
                // While one clock is showing, a second one stays hidden.
                Assert.False(second.Visible);

                // dragged near the bottom edge, the clock snaps to it and stays on screen
                var area = Screen.GetWorkingArea(clock);
                // The clock starts 50 pixels above the bottom of its working area.
                clock.Location = new Point(area.X + 300, area.Bottom - clock.Height - 50);
                Pump();
                // The cursor is put on the clock first, so the drag code sees the real cursor
                // where the raised events say the press happened.
                Cursor.Position = clock.PointToScreen(new Point(5, 5));
                Pump();
                Raise(clock, "OnMouseDown", Click(new Point(5, 5)));
                Raise(clock, "OnMouseMove", Click(new Point(5, 5)));
                Raise(clock, "OnMouseUp", Click(new Point(5, 5)));
                Pump();
                // A press and release with no movement, 50 pixels from the edge, still snaps the
                // clock's bottom to the working area.
                Assert.Equal(area.Bottom, clock.Bottom);

                // a double-click maximises it with a large font, Escape gives the small one back
                Raise(clock, "OnMouseDoubleClick", Click(new Point(5, 5)));
                Pump();
                // Maximised, the label font is 110; the first Escape restores the window and the
                // 20-point font, and a second Escape disposes the clock.
                Assert.Equal(FormWindowState.Maximized, clock.WindowState);
                Assert.Equal(110, label.Font.Size);
                Raise(clock, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Escape));
                Pump();
                Assert.Equal(FormWindowState.Normal, clock.WindowState);
                Assert.Equal(20, label.Font.Size);
                Raise(clock, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Escape));
                Assert.True(clock.IsDisposed);
                second.Dispose();
            }
        }

        /// <summary>
        /// The status-strip label: left clicks cycle Clock, ClockSecond, Memory, DriveInfo and back
        /// to Clock; a right click builds the strip's menu of modes.
        /// </summary>
        [Fact]
        public void J35_SystemInfoLabel()
        {
            var strip = new StatusStrip();
            // DriveInfo mode reports on the drive holding Dir.
            var label = new SystemInfoLabel { DrivePath = Dir, Style = Style.Dark };
            strip.Items.Add(label);
            using (var form = Shown(strip))
            {
                // The label's Bounds are in strip coordinates, so the events go to the strip,
                // which passes them to the item under the point. The move comes first so the strip
                // knows which item is under the mouse.
                var at = new Point(label.Bounds.X + label.Width / 2, label.Bounds.Y + label.Height / 2);
                Action<MouseButtons> click = b =>
                {
                    Raise(strip, "OnMouseMove", Click(at, MouseButtons.None));
                    Raise(strip, "OnMouseDown", Click(at, b));
                    Raise(strip, "OnMouseUp", Click(at, b));
                };
                click(MouseButtons.Left);
                Assert.Equal(SystemInfoType.Clock, label.InfoType);
                // Start begins updates; after 700 ms the text shows the date and time without
                // seconds.
                label.Start();
                Pump(700);
                Assert.Matches(@"^\d{4}/\d{2}/\d{2}\(.\) \d{2}:\d{2}$", label.Text);
                click(MouseButtons.Left);
                Assert.Equal(SystemInfoType.ClockSecond, label.InfoType);
                // The seconds appear right after the click, without waiting for the timer.
                Assert.Matches(@" \d{2}:\d{2}:\d{2}$", label.Text);
                click(MouseButtons.Left);
                Assert.Equal(SystemInfoType.Memory, label.InfoType);
                // Memory text starts with a non-zero digit and a percentage with two decimals, and
                // ends with the part of GetMemoryInfo after its '/'.
                Assert.Matches(@"^[1-9]\S* \(\d+\.\d\d%\) / ", label.Text);
                Assert.EndsWith(Common.SystemInfo.GetMemoryInfo().Split('/')[1], label.Text);
                click(MouseButtons.Left);
                Assert.Equal(SystemInfoType.DriveInfo, label.InfoType);
                Assert.Equal(Common.SystemInfo.GetDiskInfo(Dir), label.Text);
                click(MouseButtons.Left);
                Assert.Equal(SystemInfoType.Clock, label.InfoType);

                // a right click gives the strip the menu of modes, the current one checked
                click(MouseButtons.Right);
                // The right click hands the strip a menu of the four modes in cycle order, with
                // the current mode checked; clicking item 2 selects Memory.
                var menu = strip.ContextMenuStrip;
                Assert.Equal(new[] { "時計", "時計（秒）", "メモリ", "ドライブ" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.True(((ToolStripMenuItem)menu.Items[0]).Checked);
                menu.Show(strip, at);
                Pump();
                Assert.True(menu.Visible);
                menu.Items[2].PerformClick();
                Assert.Equal(SystemInfoType.Memory, label.InfoType);
                menu.Close();
                // Windows gives the label a point of its own: its top right corner is on it
                Raise(label, "OnMouseDown", Click(new Point(label.Width - 2, 1)));
                // A press raised on the label itself also steps the mode, from Memory to
                // DriveInfo.
                Assert.Equal(SystemInfoType.DriveInfo, label.InfoType);
            }
        }

        /// <summary>
        /// Marshalling actions onto the UI thread, skipping disposed controls, disposing tasks with
        /// their token sources, and cancelling ParallelTask.
        /// </summary>
        [Fact]
        public void J49_Tasks()
        {
            using (var form = Shown())
            {
                int ui = Thread.CurrentThread.ManagedThreadId, ran = -1;
                // TaskRun runs the action on the UI thread, so it completes only while Pump
                // handles the marshalled call, and ran must match the UI thread's id.
                var task = form.TaskRun(() => ran = Thread.CurrentThread.ManagedThreadId);
                Pump(3000, () => task.IsCompleted);
                Assert.Equal(ui, ran);
                ran = -1;
                // Invoking from a pool thread marshals the action back onto the UI thread.
                Task.Run(() => form.Invoking(() => ran = Thread.CurrentThread.ManagedThreadId));
                Pump(3000, () => ran != -1);
                Assert.Equal(ui, ran);
                task = UTask.Run(form, () => ran = 0);
                Pump(3000, () => task.IsCompleted);
                Assert.Equal(0, ran);

                // a disposed control skips the action
                var gone = new Control(); gone.Dispose();
                // For a disposed control, the returned task is already complete and the action
                // does not run, so ran keeps 0.
                Assert.True(gone.TaskRun(() => ran = 9).IsCompleted);
                Assert.Equal(0, ran);
            }

            // Dispose ends a task and its token source
            var cts = new CancellationTokenSource();
            // The task blocks on the token's wait handle until cancellation; Dispose with true
            // cancels it, so the task can end, and sets both references to null.
            Task<int> t = Task.Run(() => { cts.Token.WaitHandle.WaitOne(); return 1; });
            UTask.Dispose(ref t, ref cts, true);
            Assert.Null(t); Assert.Null(cts);
            // The token is kept before Dispose, because cts2 itself becomes null.
            var cts2 = new CancellationTokenSource(); var token = cts2.Token;
            Task<int> t2 = Task.FromResult(2);
            TaskUtility.Dispose(ref t2, ref cts2, true);
            Assert.True(token.IsCancellationRequested);
            Assert.Null(t2); Assert.Null(cts2);
            Task done = Task.CompletedTask;
            // The overload with only a task also clears the reference.
            UTask.Dispose(ref done);
            Assert.Null(done);

            // ParallelCancel stops a running ParallelTask
            int count = 0; var ended = new ManualResetEventSlim();
            // 2000 items of 5 ms each take seconds even in parallel. Cancelling after 100 ms, with
            // the end action setting the event, must leave the count between 1 and 1000; eight
            // workers would reach only about 160 items in that time.
            Enumerable.Range(0, 2000).ParallelTask(i => { Interlocked.Increment(ref count); Thread.Sleep(5); }, () => ended.Set());
            Thread.Sleep(100);
            UTaskEx.ParallelCancel();
            Assert.True(ended.Wait(5000));
            Assert.InRange(count, 1, 1000);
            // cancelled before the pool starts it: no exception, the cancel action runs
            for (int n = 0; n < 20; n++)
            {
                // Twenty rounds of cancelling straight after the start try to hit the case where
                // the cancel comes before the pool has started the work.
                ended.Reset();
                new[] { 1 }.ParallelTask(i => { }, () => ended.Set());
                UTaskEx.ParallelCancel();
                Assert.True(ended.Wait(5000));
            }
        }
    }
}
