/*
 * One circle of a Venn layout: its centre, its radius and the set it stands for.
 */
namespace TopDown.Diagrams
{
    public class VennCircle<T>
    {
        public VennCircle(double x, double y, double radius, VennSet<T> vennSet)
        {
            Center = new VennPoint(x, y);
            Radius = radius;
            VennSet = vennSet;
        }

        public VennPoint Center { get; }

        public double Radius { get; }

        public VennSet<T> VennSet { get; }
    }
}
