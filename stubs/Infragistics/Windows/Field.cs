// Stand-in for the WPF control suite's data presenter (Infragistics.Windows.DataPresenter): a column of a grid, written from the 008 value editor's calls.

namespace Infragistics.Windows.DataPresenter
{
    public class Field
    {
        public Field(FieldLayout owner, string name)
        {
            Owner = owner;
            Name = name;
        }

        public FieldLayout Owner { get; private set; }

        public string Name { get; private set; }

        /// <summary>The style the field's cells are shown with.</summary>
        public System.Windows.Style CellValuePresenterStyle { get; set; }
    }
}
