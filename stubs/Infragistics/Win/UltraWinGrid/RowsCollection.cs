// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// The data rows of the grid, in the order shown.
    /// </summary>
    public class RowsCollection : IEnumerable<UltraGridRow>
    {
        private readonly DataGridView _view;

        internal RowsCollection(DataGridView view)
        {
            this._view = view;
        }

        public int Count
        {
            get { return this.List().Count; }
        }

        public UltraGridRow this[int index]
        {
            get { return this.List()[index]; }
        }

        public IEnumerator<UltraGridRow> GetEnumerator()
        {
            return this.List().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private List<UltraGridRow> List()
        {
            var rows = new List<UltraGridRow>();
            foreach (DataGridViewRow row in this._view.Rows)
            {
                // The empty row kept for adding new data is not a data row.
                if (!row.IsNewRow)
                {
                    rows.Add(new UltraGridRow(row));
                }
            }

            return rows;
        }
    }
}
