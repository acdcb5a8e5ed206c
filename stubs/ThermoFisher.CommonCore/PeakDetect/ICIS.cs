// Stand-in for the instrument vendor's data SDK (PeakDetect): ICIS, written from its callers.
namespace ThermoFisher.CommonCore.PeakDetect
{
    /// <summary>
    /// The integrator with a signal-to-noise limit of 3; the work is done by <see cref="Integrator"/>.
    /// </summary>
    public class ICIS : Integrator
    {
        public ICIS()
        {
            SignalToNoiseLimit = 3.0;
        }
    }
}
