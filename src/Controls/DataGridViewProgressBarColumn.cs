/*
 * Defines a grid column whose cells are progress-bar cells, optionally themed through the style
 * constructor. Maximum and Mimimum read from the cell template. Setting either one writes the
 * template and then every row's cell in the attached grid, so existing rows and rows created later
 * share the range.
 */
using System.Windows.Forms;
using calvaVan.Common;


namespace calvaVan.Controls
{
    public class DataGridViewProgressBarColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewProgressBarColumn()
        {
            CellTemplate = new DataGridViewProgressBarCell();
        }

        public DataGridViewProgressBarColumn(Style style)
        {
            CellTemplate = new DataGridViewProgressBarCell(style);
        }

        public override DataGridViewCell CellTemplate
        {
            get => base.CellTemplate;
            set
            {
                // Any other cell type is refused with InvalidCastException, which keeps the casts
                // in Maximum and Mimimum valid.
                if (value is DataGridViewProgressBarCell == false)
                {
                    throw new System.InvalidCastException("DataGridViewProgressBarCellオブジェクトを指定してください。");
                }
                else
                {
                    base.CellTemplate = value;
                }
            }
        }

        public int Maximum
        {
            get => ((DataGridViewProgressBarCell)CellTemplate).Maximum;
            set
            {
                // An unchanged value returns before any row is touched.
                if (Maximum == value)
                {
                    return;
                }
                ((DataGridViewProgressBarCell)CellTemplate).Maximum = value;

                if (DataGridView != null)
                {
                    int count = DataGridView.RowCount;

                    for (int i = 0; i < count; i++)
                    {
                        // SharedRow reads each row without unsharing it, and the cell at this
                        // column's Index gets the new value; with no grid attached, only the
                        // template changes.
                        DataGridViewRow row = DataGridView.Rows.SharedRow(i);
                        ((DataGridViewProgressBarCell)row.Cells[Index]).Maximum = value;
                    }
                }
            }
        }

        public int Mimimum
        {
            get => ((DataGridViewProgressBarCell)CellTemplate).Minimum;
            set
            {
                // Works the same way as Maximum, for the lower end of the range.
                if (Mimimum == value)
                {
                    return;
                }
                ((DataGridViewProgressBarCell)CellTemplate).Minimum = value;

                if (DataGridView != null)
                {
                    int count = DataGridView.RowCount;

                    for (int i = 0; i < count; i++)
                    {
                        DataGridViewRow row = DataGridView.Rows.SharedRow(i);
                        ((DataGridViewProgressBarCell)row.Cells[Index]).Minimum = value;
                    }
                }
            }
        }
    }
}
