// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): one centroid peak, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    /// <summary>
    /// Holds one peak's position, intensity and charge, plus resolution, noise, baseline and
    /// signal-to-noise; Clone makes a shallow member copy.
    /// </summary>
    public class MassCentroid
    {
        public MassCentroid()
        {
        }

        public MassCentroid(double position, double intensity, int charge)
        {
            Position = position;
            Intensity = intensity;
            Charge = charge;
        }

        public MassCentroid(double position, double intensity, int charge, double resolution, double signalToNoise)
            : this(position, intensity, charge)
        {
            Resolution = resolution;
            SignalToNoise = signalToNoise;
        }

        public double Position { get; set; }
        public double Intensity { get; set; }
        public int Charge { get; set; }
        public double Resolution { get; set; }
        public double Noise { get; set; }
        public double Baseline { get; set; }
        public double SignalToNoise { get; set; }

        public MassCentroid Clone()
        {
            return (MassCentroid)MemberwiseClone();
        }
    }
}
