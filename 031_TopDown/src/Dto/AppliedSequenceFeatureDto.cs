/*
 * Maps a protein feature to an AppliedSequenceFeature row. The base SetValues copies the feature's
 * values, and the indexed BiologicalProteoformId ties the row to its proteoform.
 */
using SQLite;
using TopDown.Proteomics;

namespace TopDown.Dto;

[Table("AppliedSequenceFeature")]
internal class AppliedSequenceFeatureDto : FeatureDtoBase {
    /// <summary>
    /// The parameterless constructor lets the SQLite mapper build instances when it reads rows
    /// back.
    /// </summary>
    public AppliedSequenceFeatureDto() {
    }

    public AppliedSequenceFeatureDto(IProteinFeature feature, int biologicalProteoformId) {
        SetValues(feature);
        BiologicalProteoformId = biologicalProteoformId;
    }

    public static AppliedSequenceFeatureDto Wrap(IProteinFeature feature, int biologicalProteoformId) {
        return new AppliedSequenceFeatureDto(feature, biologicalProteoformId);
    }

    [Indexed]
    public int BiologicalProteoformId { get; set; }
}
