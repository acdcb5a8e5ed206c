// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The columns of a band, by position or by key.
    /// </summary>
    public class ColumnsCollection : IEnumerable<UltraGridColumn>
    {
        private readonly List<UltraGridColumn> _columns = new List<UltraGridColumn>();

        public int Count
        {
            get { return this._columns.Count; }
        }

        public UltraGridColumn this[int index]
        {
            get { return this._columns[index]; }
        }

        /// <summary>
        /// The column with this key; an unknown key throws KeyNotFoundException.
        /// </summary>
        public UltraGridColumn this[string key]
        {
            get
            {
                foreach (UltraGridColumn column in this._columns)
                {
                    if (column.Key == key)
                    {
                        return column;
                    }
                }

                throw new KeyNotFoundException("No column with the key " + key);
            }
        }

        public IEnumerator<UltraGridColumn> GetEnumerator()
        {
            return this._columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        internal void Add(UltraGridColumn column)
        {
            this._columns.Add(column);
        }
    }
}
