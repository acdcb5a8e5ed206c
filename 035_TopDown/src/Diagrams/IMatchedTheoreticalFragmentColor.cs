/*
 * Extends a matched theoretical fragment with a hex color code used to draw it.
 */
using TopDown.Results;

namespace TopDown.Diagrams
{
    public interface IMatchedTheoreticalFragmentColor : IMatchedTheoreticalFragment
    {
        string GetHexColorCode();
    }
}
