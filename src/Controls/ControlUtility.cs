/*
 * Extension helpers for WinForms controls: centered string formats, caret hiding, a ControlCache
 * kept in Tag, tab lookup by caption, raising a form, finding the main form, and reflection-based
 * double buffering gated on free memory read through WMI. Mouse hooks a control once into a
 * press-and-drag scheme. That scheme runs on static state shared by every registered control.
 * MouseDown records the grab point and time and sets the pressed flag. MouseMove shifts the
 * control by the pointer offset while that flag holds. MouseUp clears the flag and stores the
 * press length that IsClick compares with 173 ms, so only one press is tracked at a time.
 */
using System;
using System.Management;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using calvaVan.Common;
using calvaVan;
using calvaVan.Global;


namespace calvaVan.Controls {
    public static class ControlUtility {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool HideCaret(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern uint GetDoubleClickTime();

        /// <summary>
        /// Both alignments default to Center; the caller owns the returned StringFormat, which is
        /// IDisposable.
        /// </summary>
        public static StringFormat GetStringFormat(StringAlignment horizontalAlign = StringAlignment.Center, StringAlignment verticalAlign = StringAlignment.Center) {
            return new StringFormat() {
                Alignment = horizontalAlign,
                LineAlignment = verticalAlign
            };
        }

        public static void HideCaret(this TextBox textbox) {
            // Reading Handle creates the window handle if the TextBox has none yet, so the native
            // call receives a real window.
            HideCaret(textbox.Handle);
        }

        public static ControlCache SetCache(this Control ctrl, bool isChanged, int index) {
            // The ControlCache returned by UControl.GetCache is updated and written back into Tag,
            // replacing whatever Tag held, so later GetCache calls on this control return this
            // same instance.
            var cache = UControl.GetCache(ctrl);
            cache.IsChanged = isChanged;
            cache.SelectedIndex = index;

            ctrl.Tag = cache;
            return cache;
        }

        /// <summary>
        /// A new cache is returned without being attached, also for a Tag holding another type.
        /// </summary>
        public static ControlCache GetCache(this Control ctrl) {
            return ctrl.Tag as ControlCache ?? new ControlCache();
        }

        /// <summary>
        /// タブページから指定した名称のタブを取得する
        /// </summary>
        /// <param name="tab">TabControl</param>
        /// <param name="tabName">タブ名称</param>
        /// <returns></returns>
        public static TabPage GetTabPage(this TabControl tab, string tabName) {
            // Matches on the page's displayed Text, not its Name; returns the first page whose
            // caption equals tabName exactly, or null when none does.
            return tab.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text == tabName);
        }

        /// <summary>
        /// トップに持ってくる
        /// </summary>
        /// <param name="form">実行対象のフォーム</param>
        public static void BringTopMost(this Form form) {
            // Toggling TopMost on and then off raises the form above other windows without leaving
            // it pinned on top; BringToFront keeps it in front where the window manager drops it back.
            form.TopMost = true;
            form.TopMost = false;
            form.BringToFront();
            form.Focus();
        }
        /// <summary>
        /// AppNameフォームを取得する
        /// </summary>
        /// <returns></returns>
        public static Form GetMainWindow() {
            Form frm = null;
            // Any exception, including one raised while reading Handle, is swallowed, so callers
            // get null rather than an error.
            try {
                IntPtr handle;
                // The first entry in OpenForms is taken as the main window; with no open forms the
                // process main window handle is the fallback.
                if (Application.OpenForms.Count > 0) {
                    handle = Application.OpenForms[0].Handle;
                }
                else {
                    handle = Process.GetCurrentProcess().MainWindowHandle;
                }

                // Control.FromHandle yields null when the handle belongs to no WinForms control in
                // this process, for example a zero MainWindowHandle when no window is shown.
                frm = Common.Convert.ToObject<Form>(Control.FromHandle(handle));
            }
            catch (Exception) {
            }
            return frm;
        }

        /// <summary>
        /// Nothing happens unless one flag is true, and isEnable replaces value with the
        /// free-memory check. Examples: (c, true) turns buffering on, (c, false, true) sets it to
        /// the result of IsEnableDoubleBuffer, and (c, false, false) leaves the control unchanged.
        /// </summary>
        public static void SetDoubleBuffer(this Control ctrl, bool value = false, bool isEnable = false) {
            if (!value && !isEnable) {
                return;
            }

            if (isEnable) {
                value = IsEnableDoubleBuffer();
            }

            // DoubleBuffered is a protected Control property, so it is set through reflection with
            // the Instance and NonPublic flags.
            ctrl
                .GetType()
                .InvokeMember(
                    "DoubleBuffered",
                    BindingFlags.SetProperty |
                    BindingFlags.Instance |
                    BindingFlags.NonPublic,
                    null,
                    ctrl,
                    new object[] { value }
                );
        }

