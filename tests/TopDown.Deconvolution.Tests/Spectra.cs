using TopDown.Deconvolution;

namespace TopDown.Deconvolution.Tests;

/// <summary>
/// Profile spectra the tests make: Gaussian peaks sampled on an even m/z grid.
/// </summary>
internal static class Spectra
{
    public static (double[] Mz, double[] Intensity) Gaussians(double low, double high, double step, double sigma, params (double Mz, double Height)[] peaks)
    {
        var count = (int)Math.Round((high - low) / step) + 1;
        var mz = new double[count];
        var intensity = new double[count];
        for (var i = 0; i < count; i++)
        {
            mz[i] = low + i * step;
            intensity[i] = peaks.Sum(p => p.Height * Math.Exp(-0.5 * Math.Pow((mz[i] - p.Mz) / sigma, 2)));
            // Far from every peak the signal is exactly zero, as in a trimmed profile.
            if (intensity[i] < 1e-6) intensity[i] = 0;
        }
        return (mz, intensity);
    }

    public static ProfileSpectrum Profile(ISampledNoise noise, params (double Mz, double Height)[] peaks)
    {
        var (mz, intensity) = Gaussians(999.0, 1001.0, 0.001, 0.005, peaks);
        return new ProfileSpectrum(mz, intensity, noise);
    }

    public static SampledNoise FlatNoise(double level, double baseline)
    {
        return new SampledNoise(new[] { 999.0, 1000.0, 1001.0 }, new[] { level, level, level }, new[] { baseline, baseline, baseline });
    }
}
