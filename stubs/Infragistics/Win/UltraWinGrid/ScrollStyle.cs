// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// Whether the rows follow the scroll thumb at once.
    /// </summary>
    public enum ScrollStyle
    {
        Deferred,
        Immediate
    }
}
