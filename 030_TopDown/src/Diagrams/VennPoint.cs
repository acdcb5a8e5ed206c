/*
 * An immutable x, y coordinate for the centres of Venn circles and regions.
 */
namespace TopDown.Diagrams
{
    public struct VennPoint
    {
        public VennPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }
}
