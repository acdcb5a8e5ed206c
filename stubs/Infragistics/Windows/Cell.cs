// Stand-in for the WPF control suite's data presenter (Infragistics.Windows.DataPresenter): one cell of a record, written from the 008 value editor's calls.

namespace Infragistics.Windows.DataPresenter
{
    public class Cell
    {
        public Cell(DataRecord record, Field field, object value)
        {
            Record = record;
            Field = field;
            Value = value;
        }

        public DataRecord Record { get; private set; }
        public Field Field { get; private set; }
        public object Value { get; set; }

        /// <summary>The value as the field shows it: here the value itself.</summary>
        public object ConvertedValue { get { return Value; } }
    }
}
