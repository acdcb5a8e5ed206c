// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    using System;

    /// <summary>
    /// Carries the grid's layout, whose bands and columns now match the bound data.
    /// </summary>
    public class InitializeLayoutEventArgs : EventArgs
    {
        public InitializeLayoutEventArgs(UltraGridLayout layout)
        {
            this.Layout = layout;
        }

        public UltraGridLayout Layout { get; private set; }
    }
}
