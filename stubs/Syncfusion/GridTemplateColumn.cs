// Stand-in for Syncfusion's GridTemplateColumn (commercial, not served): a DataGrid template column.
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridTemplateColumn : DataGridTemplateColumn
    {
    }
}
