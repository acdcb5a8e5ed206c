/*
 * Holds the figures of a shape and works out the whole-pixel box around every point they list.
 * CalculateBounds passes each start point and segment point to Include, which widens running
 * extremes.
 */
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A shape made of figures.
    /// </summary>
    public class PlotPathGeometry
    {
        public PlotPathGeometry()
        {
            Figures = new List<PlotPathFigure>();
        }

        public List<PlotPathFigure> Figures { get; }

        /// <summary>
        /// The smallest whole-pixel rectangle holding every point of every figure (empty at the
        /// origin when there are none).
        /// </summary>
        public PlotRectangle CalculateBounds()
        {
            // The starting extremes are the opposite limits, so the first point included replaces
            // all four.
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            bool any = false;
            foreach (PlotPathFigure figure in Figures)
            {
                Include(figure.StartPoint, ref minX, ref minY, ref maxX, ref maxY);
                // A figure counts even with no segments, because its StartPoint is always
                // included.
                any = true;
                foreach (PlotPathSegment segment in figure.Segments)
                {
                    foreach (PlotPoint point in segment.GetPoints())
                    {
                        Include(point, ref minX, ref minY, ref maxX, ref maxY);
                    }
                }
            }
            // With no figures the extremes would still be MaxValue and MinValue, so an empty
            // rectangle is returned instead.
            if (!any)
            {
                return new PlotRectangle(0, 0, 0, 0);
            }
            // Floors the low edges and ceilings the high ones so the box covers fractional points;
            // for example, points (1.5, 2.2) and (4.1, 3.0) give left 1, top 2, width 5 - 1 = 4
            // and height 3 - 2 = 1.
            int left = (int)Math.Floor(minX);
            int top = (int)Math.Floor(minY);
            return new PlotRectangle(left, top, (int)Math.Ceiling(maxX) - left, (int)Math.Ceiling(maxY) - top);
        }

        private static void Include(PlotPoint point, ref double minX, ref double minY, ref double maxX, ref double maxY)
        {
            minX = Math.Min(minX, point.X);
            minY = Math.Min(minY, point.Y);
            maxX = Math.Max(maxX, point.X);
            maxY = Math.Max(maxY, point.Y);
        }
    }
}
