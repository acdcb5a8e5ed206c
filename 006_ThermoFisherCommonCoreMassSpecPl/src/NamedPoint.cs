using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A calibration point: its x (amount), y (response) and the keys that name it and its peak.
    /// </summary>
    [Serializable]
    public struct NamedPoint
    {
        public NamedPoint(double x, double y, string key, string peakKey)
            : this()
        {
            X = x;
            Y = y;
            Key = key;
            PeakKey = peakKey;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public string Key { get; set; }

        public string PeakKey { get; set; }
    }
}
