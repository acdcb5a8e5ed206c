// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// One side of a peak shape sampled in equal steps from the apex (entry 0, height 1):
    /// Envelope[i] is the height at step i, EnvelopeDeltas[i] the rise to the next step, so a
    /// height between steps is Envelope[i] + fraction x EnvelopeDeltas[i]. At ValleyIndex the
    /// shape has fallen to the valley height; from CutoffIndex on it is below the cutoff.
    /// </summary>
    public class ProfilePeakEnvelope
    {
        public double[] Envelope { get; set; }

        public double[] EnvelopeDeltas { get; set; }

        public int ValleyIndex { get; set; }

        public int CutoffIndex { get; set; }
    }
}
