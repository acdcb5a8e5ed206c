// Stand-in for Syncfusion's SizeMode (commercial, not served): the size a ButtonAdv is drawn at.
namespace Syncfusion.Windows.Tools.Controls
{
    public enum SizeMode
    {
        Normal,
        Small,
        Large
    }
}
