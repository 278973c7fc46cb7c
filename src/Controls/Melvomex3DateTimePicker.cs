/*
 * Derives a date-time picker that turns on user painting and whose paint override only calls the
 * base painting.
 */
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public class Melvomex3DateTimePicker : DateTimePicker
    {
        public Melvomex3DateTimePicker()
        {
            SetStyle(ControlStyles.UserPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
    }
}
