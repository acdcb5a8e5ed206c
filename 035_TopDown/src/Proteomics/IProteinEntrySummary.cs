/*
 * Declares summary fields of a protein entry: accession number, description and an optional taxon
 * id.
 */
namespace TopDown.Proteomics
{
    public interface IProteinEntrySummary
    {
        string AccessionNumber { get; }
        string Description { get; }
        int? TaxonId { get; }
    }
}
