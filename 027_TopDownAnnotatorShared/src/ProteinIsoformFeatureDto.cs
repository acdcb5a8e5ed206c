/*
 * Maps a protein feature to a row of the IsoformFeature table, tagged with an indexed isoform id;
 * the empty constructor lets the SQLite library build rows when reading.
 */
using SQLite;
using TopDown.Proteomics;

namespace TopDown.Annotator.Shared;

[Table("IsoformFeature")]
class ProteinIsoformFeatureDto: FeatureDtoBase
{
    public ProteinIsoformFeatureDto()
    {
            
    }

    public ProteinIsoformFeatureDto(IProteinFeature feature, int isoformId)
    {
        SetValues(feature);
        IsoformId = isoformId;
    }

    public static ProteinIsoformFeatureDto Wrap(IProteinFeature feature, int isoformId)
    {
        return new ProteinIsoformFeatureDto(feature, isoformId);
    }

    [Indexed]
    public int IsoformId { get; set; }
}
