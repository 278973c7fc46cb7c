/*
 * Paints an int cell value as a horizontal gradient progress bar between Minimum and Maximum, with
 * "value / Maximum" text centered over it. The colours come from one static theme shared by all
 * instances. The column class builds these cells as its template, and Clone carries Minimum and
 * Maximum over so that row cells copied from the template keep the range.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using calvaVan.Common;
using calvaVan.Pictures;

namespace calvaVan.Controls
{
    public class DataGridViewProgressBarCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// The theme is static, so the last styled cell constructed sets the colours for every
        /// progress cell; before any, the bright theme.
        /// </summary>
        private static Theme _theme = Theme.Get();

        /// <summary>
        /// Upper end of the bar range; Initialize sets it to 100.
        /// </summary>
        public int Maximum
        {

            get;
            set;
        }

        public int Minimum
        {
            get;
            set;
        }

        public override Type ValueType
        {
            get => typeof(int);
        }


        /// <summary>
        /// New rows start at 0, which matches the int ValueType.
        /// </summary>
        public override Object DefaultNewRowValue
        {
            get => 0;
        }

        private readonly DisplayType _type = DisplayType.Value;
        private readonly StringFormat _stringFormat = Images.GetStringFormat(StringAlignment.Center, StringAlignment.Center);

        public DataGridViewProgressBarCell()
        {
            Initialize();
        }

        public DataGridViewProgressBarCell(Style style)
        {
            Initialize();
            _theme = Theme.Get(style);
        }

        private void Initialize()
        {
            Maximum = 100;
            Minimum = 0;
            Value = 0;
        }

        public override object Clone()
        {
            // The range is copied by hand onto the base clone so that template copies keep it.
            var dataGridViewCell = (DataGridViewProgressBarCell)base.Clone();
            dataGridViewCell.Maximum = Maximum;
            dataGridViewCell.Minimum = Minimum;
            return dataGridViewCell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value,
            object formattedValue,
            string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            int dispValue = 0;

            // Non-int values and null show as 0, then the value is clamped, e.g. 150 with range 0
            // to 100 shows a full bar.
            if (value is int)
                dispValue = (int)value;

            if (dispValue < Minimum) dispValue = Minimum;
            if (dispValue > Maximum) dispValue = Maximum;

            // Fraction of the range that is filled, e.g. Minimum 0, Maximum 200 and a value of 50
            // give 0.25.
            double percentage = (double)(dispValue - Minimum) / (Maximum - Minimum);


            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);

            // The whole cell is filled with the theme background, whatever paintParts asks for.
            using (var backPen = new SolidBrush(_theme.BackColor))
            {
                graphics.FillRectangle(backPen, cellBounds);
            }

            // The drawing area is the cell shrunk by 5 pixels on every side, so a cell 110 pixels
            // wide has a track 100 pixels wide.
            cellBounds.Inflate(-5, -5);
            Rectangle disp_rect = cellBounds;

            if ((paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground)
            {
                UGraphics.FillGradient(graphics, disp_rect, _theme.BackColor, UColor.GetAdjustColor(_theme.BackColor, 25), System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                // Bar width is taken from the track width, e.g. 100 * 0.25 = 25 pixels.
                int width = (int)Math.Round(disp_rect.Width * percentage);
                // A gradient brush needs a width, so a value at Minimum draws no bar.
                if (width > 0) UGraphics.FillGradient(graphics, new Rectangle(disp_rect.Left, disp_rect.Top, width, disp_rect.Height),
                _theme.ChartColor, UColor.GetAdjustColor(_theme.ChartColor, 50), System.Drawing.Drawing2D.LinearGradientMode.Vertical); // 進捗率描画
                using (var pen = new Pen(_theme.BackColorSub))
                {
                    graphics.DrawRectangle(pen, disp_rect);
                }
            }

            if ((paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground)
            {
                // With _type fixed at Value, the text reads like "50 / 200".
                string strTxt = _type == DisplayType.Value ? $"{dispValue} / {Maximum}" : $"{(float)dispValue / Maximum * 100.0f:F1}%";
                using (var gBrush = new SolidBrush(_theme.ForeColor))
                {
                    graphics.DrawString(strTxt, cellStyle.Font, gBrush, disp_rect, _stringFormat); // 進捗率テキスト描画
                }
            }

            // The error icon is drawn only when it is requested, the grid shows cell errors, and
            // there is error text.
            if ((paintParts & DataGridViewPaintParts.ErrorIcon) == DataGridViewPaintParts.ErrorIcon
                && DataGridView.ShowCellErrors && !string.IsNullOrEmpty(errorText))
            {
                Rectangle iconBounds = GetErrorIconBounds(graphics, cellStyle, rowIndex);
                iconBounds.Offset(cellBounds.X, cellBounds.Y);
                PaintErrorIcon(graphics, iconBounds, cellBounds, errorText);
            }
        }
    }
}
