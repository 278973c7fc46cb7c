/*
 * Holds one parsed line: the first two fields and the full field list. CSV.Read fills all three
 * from each line of two or more fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calvaVan.Items
{
    public class CsvItem
    {
        public string Cell1 { get; set; }

        public string Cell2 { get; set; }

        public List<string> Cells { get; set; }

        public CsvItem()
        {
        }

        public CsvItem(string column1, string column2)
        {
            Cell1 = column1;
            Cell2 = column2;
            Cells = new List<string>()
            {
                column1,
                column2
            };
        }

        public override string ToString()
        {
            // Reads Cells.Count, so Cells must be set before this is called.
            return string.Format("{0}, {1}, {2}", Cell1, Cell2, Cells.Count);
        }
    }
}
