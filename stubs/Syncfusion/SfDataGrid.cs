// Stand-in for Syncfusion's SfDataGrid (commercial, not served): a plain WPF DataGrid with a list of
// nested-grid definitions for the details view.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Grid
{
    public class SfDataGrid : DataGrid
    {
        public ObservableCollection<GridViewDefinition> DetailsViewDefinition { get; } = new ObservableCollection<GridViewDefinition>();
    }
}
