using System.Collections.Generic;
using TopDown.InstrumentData;
using TopDown.Results;

namespace TopDown.Interfaces
{
    /// <summary>
    /// A target with the fragment coverages a search found for it.
    /// </summary>
    public class TargetFragmentCoveragesPair
    {
        public TargetFragmentCoveragesPair(Target target, ICollection<FragmentCoverage> fragmentCoverages)
        {
            Target = target;
            FragmentCoverages = fragmentCoverages;
        }

        /// <summary>
        /// With the decoy search's aggregates and its coverages.
        /// </summary>
        public TargetFragmentCoveragesPair(Target target, ICollection<FragmentCoverage> fragmentCoverages, DecoyAggregates decoyAggregates, ICollection<FragmentCoverage> decoyFragmentCoverages)
            : this(target, fragmentCoverages)
        {
            DecoyAggregates = decoyAggregates;
            DecoyFragmentCoverages = decoyFragmentCoverages;
        }

        public Target Target { get; private set; }

        public DecoyAggregates DecoyAggregates { get; private set; }

        public ICollection<FragmentCoverage> DecoyFragmentCoverages { get; private set; }

        public ICollection<FragmentCoverage> FragmentCoverages { get; private set; }
    }
}
