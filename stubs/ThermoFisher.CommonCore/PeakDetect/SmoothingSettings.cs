// Stand-in for the instrument vendor's data SDK (PeakDetect): smoothing settings, written from its callers.
namespace ThermoFisher.CommonCore.PeakDetect
{
    public class SmoothingSettings
    {
        public SmoothingSettings()
        {
            SmoothingPoints = 5;
            SmoothRepeat = 1;
            SmoothMethod = SmoothMethod.Gaussian;
        }

        /// <summary>Window width in points.</summary>
        public int SmoothingPoints { get; set; }

        /// <summary>Number of passes.</summary>
        public int SmoothRepeat { get; set; }

        public SmoothMethod SmoothMethod { get; set; }
    }
}
