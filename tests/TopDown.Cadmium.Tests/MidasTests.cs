/*
 * Tests Midas file reading and CIP signal analysis on synthetic transients. WriteMidasFile writes
 * the text header, then one sine at a whole FT bin, offset by 100, as 16-bit samples. Midas.Open
 * reads that file back. CIPCalculator and CIP.Create turn a transient, or a bare time series, into
 * an ion's cumulative signal and its slope.
 */
using System.Text;
using Xunit;

namespace TopDown.Cadmium.Tests;

public class MidasTests
{
    private const int Samples = 1 << 16;
    private const double Bandwidth = 500000; // samples every 1 µs

    /// <summary>
    /// A Midas file: text header lines up to "Data:", then 16-bit samples of one ion's sine at the
    /// given FT bin.
    /// </summary>
    private static string WriteMidasFile(int bin, double amplitude)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("cadmium").FullName, "transient.dat");
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write(Encoding.ASCII.GetBytes("Bandwidth: 500000\nSource Coeff1: 10000000\nSource Coeff2: 0\nData:\n"));
        double timeStep = 1 / (2 * Bandwidth);
        // A whole number of cycles fits the record: bin 6000 over 65536 µs is about 91552.7 Hz.
        double frequency = bin / (Samples * timeStep);
        for (int i = 0; i < Samples; i++)
        {
            // Values are rounded to short, so amplitude plus offset must stay within ±32767; 1000
            // + 100 does.
            writer.Write((short)Math.Round(amplitude * Math.Sin(2 * Math.PI * frequency * i * timeStep) + 100));
        }
        return path;
    }

    [Fact]
    public void MidasOpenReadsHeaderAndOffsetCorrectedSamples()
    {
        var midas = Midas.Open(WriteMidasFile(6000, 1000), pad: true, zeroFill: false);

        Assert.Equal(Samples, midas.DataPointsCount);
        Assert.Equal(1e-6, midas.TimeStep, 1e-12);
        // The file's 100 offset is taken off, so the samples average to about zero.
        Assert.Equal(0, Enumerable.Range(0, Samples).Average(i => midas.Data[i]), 0.5);
        // Converting m/z 1000 through the file's calibration and back must return 1000.
        Assert.Equal(1000, midas.FrequencyToMz(midas.MzToFrequency(1000)), 1e-6);
    }

    [Fact]
    public void CipCalculatorGivesTheIonsSignalGrowingLinearlyOverTheTransient()
    {
        var midas = Midas.Open(WriteMidasFile(6000, 1000), pad: true, zeroFill: false);
        // The same bin frequency the file was written at, about 91552.7 Hz.
        double frequency = 6000 / (Samples * midas.TimeStep);

        var cips = new CIPCalculator().CalculateCIPs(midas, new[] { midas.FrequencyToMz(frequency) }, numPoints: 64);

        var cip = Assert.Single(cips);
        Assert.Equal(frequency, cip.Frequency, 1e-6);
        var magnitudes = cip.CIP.Values.Select(v => v.Magnitude).ToArray();
        var last = magnitudes[^1];
        var middle = magnitudes[magnitudes.Length / 2];
        // A steady sine accumulates magnitude in proportion to time, so the midpoint value is half
        // the end value, within 5% of the end value.
        Assert.Equal(last / 2, middle, last * 0.05);
    }

    [Fact]
    public void CipSlopeIsFittedUpToTheCutoffWhenTheSignalStartsAboveZero()
    {
        // 500 at the start, rising 10 per ms up to 60 ms, then flat.
        var time = Enumerable.Range(0, 100).Select(i => i * 1e-3).ToArray();
        // The slope is per second: 10 per 1 ms = 10000 per s. The rise stops at i = 60, which is
        // 0.06 s, the expected TimeOfDeath.
        var values = Enumerable.Range(0, 100).Select(i => new System.Numerics.Complex(500 + 10 * Math.Min(i, 60), 0)).ToArray();

        var cip = CIP.Create(time, values);

        Assert.Equal(10000, cip.Slope, 1e-6);
        Assert.Equal(0.06, cip.TimeOfDeath, 1e-9);
    }

    [Fact]
    public void CipOfAFlatSignalGetsASlopeOfZero()
    {
        var time = Enumerable.Range(0, 100).Select(i => i * 1e-3).ToArray();
        var values = Enumerable.Range(0, 100).Select(_ => new System.Numerics.Complex(200, 0)).ToArray();

        var cip = CIP.Create(time, values);

        // A constant 200 with no rise gives a slope of zero even though the signal starts above
        // zero.
        Assert.Equal(0, cip.Slope, 1e-9);
    }
}
