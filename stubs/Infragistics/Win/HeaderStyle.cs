// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win
{
    /// <summary>
    /// The look of column headers.
    /// </summary>
    public enum HeaderStyle
    {
        Default,
        Standard,
        WindowsXPCommand
    }
}
