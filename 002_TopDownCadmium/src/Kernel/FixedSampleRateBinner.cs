/*
 * Maps masses to bins spaced sampleRate apart from minMass; e.g. min 1000, max 1010 and rate 0.5
 * give 20 bins, and mass 1002.3 rounds to index 5, which is mass 1002.5.
 */
using TopDown.Tools;

namespace TopDown.Cadmium.Kernel;

public class FixedSampleRateBinner: BinnerBase
{
    private readonly double _sampleRate;

    public FixedSampleRateBinner(double sampleRate, double minMass, double maxMass, double cutOffSigma) :
        base((int)Math.Round((maxMass - minMass) / sampleRate), minMass, maxMass, cutOffSigma)
    {
        _sampleRate = sampleRate;
    }

    protected override int GetIndexFromMass(double mass)
    {
        return (int)Math.Round((mass - _minMass) / _sampleRate);
    }

    protected override double GetMassFromIndex(int index)
    {
        return ((double)index * _sampleRate) + _minMass;
    }
}
