/*
 * Extension methods that theme a DataGridView and colour single rows. DgvSetStyle takes all
 * colours from Theme.Get(style): the sub colours go to the background, grid lines, row headers and
 * ordinary cells, the main colours to column headers and alternating rows, and the theme's
 * selection colours to selected cells.
 */
using calvaVan.Common;
using System.Drawing;
using System.Windows.Forms;
using static System.Windows.Forms.DataGridViewCellBorderStyle;

namespace calvaVan.Controls
{
    public static class UDgv
    {
        static UDgv()
        {
        }

        #region スタイル設定
        public static void DgvSetStyle(this DataGridView dgv, Style style, bool bolder = false)
        {
            var fontSize = dgv.Font.Size;
            var fontFamily = dgv.Font.FontFamily;
            var fontStyle = bolder ? FontStyle.Bold : FontStyle.Regular;
            var theme = Theme.Get(style);
            var backColorLight = theme.BackColorSub;
            var foreColorLight = theme.ForeColorSub;
            var backColorDafault = theme.BackColor;
            var foreColorDafault = theme.ForeColor;
            var selectionBackColor = theme.SelectionBackColor;
            var selectionForeColor = theme.SelectionForeColor;

            // Only bordered grids get the gray outline; it is drawn on every paint at Width - 1 by
            // Height - 1 so the right and bottom edges fall on the last visible pixel column and
            // row.
            if (dgv.BorderStyle != BorderStyle.None)
                dgv.Paint += (s, e) =>
                {
                    using (var pen = new Pen(ColorTranslator.FromHtml("#646464")))
                    {
                        e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, dgv.Width - 1, dgv.Height - 1));
                    }
                };
            dgv.BackgroundColor = backColorLight;
            dgv.ForeColor = foreColorLight;
            // Grid lines use the background sub colour, so they blend into the cells.
            dgv.GridColor = backColorLight;

            dgv.ColumnHeadersDefaultCellStyle.BackColor = backColorDafault;
            dgv.ColumnHeadersDefaultCellStyle.ForeColor = foreColorDafault;

            dgv.RowHeadersDefaultCellStyle.BackColor = backColorLight;
            dgv.RowHeadersDefaultCellStyle.ForeColor = foreColorLight;

            dgv.AlternatingRowsDefaultCellStyle.BackColor = backColorDafault;
            dgv.AlternatingRowsDefaultCellStyle.ForeColor = foreColorDafault;

            dgv.DefaultCellStyle = null;
            // The font keeps the grid's current family and size and only changes the weight, bold
            // when bolder is true.
            dgv.DefaultCellStyle = new DataGridViewCellStyle
            {
                BackColor = backColorLight,
                ForeColor = foreColorLight,
                SelectionBackColor = selectionBackColor,
                SelectionForeColor = selectionForeColor,
                Font = new Font(fontFamily, fontSize, fontStyle)
            };
            dgv.Refresh();
        }
        #endregion

        #region 行の色をセットする
        /// <summary>
        /// 行の色をセットする
        /// </summary>
        public static void SetRowsColor(this DataGridViewRow r, Color backColor)
        {
            // Giving the selection the same colour as the back colour keeps the row looking the
            // same when it is selected.
            r.DefaultCellStyle.BackColor = backColor;
            r.DefaultCellStyle.SelectionBackColor = backColor;
        }
        #endregion
    }
}
