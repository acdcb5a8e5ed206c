using System;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The height profile of a drawn trace: for each pixel column from Left to Right the top-most
    /// y the trace reached (Bottom where nothing was drawn). Labels ask it how high the trace is
    /// under them so that they are not written over the trace.
    /// </summary>
    public class Collision
    {
        private int[] _heights = new int[0];
        private int[] _heightCache;
        private int _left;
        private int _right;
        private int _bottom;

        /// <summary>
        /// Starts an empty profile over the columns left to right, every column at bottom.
        /// </summary>
        public void Create(int left, int right, int bottom)
        {
            _left = Math.Min(left, right);
            _right = Math.Max(left, right);
            _bottom = bottom;
            _heights = new int[_right - _left + 1];
            for (var i = 0; i < _heights.Length; i++)
            {
                _heights[i] = bottom;
            }

            _heightCache = null;
        }

        /// <summary>
        /// True when the profile was made for the same columns and bottom, so that it can be kept.
        /// </summary>
        public bool SamePoistion(int left, int right, int bottom)
        {
            return _heights.Length != 0 && _left == Math.Min(left, right) && _right == Math.Max(left, right) && _bottom == bottom;
        }

        /// <summary>
        /// Records the drawn line (x1, y1) to (x2, y2): each column it crosses keeps the higher
        /// (smaller y) of its height and the line's.
        /// </summary>
        public void TraceHeight(int x1, int y1, int x2, int y2)
        {
            if (x2 < x1)
            {
                TraceHeight(x2, y2, x1, y1);
                return;
            }

            for (var x = Math.Max(x1, _left); x <= Math.Min(x2, _right) && _heights.Length != 0; x++)
            {
                var y = x2 == x1 ? Math.Min(y1, y2) : (int)(y1 + (double)(x - x1) * (y2 - y1) / (x2 - x1));
                _heights[x - _left] = Math.Min(_heights[x - _left], y);
            }
        }

        /// <summary>
        /// Takes a copy of the profile once the whole trace is drawn; Above answers from this copy,
        /// so that labels placed afterwards all see the same finished trace.
        /// </summary>
        public void CreateTraceHeightCache()
        {
            _heightCache = (int[])_heights.Clone();
        }

        /// <summary>
        /// The top-most y of the trace in column x (Bottom outside the profile).
        /// </summary>
        public int Above(int x)
        {
            return Above(x, x);
        }

        /// <summary>
        /// The top-most y of the trace over the columns x1 to x2 (Bottom outside the profile).
        /// </summary>
        public int Above(int x1, int x2)
        {
            var heights = _heightCache ?? _heights;
            var top = _bottom;
            for (var x = Math.Max(Math.Min(x1, x2), _left); x <= Math.Min(Math.Max(x1, x2), _right) && heights.Length != 0; x++)
            {
                top = Math.Min(top, heights[x - _left]);
            }

            return top;
        }
    }
}
