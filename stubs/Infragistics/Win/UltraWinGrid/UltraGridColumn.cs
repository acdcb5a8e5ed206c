// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// One column of a band, named by Key after the bound data column.
    /// </summary>
    public class UltraGridColumn
    {
        public UltraGridColumn(string key)
        {
            this.Key = key;
            this.CellActivation = Activation.AllowEdit;
            this.CellAppearance = new Appearance();
            this.Header = new ColumnHeader();
        }

        public Activation CellActivation { get; set; }

        public Appearance CellAppearance { get; set; }

        public ColumnHeader Header { get; private set; }

        public string Key { get; private set; }

        /// <summary>
        /// Width in pixels; 0 leaves the width the grid chose.
        /// </summary>
        public int Width { get; set; }
    }
}
