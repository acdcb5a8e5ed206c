/*
 * A charge-assigned ion that also exposes an optional previous charge.
 */
namespace TopDown.Cadmium.ChargeAssignment;

public interface IChargeDeltaIon : IChargeAssignedIon, ISingleIon, IMzSlope, IHasMz, ISpectralIon, IMzCharge,
    IMzMassIntensity
{
    int? PreviousCharge { get; }
}
