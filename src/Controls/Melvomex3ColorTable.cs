/*
 * A colour table for the tool strip professional renderer. The constructor reads a Theme once and
 * copies its back, fore and selection-back colours into static properties, which the overrides
 * then return. Selection and pressed states use the selection colour as the gradient start and
 * Transparent for the middle and end. Most borders and the image-margin tail are Transparent. The
 * menu border is the back colour adjusted by 50.
 */
using calvaVan.Common;
using System.Drawing;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public class Melvomex3ColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// These are static, so every instance returns the colours of the most recently constructed
        /// table, whatever style it was built with.
        /// </summary>
        public static Color BackColor { get; set; }
        public static Color ForeColor { get; set; }
        public static Color SelectedColor { get; set; }

        public Melvomex3ColorTable(Style style)
        {
            Theme theme = Theme.Get(style);
            BackColor = theme.BackColor;
            ForeColor = theme.ForeColor;
            SelectedColor = theme.SelectionBackColor;
        }

        public override Color ButtonSelectedBorder => Color.Transparent;
        public override Color ButtonSelectedGradientBegin => SelectedColor;
        public override Color ButtonSelectedGradientMiddle => Color.Transparent;
        public override Color ButtonSelectedGradientEnd => Color.Transparent;
        public override Color ToolStripDropDownBackground => BackColor;
        public override Color MenuItemSelected => SelectedColor;
        public override Color MenuItemBorder => Color.Transparent;
        public override Color ImageMarginGradientBegin => BackColor;
        public override Color ImageMarginGradientEnd => Color.Transparent;
        public override Color ImageMarginGradientMiddle => Color.Transparent;
        public override Color ToolStripBorder => Color.Transparent;
        /// <summary>
        /// This is computed on each read from the current static BackColor, not stored when the
        /// table is built.
        /// </summary>
        public override Color MenuBorder => UColor.GetAdjustColor(BackColor, 50);
        public override Color CheckBackground => SelectedColor;
        public override Color CheckSelectedBackground => SelectedColor;
        public override Color MenuItemPressedGradientBegin => SelectedColor;
        public override Color MenuItemPressedGradientMiddle => Color.Transparent;
        public override Color MenuItemPressedGradientEnd => Color.Transparent;
    }
}
