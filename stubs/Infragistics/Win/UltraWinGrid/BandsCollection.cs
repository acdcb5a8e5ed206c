// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    using System.Collections.Generic;

    /// <summary>
    /// The bands of the layout; the stand-in binds one table, so it holds one band.
    /// </summary>
    public class BandsCollection
    {
        private readonly List<UltraGridBand> _bands = new List<UltraGridBand>();

        public int Count
        {
            get { return this._bands.Count; }
        }

        public UltraGridBand this[int index]
        {
            get { return this._bands[index]; }
        }

        internal void Clear()
        {
            this._bands.Clear();
        }

        internal void Add(UltraGridBand band)
        {
            this._bands.Add(band);
        }
    }
}
