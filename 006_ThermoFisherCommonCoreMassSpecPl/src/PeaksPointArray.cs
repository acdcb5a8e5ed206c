using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The points of a chromatogram trace: retention time, intensity and scan number.
    /// </summary>
    public class PeaksPointArray : XYData
    {
        private PeaksPoint[] _points = new PeaksPoint[0];

        public PeaksPoint this[int index]
        {
            get { return _points[index]; }
        }

        /// <summary>A copy of the points, in position order.</summary>
        public PeaksPoint[] PointsArray()
        {
            return (PeaksPoint[])_points.Clone();
        }

        public void PointsArray(PeaksPoint[] points)
        {
            _points = (PeaksPoint[])(points ?? new PeaksPoint[0]).Clone();
            Array.Sort(_points, delegate(PeaksPoint a, PeaksPoint b) { return a.Position.CompareTo(b.Position); });
            double[] x = new double[_points.Length];
            double[] y = new double[_points.Length];
            for (int i = 0; i < _points.Length; i++)
            {
                x[i] = _points[i].Position;
                y[i] = _points[i].Intensity;
            }

            SetPoints(x, y);
        }
    }
}
