/*
 * Holds an area, a height and a width as quad-precision values. They are fixed at construction and
 * exposed through IFragmentPermissibleRegion.
 */
using Quadruple;

namespace TopDown.Interfaces
{
    public class FragmentPermissibleRegion : IFragmentPermissibleRegion
    {
        public FragmentPermissibleRegion(Quad area, Quad height, Quad width)
        {
            Area = area;
            Height = height;
            Width = width;
        }

        public Quad Area { get; }
        public Quad Height { get; }
        public Quad Width { get; }
    }
}
