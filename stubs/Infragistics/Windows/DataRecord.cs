// Stand-in for the WPF control suite's data presenter (Infragistics.Windows.DataPresenter): one row of a grid and the item behind it, written from the 008 value editor's calls.

namespace Infragistics.Windows.DataPresenter
{
    public class DataRecord
    {
        public DataRecord(DataPresenterBase dataPresenter, object dataItem)
        {
            DataPresenter = dataPresenter;
            DataItem = dataItem;
        }

        public DataPresenterBase DataPresenter { get; private set; }

        public object DataItem { get; private set; }

        /// <summary>The record's cells, one a field.</summary>
        public System.Collections.Generic.Dictionary<Field, Cell> Cells { get; } = new System.Collections.Generic.Dictionary<Field, Cell>();
    }
}
