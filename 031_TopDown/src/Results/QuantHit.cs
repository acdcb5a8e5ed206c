/*
 * Holds one quantitative hit on a neutral mass: the constructor records the mass, and the
 * estimate, interval bounds and false discovery rates are set afterwards.
 */
using TopDown.InstrumentData;

namespace TopDown.Results
{
    /// <summary>
    /// A quantitative hit on one observed neutral mass
    /// </summary>
    public class QuantHit : IQuantHit
    {
        public QuantHit(NeutralMass mass)
        {
            Mass = mass;
        }

        /// <summary>
        /// Settable here, though IQuantHit exposes it read-only.
        /// </summary>
        public int Id { get; set; }

        public NeutralMass Mass { get; set; }

        public QuantHitType HitType { get; set; }

        public double FalseDiscoveryRate { get; set; }

        public double NegativeLogFalseDiscoveryRate { get; set; }

        public double Estimate { get; set; }

        public double Lower { get; set; }

        public double Upper { get; set; }
    }
}
