/*
 * Charge-state row tied to a precursor through PrecursorId. The constructor copies values through
 * the base helper, and the parameterless constructor serves reads.
 */
using SQLite;
using TopDown.SpectralProcessing;

namespace TopDown.Dto;

[Table("PrecursorChargeState")]
internal class PrecursorChargeStateDto : ChargeStateDto {
    public PrecursorChargeStateDto() {
    }

    public PrecursorChargeStateDto(IInferredChargeState chargeState, int precursorId) {
        SetChargeStateValues(chargeState);
        PrecursorId = precursorId;
    }

    public static PrecursorChargeStateDto Wrap(IInferredChargeState mass, int precursorId) {
        return new PrecursorChargeStateDto(mass, precursorId);
    }

    public int PrecursorId { get; set; }
}
