/*
 * Gathers WinForms extension helpers: caret hiding and scrolling for text boxes, a ControlCache
 * kept in a control's Tag, tab lookup, window raising, double buffering gated by free memory, file
 * drop, opacity fades, context menu building and image disposal. The largest part lets a control
 * be dragged by the mouse: Mouse registers a control by handle in a shared dictionary and hooks
 * its mouse and paint events. All registered controls share one set of static fields, so MouseDown
 * records the start point and time, MouseMove shifts the target while the drag flag is set, and
 * MouseUp clears the flag and stores the press duration that IsClick reads.
 */
using calvaVan.Common;
using calvaVan.Global;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static calvaVan.Common.WindowsApi;
using Const = calvaVan.Global.Const;

namespace calvaVan.Controls
{
    public static class UControl
    {
        /// <summary>
        /// Compared with the WMI FreePhysicalMemory value, which is given in kilobytes: 1024 * 1000
        /// * 2 = 2,048,000 KB, about 2 GB.
        /// </summary>
        private static readonly int _threshold = 1024 * 1000 * 2;
        /// <summary>
        /// Dotted 2-pixel pen used by Ctrl_Paint for the outline shown while dragging.
        /// </summary>
        private static readonly Pen _pen = new Pen(Color.LightSkyBlue, 2) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot };

        /// <summary>
        /// GetDefaultMenu builds its entries from Open, Paste, Save and Close.
        /// </summary>
        [Flags]
        public enum ContextMenuItems
        {
            None = 0b_0000,
            Open = 0b_0001,
            Copy = 0b_0010,
            Paste = 0b_0011,
            Print = 0b_0100,
            Save = 0b_0101,
            Close = 0b_0110,
            GrayScale = 0b_0110_0100,
            Binary = 0b_0110_0101,
            Sepia = 0b_0110_0110,
            Night = 0b_0110_0111,
        }

        #region Caret [Hide Caret]
        [DllImport("user32.dll", EntryPoint = "HideCaret", CharSet = CharSet.Auto)]
        private static extern bool HideCaret(IntPtr hWnd);
        /// <summary>
        /// Extension overload that passes the text box's window handle to the native HideCaret;
        /// ScrollToBottom calls it after moving the caret.
        /// </summary>
        public static void HideCaret(this TextBox textbox) => HideCaret(textbox.Handle);

        [DllImport("user32.dll", EntryPoint = "GetDoubleClickTime", CharSet = CharSet.Auto)]
        private static extern uint GetDoubleClickTime();
        #endregion

        #region TextBox [Scroll Bottom]
        public static void ScrollToBottom(this TextBox textbox)
        {
            // Putting the selection start at the text length places the caret after the last
            // character, so ScrollToCaret brings the last line into view before the caret is
            // hidden.
            textbox.SelectionStart = textbox.TextLength;
            textbox.ScrollToCaret();
            HideCaret(textbox);
        }
        #endregion

        #region Control [Get ControlCache Object]
        /// <summary>
        /// When Tag holds no ControlCache a fresh one is returned without being stored, so changes
        /// to it are lost unless SetCache is used, which writes the cache back to Tag.
        /// </summary>
        public static ControlCache GetCache(this Control ctrl) => ctrl.Tag as ControlCache ?? new ControlCache();
        public static ControlCache SetCache(this Control ctrl, bool isChanged, int selectedIndex)
        {
            var cache = GetCache(ctrl);
            cache.IsChanged = isChanged;
            cache.SelectedIndex = selectedIndex;
            ctrl.Tag = cache;
            return cache;
        }
        #endregion

