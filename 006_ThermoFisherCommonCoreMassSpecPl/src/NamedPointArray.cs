using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The named calibration points of a symbol trace, in ascending x.
    /// </summary>
    public class NamedPointArray : XYData
    {
        private NamedPoint[] _points = new NamedPoint[0];

        public NamedPoint this[int index]
        {
            get { return _points[index]; }
        }

        public void PointsArray(NamedPoint[] points)
        {
            _points = (NamedPoint[])(points ?? new NamedPoint[0]).Clone();
            Array.Sort(_points, delegate(NamedPoint a, NamedPoint b) { return a.X.CompareTo(b.X); });
            double[] x = new double[_points.Length];
            double[] y = new double[_points.Length];
            for (int i = 0; i < _points.Length; i++)
            {
                x[i] = _points[i].X;
                y[i] = _points[i].Y;
            }

            SetPoints(x, y);
        }
    }
}
