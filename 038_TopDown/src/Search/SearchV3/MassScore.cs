using TopDown.Tools;

namespace TopDown.Search.SearchV3
{
    /// <summary>
    /// Scores an observed mass against candidate masses using Gaussian densities, with randomly
    /// placed decoy masses estimating how likely a chance match is.
    /// </summary>
    public class MassScore
    {
        public MassScore(IList<double> candidates, double standardDeviation)
        {
            _candidates = candidates;
            _standardDeviation = standardDeviation;
            // Throws on an empty candidate list.
            var maxMass = candidates.Max();
            //how many other possible theoretical proteoform exisit on this mass scale
            var multiplier = 1 / maxMass * MathNet.Numerics.Precision.DoublePrecision;

            //I the pdf has been scaled so that the peak at the center is around 1 (1.5 w/ precision)
            //use this to find the maximum difference between two mass for where the difference of the probability is
            //a number ...e-308 which is equal to 0 in our application.
            _maxDiff = (_standardDeviation *
                        Math.Sqrt(-2.0 * Math.Log(_standardDeviation * multiplier * Math.Sqrt(2 * Math.PI))));
            _decoys = new List<double>(candidates.Count);
            foreach (var mass in candidates)
            {
                var num = mass;
                // Each decoy lies between half and one and a half times its candidate and is at
                // least 1 Da away from it.
                while (Math.Abs(mass - num) < 1)
                {
                    num = mass / 2 + mass * RandomUtility.GetRandomDouble();
                }

                _decoys.Add(num);
            }
        }

        private IList<double> _candidates;
        private IList<double> _decoys;
        private double _standardDeviation;

        //The maximum distance from a proteoform mass where a multiplied gaussian distribution is non-zero
        private double _maxDiff;

        public Results Score(double observedMass)
        {
            //Search forward

            IList<Hit> forwardHits = new List<Hit>();
            // Decoys are scored with twice the standard deviation, so their densities are lower
            // and spread more widely.
            var forwards = FindHits(observedMass, _standardDeviation, _candidates,
                forwardHits, false);

            //Search backwards

            IList<Hit> reverseHits = new List<Hit>();

            var reverses = FindHits(observedMass, 2 * _standardDeviation, _decoys, reverseHits,
                true);

            // When nothing lies within the cutoff the total is 0, and the normalised scores become
            // NaN.
            var total = forwards + reverses;

            //Get the score of the null hit
            var nullHit = new Hit(null, reverses / total);


            //Normalize each of the hits
            IList<Hit>
                hits = new List<Hit>(forwardHits.Count);
            foreach (var h in forwardHits.OrderByDescending(h => h.Score))
            {
                hits.Add(new Hit(h.TheoreticalMass, h.Score / total));
            }

            return new Results(hits, nullHit);
        }

        private double FindHits(double observedMass, double standardDeviation, IList<double> candidates,
            IList<Hit> hits, bool isDecoy)
        {
            double total = 0;
            foreach (var candidate in candidates)
            {
                if (!NeedToCheckHit(observedMass, candidate, isDecoy)) continue;

                double p;

                if (!isDecoy)
                {
                    var dist = new MathNet.Numerics.Distributions.Normal(candidate, standardDeviation);
                    //the peaks of the gaussians will be centered around the theoretical mass
                    //In this case we want to penalty the search for a hit that is far away
                    p = dist.Density(observedMass);
                }
                else
                {
                    var dist = new MathNet.Numerics.Distributions.Normal(candidate, standardDeviation);
                    //The decoys are intentionall centered away so that the observedMass lies on the slope of the gaussian
                    p = dist.Density(observedMass);
                }

                hits.Add(new Hit(candidate, p));

                total += p;
            }

            return total;
        }

        /// <summary>
        /// The decoy flag is not used; the same cutoff distance applies to both sets.
        /// </summary>
        private bool NeedToCheckHit(double observedMass, double theoreticalMass, bool isDecoy)
        {
            var distance = Math.Abs(observedMass - theoreticalMass);
            return distance < _maxDiff;
        }

        public class Results
        {
            public Results(IList<Hit> hits, Hit nullHit)
            {
                Hits = hits;
                NullHit = nullHit;
            }

            public IList<Hit> Hits { get; }

            public Hit NullHit { get; }
        }

        public class Hit
        {
            public Hit(double? theoreticalMass, double score)
            {
                TheoreticalMass = theoreticalMass;
                Score = score;
            }

            public double? TheoreticalMass { get; }

            public double Score { get; }
        }
    }
}
