/*
 * Gives each ion a kernel bandwidth from a width model proportional to neutral mass, scaled by a
 * weight and by the Scott or Silverman constant. The constructor counts ions in integer-mass bins,
 * and GetBandwidth looks up the count for the requested mass. That count enters as Math.Pow(count,
 * 0), which is 1 for any count, so the result depends only on mass, weight and type.
 */
using TopDown.Cadmium.ChargeAssignment;

namespace TopDown.Cadmium.Kernel;

public class AutoBandwidthCalculator : IBandwidthCalculator
{
    private BandwidthCal _bandwidthCal;
    private double _weight;
    /// <summary>
    /// Key is the neutral mass truncated to an integer; value is the number of ions with that key.
    /// </summary>
    private IDictionary<int, int> _localIonCounts = new Dictionary<int, int>();

    public AutoBandwidthCalculator(ISpectralIon[] ions, BandwidthCal bandwidthCal, double weight = 1)
    {
        _weight = weight;
        _bandwidthCal = bandwidthCal;
        CalculateLocalIonCounts(ions);
    }

    private double getSigmaAtMass(double mass)
    {
        // E.g. mass 10000 with SigmaSlope 1e-5 gives sigma 0.1.
        return mass * _bandwidthCal.SigmaSlope;
    }

    private void CalculateLocalIonCounts(ISpectralIon[] ions)
    {
        foreach (var ion in ions)
        {
            // The cast truncates, so masses 1234.0 to 1234.99 share bin 1234.
            var massBin = (int)ChargeAssignmentUtility.GetMass(ion);
            if (_localIonCounts.ContainsKey(massBin))
            {
                _localIonCounts[massBin]++;
            }
            else
            {
                _localIonCounts[massBin] = 1;
            }
        }
    }

    public double GetBandwidth(double mz, int charge)
    {
        var mass = mzToMass(mz, charge);
        var sigma = getSigmaAtMass(mass);

        // The fallback scans upward only while the bin number is below the number of distinct
        // bins; if nothing is found, localCount stays 0.
        if (!_localIonCounts.TryGetValue((int)mass, out var localCount))
        {
            for (var massBin = (int)mass; massBin < _localIonCounts.Count; massBin++)
            {
                if (_localIonCounts.ContainsKey(massBin))
                {
                    localCount = _localIonCounts[massBin];
                    break;
                }
            }
        }

        switch (_bandwidthCal.BandwidthCalculationType)
        {
            case AutoBandwidthType.Scott:
                // Scott: sigma 0.1 with weight 1 gives 1.06 × 0.1 = 0.106.
                return 1.06 * _weight * sigma * Math.Pow(localCount, 0);
            case AutoBandwidthType.Silverman:
                var interQuartileRange = 1.35 * sigma;
                // The range is built as 1.35 × sigma, so dividing by 1.35 returns sigma and the
                // Min is sigma, giving 0.9 × weight × sigma.
                return 0.9 * _weight * Math.Min(sigma, interQuartileRange / 1.35) * Math.Pow(localCount, 0);
            default:
                // Any value other than Scott or Silverman throws here.
                throw new NullReferenceException();
        }
    }

    private double mzToMass(double mz, int charge)
    {
        // Subtracts one proton mass per charge: m/z 1000.5 at charge 10 gives 10005 − 10.0726 =
        // 9994.9274.
        return (mz * charge) - (1.00726 * charge);
    }

    public class BandwidthCal
    {
        public double BinSizeDa { get; set; } = 1;

        public BandwidthCal(double sigmaSlope, double sigmaIntercept, AutoBandwidthType bandwidthCalculationType = AutoBandwidthType.Scott)
        {
            SigmaIntercept = sigmaIntercept;
            SigmaSlope = sigmaSlope;
            BandwidthCalculationType = bandwidthCalculationType;
        }

        public double SigmaSlope { get; set; }
        public double SigmaIntercept { get; set; }
        public AutoBandwidthType BandwidthCalculationType { get; set; }
    }

    public enum AutoBandwidthType
    {
        Scott = 0,
        Silverman = 1,
    }
}
