using calvaVan.Common;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    /// <summary>
    /// Context menu painted by Melvomex3Renderer for the given style; the empty constructor keeps the
    /// default renderer.
    /// </summary>
    public class Melvomex3ContextMenuStrip : ContextMenuStrip
    {
        public Melvomex3ContextMenuStrip()
        {
        }

        public Melvomex3ContextMenuStrip(Style style)
        {
            Renderer = new Melvomex3Renderer(style);
        }
    }
}
