// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win
{
    /// <summary>
    /// A yes/no setting that can also be left to the control's default.
    /// </summary>
    public enum DefaultableBoolean
    {
        Default,
        True,
        False
    }
}
