namespace TopDown.Reporting;

/// <summary>
/// The identity and decoy score of one hit, as the FDR calculation groups it
/// </summary>
public interface IHitHash
{
    /// <summary>
    /// Score the forward/decoy comparison uses (higher is better)
    /// </summary>
    double ScoreForDecoy { get; }

    /// <summary>
    /// Chemical proteoform identifier
    /// </summary>
    int ChemicalProteoformId { get; }

    /// <summary>
    /// Biological proteoform (proteoform level) identifier
    /// </summary>
    int BiologicalProteoformId { get; }

    /// <summary>
    /// Isoform identifier
    /// </summary>
    int IsoformId { get; }

    /// <summary>
    /// Protein entry (accession) identifier
    /// </summary>
    int EntryId { get; }

    /// <summary>
    /// Whether the proteoform is fully characterized
    /// </summary>
    bool IsCharacterized { get; }

    /// <summary>
    /// Name of the data file the hit came from
    /// </summary>
    string DataFileName { get; }

    /// <summary>
    /// Name of the result file the hit came from
    /// </summary>
    string ResultFileName { get; }

    /// <summary>
    /// Identifier of the hit in its result file
    /// </summary>
    int HitId { get; }
}
