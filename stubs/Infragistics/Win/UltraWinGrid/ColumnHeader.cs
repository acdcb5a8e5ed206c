// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// The header of one column. A fixed header keeps its column in view while the grid scrolls
    /// sideways (when the layout uses fixed headers).
    /// </summary>
    public class ColumnHeader
    {
        public ColumnHeader()
        {
            this.Appearance = new Appearance();
        }

        public Appearance Appearance { get; set; }

        public bool Fixed { get; set; }
    }
}
