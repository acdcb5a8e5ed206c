using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Raised when the user dragged out a region of the graph: its pixels and its data ranges.
    /// </summary>
    public class GraphRegionSelectedEventArgs : EventArgs
    {
        public GraphRegionSelectedEventArgs(GenericRange<Point> pixelRange, DoubleRange dataRangeX, DoubleRange dataRangeY, ControlIdentification id)
        {
            PixelRange = pixelRange;
            DataRangeX = dataRangeX;
            DataRangeY = dataRangeY;
            Id = id;
        }

        public GenericRange<Point> PixelRange { get; private set; }

        public DoubleRange DataRangeX { get; private set; }

        public DoubleRange DataRangeY { get; private set; }

        public ControlIdentification Id { get; private set; }
    }
}
