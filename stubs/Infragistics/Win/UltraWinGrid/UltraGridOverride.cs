// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// Settings that apply to every band of the grid.
    /// </summary>
    public class UltraGridOverride
    {
        public UltraGridOverride()
        {
            this.ActiveCellAppearance = new Appearance();
            this.ActiveRowAppearance = new Appearance();
            this.CardAreaAppearance = new Appearance();
            this.CellAppearance = new Appearance();
            this.GroupByRowAppearance = new Appearance();
            this.HeaderAppearance = new Appearance();
            this.RowAppearance = new Appearance();
            this.TemplateAddRowAppearance = new Appearance();
        }

        public Appearance ActiveCellAppearance { get; set; }

        public Appearance ActiveRowAppearance { get; set; }

        public UIElementBorderStyle BorderStyleCell { get; set; }

        public UIElementBorderStyle BorderStyleRow { get; set; }

        public Appearance CardAreaAppearance { get; set; }

        public Appearance CellAppearance { get; set; }

        public CellClickAction CellClickAction { get; set; }

        public int CellPadding { get; set; }

        public Appearance GroupByRowAppearance { get; set; }

        public Appearance HeaderAppearance { get; set; }

        public HeaderClickAction HeaderClickAction { get; set; }

        public HeaderStyle HeaderStyle { get; set; }

        public Appearance RowAppearance { get; set; }

        public DefaultableBoolean RowSelectors { get; set; }

        public Appearance TemplateAddRowAppearance { get; set; }
    }
}
