// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    using System.Windows.Forms;

    /// <summary>
    /// The cells of one row, by column key.
    /// </summary>
    public class CellsCollection
    {
        private readonly DataGridViewRow _row;

        internal CellsCollection(DataGridViewRow row)
        {
            this._row = row;
        }

        public UltraGridCell this[string key]
        {
            get { return new UltraGridCell(this._row.Cells[key]); }
        }
    }
}
