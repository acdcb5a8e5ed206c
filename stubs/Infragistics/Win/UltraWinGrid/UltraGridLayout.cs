// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// The grid's display settings and its bands.
    /// </summary>
    public class UltraGridLayout
    {
        public UltraGridLayout()
        {
            this.Appearance = new Appearance();
            this.Bands = new BandsCollection();
            this.GroupByBox = new GroupByBox();
            this.Override = new UltraGridOverride();
        }

        public Appearance Appearance { get; set; }

        public BandsCollection Bands { get; private set; }

        public UIElementBorderStyle BorderStyle { get; set; }

        public DefaultableBoolean CaptionVisible { get; set; }

        public GroupByBox GroupByBox { get; private set; }

        public int MaxColScrollRegions { get; set; }

        public int MaxRowScrollRegions { get; set; }

        public UltraGridOverride Override { get; private set; }

        public ScrollBounds ScrollBounds { get; set; }

        public ScrollStyle ScrollStyle { get; set; }

        public bool UseFixedHeaders { get; set; }
    }
}
