using System.Drawing;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    /// <summary>
    /// 列の CheckBoxSize の大きさでチェックボックスを描くセル
    /// </summary>
    public class CustomDataGridViewCheckBoxCell : DataGridViewCheckBoxCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText,
                cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

            if (!(OwningColumn is CustomDataGridViewCheckBoxColumn column)) return;
            Size size = column.CheckBoxSize;
            Rectangle box = new Rectangle(cellBounds.X + (cellBounds.Width - size.Width) / 2,
                cellBounds.Y + (cellBounds.Height - size.Height) / 2, size.Width, size.Height);
            ControlPaint.DrawCheckBox(graphics, box, true.Equals(formattedValue) ? ButtonState.Checked : ButtonState.Normal);
        }
    }
}
