/*
 * Holds the four Thrash settings. The parameterless constructor fills in defaults, and the other
 * constructor sets all four at once. The class is serializable so it can travel inside the input
 * that is sent to the external process.
 */
using System;

namespace TopDown.Thrash
{
    /// <summary>
    /// This attribute is needed because ThrashWrapperInput, which holds these parameters, is
    /// binary-serialized as a whole.
    /// </summary>
    [Serializable]
    public class ThrashParameters
    {
        public ThrashParameters()
        {
            SignalToNoiseCutoff = 3;
            MinimumRL = 0.9;
            MaximumCharge = 25;
            MaximumMass = 60000;
        }

        public ThrashParameters(double signalToNoiseCutoff, double minimumRL, int maximumCharge, int maximumMass)
        {
            SignalToNoiseCutoff = signalToNoiseCutoff;
            MinimumRL = minimumRL;
            MaximumCharge = maximumCharge;
            MaximumMass = maximumMass;
        }

        public double SignalToNoiseCutoff { get; set; }
        public double MinimumRL { get; set; }
        public int MaximumCharge { get; set; }
        public int MaximumMass { get; set; }
    }
}
