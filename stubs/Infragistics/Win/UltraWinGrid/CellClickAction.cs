// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// What a click on a cell does.
    /// </summary>
    public enum CellClickAction
    {
        Default,
        Edit,
        EditAndSelectText,
        RowSelect
    }
}
