/*
 * Holds one Quad total fragment area, set in the constructor; the setter is private.
 */
using Quadruple;
using TopDown.Search;

namespace TopDown.Scoring.Lambda
    {
    public class FragmentArea
        {
        public FragmentArea(Quad totalFragmentArea)
            {
            TotalFragmentArea = totalFragmentArea;
            }

        public Quad TotalFragmentArea { get; private set; }

        }
    }
