/*
 * Shows a borderless, always-on-top clock window. Its label is refreshed from Time.GetNow every
 * 100 ms, and the user can drag it, double-click to maximize it, or close it with Escape. The
 * static fields are shared by every Clock: _isShow lets DeskTop show only one clock until the
 * shown one is disposed, and _clockLocation carries the last dragged position to the next clock's
 * OnLoad. Mouse events on the label are forwarded to the form's own overrides, so a drag works
 * over the label or the form. During a drag, OnMouseMove moves the window and works out a location
 * snapped to nearby screen edges, and OnMouseUp applies it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using calvaVan.Apps;
using calvaVan.Common;

namespace calvaVan.Controls
{
    public class Clock : Form
    {
        /// <summary>
        /// Pointer position in the form's client coordinates at mouse-down; each move shifts the
        /// window by how far the pointer has moved from this point.
        /// </summary>
        private static Point _mousePoint = new Point(0, 0);
        /// <summary>
        /// Last dragged position, kept across Clock instances; it stays (0,0) until a first drag,
        /// which sends OnLoad to its default placement.
        /// </summary>
        private static Point _clockLocation;
        private static Form _parent;
        private static bool _isShow;

        /// <summary>
        /// True between a left-button press and its release while not maximized; it pauses the text
        /// refresh and lets mouse moves shift the window.
        /// </summary>
        private bool _isDrug;

        private readonly Theme _theme;
        private Label _clockLabel;

        /// <summary>
        /// Serves both as the timer interval in milliseconds and as the pixel distance used for
        /// default placement and edge snapping.
        /// </summary>
        private const int _threshold = 100;
        private Rectangle _screen;
        private Timer _timer;

        public Clock(Style style = Style.Bright)
        {
            _theme = Theme.Get(style);
            Initialize();
        }

        public void DeskTop()
        {
            if (_isShow)
            {
                Console.WriteLine("すでに開いています");
                return;
            }
            _isShow = true;
            Show();
        }

        private void Initialize()
        {
            if (_isShow)
            {
                return;
            }

            if (_parent == null)
            {
                _parent = UControl.GetMainWindow();
            }
            _screen = Screen.GetWorkingArea(_parent);
            BackColor = _theme.BackColor;
            ForeColor = _theme.ForeColor;
            MaximizeBox = false;
            MinimizeBox = false;
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            KeyPreview = true;
            ShowInTaskbar = false;
            ControlBox = false;
            Text = "";
            DoubleBuffered = true;
            _clockLabel = new Label()
            {
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 0),
                Padding = new Padding(10, 10, 10, 10),
                Font = new Font(Font.FontFamily, 20F),
                Text = Time.GetNow(true),
                Width = 370,
                Height = 47
            };

            UControl.SetDoubleBuffer(_clockLabel, true);

            _timer = new Timer
            {
                Interval = _threshold,
                Enabled = true
            };
            _timer.Tick += Timer_Tick;

            Disposed += Clock_Disposed;
            PreviewKeyDown += Clock_PreviewKeyDown;

            Capture = true;
            // The label covers the form, so its mouse events go to the form's handlers; the drag
            // code takes the pointer from Control.MousePosition, not from the label-relative e.
            _clockLabel.MouseMove += (s, e) => OnMouseMove(e);
            _clockLabel.MouseDown += (s, e) => OnMouseDown(e);
            _clockLabel.MouseUp += (s, e) => OnMouseUp(e);
            _clockLabel.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
 
            Controls.Add(_clockLabel);
            ResumeLayout(false);
        }

        private void AdjustFontSize(FormWindowState state)
        {
            // Normal size uses 20 points and maximized uses 110; the label is then re-centered
            // because AutoSize changes its size with the font. The state is the one just set, as
            // Mono reads WindowState back from the window manager only later.
            int fontSize = state == FormWindowState.Normal ? 20 : 110;
            _clockLabel.Font = new Font(_clockLabel.Font.FontFamily, fontSize);
            _clockLabel.Location = Rect.GetCenter_Container(ClientSize, _clockLabel.Size);
        }

        private void Clock_Disposed(object s, EventArgs e)
        {
            // Disposing, including by Escape, clears _isShow so that DeskTop can show a new clock,
            // then unhooks and frees the timer.
            _isShow = false;
            if (_timer != null)
            {
                _timer.Tick -= Timer_Tick;
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void Clock_PreviewKeyDown(object s, PreviewKeyDownEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                // Escape first restores a maximized clock and closes it only from normal size.
                if (WindowState == FormWindowState.Maximized)
                {
                    WindowState = FormWindowState.Normal;
                    AdjustFontSize(FormWindowState.Normal);
                }
                else
                {
                    Dispose();
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_isDrug)
            { 
                return;
            }

            _clockLabel.Text = Time.GetNow(true);
        }

        protected override void OnResize(EventArgs e)
        {
            // Resize can fire while the form is built, before a handle exists; the label is
            // centered only once the handle exists.
            if (IsHandleCreated == false)
            {
                return;
            }

            _clockLabel.Location = Rect.GetCenter_Container(ClientSize, _clockLabel.Size);
            base.OnResize(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // X > 0 stands in for "has been dragged", so a stored position with X at 0 or less,
            // e.g. snapped to a left edge at 0, falls back to the default placement.
            if (_clockLocation.X > 0)
            {
                Location = _clockLocation;
            }
            else
            {
                var area = Screen.GetWorkingArea(_parent);
                // The default is 100 pixels right of and below the parent's working-area corner,
                // e.g. (100, 100) on a work area starting at (0, 0).
                Location = new Point(area.X + _threshold, area.Y + _threshold);
            }

            // The form is sized to the auto-sized label, so the window fits the text.
            ClientSize = _clockLabel.Size;
            base.OnLoad(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_isDrug == false)
            {
                return;
            }

            var currentPoint = PointToClient(Control.MousePosition);
            _screen = Screen.GetWorkingArea(this);
            // The pointer is read in client coordinates before the window moves, so adding its
            // shift from _mousePoint to Left and Top keeps the grab point under the pointer.
            Left += currentPoint.X - _mousePoint.X;
            Top += currentPoint.Y - _mousePoint.Y;
            _clockLocation = new Point(Left, Top);
            // The background is reset on each move and changed again by any edge branch, so it
            // shows when the release will snap.
            _clockLabel.BackColor = _theme.BackColor;

            // 左
            if (Left - _screen.Left < _threshold)
            {
                _clockLabel.BackColor = UColor.GetAdjustColor(_theme.BackColor, 50);
                // Only the stored location snaps; the window stays where it was dragged until
                // OnMouseUp applies _clockLocation.
                _clockLocation.X = _screen.Left;
            }
            else if (_screen.X + _screen.Width - (Left + Width) < _threshold)
            {
                _clockLabel.BackColor = UColor.GetAdjustColor(_theme.BackColor, 50);
                // Example for the right edge: a work area with X 0 and Width 1920 and a window 370
                // wide at Left 1500 leaves 50 pixels, which is under 100, so X becomes 1920 - 370
                // + 0 = 1550.
                _clockLocation.X = _screen.Width - Width + _screen.X;
            }

            // The vertical edges are checked apart from the horizontal ones, so a drag into a
            // corner snaps on both axes.
            if (Top - _screen.Top < _threshold)
            {
                _clockLabel.BackColor = UColor.GetAdjustColor(_theme.BackColor, 50);
                _clockLocation.Y = _screen.Top;
            }
            else if (_screen.Y + _screen.Height - (Top + Height) < _threshold)
            {
                _clockLabel.BackColor = UColor.GetAdjustColor(_theme.BackColor, 50);
                // Aligns the bottom edge of the window with the bottom edge of the working area.
                _clockLocation.Y = _screen.Height - Height + _screen.Y;
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A maximized clock cannot be dragged.
            if (WindowState == FormWindowState.Maximized)
            {
                return;
            }

            // The right button does not start a drag.
            if (e.Button == MouseButtons.Right)
            {
                return;
            }
            _isDrug = true;
            Opacity = 0.78;
            Cursor = Cursors.SizeAll;
            _mousePoint = PointToClient(Control.MousePosition);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            Capture = true;
            _isDrug = false;
            Opacity = 1;
            Cursor = Cursors.Default;
            // Applies the position, possibly snapped, that the last move worked out.
            Location = _clockLocation;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                return;
            }
            if (WindowState == FormWindowState.Normal)
            {
                WindowState = FormWindowState.Maximized;
                AdjustFontSize(FormWindowState.Maximized);
            }
            else
            {
                WindowState = FormWindowState.Normal;
                AdjustFontSize(FormWindowState.Normal);
            }
            base.OnMouseDoubleClick(e);
        }
    }
}
