using System.Windows.Forms;

namespace calvaVan.Controls
{
    /// <summary>
    /// Melvomex3ColorTable の色で描画し, 項目の文字はその ForeColor で描く
    /// </summary>
    public class Melvomex3Renderer : ToolStripProfessionalRenderer
    {
        public Melvomex3Renderer(Style style) : base(new Melvomex3ColorTable(style))
        {
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            e.TextColor = Melvomex3ColorTable.ForeColor;
            base.OnRenderItemText(e);
        }
    }
}
