// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// Settings of the area above the grid where rows are grouped. The stand-in has no grouping,
    /// so these are only kept.
    /// </summary>
    public class GroupByBox
    {
        public GroupByBox()
        {
            this.Appearance = new Appearance();
            this.BandLabelAppearance = new Appearance();
            this.PromptAppearance = new Appearance();
        }

        public Appearance Appearance { get; set; }

        public Appearance BandLabelAppearance { get; set; }

        public UIElementBorderStyle BorderStyle { get; set; }

        public Appearance PromptAppearance { get; set; }
    }
}
