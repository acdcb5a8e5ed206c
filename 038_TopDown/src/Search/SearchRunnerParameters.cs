/*
 * Immutable runner-wide settings; the tolerance, isotope offset limit and hit cap are read when
 * search contexts are built, and the random seed defaults to 0.
 */
namespace TopDown.Search;

public class SearchRunnerParameters : ISearchRunnerParameters
{
    public SearchRunnerParameters(ITolerance fragmentTolerance, int maximumFragmentIsotopeOffsets, int maximumNumberOfHits, int randonSeed = 0)
    {
        FragmentTolerance = fragmentTolerance;
        MaximumFragmentIsotopeOffsets = maximumFragmentIsotopeOffsets;
        MaximumNumberOfHits = maximumNumberOfHits;
        RandomSeed = randonSeed;
    }

    public ITolerance FragmentTolerance { get; }
    public int MaximumFragmentIsotopeOffsets { get; }
    public int MaximumNumberOfHits { get; }
    public int RandomSeed { get; }
}
