// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): what a spectrum's analyzer allows, written from the 008 nodes' calls.
using System;

namespace Thermo.Magellan.MassSpec
{
    /// <summary>
    /// Fourier-transform and time-of-flight analyzers give high resolution and high mass accuracy;
    /// ion traps and quadrupoles neither.
    /// </summary>
    public class SpectrumTraits
    {
        private readonly ScanEvent _scanEvent;

        public SpectrumTraits(ScanEvent scanEvent)
        {
            _scanEvent = scanEvent;
        }

        public bool IsHighResolution
        {
            get { return _scanEvent != null && (_scanEvent.MassAnalyzer == MassAnalyzerType.FourierTransform || _scanEvent.MassAnalyzer == MassAnalyzerType.TimeOfFlight); }
        }

        public bool IsHighMassAccuracy
        {
            get { return IsHighResolution; }
        }
    }
}
