/*
 * Flattens a biological proteoform into a BiologicalProteoform row. It keeps the sequence range
 * and description, and links to its chemical proteoform and isoform only through indexed integer
 * ids.
 */
using System.ComponentModel;
using SQLite;
using TopDown.Proteomics;

namespace TopDown.Dto;

[Table("BiologicalProteoform")]
internal class BiologicalProteoformDto : IBiologicalProteoform {
    /// <summary>
    /// Id is left at 0 so that AutoIncrement assigns it on insert. ProteoformRecordNum is not set
    /// here, so it stays 0 unless the caller sets it.
    /// </summary>
    public static BiologicalProteoformDto Wrap(IBiologicalProteoform bioProteoform, int chemicalProteoformId, int isoformId) {
        return new BiologicalProteoformDto {
            StartIndex = bioProteoform.StartIndex,
            EndIndex = bioProteoform.EndIndex,
            Description = bioProteoform.Description,
            ChemicalProteoformId = chemicalProteoformId,
            IsoformId = isoformId
        };
    }

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int ChemicalProteoformId { get; set; }

    [Indexed]
    public int IsoformId { get; set; }

    public int ProteoformRecordNum { get; set; }
    public int StartIndex { get; set; }
    public int EndIndex { get; set; }
    public string? Description { get; set; }

    /// <summary>
    /// The three navigation properties are not columns and throw when read. Code holding this row
    /// must follow ChemicalProteoformId and IsoformId instead.
    /// </summary>
    [Ignore]
    public IProteinIsoformSummary Isoform => throw new NotSupportedException();
    [Ignore]
    public IChemicalProteoform ChemicalProteoform => throw new NotSupportedException();

    [Ignore]
    public ICollection<IProteinFeature> AppliedSequenceFeatures => throw new NotSupportedException();
}
