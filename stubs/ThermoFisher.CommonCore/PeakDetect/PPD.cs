// Stand-in for the instrument vendor's data SDK (PeakDetect): PPD, written from its callers.
namespace ThermoFisher.CommonCore.PeakDetect
{
    /// <summary>
    /// The parameterised peak detector used for large molecules; no smoothing of its own; the work is done by <see cref="Integrator"/>.
    /// </summary>
    public class PPD : Integrator
    {
        public PPD()
        {
            SignalToNoiseLimit = 0.5;
        }
    }
}
