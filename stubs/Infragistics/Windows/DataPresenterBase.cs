// Stand-in for the WPF control suite's data presenter (Infragistics.Windows.DataPresenter): a grid of records and fields, written from the 008 value editor's calls.

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>The grid: its records and field layouts.</summary>
    public class DataPresenterBase : System.Windows.Controls.Control
    {
    }
}
