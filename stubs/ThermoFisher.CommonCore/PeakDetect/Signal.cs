// Stand-in for the instrument vendor's data SDK (PeakDetect): a chromatographic trace, written from its callers.
using System;

namespace ThermoFisher.CommonCore.PeakDetect
{
    /// <summary>
    /// A trace of intensities over retention time, optionally with scan numbers.
    /// </summary>
    [Serializable]
    public class Signal
    {
        public double[] Times { get; set; }

        public double[] Intensities { get; set; }

        public int[] Scans { get; set; }

        public Signal()
        {
            Times = new double[0];
            Intensities = new double[0];
        }

        public static Signal FromTimeAndIntensity(double[] times, double[] intensities)
        {
            if (times == null) throw new ArgumentNullException("times");
            if (intensities == null) throw new ArgumentNullException("intensities");
            if (times.Length != intensities.Length) throw new ArgumentException("Times and intensities differ in length.");
            return new Signal { Times = (double[])times.Clone(), Intensities = (double[])intensities.Clone() };
        }

        public static Signal FromTimeIntensityScan(double[] times, double[] intensities, int[] scans)
        {
            Signal signal = FromTimeAndIntensity(times, intensities);
            if (scans != null && scans.Length != times.Length) throw new ArgumentException("Scans and times differ in length.");
            signal.Scans = scans == null ? null : (int[])scans.Clone();
            return signal;
        }

        public double[] GetTime()
        {
            return Times;
        }

        public double[] GetIntensity()
        {
            return Intensities;
        }

        public int Length
        {
            get { return Times == null ? 0 : Times.Length; }
        }
    }
}
