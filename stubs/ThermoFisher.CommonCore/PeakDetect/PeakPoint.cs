// Stand-in for the instrument vendor's data SDK (PeakDetect): one point of a detected peak, written from its callers.
using System;

namespace ThermoFisher.CommonCore.PeakDetect
{
    /// <summary>
    /// A point on a peak (start, apex or end). A value type: callers copy it, change it and assign it back.
    /// </summary>
    [Serializable]
    public struct PeakPoint
    {
        public int Index { get; set; }

        public int ScanNumber { get; set; }

        public double RetentionTime { get; set; }

        public double Intensity { get; set; }

        public double Baseline { get; set; }

        public double HeightAboveBaseline
        {
            get { return Intensity - Baseline; }
            set { Intensity = Baseline + value; }
        }
    }
}
