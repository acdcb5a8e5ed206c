using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The height profile of a drawn trace: for each pixel column from Left to Right the top-most
    /// y the trace reached (Bottom where nothing was drawn). Labels test against it so that they
    /// are not written over the trace.
    /// </summary>
    public class Collision
    {
        private int[] _heights = new int[0];
        private int _bottom;

        public Collision()
        {
        }

        public Collision(int left, int right, int bottom)
        {
            Create(left, right, bottom);
        }

        public int Left { get; private set; }

        public int Right { get; private set; }

        public GenericRange<int> Coordinates
        {
            get { return new GenericRange<int>(Left, Right); }
        }

        /// <summary>
        /// Starts an empty profile over the columns left..right, all at bottom.
        /// </summary>
        public void Create(int left, int right, int bottom)
        {
            Left = Math.Min(left, right);
            Right = Math.Max(left, right);
            _bottom = bottom;
            _heights = new int[Right - Left + 1];
            for (int i = 0; i < _heights.Length; i++)
            {
                _heights[i] = bottom;
            }
        }

        /// <summary>
        /// Records the line from start to end: each column it crosses keeps the higher (smaller)
        /// of its height and the line's y there.
        /// </summary>
        public void TraceHeight(Point start, Point end)
        {
            if (_heights.Length == 0)
            {
                return;
            }

            int x1 = Math.Min(start.X, end.X);
            int x2 = Math.Max(start.X, end.X);
            for (int x = Math.Max(x1, Left); x <= Math.Min(x2, Right); x++)
            {
                int y = x2 == x1 ? Math.Min(start.Y, end.Y) : (int)(start.Y + (double)(x - start.X) * (end.Y - start.Y) / (end.X - start.X));
                int i = x - Left;
                _heights[i] = Math.Min(_heights[i], y);
            }
        }

        /// <summary>
        /// Records that the columns x1..x2 reach up to y.
        /// </summary>
        public void TraceHeight(int x1, int x2, int y)
        {
            for (int x = Math.Max(Math.Min(x1, x2), Left); x <= Math.Min(Math.Max(x1, x2), Right) && _heights.Length > 0; x++)
            {
                _heights[x - Left] = Math.Min(_heights[x - Left], y);
            }
        }

        /// <summary>
        /// Kept for the callers that finish a trace with it; the profile is already complete
        /// once every line is recorded.
        /// </summary>
        public void CreateTraceHeightCache()
        {
        }

        /// <summary>
        /// The top-most trace y over the columns x1..x2 (Bottom when outside the profile).
        /// </summary>
        public int Above(int x1, int x2)
        {
            int top = _bottom;
            for (int x = Math.Max(Math.Min(x1, x2), Left); x <= Math.Min(Math.Max(x1, x2), Right); x++)
            {
                top = Math.Min(top, _heights[x - Left]);
            }

            return top;
        }

        /// <summary>
        /// True when the trace reaches above y (a smaller row) somewhere over the columns x1..x2.
        /// </summary>
        public bool Collides(int x1, int x2, int y)
        {
            return Above(x1, x2) < y && HasColumns(x1, x2);
        }

        /// <summary>
        /// True when the line (x1, y1)-(x2, y2) passes at or below the trace in some column.
        /// </summary>
        public bool Collides(int x1, int y1, int x2, int y2)
        {
            int left = Math.Max(Math.Min(x1, x2), Left);
            int right = Math.Min(Math.Max(x1, x2), Right);
            for (int x = left; x <= right; x++)
            {
                int y = x1 == x2 ? Math.Max(y1, y2) : (int)(y1 + (double)(x - x1) * (y2 - y1) / (x2 - x1));
                if (y >= _heights[x - Left] && _heights[x - Left] < _bottom)
                {
                    return true;
                }
            }

            return false;
        }

        private bool HasColumns(int x1, int x2)
        {
            return Math.Max(x1, x2) >= Left && Math.Min(x1, x2) <= Right && _heights.Length > 0;
        }
    }
}