        #region TabControl [Get TabPage by Name]
        /// <summary>
        /// Matches on the tab's displayed Text, not its Name, and returns null when no page
        /// matches; with duplicate texts the first page wins.
        /// </summary>
        public static TabPage GetTabPage(this TabControl tab, string tabName) => tab.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text == tabName);
        #endregion

        #region Form [Bring Window Top Front]
        /// <summary>
        /// Setting TopMost to true raises the form above other windows. Restoring the old value
        /// afterwards keeps its z-order behaviour unchanged; BringToFront keeps it in front where
        /// the window manager drops it back then.
        /// </summary>
        public static void BringTopMost(this Form form)
        {
            var res = form.TopMost;
            form.TopMost = true;
            form.TopMost = res;
            form.BringToFront();
        }
        /// <summary>
        /// Looks up the form behind the current foreground window; Control.FromHandle only finds
        /// windows of this process, and any exception along the way leaves the result null.
        /// </summary>
        public static Form GetMainWindow()
        {
            Form ret = null;
            try
            {
                IntPtr hWnd = GetForegroundWindow();
                ret = Control.FromHandle(hWnd).ToObject<Form>();
            }
            catch (Exception) { }
            return ret;
        }
        #endregion

        #region Form [Caption]
        /// <summary>
        /// Example: product "App" with version "1.2.0" gives the title "App - 1.2.0".
        /// </summary>
        public static void Caption(this Form form) => form.Text = Application.ProductName + " - " + Application.ProductVersion;
        #endregion

        #region DoubleBuffered [Auto Enable]
        /// <summary>
        /// Nothing happens when both flags are false. With isEnable the value argument is replaced
        /// by the memory check, so SetDoubleBuffer(c, true) turns buffering on, while
        /// SetDoubleBuffer(c, false, true) turns it on only with enough free memory. DoubleBuffered
        /// is protected, hence the reflection call with NonPublic.
        /// </summary>
        public static void SetDoubleBuffer(this Control ctrl, bool value = false, bool isEnable = false)
        {
            if (value || isEnable)
            {
                if (isEnable) value = IsEnableDoubleBuffer();
                ctrl.GetType().InvokeMember("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetProperty, null, ctrl, new object[] { value });
            }
        }

        /// <summary>
        /// Reads FreePhysicalMemory of the first Win32_OperatingSystem instance and returns true
        /// when it is at least _threshold; no instance, an unparsable value or a failing query
        /// (logged to the console) all give false.
        /// </summary>
        public static bool IsEnableDoubleBuffer()
        {
            var ret = false;
            try
            {
                using var mc = new ManagementClass("Win32_OperatingSystem");
                using var instances = mc.GetInstances();
                using var inst = instances.Cast<ManagementObject>().FirstOrDefault();
                if (inst == null) return ret;
                if (float.TryParse(inst["FreePhysicalMemory"].ToString(), out float result))
                    ret = result >= _threshold;
                else
                    return ret;
            }
            catch (Exception e)
            {
                Console.WriteLine($"IsEnableDoubleBuffer => {e}");
            }
            return ret;
        }
        #endregion

        #region Control [Invoke Mouse Move]
        /// <summary>
        /// Registration record for one draggable control: EventTarget is the control that moves,
        /// FireTarget the child whose mouse events start the drag, Enable gates MouseDown, and
        /// DefaultColor remembers the original BackColor for SetBackColor.
        /// </summary>
        internal class MouseEventItem
        {
            internal Control EventTarget { get; set; } = null;
            internal Control FireTarget { get; set; } = null;
            internal bool Enable { get; set; } = true;
            internal Color DefaultColor { get; set; }
            internal MouseEventItem() { }
            internal MouseEventItem(Control eventTarget, Control fireTarget) : this()
            {
                EventTarget = eventTarget;
                FireTarget = fireTarget;
            }
        }

        private static Point _mousePoint = new Point(0, 0);
        /// <summary>
        /// Keyed by the handle of the control whose mouse events are hooked; reading Handle creates
        /// the window handle if it does not exist yet.
        /// </summary>
        private static readonly Dictionary<IntPtr, MouseEventItem> _eventItems = new Dictionary<IntPtr, MouseEventItem>();
        /// <summary>
        /// Registers once per handle, so a second call for the same control or child returns at
        /// once, and the entry is removed when that control is disposed. Down and up handlers are
        /// always hooked, but a Fill-docked control with no child and drag false gets no move
        /// handler and is never moved. With displayRectangle the outline is painted on ctrl even
        /// when the events come from a child.
        /// </summary>
        public static void Mouse(this Control ctrl, bool drag = false, Control child = null, bool displayRectangle = false)
        {
            var ptr = child?.Handle ?? ctrl.Handle;
            if (_eventItems.ContainsKey(ptr)) return;
            _eventItems.Add(ptr, new MouseEventItem(ctrl, child));
            (child ?? ctrl).Disposed += (s, e) => _eventItems.Remove(ptr);
            if (child != null) DownAndUp(child);
            else DownAndUp(ctrl);
            if (!drag && ctrl.Dock == DockStyle.Fill && child == null) { Console.WriteLine("Dock.Fill"); return; }
            if (child != null) child.MouseMove += Ctrl_MouseMove;
            else ctrl.MouseMove += Ctrl_MouseMove;
            if (displayRectangle) ctrl.Paint += Ctrl_Paint;
        }
        /// <summary>
        /// True when the last press lasted under 173 ms, for example a 120 ms press; it reflects
        /// whichever registered control was released last.
        /// </summary>
        public static bool IsClick() => _timeSpan.TotalMilliseconds < 173;
        private static void DownAndUp(this Control ctrl)
        {
            // Double buffering is forced on here without the memory check.
            SetDoubleBuffer(ctrl, true);
            ctrl.MouseDown += Ctrl_MouseDown;
            ctrl.MouseUp += Ctrl_MouseUp;
        }

        /// <summary>
        /// Lets other code start or cancel a drag; while the flag is false MouseMove and Paint do
        /// nothing.
        /// </summary>
        public static void SetIsDrag(bool value) => _isDrug = value;
        private static bool _isDrug;

        private static DateTime _dateTime;
        private static TimeSpan _timeSpan;
        /// <summary>
        /// Unregistered or disabled controls never start a drag. The start point is taken in the
        /// sender's client coordinates, the same space as the MouseEventArgs seen later in
        /// MouseMove.
        /// </summary>
        static void Ctrl_MouseDown(object sender, MouseEventArgs e)
        {
            var ctrl = (Control)sender;
            if (!_eventItems.ContainsKey(ctrl.Handle)) return;
            if (!_eventItems[ctrl.Handle].Enable) return;
            _isDrug = true;
            _mousePoint = ctrl.PointToClient(Control.MousePosition);
            _dateTime = DateTime.Now;
        }

        /// <summary>
        /// The first call stores the current BackColor, so later calls always adjust from that
        /// original colour rather than from an already adjusted one.
        /// </summary>
        private static void SetBackColor(Control ctrl)
        {
            if (_eventItems[ctrl.Handle].DefaultColor == Color.Empty) _eventItems[ctrl.Handle].DefaultColor = ctrl.BackColor;
            ctrl.BackColor = _eventItems[ctrl.Handle].DefaultColor.GetAdjustColor(10);

        }

        /// <summary>
        /// Clears the drag flag on any release and measures the time since the last MouseDown,
        /// which IsClick then compares.
        /// </summary>
        static void Ctrl_MouseUp(object sender, MouseEventArgs e)
        {
            _isDrug = false;
            _timeSpan = DateTime.Now - _dateTime;
        }

        /// <summary>
        /// Right-button moves are ignored. The target moves by the pointer's offset from the start
        /// point; when the sender is the target or lies inside it, the start point stays under the
        /// pointer: pressing at (10, 5) and moving to (15, 5) shifts the target 5 pixels right,
        /// after which the pointer is again at (10, 5) in client terms. A handle missing from the
        /// dictionary throws and is only logged.
        /// </summary>
        static void Ctrl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDrug || e.Button == MouseButtons.Right) return;
            try
            {
                var ctrl = (Control)sender;
                var targetCtrl = _eventItems[ctrl.Handle].EventTarget ?? _eventItems[ctrl.Handle].FireTarget;
                targetCtrl.Left += e.X - _mousePoint.X;
                targetCtrl.Top += e.Y - _mousePoint.Y;
            }
            catch (Exception x)
            {
                Console.WriteLine(x);
            }
        }

        /// <summary>
        /// A zero handle or one never registered is ignored; a disabled entry keeps its handlers,
        /// but MouseDown no longer starts a drag.
        /// </summary>
        public static void SetEnable(IntPtr ptr, bool value)
        {
            if (ptr == IntPtr.Zero) return;
            if (_eventItems.ContainsKey(ptr))
                _eventItems[ptr].Enable = value;
        }

        /// <summary>
        /// While dragging, the control is cleared to its BackColor and outlined. Insetting by half
        /// the pen width keeps the line inside: with width 2 the rectangle starts at (1, 1) and is
        /// Width - 2 by Height - 2.
        /// </summary>
        static void Ctrl_Paint(object sender, PaintEventArgs e)
        {
            if (!_isDrug) return;
            var ctrl = (Control)sender;
            e.Graphics.Clear(ctrl.BackColor);
            e.Graphics.DrawRectangle(_pen, new Rectangle((int)_pen.Width / 2, (int)_pen.Width / 2, ctrl.Width - (int)_pen.Width, ctrl.Height - (int)_pen.Width));
        }
        #endregion

        #region Drag&Drop [DragEvent & DragDropEvent]
        /// <summary>
        /// ドラッグ/ドロップ有効
        /// </summary>
        public static void DragAndDrop(this Control ctrl, Action<string[]> action)
        {
            // The copy effect is shown only for file drops, so other data is refused and DragDrop
            // never fires for it; the action receives the dropped file paths.
            ctrl.AllowDrop = true;
            ctrl.DragEnter += delegate (object s, DragEventArgs e)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    e.Effect = DragDropEffects.Copy;
                else
                    e.Effect = DragDropEffects.None;
            };

            ctrl.DragDrop += delegate (object s, DragEventArgs e)
            {
                action((string[])e.Data.GetData(DataFormats.FileDrop, false));
            };
        }
        #endregion

        #region Form [Transition Effect]
        private enum FadeType
        {
            In,
            Out
        }

        public static void FadeIn(this Form form, int fadeDuration = 200) => Fade(form, FadeType.In, fadeDuration, null);
        public static void FadeOut(this Form form, int fadeDuration = 200, Action action = null) => Fade(form, FadeType.Out, fadeDuration, action);
        /// <summary>
        /// A null or disposed form is skipped. Opacity is set to its start value at once, then a 10
        /// ms timer steps it by 10 / fadeDuration and clamps it at the end value, so 200 ms gives
        /// 0.05 per tick, about 20 ticks. On reaching the end the optional action runs and the
        /// timer is disposed; a zero duration makes the step infinite, so the first tick finishes
        /// the fade.
        /// </summary>
        private static void Fade(Form form, FadeType fadeType, int fadeDuration, Action action)
        {
            if (form == null || form.IsDisposed) return;
            var isFadeIn = fadeType == FadeType.In;
            var startOpacity = isFadeIn ? 0 : 1;
            var endOpacity = isFadeIn ? 1 : 0;
            form.Opacity = startOpacity;

            var timerInterval = 10;
            var showInTimer = new Timer { Interval = timerInterval };
            showInTimer.Tick += delegate
            {
                var addValue = timerInterval / (double)fadeDuration;
                form.Opacity = isFadeIn
                    ? Math.Min(form.Opacity + addValue, endOpacity)
                    : Math.Max(form.Opacity - addValue, endOpacity);

                if (form.Opacity == endOpacity)
                {
                    action?.Invoke();
                    showInTimer.Dispose();
                    showInTimer = null;
                }
            };
            showInTimer.Start();
        }
        #endregion

        #region Control [Display ContextMenu Controls]
        /// <summary>
        /// ユーザー定義のメニューを動的に作成する
        /// </summary>
        public static Melvomex3ContextMenuStrip CreateMenu(this Melvomex3ContextMenuStrip cms, List<DynamicMenuItem> menus, EventHandler handler)
        {
            // menus must not be null either, since the foreach over it would throw. Existing items
            // are cleared so repeated calls rebuild the menu instead of appending to it.
            if (cms == null)
                throw new ArgumentNullException();
            if (cms.Items.Count > 0)
                cms.Items.Clear();

            foreach (var data in menus)
            {
                ToolStripMenuItem tsmi;
                // A parent with children gets no click handler; each child gets the handler, its
                // Type as Tag, its checked and enabled state, and a shortcut only when HotKey is
                // not None.
                if (data.HasChild)
                {
                    tsmi = cms.Items.Add(data.Text).ToObject<ToolStripMenuItem>();
                    var items = tsmi.DropDown.Items;
                    items.AddRange(data.Children.Select(m =>
                    {
                        var t = new ToolStripMenuItem { Text = m.Text, Image = m.Image };
                        if (handler != null) t.Click += handler;
                        t.Tag = m.Type;
                        t.Checked = m.Checked;
                        t.Enabled = m.Enable;
                        if (m.HotKey != Const.HotKeys.None) SetHotKeys(m, t);
                        return t;
                    }).ToArray());
                }
                else
                    tsmi = cms.Items.Add(data.Text, data.Image, handler).ToObject<ToolStripMenuItem>();
                // Top-level items of both kinds get Tag, Checked, Enabled and a shortcut; the same
                // strip instance is returned, allowing chained calls.
                tsmi.Tag = data.Type;
                tsmi.Checked = data.Checked;
                tsmi.Enabled = data.Enable;
                SetHotKeys(data, tsmi);
            }
            return cms;
        }

        /// <summary>
        /// HotKey is cast straight to Keys; a value that ShortcutKeys rejects throws, is logged,
        /// and leaves the item without a shortcut.
        /// </summary>
        private static void SetHotKeys(DynamicMenuItem data, ToolStripMenuItem tsmi)
        {
            try
            {
                if (data.HotKey != Const.HotKeys.None) tsmi.ShortcutKeys = (Keys)data.HotKey;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Console.WriteLine($"Invalid Key => {data.HotKey}");
            }
        }

        /// <summary>
        /// デフォルトのメニュー
        /// </summary>
        public static List<DynamicMenuItem> GetDefaultMenu()
        {
            return new List<DynamicMenuItem>()
            {
                new DynamicMenuItem(ContextMenuItems.Open    ,"開く"         ,null, false, true, Const.HotKeys.Open   ),
                new DynamicMenuItem(ContextMenuItems.Paste   ,"貼り付け"     ,null, false, true, Const.HotKeys.Paste  ),
                new DynamicMenuItem(ContextMenuItems.Save    ,"保存"         ,null, false, true, Const.HotKeys.Save   ),
                new DynamicMenuItem(ContextMenuItems.Close   ,"閉じる"       ,null, false, true, Const.HotKeys.Close  )
            };
        }
        #endregion

        #region PictureBox [Image Dispose]
        /// <summary>
        /// Disposing first frees the image's resources, and clearing Image afterwards stops the
        /// PictureBox from painting the disposed image.
        /// </summary>
        public static void ImageDispose(this PictureBox pbx)
        {
            pbx.Image?.Dispose();
            pbx.Image = null;
        }
        #endregion
    }
}
