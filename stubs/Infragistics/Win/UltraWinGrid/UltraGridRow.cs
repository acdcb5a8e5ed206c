// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    using System.Windows.Forms;

    /// <summary>
    /// One data row of the grid; Index is its position as shown.
    /// </summary>
    public class UltraGridRow
    {
        private readonly DataGridViewRow _row;

        internal UltraGridRow(DataGridViewRow row)
        {
            this._row = row;
            this.Cells = new CellsCollection(row);
        }

        public CellsCollection Cells { get; private set; }

        public int Index
        {
            get { return this._row.Index; }
        }
    }
}
