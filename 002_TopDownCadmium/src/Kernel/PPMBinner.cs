/*
 * Maps masses to bins spaced evenly in log mass, so each bin is a fixed ppm step wide; e.g. 10 ppm
 * from 1000 to 2000 gives round(ln 2 / 1e-5) = 69315 bins.
 */
namespace TopDown.Cadmium.Kernel;

public class PPMBinner: BinnerBase
{
    private readonly double _ppm;
    private readonly double _logMinMass;

    public PPMBinner(
        double ppm, double minMass, double maxMass,
        double cutOffSigma) : 
        base((int)Math.Round((Math.Log(maxMass) - Math.Log(minMass)) / (ppm * 1e-6)), minMass, maxMass, cutOffSigma)
    {
        _ppm = ppm * 1e-6;
        _logMinMass = Math.Log(_minMass);
    }

    protected override int GetIndexFromMass(double mass)
    {
        return (int)Math.Round((Math.Log(mass) - _logMinMass) / _ppm, 0);
    }

    protected override double GetMassFromIndex(int index)
    {
        return Math.Exp((index * _ppm) + _logMinMass);
    }
}
