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
    public class ControlsTests
    {
        static readonly string Dir = Directory.CreateDirectory("/tmp/calvaVan-controls").FullName;

        /// <summary>Runs the message loop of this thread for a while, or until done.</summary>
        static void Pump(int ms = 200, Func<bool> done = null)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end && !(done?.Invoke() ?? false)) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>Calls a control's protected On... handler, as the message loop would.</summary>
        static void Raise(object target, string method, EventArgs e) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { e.GetType() }, null).Invoke(target, new object[] { e });

        static Form Shown(params Control[] controls)
        {
            var form = new Form { Size = new Size(900, 700), StartPosition = FormStartPosition.Manual, Location = new Point(10, 10) };
            form.Controls.AddRange(controls);
            form.Show();
            Pump();
            return form;
        }

        static Color Pixel(Control c, int x, int y)
        {
            using (var bmp = new Bitmap(c.Width, c.Height))
            {
                c.DrawToBitmap(bmp, new Rectangle(0, 0, c.Width, c.Height));
                return Color.FromArgb(bmp.GetPixel(x, y).ToArgb());
            }
        }

        static Color Rgb(Color c) => Color.FromArgb(c.R, c.G, c.B);

        enum Fruit
        {
            [Description("りんご")] Apple,
            Banana,
            [Browsable(false)] Hidden,
        }

        [Fact]
        public void J28_Themes()
        {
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
            var panel = new Panel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { button, text, list, tab, bar, dgv, link });
            using (var form = Shown(panel, strip))
            {
                Theme.Set(form, Style.Dark);
                Pump();
                Assert.Equal(theme.BackColor, form.BackColor);
                Assert.Equal(theme.BackColor, panel.BackColor);
                Assert.Equal(theme.BackColorSub, button.BackColor);
                Assert.Equal(FlatStyle.Flat, button.FlatStyle);
                Assert.Equal(theme.ForeColor, text.ForeColor);
                Assert.Equal(BorderStyle.FixedSingle, list.BorderStyle);
                Assert.IsType<Melvomex3Renderer>(strip.Renderer);
                Assert.Equal(theme.BackColorSub, strip.BackColor);
                Assert.Equal(theme.SelectionBackColor, tab.BorderColor);
                Assert.Equal(theme.ChartColor, bar.BarColor);
                Assert.Equal(Style.Dark, dgv.Style);
                Assert.Equal(theme.BackColorSub, dgv.BackgroundColor);
                Assert.Equal(theme.SelectionBackColor, link.LinkColor);
                // a single-line box is highlighted while it has the focus
                text.Focus(); Pump();
                Assert.NotEqual(theme.BackColorSub, text.BackColor);
                button.Focus(); Pump();
                Assert.Equal(theme.BackColorSub, text.BackColor);

                // the renderer paints a menu with its colour table
                var menu = new ContextMenuStrip { Renderer = new Melvomex3Renderer(Style.Ocean) };
                menu.Items.Add("item");
                menu.Show(form, new Point(20, 20));
                Pump();
                Assert.Equal(Theme.Get(Style.Ocean).BackColor, Melvomex3ColorTable.BackColor);
                Assert.Equal(Rgb(Melvomex3ColorTable.BackColor), Pixel(menu, menu.Width - 3, menu.Height / 2));
                menu.Close();

                // Common.Theme does the same for its own Style
                Common.Theme.Set(form, Common.Style.Sakura);
                Assert.Equal(Common.Theme.Get(Common.Style.Sakura).BackColor, form.BackColor);
                Assert.Equal(Common.Theme.Get(Common.Style.Sakura).BackColorSub, button.BackColor);
                Assert.IsType<Melvomex3Renderer>(strip.Renderer);
            }
        }

        [Fact]
        public void J29_ThemedControls()
        {
            var button = new Melvomex3Button(Style.Dark) { Text = "ボタン", Bounds = new Rectangle(10, 10, 120, 40) };
            var combo = new Melvomex3ComboBox { Bounds = new Rectangle(150, 10, 200, 30), ChartDisplay = ChartDisplay.Display };
            var styles = new Melvomex3ComboBox { Bounds = new Rectangle(370, 10, 200, 30) };
            var date = new Melvomex3DateTimePicker { Bounds = new Rectangle(10, 60, 200, 30) };
            var scroll = new Melvomex3VScrollBar { Bounds = new Rectangle(600, 10, 20, 200), Enabled = false };
            var tab = new Melvomex3TabControl { Bounds = new Rectangle(10, 110, 300, 150) };
            tab.TabPages.Add("一"); tab.TabPages.Add("二");
            var bar = new Melvomex3ProgressBar { Bounds = new Rectangle(10, 280, 300, 30), Value = 50 };
            var cms = new Melvomex3ContextMenuStrip(Style.Dark);
            var menus = UControl.GetDefaultMenu();
            menus.Add(new DynamicMenuItem("parent", "親") { Children = { new DynamicMenuItem("child", "子", null, true, true, Global.Const.HotKeys.Copy) } });
            var clicked = new List<object>();
            cms.CreateMenu(menus, (s, e) => clicked.Add(((ToolStripItem)s).Tag));
            Assert.Equal(5, cms.Items.Count);
            Assert.Equal(Keys.Control | Keys.O, ((ToolStripMenuItem)cms.Items[0]).ShortcutKeys);
            var child = (ToolStripMenuItem)((ToolStripMenuItem)cms.Items[4]).DropDownItems[0];
            Assert.True(child.Checked);
            Assert.Equal(Keys.Control | Keys.C, child.ShortcutKeys);
            cms.Items[2].PerformClick(); child.PerformClick();
            Assert.Equal(new object[] { UControl.ContextMenuItems.Save, "child" }, clicked);

            using (var form = Shown(button, combo, styles, date, scroll, tab, bar))
            {
                Theme.Set(form, Style.Dark);
                combo.Initialize(new[] { "a", "b" }, "b");
                Assert.Equal("b", combo.SelectedItem);
                styles.Initialize(Style.Dark);
                Assert.Equal("ダーク", styles.SelectedItem);
                Assert.Equal(Style.Dark, styles.GetEnumValue<Style>());
                styles.Initialize(Fruit.Banana);
                Assert.Equal(new[] { "りんご", "Banana" }, styles.Items.Cast<object>().Select(o => $"{o}"));
                Assert.Equal(Fruit.Banana, styles.GetEnumValue<Fruit>());
                styles.SelectedIndex = 0;
                Assert.Equal(Fruit.Apple, styles.GetEnumValue<Fruit>());

                combo.Items.Clear();
                combo.Items.Add(new ComboBoxItem { Text = "録画", Count = 1234, Parcent = 50 });
                combo.SelectedIndex = 0;
                Assert.Equal("録画 (1,234) [50.00%]", combo.Items[0].ToString());
                cms.Show(form, new Point(400, 300));
                tab.SelectedIndex = 1;
                button.Focus();
                Pump(400);
                // screenshot here: import -window root -display :105 /tmp/issue5-shot.png
                if (Environment.GetEnvironmentVariable("ISSUE5_SHOT") != null) Pump(5000);
                Assert.Equal(Rgb(bar.BarColor), Pixel(bar, 10, 15));
                Assert.Equal(Rgb(bar.BackColor), Pixel(bar, 290, 15));
                // the percentage bar is drawn at the right of the item, half its width
                using (var bmp = new Bitmap(200, 30))
                using (var g = Graphics.FromImage(bmp))
                {
                    Raise(combo, "OnDrawItem", new DrawItemEventArgs(g, combo.Font, new Rectangle(0, 0, 200, 30), 0, DrawItemState.None));
                    Assert.Equal(Rgb(combo.ChartColor), bmp.GetPixel(150, 15));
                    Assert.Equal(Rgb(combo.BackColor), Color.FromArgb(bmp.GetPixel(60, 3).ToArgb()));
                }
                Assert.True(cms.Visible);
                cms.Close();
            }
        }

        [Fact]
        public void J49_Tasks()
        {
            using (var form = Shown())
            {
                int ui = Thread.CurrentThread.ManagedThreadId, ran = -1;
                var task = form.TaskRun(() => ran = Thread.CurrentThread.ManagedThreadId);
                Pump(3000, () => task.IsCompleted);
                Assert.Equal(ui, ran);
                ran = -1;
                Task.Run(() => form.Invoking(() => ran = Thread.CurrentThread.ManagedThreadId));
                Pump(3000, () => ran != -1);
                Assert.Equal(ui, ran);
                task = UTask.Run(form, () => ran = 0);
                Pump(3000, () => task.IsCompleted);
                Assert.Equal(0, ran);

                // a disposed control skips the action
                var gone = new Control(); gone.Dispose();
                Assert.True(gone.TaskRun(() => ran = 9).IsCompleted);
                Assert.Equal(0, ran);
            }

            // Dispose ends a task and its token source
            var cts = new CancellationTokenSource();
            Task<int> t = Task.Run(() => { cts.Token.WaitHandle.WaitOne(); return 1; });
            UTask.Dispose(ref t, ref cts, true);
            Assert.Null(t); Assert.Null(cts);
            var cts2 = new CancellationTokenSource(); var token = cts2.Token;
            Task<int> t2 = Task.FromResult(2);
            TaskUtility.Dispose(ref t2, ref cts2, true);
            Assert.True(token.IsCancellationRequested);
            Assert.Null(t2); Assert.Null(cts2);
            Task done = Task.CompletedTask;
            UTask.Dispose(ref done);
            Assert.Null(done);

            // ParallelCancel stops a running ParallelTask
            int count = 0; var ended = new ManualResetEventSlim();
            Enumerable.Range(0, 2000).ParallelTask(i => { Interlocked.Increment(ref count); Thread.Sleep(5); }, () => ended.Set());
            Thread.Sleep(100);
            UTaskEx.ParallelCancel();
            Assert.True(ended.Wait(5000));
            Assert.InRange(count, 1, 1000);
        }
    }
}
