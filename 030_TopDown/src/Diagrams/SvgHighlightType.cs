/*
 * Highlight kinds, whose declared order sets the order SvgGenerator draws them in.
 */
namespace TopDown.Diagrams
{
    public enum SvgHighlightType
    {
        Box,
        TextBackground,      
        Cleavage
    }
}
