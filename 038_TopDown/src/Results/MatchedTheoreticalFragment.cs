/*
 * Records one theoretical fragment together with the observed ions matched to it. Each match added
 * through CreateAndAddMatch or AddMatches has its back-reference set to this instance at the time
 * it is added.
 */
using System.Collections.Generic;
using TopDown.MassSpectrometry;

namespace TopDown.Results {
    public class MatchedTheoreticalFragment : IMatchedTheoreticalFragment {
        /// <summary>
        /// Private and mutable, but exposed only as a read-only collection through Matches.
        /// </summary>
        private readonly List<ObservedIonMatch> _matches;

        public MatchedTheoreticalFragment(string name, MassSpectrometry.IIonType ionType)
        {
            Name = name;
            IonType = ionType;
            _matches = new List<ObservedIonMatch>();
        }

        public string Name { get; }

        public MassSpectrometry.IIonType IonType { get; }

        public int IonNumber { get; set; }

        public int CleavageSiteIndex { get; set; }

        public double TheoreticalMass { get; set; }

        public IReadOnlyCollection<ObservedIonMatch> Matches => _matches;

        public int MatchesCount => Matches.Count;

        public ObservedIonMatch CreateAndAddMatch(SpectralProcessing.IInferredNeutralMass neutralMass,
            double massDifferenceDaltons, double massDifferencePpm, double score = 0, bool isDeltaM = false)
        {
            var match = new ObservedIonMatch(neutralMass, massDifferenceDaltons, massDifferencePpm, score, isDeltaM)
            {
                // ReSharper disable once ArrangeThisQualifier
                MatchedTheoreticalFragment = this
            };
            _matches.Add(match);
            return match;
        }

        public void AddMatches(params ObservedIonMatch[] matches)
        {
            // The cast sends the params array to the IEnumerable overload; without it the call
            // would bind back to this same method.
            AddMatches((IEnumerable<ObservedIonMatch>)matches);
        }

        public void AddMatches(IEnumerable<ObservedIonMatch> matches)
        {
            foreach (var match in matches)
            {
                // A match already held by another fragment is reassigned here, so it names this
                // fragment while still listed in the other.
                match.MatchedTheoreticalFragment = this;
                _matches.Add(match);
            }
        }

        public override string ToString() => $"{Name} - {TheoreticalMass}";

        /// <summary>
        /// Exposes the same list as IMatchedObservedFragment through the covariance of
        /// IReadOnlyCollection.
        /// </summary>
        IReadOnlyCollection<IMatchedObservedFragment> IMatchedTheoreticalFragment.Matches => _matches;
    }
}
