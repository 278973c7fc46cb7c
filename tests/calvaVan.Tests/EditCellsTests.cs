/*
 * Checks the EditCells extension on a 3x3 DataGridView: pasting tab- and newline-separated text
 * from the clipboard or from a string at the current cell, clipping at the grid's edges, and an
 * undo/redo history kept per grid. Grid builds a fresh grid inside the test's form, and Text
 * flattens the cell values into the same "|"-and-space shape as Start so that each state compares
 * as one string.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace calvaVan.Tests
{
    public class EditCellsTests
    {
        // A shown 3x3 grid holding "r,c" in each cell, the current cell at (col, row).
        static DataGridView Grid(Form form, int col = 0, int row = 0)
        {
            var dgv = new DataGridView { ColumnCount = 3, AllowUserToAddRows = false, Dock = DockStyle.Fill };
            form.Controls.Add(dgv);
            form.Show();
            for (int r = 0; r < 3; r++)
                dgv.Rows.Add(Enumerable.Range(0, 3).Select(c => (object)(r + "," + c)).ToArray());
            dgv.CurrentCell = dgv[col, row];
            return dgv;
        }

        /// <summary>
        /// Cells in a row are joined by spaces and rows by "|", so an untouched grid gives exactly
        /// Start.
        /// </summary>
        static string Text(DataGridView dgv) =>
            string.Join("|", dgv.Rows.Cast<DataGridViewRow>().Select(r => string.Join(" ", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))));

        const string Start = "0,0 0,1 0,2|1,0 1,1 1,2|2,0 2,1 2,2";

        [Fact]
        public void Paste_Undo_Redo()
        {
            using (var form = new Form())
            {
                var dgv = Grid(form, 1, 0);
                Clipboard.SetText("a\tb\r\nc\td\r\n");
                dgv.EditCells();
                // From (1,0) "a b" fills row 0, columns 1-2, and "c d" fills row 1; the trailing
                // line break adds no third row, so row 2 stays.
                const string pasted = "0,0 a b|1,0 c d|2,0 2,1 2,2";
                Assert.Equal(pasted, Text(dgv));
                dgv.EditCells(null, EditMode.Undo);
                Assert.Equal(Start, Text(dgv));
                dgv.EditCells(null, EditMode.Redo);
                Assert.Equal(pasted, Text(dgv));
                dgv.EditCells(null, EditMode.Undo);
                dgv.CurrentCell = dgv[0, 2];
                // The current cell is on the last row, so "x" lands at (0,2) and "y" is dropped
                // because AllowUserToAddRows is false.
                dgv.EditCells("x\ny");
                Assert.Equal("0,0 0,1 0,2|1,0 1,1 1,2|x 2,1 2,2", Text(dgv));
                dgv.EditCells(null, EditMode.Undo);
                Assert.Equal(Start, Text(dgv));
            }
        }

        [Fact]
        public void Paste_ClipsAtColumnsAndRows()
        {
            using (var form = new Form())
            {
                var dgv = Grid(form, 2, 1);
                dgv.EditCells("a\tb\tc\nd\te\nf\ng\n");
                // From (2,1) only the first value of each line fits the last column, and the third
                // and fourth lines fall below the grid.
                Assert.Equal("0,0 0,1 0,2|1,0 1,1 a|2,0 2,1 d", Text(dgv));
            }
        }

        [Fact]
        public void PasteAfterUndo_DropsRedo()
        {
            using (var form = new Form())
            {
                var dgv = Grid(form);
                dgv.EditCells("z");
                dgv.EditCells("a");
                dgv.EditCells("b\tc");
                dgv.EditCells(null, EditMode.Undo);
                dgv.EditCells(null, EditMode.Undo);
                // After two undos row 0 reads "z"; this paste clears the redo of "a" and "b c", so
                // the Redo below leaves "d" in place, and the two undos then go back through "z"
                // to Start.
                dgv.EditCells("d");
                dgv.EditCells(null, EditMode.Redo);
                Assert.Equal("d 0,1 0,2", Text(dgv).Split('|')[0]);
                dgv.EditCells(null, EditMode.Undo);
                dgv.EditCells(null, EditMode.Undo);
                Assert.Equal(Start, Text(dgv));
            }
        }
    }
}
