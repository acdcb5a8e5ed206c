/*
 * One highlight for the sequence SVG: a residue index (-1 for N, the sequence length for C), a
 * kind, a fill colour and an opacity.
 */
namespace TopDown.Diagrams
{
    public class SvgHighlight
    {
        public SvgHighlight(int index, SvgHighlightType highlightType, string fill, double opacity)
        {
            Index = index;
            HighlightType = highlightType;
            Fill = fill;
            Opacity = opacity;
        }
        public int Index { get; }
        public SvgHighlightType HighlightType { get; }
        public string Fill { get; }
        public double Opacity { get; }   
    }
}
