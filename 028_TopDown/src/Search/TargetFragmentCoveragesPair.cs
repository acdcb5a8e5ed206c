using System.Collections.Generic;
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

        public Target Target { get; private set; }

        public ICollection<FragmentCoverage> FragmentCoverages { get; private set; }
    }
}
