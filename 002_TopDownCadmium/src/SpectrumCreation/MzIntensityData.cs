using TopDown.Deconvolution;

namespace TopDown.Cadmium.SpectrumCreation;

/// <summary>
/// Paired m/z (or mass) and intensity arrays, in the order given.
/// </summary>
public class MzIntensityData : IMzIntensityData
{
    private readonly double[] _mz;
    private readonly double[] _intensity;

    public MzIntensityData(double[] mz, double[] intensity)
    {
        _mz = mz;
        _intensity = intensity;
    }

    public double FirstMz => _mz[0];
    public double LastMz => _mz[^1];
    public int Length => _mz.Length;
    public double[] GetMz() => _mz;
    public double[] GetIntensity() => _intensity;
}
