// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// Raised after a new data source is bound, so the caller can set up the columns.
    /// </summary>
    public delegate void InitializeLayoutEventHandler(object sender, InitializeLayoutEventArgs e);
}
