using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Raised when a plot was dragged sideways: the mouse start and end points and the new x range.
    /// </summary>
    public class ControlPannedEventArgs : EventArgs
    {
        public ControlPannedEventArgs(Point start, Point end, double low, double high, ControlIdentification id)
        {
            Start = start;
            End = end;
            Low = low;
            High = high;
            Id = id;
        }

        public Point Start { get; private set; }

        public Point End { get; private set; }

        public double Low { get; private set; }

        public double High { get; private set; }

        public DoubleRange NewRange
        {
            get { return new DoubleRange(Low, High); }
        }

        public ControlIdentification Id { get; private set; }
    }
}
