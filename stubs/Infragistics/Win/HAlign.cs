// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win
{
    /// <summary>
    /// Horizontal text alignment.
    /// </summary>
    public enum HAlign
    {
        Default,
        Left,
        Center,
        Right
    }
}
