using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// An area of the plot that the cursor can pick: the pixel rectangles it covers and the data
    /// ranges on X and Y that they stand for.
    /// </summary>
    public class CursorRegion
    {
        public enum CursorInputType
        {
            CursorNone,
            CursorMass,
            CursorTime,
            CursorIntensity
        }

        public enum TraceType
        {
            DefaultTrace,
            IonMapTrace
        }

        public CursorRegion(CursorInputType xType, CursorInputType yType, double xStart, double xEnd, double yStart, double yEnd,
            TraceType traceType, double scale, string name, int scanNumber)
        {
            XdataType = xType;
            YdataType = yType;
            XdataStart = xStart;
            XdataEnd = xEnd;
            YdataStart = yStart;
            YdataEnd = yEnd;
            RegionTraceType = traceType;
            Scale = scale;
            Name = name;
            ScanNumber = scanNumber;
        }

        public CursorInputType XdataType { get; }

        public CursorInputType YdataType { get; }

        public double XdataStart { get; }

        public double XdataEnd { get; }

        public double YdataStart { get; }

        public double YdataEnd { get; }

        public TraceType RegionTraceType { get; }

        public double Scale { get; }

        public string Name { get; }

        /// <summary>
        /// The scan the region shows (-1: none).
        /// </summary>
        public int ScanNumber { get; }

        public int TraceId { get; set; }

        public PlotRectangle Inner { get; set; }

        public PlotRectangle Outer { get; set; }

        /// <summary>
        /// The label the region was made for, if any.
        /// </summary>
        public ILabel Label { get; set; }
    }
}
