using System;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A rectangle of whole pixels: X, Y is the top left corner; Right and Bottom are X + Width
    /// and Y + Height.
    /// </summary>
    [Serializable]
    public struct PlotRectangle
    {
        public PlotRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// The resolution the rectangle is meant for, in dots per inch (0: the surface's own).
        /// </summary>
        public double CustomDpi { get; set; }

        public int Left => X;

        public int Top => Y;

        public int Right => X + Width;

        public int Bottom => Y + Height;

        /// <summary>
        /// Moves the left edge, keeping the right edge.
        /// </summary>
        public void UpdateLeft(int left)
        {
            Width += X - left;
            X = left;
        }

        /// <summary>
        /// Moves the right edge, keeping the left edge.
        /// </summary>
        public void UpdateRight(int right)
        {
            Width = right - X;
        }

        /// <summary>
        /// Moves the top edge, keeping the bottom edge.
        /// </summary>
        public void UpdateTop(int top)
        {
            Height += Y - top;
            Y = top;
        }

        /// <summary>
        /// Moves the bottom edge, keeping the top edge.
        /// </summary>
        public void UpdateBottom(int bottom)
        {
            Height = bottom - Y;
        }

        public bool IntersectsWith(PlotRectangle other)
        {
            return other.X < Right && X < other.Right && other.Y < Bottom && Y < other.Bottom;
        }

        public bool Contains(int x, int y)
        {
            return x >= X && x < Right && y >= Y && y < Bottom;
        }
    }
}
