/*
 * Builds a decoy proteoform from a given one, with core information.
 */
namespace TopDown.Search
{
    public interface IDecoyAmbiguousProteoformFactory
    {
        IAmbiguousProteoform CreateDecoy(IAmbiguousProteoform ambiguousProteoform, ICoreInformationProvider coreInformationProvider);
    }
}
