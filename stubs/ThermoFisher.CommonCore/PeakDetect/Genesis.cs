// Stand-in for the instrument vendor's data SDK (PeakDetect): Genesis, written from its callers.
namespace ThermoFisher.CommonCore.PeakDetect
{
    /// <summary>
    /// The integrator with a signal-to-noise limit of 2; the work is done by <see cref="Integrator"/>.
    /// </summary>
    public class Genesis : Integrator
    {
        public Genesis()
        {
            SignalToNoiseLimit = 2.0;
        }
    }
}
