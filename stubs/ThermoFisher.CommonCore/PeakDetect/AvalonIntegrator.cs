// Stand-in for the instrument vendor's data SDK (PeakDetect): AvalonIntegrator, written from its callers.
namespace ThermoFisher.CommonCore.PeakDetect
{
    /// <summary>
    /// The integrator with a signal-to-noise limit of 1; the work is done by <see cref="Integrator"/>.
    /// </summary>
    public class AvalonIntegrator : Integrator
    {
        public AvalonIntegrator()
        {
            SignalToNoiseLimit = 1.0;
        }
    }
}
