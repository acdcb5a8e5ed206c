/*
 * Link row joining a hit to a spectrum. Only HitId is indexed, so lookups by hit are indexed.
 */
using SQLite;

namespace TopDown.Dto;

[Table("HitToSpectrum")]
internal class HitToSpectrumDto {
    public static HitToSpectrumDto Wrap(int hitId, int spectrumId) {
        return new HitToSpectrumDto { HitId = hitId, SpectrumId = spectrumId};
    }

    [Indexed]
    public int HitId { get; set; }
    public int SpectrumId { get; set; }
}
