using TopDown.Biochemistry;

namespace TopDown
{
    /// <summary>
    /// Maps the modification named by a UniProt "modified residue" feature (its description,
    /// e.g. "Phosphoserine") to a modification of the core information.
    /// </summary>
    public interface IUniprotModificationMapper
    {
        /// <summary>
        /// False when the name maps to no known modification.
        /// </summary>
        bool TryGetModification(string uniprotModification, out IModificationIdentifier modification);
    }
}
