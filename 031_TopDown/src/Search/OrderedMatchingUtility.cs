using System;
using System.Collections.Generic;

namespace TopDown.Search
{
    /// <summary>
    /// Matches theoretical items to observations when both are sorted by rising mass, in one sweep:
    /// every observation within the tolerance (taken at the observed mass) of a theoretical mass is
    /// a match, and all matches of one theoretical item come together.
    /// </summary>
    public static class OrderedMatchingUtility
    {
        public readonly struct Match<TTheoretical, TObservation>
        {
            public Match(TTheoretical theoretical, TObservation observation)
            {
                Theoretical = theoretical;
                Observation = observation;
            }

            public TTheoretical Theoretical { get; }

            public TObservation Observation { get; }
        }

        public static IEnumerable<Match<TTheoretical, TObservation>> OrderedMatching<TTheoretical, TObservation>(
            IEnumerable<TTheoretical> theoreticals, TObservation[] observations, ITolerance tolerance,
            Func<TTheoretical, double> theoreticalMass, Func<TObservation, double> observedMass)
        {
            int first = 0;
            foreach (var theoretical in theoreticals)
            {
                double mass = theoreticalMass(theoretical);

                // Observations whose window ends below this mass end below every later one too.
                while (first < observations.Length)
                {
                    double observed = observedMass(observations[first]);
                    if (observed + tolerance.GetTolerance(observed) >= mass)
                        break;
                    first++;
                }

                for (int i = first; i < observations.Length; i++)
                {
                    double observed = observedMass(observations[i]);
                    double window = tolerance.GetTolerance(observed);
                    if (observed - window > mass)
                        break;

                    if (Math.Abs(observed - mass) <= window)
                        yield return new Match<TTheoretical, TObservation>(theoretical, observations[i]);
                }
            }
        }
    }
}
