/*
 * Defines a DataGridView check box column whose cells come from CustomDataGridViewCheckBoxCell and
 * which carries a CheckBoxSize setting, 20 by 20 by default, that is kept when the column is
 * cloned.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace calvaVan.Controls
{
    public class CustomDataGridViewCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        [Category("Appearance")]
        [DefaultValue(typeof(Size), "20, 20")]
        [Description("The size of the check box.")]
        public Size CheckBoxSize { get; set; } = new Size(20, 20);

        public CustomDataGridViewCheckBoxColumn()
        {
            this.CellTemplate = new CustomDataGridViewCheckBoxCell();
        }

        public override DataGridViewCell CellTemplate
        {
            get { return base.CellTemplate; }
            set
            {
                // A null template is let through; otherwise the template's type must be assignable
                // from CustomDataGridViewCheckBoxCell, or an InvalidCastException is thrown.
                if (value != null && !value.GetType().IsAssignableFrom(typeof(CustomDataGridViewCheckBoxCell)))
                {
                    throw new InvalidCastException("CustomDataGridViewCheckBoxCell.");
                }
                base.CellTemplate = value;
            }
        }

        public override object Clone()
        {
            CustomDataGridViewCheckBoxColumn newColumn = (base.Clone() as CustomDataGridViewCheckBoxColumn);
            // CheckBoxSize is copied by hand because the base clone only copies the base column's
            // own properties.
            newColumn.CheckBoxSize = this.CheckBoxSize;
            return newColumn;
        }
    }
}
