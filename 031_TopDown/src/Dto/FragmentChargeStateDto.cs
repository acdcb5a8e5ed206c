/*
 * Charge-state row tied to a fragment through FragmentId. The constructor copies values through
 * the base helper, and the parameterless constructor serves reads.
 */
using SQLite;
using TopDown.SpectralProcessing;

namespace TopDown.Dto;

[Table("FragmentChargeState")]
internal class FragmentChargeStateDto : ChargeStateDto {
    public FragmentChargeStateDto() {
    }

    public FragmentChargeStateDto(IInferredChargeState chargeState, int fragmentId) {
        SetChargeStateValues(chargeState);
        FragmentId= fragmentId;
    }

    public static FragmentChargeStateDto Wrap(IInferredChargeState chargeState, int fragmentId) {
        return new FragmentChargeStateDto(chargeState, fragmentId);
    }

    public int FragmentId { get; set; }
}
