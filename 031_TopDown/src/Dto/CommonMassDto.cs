/*
 * Row of the CommonMass table pairing a string id with its monoisotopic and average masses.
 */
using SQLite;
using TopDownProteomics.Chemistry;

namespace TopDown.Dto;

[Table("CommonMass")]
internal class CommonMassDto {
    public string Id { get; set; } = null!;
    public double MonoisotopicMass { get; set; }
    public double AverageMass { get; set; }
}
