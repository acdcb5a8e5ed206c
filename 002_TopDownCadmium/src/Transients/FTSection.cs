using System.Numerics;

namespace TopDown.Cadmium.Transients;

/// <summary>
/// A slice of the Fourier transform around one peak, with the index of the peak's apex within the
/// slice.
/// </summary>
public class FTSection
{
    public FTSection(Complex[] section, double apexIndex)
    {
        Section = section;
        ApexIndex = apexIndex;
    }

    public Complex[] Section { get; }
    public double ApexIndex { get; }
}
