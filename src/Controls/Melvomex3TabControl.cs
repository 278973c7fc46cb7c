using System.Drawing;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    /// <summary>
    /// 枠を BorderColor で描くタブコントロール
    /// </summary>
    public class Melvomex3TabControl : TabControl
    {
        private const int WM_PAINT = 0x000F;

        public Color BorderColor { get; set; } = SystemColors.ControlDark;

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg != WM_PAINT) return;

            using (Graphics g = CreateGraphics())
            using (Pen pen = new Pen(BorderColor))
            {
                Rectangle rect = DisplayRectangle;
                rect.Inflate(1, 1);
                g.DrawRectangle(pen, rect);
            }
        }
    }
}
