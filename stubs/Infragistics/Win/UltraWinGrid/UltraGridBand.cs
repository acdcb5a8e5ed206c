// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// A level of the grid, made from one bound table: its Key is the table name.
    /// </summary>
    public class UltraGridBand
    {
        public UltraGridBand(string key)
        {
            this.Key = key;
            this.Columns = new ColumnsCollection();
        }

        public ColumnsCollection Columns { get; private set; }

        public string Key { get; private set; }
    }
}
