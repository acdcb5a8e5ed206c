namespace TopDown.Cadmium;

/// <summary>
/// An ion that can be placed in a spectrum: its m/z, its charge and the intensity it brings on the
/// m/z and on the mass axis.
/// </summary>
public interface ISpectralIon : IMzCharge, IMzMassIntensity, IHasMz
{
}
