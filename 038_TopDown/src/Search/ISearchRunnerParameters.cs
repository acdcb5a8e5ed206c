/*
 * Exposes read-only search settings: fragment tolerance, fragment isotope offset limit, maximum
 * hit count and random seed.
 */
using TopDown.MassSpectrometry;
using TopDown.Biochemistry;

namespace TopDown.Search
{
    public interface ISearchRunnerParameters
    {
        ITolerance FragmentTolerance { get; }
        int MaximumFragmentIsotopeOffsets { get; }
        int MaximumNumberOfHits { get; }
        int RandomSeed { get; }
    }
}
