using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A pixel area of a drawn plot and the data it shows: Inner is the plotted rectangle, which
    /// maps XdataStart..XdataEnd across and YdataStart..YdataEnd upwards; Outer is the whole area
    /// that answers to the cursor (the plot with its axes). The graph adds one per trace as it
    /// draws, so the controls can turn mouse positions into data values and back.
    /// </summary>
    public class CursorRegion
    {
        public enum CursorInputType { CursorNone, CursorMass, CursorTime, CursorIntensity, CursorPrecursorMass, CursorProductMass }

        public enum CursorRegionProperties { CursorRegionMatchAll }

        public enum TraceType { DefaultTrace, IonMapTrace }

        public CursorRegion(CursorInputType xType, CursorInputType yType, double xStart, double xEnd, double yStart, double yEnd,
            TraceType traceType, double scale, string name, int traceId)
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
            TraceId = traceId;
        }

        public CursorInputType XdataType { get; set; }

        public CursorInputType YdataType { get; set; }

        public double XdataStart { get; set; }

        public double XdataEnd { get; set; }

        public double YdataStart { get; set; }

        public double YdataEnd { get; set; }

        public TraceType RegionTraceType { get; set; }

        /// <summary>Intensity scale of the trace (1 when not scaled).</summary>
        public double Scale { get; set; }

        public string Name { get; set; }

        public int TraceId { get; set; }

        public Rectangle Inner { get; set; }

        public Rectangle Outer { get; set; }

        /// <summary>The x data value at pixel column x (y is not used for a plain x axis).</summary>
        public double XdataValue(int x, int y)
        {
            if (Inner.Width <= 0)
            {
                return XdataStart;
            }

            return XdataStart + (x - Inner.Left) * (XdataEnd - XdataStart) / Inner.Width;
        }

        /// <summary>The y data value at pixel row y.</summary>
        public double YdataValue(int y)
        {
            if (Inner.Height <= 0)
            {
                return YdataStart;
            }

            return YdataStart + (Inner.Bottom - y) * (YdataEnd - YdataStart) / Inner.Height;
        }

        /// <summary>The x data value at (x, y), or null when the region has no x data.</summary>
        public double? XValue(int x, int y)
        {
            if (XdataType == CursorInputType.CursorNone)
            {
                return null;
            }

            return XdataValue(x, y);
        }

        /// <summary>The y data value at row y, or null when the region has no y data.</summary>
        public double? YValue(int y)
        {
            if (YdataType == CursorInputType.CursorNone)
            {
                return null;
            }

            return YdataValue(y);
        }

        public int XCoordinateAtValue(double value)
        {
            double range = XdataEnd - XdataStart;
            return range == 0 ? Inner.Left : (int)Math.Round(Inner.Left + (value - XdataStart) * Inner.Width / range);
        }

        public int YCoordinateAtValue(double value)
        {
            double range = YdataEnd - YdataStart;
            return range == 0 ? Inner.Bottom : (int)Math.Round(Inner.Bottom - (value - YdataStart) * Inner.Height / range);
        }

        /// <summary>The x mapping of this region as a scaler.</summary>
        public DataScaler XScaler()
        {
            double range = XdataEnd - XdataStart;
            return new DataScaler { DataLow = XdataStart, DataHigh = XdataEnd, LowDataPixel = Inner.Left, ScaleFactor = range == 0 ? 0 : Inner.Width / range };
        }

        /// <summary>The y mapping of this region as a scaler (pixels grow downwards).</summary>
        public DataScaler YScaler()
        {
            double range = YdataEnd - YdataStart;
            return new DataScaler { DataLow = YdataStart, DataHigh = YdataEnd, LowDataPixel = Inner.Bottom, ScaleFactor = range == 0 ? 0 : -Inner.Height / range };
        }
    }
}
