/*
 * Describes an ion carrying an m/z, slope, assigned charge and intensities.
 */
namespace TopDown.Cadmium.ChargeAssignment;

public interface IChargeAssignedIon : ISingleIon, IMzSlope, IHasMz, ISpectralIon, IMzCharge, IMzMassIntensity
{
    new double Mz { get; }
}
