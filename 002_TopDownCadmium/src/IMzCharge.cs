/*
 * An m/z value paired with an assigned charge and its score.
 */
namespace TopDown.Cadmium;

public interface IMzCharge : IHasMz
{
    int Charge { get; }
    double ChargeScore { get; }
}
