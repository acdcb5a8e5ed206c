/*
 * Scores matched fragments against an observed mass as a negative base-10 log likelihood, given
 * the total fragment count.
 */
using System.Collections.Generic;
using TopDown.Results;

namespace TopDown.Interfaces
{
    public interface IFragmentationGenerativeModel
    {
        double GetNegLog10Likelihood(ICollection<IMatchedTheoreticalFragment> matchingFragments, double observedMass, int totalFragments);
    }
}
