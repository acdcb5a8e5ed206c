using TopDown.Search;

namespace TopDown
{
    /// <summary>
    /// Gives candidate providers for a search: one whose candidates lie within a tolerance of a
    /// precursor mass, or one of all candidates (for a mass type), and the size of the database.
    /// </summary>
    public interface ICandidateProteoformProviderFactory
    {
        int GetNumberOfCandidatesInDatabase();

        ICandidateProteoformProvider GetProvider(double precursorMass, MassType massType, Tolerance tolerance);

        ICandidateProteoformProvider GetProvider(MassType massType);
    }
}
