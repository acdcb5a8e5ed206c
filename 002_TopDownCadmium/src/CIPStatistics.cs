/*
 * Sorts a set of slope values once and reads the mean, median, standard deviation, and the
 * interdecile and interquartile ranges from that sorted list. It also gives two widths at half
 * maximum. The estimated one comes from the standard deviation by the Gaussian relation. The other
 * is measured on a histogram of the values.
 */
using TopDown.Tools;
using MathNet.Numerics.Statistics;

namespace TopDown.Cadmium
{
    public class CIPStatistics
    {
        private CIPStatistics(double mean, double median, double standardDeviation, double interdecileRange, double interquartileRange, double fWHM, double estimatedFWHM)
        {
            Mean = mean;
            Median = median;
            StandardDeviation = standardDeviation;
            InterdecileRange = interdecileRange;
            InterquartileRange = interquartileRange;
            FWHM = fWHM;
            EstimatedFWHM = estimatedFWHM;
        }

        public double Mean { get; }

        public double Median { get; }

        public double StandardDeviation { get; }

        public double InterdecileRange { get; }

        public double InterquartileRange { get; }

        public double FWHM { get; }

        public double EstimatedFWHM { get; }

        public static CIPStatistics CalculateFromSlopes(IEnumerable<double> slopes)
        {
            var slopeList = slopes.OrderBy(d => d).ToList();
            var mean = slopeList.Mean();
            var median = slopeList.Median();
            var standardDeviation = slopeList.StandardDeviation();
            // The factor 2·sqrt(2·ln 2) is about 2.355, so a standard deviation of 0.1 gives an
            // estimated width of about 0.2355.
            var estimatedFullWidthHalfMaximum = 2 * Math.Sqrt(2 * Math.Log(2)) * standardDeviation;
            var iqr = slopeList.InterquartileRange();
            var interdecile = slopeList.Quantile(0.9) - slopeList.Quantile(0.1);
            var fullWidthHalfMaxDictionary = new Dictionary<int, int>();
            // Bins are a tenth of a standard deviation wide, and keys count bins away from the
            // mean. With mean 5 and deviation 2 the bin width is 0.2, so 5.5 lands in bin 2 and
            // 4.9 in bin -1.
            var binSize = standardDeviation / 10;
            foreach (var s in slopeList)
            {
                var scaled = Math.Floor((s - mean) / binSize);
                if (!fullWidthHalfMaxDictionary.ContainsKey((int)scaled))
                {
                    fullWidthHalfMaxDictionary.Add((int)scaled, 0);
                }
                fullWidthHalfMaxDictionary[(int)scaled]++;
            }

            var maxKVP = fullWidthHalfMaxDictionary.FirstWithMax(k => k.Value);
            var fwhmHighkey = maxKVP.Key;
            // Holds the peak count itself. The halving happens in each comparison with integer
            // division, so a peak of 9 stops a walk at the first bin holding fewer than 4.
            var halfMax = fullWidthHalfMaxDictionary[fwhmHighkey];
            // Walks upward until a bin falls under half the peak or is absent, leaving the key on
            // that first bin past the edge. The lower walk below mirrors it.
            while (true)
            {
                ++fwhmHighkey;
                if (fullWidthHalfMaxDictionary.ContainsKey(fwhmHighkey))
                {
                    if (fullWidthHalfMaxDictionary[fwhmHighkey] < halfMax / 2)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            var fwhmLowkey = maxKVP.Key;
            while (true)
            {
                --fwhmLowkey;
                if (fullWidthHalfMaxDictionary.ContainsKey(fwhmLowkey))
                {
                    if (fullWidthHalfMaxDictionary[fwhmLowkey] < halfMax / 2)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            // Example: with the peak at key 0, the upper walk stopping at 4 and the lower at -3,
            // and bins of 0.2, the width is 7 × 0.2 = 1.4.
            var fwhm = (fwhmHighkey - fwhmLowkey) * binSize;
            return new CIPStatistics(mean, median, standardDeviation, interdecile, iqr, fwhm, estimatedFullWidthHalfMaximum);
        }
    }
}
