/*
 * Extension methods for System.Drawing.Graphics that fill a rectangle with a linear gradient and
 * switch rendering quality.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace calvaVan.Controls
{
    public static class UGraphics
    {
        public static void FillGradient(this Graphics g, Rectangle rectangle, Color color1, Color color2, LinearGradientMode linearMode = LinearGradientMode.Vertical, bool smoothing = false)
        {
            // When smoothing is requested, the current smoothing mode and text hint are saved and
            // restored after the fill. The interpolation mode is not saved, so the restore call
            // sets it to the HighQualityBicubic default.
            SmoothingMode mode = g.SmoothingMode;
            TextRenderingHint hint = g.TextRenderingHint;
            if (smoothing) g.SetSmoothingMode();
            using (LinearGradientBrush brush = new LinearGradientBrush(rectangle, color1, color2, linearMode))
            {
                g.FillRectangle(brush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
            }
            if (smoothing) g.SetSmoothingMode(mode, hint);
        }

        /// <summary>
        /// Sets all three quality properties together; the defaults give high-quality, antialiased
        /// drawing.
        /// </summary>
        public static void SetSmoothingMode(this Graphics g, SmoothingMode mode = SmoothingMode.HighQuality, TextRenderingHint hint = TextRenderingHint.AntiAlias, InterpolationMode interpolationMode = InterpolationMode.HighQualityBicubic)
        {
            g.SmoothingMode = mode;
            g.TextRenderingHint = hint;
            g.InterpolationMode = interpolationMode;
        }
    }
}
