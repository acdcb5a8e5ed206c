using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Raised when an amplifier (a zoom of intensity over an x region) was added or cleared.
    /// </summary>
    public class GraphAmplifiedEventArgs : EventArgs
    {
        public GraphAmplifiedEventArgs(bool enabled, bool clearRegion, double factor, Point start, Point end, ControlIdentification id)
        {
            Enabled = enabled;
            ClearRegion = clearRegion;
            Factor = factor;
            Start = start;
            End = end;
            Id = id;
        }

        public bool Enabled { get; private set; }

        public bool ClearRegion { get; private set; }

        public double Factor { get; private set; }

        public Point Start { get; private set; }

        public Point End { get; private set; }

        public ControlIdentification Id { get; private set; }
    }
}
