// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinTabControl
{
    using System.Windows.Forms;

    /// <summary>
    /// The page of controls shown when its tab is selected.
    /// </summary>
    public class UltraTabPageControl : TabPage
    {
    }
}
