/*
 * A themed push button that paints its own face. The constructors turn on user painting and double
 * buffering, and the Style overload takes the focus-ring colour from the theme's ChartColor. The
 * mouse enter and leave overrides keep a hover flag. OnMouseMove uses that flag to pick the
 * cursor, and OnPaint uses it to set the gradient strength. The StringFormat that centres the
 * caption lives as long as the control and is released in Dispose.
 */
using calvaVan.Common;
using calvaVan.Pictures;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public class Melvomex3Button : Button
    {
        public Style Style { get; set; }
        /// <summary>
        /// Flipped on every enter and every leave instead of being set. It is read by OnMouseMove
        /// to show the hand cursor and by OnPaint to choose the gradient amount.
        /// </summary>
        private bool _isHover;
        private StringFormat _stringFormat = Images.GetStringFormat(StringAlignment.Center, StringAlignment.Center);
        private Color _selectedColor = Color.Salmon;

        public Melvomex3Button()
        {
            // With UserPaint on, OnPaint draws the whole face, and double buffering keeps the
            // Clear-then-draw sequence from flickering.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        public Melvomex3Button(Style style) : this()
        {
            Theme theme = Theme.Get(style);
            _selectedColor = theme.ChartColor;
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            _isHover = !_isHover;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            _isHover = !_isHover;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            Cursor = _isHover ? Cursors.Hand : Cursors.Default;
            base.OnMouseMove(mevent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // The adjustment amount passed to GetAdjustColor is 50 while the pointer is over the
            // button and 25 otherwise, so hovering gives a stronger bottom shade.
            int alpha = (_isHover ? 50 : 25);
            var bc = BackColor;
            // A disabled button draws its caption and border in a colour derived from the back
            // colour, not in ForeColor.
            var fc = (Enabled ? ForeColor : UColor.GetAdjustColor(bc, 50));
            var os = fc;
            var fc2 = UColor.GetAdjustColor(bc, alpha);

            using (SolidBrush BrushFC = new SolidBrush(fc))
            using (Pen pen = new Pen(os, 1))
            {
                // Clear comes first because the vertical gradient starts at Transparent, so the
                // plain back colour shows at the top and blends into the adjusted shade below.
                g.Clear(bc);
                UGraphics.SetSmoothingMode(g, SmoothingMode.HighQuality, TextRenderingHint.ClearTypeGridFit, InterpolationMode.HighQualityBicubic);
                UGraphics.FillGradient(g, ClientRectangle, Color.Transparent, fc2, LinearGradientMode.Vertical, false);
                g.DrawString(Text, Font, BrushFC, ClientRectangle, _stringFormat);
                g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                // The 2-pixel ring in _selectedColor is drawn over the 1-pixel border only while
                // the button has focus. The colour is Salmon unless the Style constructor supplied
                // a theme colour.
                if (Focused)
                {
                    using (var _backPen = new Pen(_selectedColor, 2))
                    {
                        g.DrawRectangle(_backPen, new Rectangle(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width - 1, ClientRectangle.Height - 1));
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            _stringFormat?.Dispose();
            _stringFormat = null;
            base.Dispose(disposing);
        }
    }
}
