using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.Diagrams
{
    /// <summary>
    /// Circle areas are proportional to set size, relative to the union, so the union's total area
    /// is normalised to 1.
    /// </summary>
    public class VennLayout<T>
    {
        private VennLayout(double sizeX, double sizeY, IList<VennCircle<T>> vennCircles, IEnumerable<VennRegion<T>> vennRegions)
        {
            SizeX = sizeX;
            SizeY = sizeY;
            VennCircles = vennCircles;
            VennRegions = vennRegions;
        }

        public double SizeX { get; }

        public double SizeY { get; }

        public IEnumerable<VennCircle<T>> VennCircles { get; }

        public IEnumerable<VennRegion<T>> VennRegions { get; }

        /// <summary>
        /// Get the proper layout for a two set Venn diagram. 
        /// </summary>
        public static VennLayout<T> GetVennLayout(VennSet<T> set1, VennSet<T> set2, double precision = 0.00001)
        {
            // The larger set becomes circle 1. It is anchored at (r1, r1) so that it touches the
            // origin axes.
            if(set1.Count < set2.Count)
            {
                // set1 = larger set. 
                var temp = set2;
                set2 = set1;
                set1 = temp;
            }

            // get overlap
            var overlap = FindOverlap(set1, set2).ToList();
            // Intersect removes duplicates, while Count is the raw collection size. Duplicate
            // objects therefore skew the region counts.
            int numOverlap = overlap.Count;            

            // get total count
            int count = set1.Count + set2.Count - numOverlap;

            // get circle radii
            double radius1 = Math.Sqrt(set1.Count / Math.PI / count);
            // With set sizes 60 and 40 and an overlap of 20, count is 80. That gives πr1² = 60/80
            // = 0.75 and πr2² = 0.5.
            double radius2 = Math.Sqrt(set2.Count / Math.PI / count);

            // these are the coordinates.
            double minX = radius1;
            double y = radius1;

            // use the center of circle 1 as zero. 
            double zeroY = minX;

            // The overlap area fraction is num/count. With no overlap the circles are left just
            // touching.
            double centerX = radius1 + FindDistanceBetweenTwoCircles(radius1, radius2, (double)numOverlap / count, precision);

            // create a circle for both sets
            var circle1 = new VennCircle<T>(minX, y, radius1, set1);
            var circle2 = new VennCircle<T>(centerX, zeroY, radius2, set2);

            // create a region for each label
            var region1 = new VennRegion<T>(minX, y, new[] { set1 }, set1.Count - numOverlap, set1.Objects.Where(t => overlap.Contains(t) == false));
            var region2 = new VennRegion<T>(centerX, zeroY, new[] { set2 }, set2.Count - numOverlap, set2.Objects.Where(t => overlap.Contains(t) == false));
            // The label for the shared region sits midway between the two centers.
            var region3 = new VennRegion<T>((minX + centerX) / 2, (y + zeroY) / 2, new[] { set1, set2 }, numOverlap, overlap);


            // The size is the bounding box from the origin. The height uses the larger circle,
            // which is circle 1.
            return new VennLayout<T>(centerX + radius2, y + radius1, new VennCircle<T>[] { circle1, circle2 }, new VennRegion<T>[] { region1, region2, region3 });
        }

        /// <summary>
        /// Get the proper layout for a three set Venn diagram. 
        /// </summary>
        public static VennLayout<T> GetVennLayout(VennSet<T> set1, VennSet<T> set2, VennSet<T> set3, double precision = 0.00001)
        {
            // order the sets
            var sets = new List<VennSet<T>>() { set1, set2, set3 };
            // The sets are sorted by count, largest first.
            sets.Sort((s,t) => t.Count.CompareTo(s.Count));
            set1 = sets[0];
            set2 = sets[1];
            set3 = sets[2];

            // get total count
            var overlap12 = FindOverlap(set1, set2).ToList();
            int num12 = overlap12.Count;
            var overlap13 = FindOverlap(set1, set3).ToList();
            int num13 = overlap13.Count;
            var overlap23 = FindOverlap(set2, set3).ToList();
            int num23 = overlap23.Count;
            var overlap123 = FindOverlap(set1, set2, set3).ToList();
            int num123 = overlap123.Count;
            // This is inclusion-exclusion for the size of the union. An empty union makes count
            // zero, and the radii become NaN.
            int count = set1.Count + set2.Count + set3.Count - num12 - num13 - num23 + num123;

            // get circle radii
            double radius1 = Math.Sqrt(set1.Count / Math.PI / count);
            double radius2 = Math.Sqrt(set2.Count / Math.PI / count);
            double radius3 = Math.Sqrt(set3.Count / Math.PI / count);

            // use the center of circle 1 as zero.
            double zeroX = radius1;
            double zeroY = radius1;
            // Circle 2 shares circle 1's y, so centers 1 and 2 lie on a horizontal line.
            double centerY = zeroY;

            // the distances between the three centers are fixed and they form a triangle.
            double centerDistance12 = FindDistanceBetweenTwoCircles(radius1, radius2, (double)num12 / count, precision);
            double centerX = radius1 + centerDistance12;
            double distance13 = FindDistanceBetweenTwoCircles(radius1, radius3, (double)num13 / count, precision);
            // Each pairwise distance is fitted independently. Only these pairwise overlaps are
            // matched; the triple-overlap area is not.
            double distance23 = FindDistanceBetweenTwoCircles(radius2, radius3, (double)num23 / count, precision);

            // the angle at center 1 between centers 2 and 3 is given by the law of cosines. 
            double cosVal = Math.Max(-1.0, Math.Min(1.0, CosOfAngleFromTriangleSides(centerDistance12, distance13, distance23)));
            // The cosine is clamped to [-1, 1] so that Acos stays defined when the three distances
            // cannot form a triangle.
            double angle = Math.Acos(cosVal);

            // the x,y coordinate of circle 3 should be:
            double centerX2 = zeroX + distance13 * cosVal;
            // Circle 3 is placed below or to the right of the 1–2 axis, at distance distance13
            // from center 1.
            double centerY2 = zeroY + distance13 * Math.Sin(angle);
            // When circle 3 reaches left of the origin, all centers move right by that much.
            double shiftX = Math.Max(0, radius3 - centerX2);
            zeroX += shiftX;
            centerX += shiftX;
            centerX2 += shiftX;

            // create a circle for each set.
            var circle1 = new VennCircle<T>(zeroX, zeroY, radius1, set1);
            var circle2 = new VennCircle<T>(centerX, centerY, radius2, set2);
            var circle3 = new VennCircle<T>(centerX2, centerY2, radius3, set3);

            // create a region for each label
            var region1 = new VennRegion<T>(zeroX, zeroY, new[] { set1 }, set1.Count - num12 - num13 + num123, set1.Objects.Where(t => overlap12.Contains(t) == false && overlap13.Contains(t) == false));
            var region2 = new VennRegion<T>(centerX, centerY, new[] { set2 }, set2.Count - num12 - num23 + num123, set2.Objects.Where(t => overlap12.Contains(t) == false && overlap23.Contains(t) == false));
            var region3 = new VennRegion<T>(centerX2, centerY2, new[] { set3 }, set3.Count - num13 - num23 + num123, set3.Objects.Where(t => overlap13.Contains(t) == false && overlap23.Contains(t) == false));

            var region4 = new VennRegion<T>((zeroX + centerX) / 2, (zeroY + centerY) / 2, new[] { set1, set2 }, num12 - num123, overlap12.Where(t => overlap123.Contains(t) == false));
            var region5 = new VennRegion<T>((zeroX + centerX2) / 2, (zeroY + centerY2) / 2, new[] { set1, set3 }, num13 - num123, overlap13.Where(t => overlap123.Contains(t) == false));
            var region6 = new VennRegion<T>((centerX + centerX2) / 2, (centerY + centerY2) / 2, new[] { set2, set3 }, num23 - num123, overlap23.Where(t => overlap123.Contains(t) == false));
            // The triple-overlap label is placed at the centroid of the three centers.
            var region7 = new VennRegion<T>((zeroX + centerX + centerX2) / 3, (zeroY + centerY + centerY2) / 3, new[] { set1, set2, set3 }, num123, overlap123);

            // The width uses whichever of circles 2 and 3 extends furthest right.
            return new VennLayout<T>(Math.Max(centerX + radius2, centerX2 + radius3), Math.Max(centerY2 + radius3, zeroY + radius1), new[] { circle1, circle2, circle3 },
                new[] { region1, region2, region3, region4, region5, region6, region7 });
        }

        private static IEnumerable<T> FindOverlap(VennSet<T> set1, VennSet<T> set2)
        {
            return set1.Objects.Intersect(set2.Objects);
        }

        private static IEnumerable<T> FindOverlap(VennSet<T> set1, VennSet<T> set2, VennSet<T> set3)
        {
            return set1.Objects.Intersect(set2.Objects).Intersect(set3.Objects);
        }

        /// <summary>
        /// This is a linear search that moves the circles closer by precision each step until the
        /// lens area reaches the target. It runs in O((r1+r2)/precision) steps. If the target is at
        /// or above the smaller circle's area, it keeps going past containment and Acos yields NaN,
        /// which ends the loop because NaN &lt; x is false.
        /// </summary>
        private static double FindDistanceBetweenTwoCircles(double radius1, double radius2, double overlapAreaProportion, double precision)
        {
            double areaOverlap = 0;

            // start with the simplest possible solution: radius1 and radius2 are just touching (and areaOverlap = 0)
            // then decrease the distance slowly until we get the correct overlapping area.
            double distanceBetweenCircles = radius1 + radius2;
            while (areaOverlap < overlapAreaProportion)
            {
                distanceBetweenCircles -= precision;
                double cos1 = CosOfAngleFromTriangleSides(distanceBetweenCircles, radius1, radius2);
                double cos2 = CosOfAngleFromTriangleSides(distanceBetweenCircles, radius2, radius1);
                double angle1 = 2 * Math.Acos(cos1);
                double angle2 = 2 * Math.Acos(cos2);
                double sin1 = Math.Sin(angle1);
                double sin2 = Math.Sin(angle2);
                // This is the circular-segment formula r²(θ - sinθ)/2 summed over both circles,
                // where θ is the full central angle.
                areaOverlap = (radius1 * radius1 * (angle1 - sin1) + radius2 * radius2 * (angle2 - sin2)) / 2;
            }

            return distanceBetweenCircles;
        }

        private static double CosOfAngleFromTriangleSides(double adjacentSide1, double adjacentSide2, double oppositeSide)
        {
            // The law of cosines, cos = (a² + b² - c²)/(2ab), is written here as a ratio form.
            return (adjacentSide1 / adjacentSide2 + adjacentSide2 / adjacentSide1 - oppositeSide * oppositeSide / (adjacentSide1 * adjacentSide2)) / 2;
        }
    }
}
