// Stand-in for the WPF control suite's data presenter (Infragistics.Windows.DataPresenter): the fields of one record type in a grid, written from the 008 value editor's calls.

namespace Infragistics.Windows.DataPresenter
{
    public class FieldLayout
    {
        public FieldLayout(DataPresenterBase dataPresenter)
        {
            DataPresenter = dataPresenter;
            Fields = new System.Collections.Generic.List<Field>();
        }

        public DataPresenterBase DataPresenter { get; private set; }

        public System.Collections.Generic.List<Field> Fields { get; private set; }
    }
}
