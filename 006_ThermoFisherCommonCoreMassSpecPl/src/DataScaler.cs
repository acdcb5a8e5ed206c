using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Maps data values on one axis to pixels: pixel = LowDataPixel + (value - DataLow) * ScaleFactor.
    /// </summary>
    public class DataScaler
    {
        public double DataLow { get; set; }

        public double DataHigh { get; set; }

        public int LowDataPixel { get; set; }

        public double ScaleFactor { get; set; }

        public int ToPixel(double value)
        {
            return (int)Math.Round(LowDataPixel + (value - DataLow) * ScaleFactor);
        }
    }
}
