// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win
{
    /// <summary>
    /// How BackColor blends into BackColor2.
    /// </summary>
    public enum GradientStyle
    {
        Default,
        None,
        Vertical,
        Elliptical
    }
}
