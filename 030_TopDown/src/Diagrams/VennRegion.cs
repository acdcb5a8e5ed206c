/*
 * One region of a Venn layout: a centre for its label, the sets it lies inside, and its element
 * count and elements.
 */
using System.Collections.Generic;

namespace TopDown.Diagrams
{
    public class VennRegion<T>
    {
        public VennRegion(double x, double y, IEnumerable<VennSet<T>> include, int count, IEnumerable<T> objects)
        {
            Center = new VennPoint(x, y);
            Include = include;
            Count = count;
            Objects = objects;
        }

        public VennPoint Center { get; }

        public IEnumerable<VennSet<T>> Include { get; }

        public int Count { get; }

        public IEnumerable<T> Objects { get; }
    }
}
