// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinTabControl
{
    using System.Windows.Forms;

    /// <summary>
    /// The page for controls common to all tabs. The tab control keeps it out of its row of tabs.
    /// </summary>
    public class UltraTabSharedControlsPage : TabPage
    {
    }
}
