using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The points of an x, y trace, filled from an XYPoint array.
    /// </summary>
    public class XYTraceData : XYData
    {
        private XYPoint[] _points = new XYPoint[0];

        public XYPoint this[int index]
        {
            get { return _points[index]; }
        }

        public void PointsArray(XYPoint[] points)
        {
            _points = (XYPoint[])(points ?? new XYPoint[0]).Clone();
            Array.Sort(_points, delegate(XYPoint a, XYPoint b) { return a.X.CompareTo(b.X); });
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