        /// <summary>
        /// FreePhysicalMemory is reported in kilobytes, so 1024 * 1000 * 2 = 2,048,000 KB, roughly
        /// 2 GB free.
        /// </summary>
        private static readonly int _threshold = 1024 * 1000 * 2;
        /// <summary>
        /// メモリ使用状況を取得する
        /// システムが登録しているメモリ量が2GB以上搭載していればDoubleBuffer=true
        /// </summary>
        public static bool IsEnableDoubleBuffer() {
            // The result is false on every failure path: no instance, an unparsable value, or any
            // exception, which is written to the console. Example: 3,000,000 KB free gives true,
            // 1,500,000 KB gives false.
            var isEnable = false;
            try {
                using var managementClass = new ManagementClass("Win32_OperatingSystem");      // システム情報の作成
                using var objCol = managementClass.GetInstances();                             // システム情報の取得
                using var classInstance = objCol.Cast<ManagementObject>().FirstOrDefault();    // インスタンスの取得

                if (classInstance == null) {
                    return isEnable;
                }

                // The value is free memory at the moment of the call, not installed memory, so
                // repeated calls can give different answers.
                if (float.TryParse(classInstance["FreePhysicalMemory"].ToString(), out float result)) {
                    isEnable = result >= _threshold;
                }
                else {
                    return isEnable;
                }
            }
            catch (Exception e) {
                Console.WriteLine($"IsEnableDoubleBuffer => {e}");
            }
            return isEnable;
        }

        /// <summary>
        /// Controls already hooked by Mouse; checking this list keeps handlers from being attached
        /// twice, which would move a control twice per mouse event.
        /// </summary>
        private static readonly List<Control> _registedItems = new List<Control>();

        /// <summary>
        /// フォームのPaintイベント 実装用
        /// </summary>
        /// <param name="ctrl">実行対象ののフォーム</param>
        /// <param name="drag">ドラッグ機能の実装</param>
        public static void Mouse(this Control ctrl, bool drag = false, bool displayRectangle = false) {
            if (_registedItems.Contains(ctrl)) {
                return;
            }

            _registedItems.Add(ctrl);
            // Removing the control on disposal releases the reference held by this static list.
            ctrl.Disposed += (s, e) => _registedItems.Remove(ctrl);
            ctrl.DownAndUp();
            // Without drag only MouseDown and MouseUp are hooked, which is enough for IsClick
            // timing but does not move the control.
            if (drag) {
                // ドラッグをするコントロールのスタイルを変更
                UControl.SetDoubleBuffer(ctrl, true);
                // Only direct child controls get the setting; deeper descendants are not visited.
                ctrl.Controls
                    .Cast<Control>()
                    .ToList()
                    .ForEach(c => UControl.SetDoubleBuffer(c, true));
                ctrl.Drag();
                // The outline painter is added only together with drag, because it draws only
                // while the pressed flag is set.
                if (displayRectangle) {
                    ctrl.Paint += Ctrl_Paint;
                }
            }
        }

        public static bool IsClick() {
            // _timeSpan is the length of the most recent press on any registered control; before
            // any MouseUp it is zero, so this returns true. Example: a 120 ms press counts as a
            // click, a 300 ms press does not.
            return _timeSpan.TotalMilliseconds < 173d;
        }

        public static void SetIsDrag(bool value) {
            // Lets other code set the shared pressed flag; clearing it stops MouseMove from moving
            // the control until the next MouseDown.
            _isDrug = value;
        }

        public static void DragAndDrop(this Control ctrl, Action<string[]> action) {
            // DragEnter shows the Copy effect only for file-drop data and refuses anything else;
            // with a null action only DragEnter is hooked, so nothing handles the drop itself.
            ctrl.AllowDrop = true;
            ctrl.DragEnter += (s, e) => {
                if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                    e.Effect = DragDropEffects.Copy;
                }
                else {
                    e.Effect = DragDropEffects.None;
                }
            };

            if (action != null) {
                ctrl.DragDrop += (s, e) => {
                    // The action receives the dropped paths; the as-cast passes null if the data
                    // is not a string array.
                    action(e.Data.GetData(DataFormats.FileDrop, false) as string[]);
                };
            }
        }

        private static void Ctrl_Paint(object sender, PaintEventArgs e) {
            var ctrl = Common.Convert.ToObject<Control>(sender);
            // While pressed, the surface is wiped to BackColor and outlined; MouseUp invalidates
            // the control so the next paint runs with the flag off and skips the outline.
            if (_isDrug) {
                e.Graphics.Clear(ctrl.BackColor);
                DrawRectangle(e.Graphics, ctrl);
            }
        }

