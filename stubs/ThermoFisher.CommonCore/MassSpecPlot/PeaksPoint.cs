// Stand-in for the instrument vendor's plotting SDK (MassSpecPlot): one plotted point, written from its callers.
using System;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A position and an intensity. A value type: callers fill arrays of it element by element.
    /// </summary>
    [Serializable]
    public struct PeaksPoint
    {
        public PeaksPoint(double position, double intensity)
        {
            Position = position;
            Intensity = intensity;
        }

        public double Position { get; set; }

        public double Intensity { get; set; }

        /// <summary>
        /// The scan the point was read from (chromatogram points).
        /// </summary>
        public int ScanPosition { get; set; }
    }
}
