// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    using System.Windows.Forms;

    /// <summary>
    /// One cell of a row, read from the grid as it is shown, including an edit not yet committed.
    /// </summary>
    public class UltraGridCell
    {
        private readonly DataGridViewCell _cell;

        internal UltraGridCell(DataGridViewCell cell)
        {
            this._cell = cell;
        }

        /// <summary>
        /// The text shown in the cell; a check box cell gives "True" or "False".
        /// </summary>
        public string Text
        {
            get
            {
                object value = this._cell.EditedFormattedValue;
                return value == null ? string.Empty : value.ToString();
            }
        }

        public object Value
        {
            get { return this._cell.Value; }
        }
    }
}
