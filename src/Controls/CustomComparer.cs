/*
 * Orders DataGridView rows for a sort by comparing their cells from left to right with a
 * current-culture Comparer, so the first column that differs decides and later columns break ties.
 */
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public class CustomComparer : IComparer
    {
        private readonly int _sortDirection;
        private readonly Comparer _comparer;

        public CustomComparer(ListSortDirection order)
        {
            _sortDirection = order == ListSortDirection.Descending ? -1 : 1;
            _comparer = new Comparer(CultureInfo.CurrentCulture);
        }

        public int Compare(object x, object y)
        {
            int result = 0;
            DataGridViewRow v = (DataGridViewRow)x;
            DataGridViewRow w = (DataGridViewRow)y;

            for (int i = 0; i < v.Cells.Count; i++)
            {
                result = _comparer.Compare(v.Cells[i].Value, w.Cells[i].Value);
                if (result != 0)
                {
                    break;
                }
            }

            // Descending flips the sign, and rows equal in every cell return 0; e.g. ("a", 2)
            // against ("a", 5) gives a negative result, which turns positive when descending.
            return result * _sortDirection;
        }
    }
}
