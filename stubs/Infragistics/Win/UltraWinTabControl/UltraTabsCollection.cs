// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinTabControl
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The tabs of a tab control, in the order they are shown.
    /// </summary>
    public class UltraTabsCollection : IEnumerable<UltraTab>
    {
        private readonly List<UltraTab> _tabs = new List<UltraTab>();
        private readonly UltraTabControl _owner;

        internal UltraTabsCollection(UltraTabControl owner)
        {
            this._owner = owner;
        }

        public int Count
        {
            get { return this._tabs.Count; }
        }

        public UltraTab this[int index]
        {
            get { return this._tabs[index]; }
        }

        public void Add(UltraTab tab)
        {
            this._tabs.Add(tab);

            // The tab's page goes to the end of the control's pages, so pages follow tab order.
            if (tab.TabPage != null)
            {
                if (this._owner.TabPages.Contains(tab.TabPage))
                {
                    this._owner.TabPages.Remove(tab.TabPage);
                }

                this._owner.TabPages.Add(tab.TabPage);
            }
        }

        public void AddRange(UltraTab[] tabs)
        {
            foreach (UltraTab tab in tabs)
            {
                this.Add(tab);
            }
        }

        public IEnumerator<UltraTab> GetEnumerator()
        {
            return this._tabs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
