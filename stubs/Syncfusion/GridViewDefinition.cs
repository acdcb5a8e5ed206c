// Stand-in for Syncfusion's GridViewDefinition (commercial, not served): holds the grid shown as a row's
// details view.
using System.Windows;

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridViewDefinition : DependencyObject
    {
        public static readonly DependencyProperty DataGridProperty = DependencyProperty.Register(nameof(DataGrid), typeof(SfDataGrid), typeof(GridViewDefinition));

        public SfDataGrid DataGrid
        {
            get => (SfDataGrid)GetValue(DataGridProperty);
            set => SetValue(DataGridProperty, value);
        }
    }
}
