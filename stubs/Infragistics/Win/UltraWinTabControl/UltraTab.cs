// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinTabControl
{
    /// <summary>
    /// One tab: its caption and the page it shows.
    /// </summary>
    public class UltraTab
    {
        private string _text = string.Empty;
        private UltraTabPageControl _tabPage;

        public UltraTabPageControl TabPage
        {
            get
            {
                return this._tabPage;
            }

            set
            {
                this._tabPage = value;
                if (value != null)
                {
                    value.Text = this._text;
                }
            }
        }

        /// <summary>
        /// The caption, shown on the page's tab.
        /// </summary>
        public string Text
        {
            get
            {
                return this._text;
            }

            set
            {
                this._text = value ?? string.Empty;
                if (this._tabPage != null)
                {
                    this._tabPage.Text = this._text;
                }
            }
        }
    }
}