        /// <summary>
        /// Shared by every registered control: grab point in client coordinates, pressed flag,
        /// press start time and last press length.
        /// </summary>
        static Point _mousePoint = new Point(0, 0);
        private static bool _isDrug = false;
        private static DateTime _dateTime;
        private static TimeSpan _timeSpan;
        private static Control _parent;

        /// <summary>
        /// マウスドラッグで押下が有効になったパネルを移動させる
        /// </summary>
        /// <param name="ctrl">ドラッグを適用するパネル</param>
        /// <param name="parent">ドラッグを行わせる親コントロール</param>
        private static void Drag(this Control ctrl, Control parent = null) {
            _parent = parent;

            // Only MouseMove is hooked here; the pressed flag it checks is set and cleared by the
            // handlers added in DownAndUp.
            ctrl.MouseMove += Ctrl_MouseMove;
        }

        private static void Ctrl_MouseMove(object sender, MouseEventArgs e) {
            // Moves happen only between MouseDown and MouseUp, and the right button never moves
            // the control.
            if (!_isDrug || e.Button == MouseButtons.Right) {
                return;
            }

            var ctrl = Common.Convert.ToObject<Control>(sender);
            ctrl.Cursor = Cursors.SizeAll;
            // Docking is dropped because the parent's layout resets the Top and Left of a docked
            // control.
            ctrl.Dock = DockStyle.None;
            // The pointer, relative to the control, is compared with the grab point; moving the
            // control by that difference keeps the grab point under the cursor. Example: grabbed
            // at (10,5), pointer now at (14,9), so Top and Left each grow by 4.
            var point = ctrl.PointToClient(Control.MousePosition);

            // Layout is suspended so that setting Top and Left does not lay out twice; it is then
            // performed once.
            ctrl.SuspendLayout();
            ctrl.Top += point.Y - _mousePoint.Y;
            ctrl.Left += point.X - _mousePoint.X;
            ctrl.ResumeLayout(false);
            ctrl.PerformLayout();
        }

        private static void DownAndUp(this Control ctrl) {
            ctrl.MouseDown += Ctrl_MouseDown;
            ctrl.MouseUp += Ctrl_MouseUp;
        }

        private static void Ctrl_MouseUp(object sender, MouseEventArgs e) {
            _isDrug = false;
            // Press length measured from the time stored in Ctrl_MouseDown, read later by IsClick.
            _timeSpan = DateTime.Now - _dateTime;
            var ctrl = Common.Convert.ToObject<Control>(sender);
            ctrl.Cursor = Cursors.Default;
            // Forces a repaint, which drops the outline drawn by Ctrl_Paint now that the flag is
            // off.
            ctrl.Invalidate();
        }

        private static void Ctrl_MouseDown(object sender, MouseEventArgs e) {
            var ctrl = Common.Convert.ToObject<Control>(sender);
            _isDrug = true;
            // The grab point is stored in this control's client coordinates, which Ctrl_MouseMove
            // compares against.
            _mousePoint = ctrl.PointToClient(Control.MousePosition);
            _dateTime = DateTime.Now;
            // Brought to front so the pressed control draws above its siblings while it moves.
            ctrl.BringToFront();
        }

        /// <summary>
        /// パネルのレイアウトを可視化する(整形時の確認用)
        /// </summary>
        /// <param name="g"></param>
        /// <param name="ctrl"></param>
        static void DrawRectangle(Graphics g, Control ctrl) {
            using (var pen = new Pen(Color.LightSkyBlue, 2f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot }) {
                // The rectangle is inset by half the pen width and shrunk by the full width, so
                // the 2-pixel stroke, centered on its path, stays inside the client area. Example:
                // a 100x50 control gets a rectangle at (1,1) of size 98x48.
                g.DrawRectangle(pen, new Rectangle((int)pen.Width / 2,
                                                   (int)pen.Width / 2,
                                                   (int)(ctrl.Width - pen.Width),
                                                   (int)(ctrl.Height - pen.Width))
                );
            }
        }
    }

    /// <summary>
    /// Settings bag describing how a DataGridView is set up; defaults are fill docking, single cell
    /// borders and every flag off.
    /// </summary>
    public class DataGridViewStyle {
        public List<string> Columns { get; set; } = new List<string>();
        public DockStyle Dock { get; set; } = DockStyle.Fill;
        public DataGridViewCellBorderStyle CellBorderStyle { get; set; } = DataGridViewCellBorderStyle.Single;

        public DataGridViewStyle() { }

        public bool Editable { get; set; } = false;
        public bool CheckBox { get; set; } = false;
        public bool Bolder { get; set; } = false;
        public bool DoubleBuffer { get; set; } = false;
        /// <summary>
        /// Not initialized, so it is null until set.
        /// </summary>
        public Style Style { get; set; }

        /// <summary>
        /// Reports only Editable, so styles that differ elsewhere print the same.
        /// </summary>
        public override string ToString() {
            return $"Editable: {this.Editable}";
        }
    }
}
