/*
 * A status-strip label that, once Start runs, refreshes every 500 ms with the time, memory info or
 * drive info chosen by InfoType. A left click steps to the next mode. Any other button builds a
 * context menu of the modes and sets it on the owning strip, and the menu's click handler sets the
 * mode directly. Both paths set _displaySeconds from the new mode and refresh the text at once.
 * Clicks before Start are ignored because the timer is still disabled.
 */
using calvaVan.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public class SystemInfoLabel : ToolStripStatusLabel
    {
        public SystemInfoType InfoType { get; set; }
        public Style Style { get; set; }
        public string DrivePath { get; set; }

        /// <summary>
        /// True only in ClockSecond mode; Update passes it to the clock text.
        /// </summary>
        private bool _displaySeconds = false;
        private static readonly int _threadInterval = 500;
        private Timer _timer;
        /// <summary>
        /// Parent of the owning strip, captured when the label is added; Start copies its font.
        /// </summary>
        private Control _rootControl;
        public ContentAlignment ContentAlignment { get; set; } = ContentAlignment.MiddleRight;
        /// <summary>
        /// Menu entries in display order; the drive entry is skipped while DrivePath is null.
        /// </summary>
        private readonly List<DynamicMenuItem> _list = new List<DynamicMenuItem>()
        {
            new DynamicMenuItem(SystemInfoType.Clock,"時計"),
            new DynamicMenuItem(SystemInfoType.ClockSecond,"時計（秒）"),
            new DynamicMenuItem(SystemInfoType.Memory,"メモリ"),
            new DynamicMenuItem(SystemInfoType.DriveInfo,"ドライブ")
        };

        public SystemInfoLabel() : base()
        {
            Name = nameof(SystemInfoLabel);
            AutoSize = true;
            Spring = true;
            TextAlign = ContentAlignment.MiddleRight;
            // The timer is created disabled, and only Start runs it.
            _timer = new Timer
            {
                Interval = _threadInterval
            };
            _timer.Tick += (s, _e) => Update();
        }

        protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent)
        {
            if (newParent != null)
            {
                _rootControl = newParent.Parent;
            }
        }

        public void Start()
        {
            _timer?.Start();
            if (_rootControl != null)
            {
                Font = _rootControl.Font;
            }
        }

        protected void Update()
        {
            switch (InfoType)
            {
                case SystemInfoType.Memory:
                    Text = SystemInfo.GetMemoryInfo();
                    break;

                case SystemInfoType.DriveInfo:
                    Text = SystemInfo.GetDiskInfo(DrivePath);
                    break;

                // Clock and ClockSecond both land here and differ only by _displaySeconds.
                default:
                    Text = Apps.Time.GetNow(_displaySeconds);
                    break;
            }
        }


        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (_timer.Enabled == false)
            {
                return;
            }

            // The location is relative to this label, so it is tested against the label's own size.
            if (new Rectangle(Point.Empty, Size).Contains(e.Location) == false)
            {
                // A press outside the label removes any menu left on the strip.
                Parent.ContextMenuStrip = null;
                return;
            }

            if (e.Button == MouseButtons.Left)
            {          
                // The cycle is Clock, ClockSecond, Memory, then DriveInfo when DrivePath is set
                // and otherwise back to Clock; DriveInfo goes back to Clock.
                switch (InfoType)
                {
                    case SystemInfoType.Clock:
                        InfoType = SystemInfoType.ClockSecond;
                        break;

                    case SystemInfoType.ClockSecond:
                        InfoType = SystemInfoType.Memory;
                        break;

                    case SystemInfoType.Memory:
                        InfoType = DrivePath != null ? SystemInfoType.DriveInfo : SystemInfoType.Clock;
                        break;

                    default:
                        InfoType = SystemInfoType.Clock;
                        break;
                }
                _displaySeconds = InfoType == SystemInfoType.ClockSecond;
                Update();
                // A left click also removes any menu set by an earlier press.
                Parent.ContextMenuStrip = null;
            }
            else
            {
                var menu = new ContextMenuStrip
                {
                    Renderer = new Melvomex3Renderer(Style),
                    Font = Font
                };

                foreach (var d in _list)
                {
                    // Type is declared as object, so dynamic lets the boxed value be compared with
                    // the enum.
                    if ((dynamic)d.Type == SystemInfoType.DriveInfo && DrivePath == null)
                    {
                        continue;
                    }
                    var item = menu.Items.Add(d.Text, d.Image, ContextMenuItem_Click).ToObject<ToolStripMenuItem>();
                    // Tag holds the mode that ContextMenuItem_Click reads back.
                    item.Tag = d.Type;
                    item.Checked = InfoType == (dynamic)d.Type;
                }
                Parent.ContextMenuStrip = menu;
            }
        }

        private void ContextMenuItem_Click(object sender, EventArgs e)
        {
            var item = sender.ToObject<ToolStripMenuItem>();
            var infoType = item.Tag.ToObject<SystemInfoType>();
            InfoType = infoType;
            _displaySeconds = InfoType == SystemInfoType.ClockSecond;
            Update();
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early once the label is disposed, so the timer is freed only once.
            if (IsDisposed)
            {
                return;
            }

            _timer?.Dispose();
            _timer = null;
            base.Dispose(disposing);
            GC.SuppressFinalize(this);
        }

        ~SystemInfoLabel()
        {
            Dispose(false);
        }
    }
}
