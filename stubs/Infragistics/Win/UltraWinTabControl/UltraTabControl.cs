// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinTabControl
{
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// A tab control whose tabs are UltraTab objects, each showing its UltraTabPageControl.
    /// </summary>
    public class UltraTabControl : TabControl, ISupportInitialize
    {
        private UltraTabSharedControlsPage _sharedControlsPage;

        public UltraTabControl()
        {
            this.Tabs = new UltraTabsCollection(this);
        }

        /// <summary>
        /// The shared page is taken out of the pages, so it never shows as a tab of its own.
        /// </summary>
        public UltraTabSharedControlsPage SharedControlsPage
        {
            get
            {
                return this._sharedControlsPage;
            }

            set
            {
                this._sharedControlsPage = value;
                if (value != null && this.TabPages.Contains(value))
                {
                    this.TabPages.Remove(value);
                }
            }
        }

        public UltraTabsCollection Tabs { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
