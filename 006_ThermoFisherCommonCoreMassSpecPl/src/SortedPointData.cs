using System;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Trace data filled from an array of points, kept in ascending x; the x and y of a point are
    /// read through the two functions a subclass hands in.
    /// </summary>
    public abstract class SortedPointData<TPoint> : XYData
    {
        private readonly Func<TPoint, double> _x;
        private readonly Func<TPoint, double> _y;
        private TPoint[] _points = new TPoint[0];

        protected SortedPointData(Func<TPoint, double> x, Func<TPoint, double> y)
        {
            _x = x;
            _y = y;
        }

        public TPoint this[int index]
        {
            get { return _points[index]; }
        }

        public void PointsArray(TPoint[] points)
        {
            _points = (TPoint[])(points ?? new TPoint[0]).Clone();
            Array.Sort(_points, delegate(TPoint a, TPoint b) { return _x(a).CompareTo(_x(b)); });
            double[] x = new double[_points.Length];
            double[] y = new double[_points.Length];
            for (int i = 0; i < _points.Length; i++)
            {
                x[i] = _x(_points[i]);
                y[i] = _y(_points[i]);
            }

            SetPoints(x, y);
        }
    }
}
