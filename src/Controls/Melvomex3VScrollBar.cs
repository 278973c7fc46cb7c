/*
 * Vertical scroll bar whose back colour is set to red when it is created.
 */
using System.Drawing;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public class Melvomex3VScrollBar : VScrollBar
    {
        public Melvomex3VScrollBar()
        {
            BackColor = Color.Red; // Disableスクロールバー
        }
    }
}
