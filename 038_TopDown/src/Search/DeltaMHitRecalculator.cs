/*
 * Re-examines a hit whose precursor mass is off by an unexplained shift, and then does one of
 * three things: pins that shift to one residue as a new modification, strips the hit's shifted
 * fragment matches, or drops the hit. Recalculate works out, for every residue, which matched
 * fragments agree with placing the shift there. It fills these per-residue lists through
 * AddMatchedTheoreticalFragment and breaks ties with DistanceFromTerminus. When the shift is
 * moved, the result is a CandidateProteoform whose inner ResultChemicalProteoform adds the shift
 * to the residues, the modification list and the mass, wrapped in a Hit that reports zero mass
 * difference. Both nested wrappers pass unchanged members through to the objects they wrap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Results;
using TopDown.Scoring;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Search
{
    public class DeltaMHitRecalculator
    {
        /// <summary>
        /// Number of extra fragments, beyond those the unplaced hit already explains, that the best
        /// residue must gain before the shift is moved there; see the threshold test in
        /// Recalculate.
        /// </summary>
        private int _minDeltaMFragments;
        /// <summary>
        /// When true, hits that end up without a placed shift are returned as null instead of being
        /// kept with only their unshifted matches.
        /// </summary>
        private bool _removeWorseDeltaMHits;

        public DeltaMHitRecalculator(int minDeltaMFragments, bool removeWorseDeltaMHits)
        {
            _minDeltaMFragments = minDeltaMFragments;
            _removeWorseDeltaMHits = removeWorseDeltaMHits;
        }

        /// <summary>
        /// Returns one of four results: the hit unchanged when it carries no shift, a new hit with
        /// the shift placed on one residue, a new hit with the shifted matches purged, or null when
        /// _removeWorseDeltaMHits is set and no placement qualifies.
        /// </summary>
        public IHit Recalculate(IHit hit)
        {
            if (!hit.IsDeltaM)
            {
                return hit;
            }

            // With no shifted matches there is nothing to place, so the hit is kept as is or
            // dropped according to the flag.
            if (!hit.MatchedTheoreticalFragments.IsNotNullAndAny() || !hit.MatchedTheoreticalFragments.SelectMany(t => t.Matches).Any(o => o.IsDeltaM))
            {
                return _removeWorseDeltaMHits ? null : hit;
            }

            // Get the matched fragment counts per location in the amino acids.
            var matchedFragmentCounts = new List<IMatchedTheoreticalFragment>[hit.Proteoform.Proteoform.Sequence.Length];
            // Stays -1 unless some residue gathers at least one fragment; the tie check below
            // can't pick a residue over -1 because DistanceFromTerminus(-1, n) is -1.
            var startIndex = -1;
            var longestStretch = new List<IMatchedTheoreticalFragment>();
            for (var i = 0; i < matchedFragmentCounts.Length; i++)
            {
                // Residues that already carry a modification keep a null list, so
                // AddMatchedTheoreticalFragment skips them and they can never receive the shift.
                if (hit.Proteoform.Proteoform.Modifications?.Any(m => m.Index == i) != true)
                {
                    matchedFragmentCounts[i] = new List<IMatchedTheoreticalFragment>();
                }
            }

            foreach (var matchedTheoreticalFragment in hit.MatchedTheoreticalFragments)
            {
                // The ranges below treat indices from fragmentIndex toward the ion's own terminus
                // as inside the fragment, and the rest as outside it.
                var fragmentIndex =
                    ProteomicsUtility.ConvertCleavageIndexToSequenceIndex(matchedTheoreticalFragment.CleavageSiteIndex,
                        matchedTheoreticalFragment.IonType.Terminus);

                if (matchedTheoreticalFragment.Matches.Any(o => o.IsDeltaM))
                {
                    // A fragment matched both with and without the shift is split so each part
                    // counts separately: the shifted part for residues inside the fragment, the
                    // unshifted part for residues outside it.
                    if (matchedTheoreticalFragment.Matches.Any(o => !o.IsDeltaM))
                    {
                        // Add the non delta M portion.
                        var nonDeltaM = new MatchedTheoreticalFragment(matchedTheoreticalFragment.Name,
                            matchedTheoreticalFragment.IonType)
                        {
                            CleavageSiteIndex = matchedTheoreticalFragment.CleavageSiteIndex,
                            IonNumber = matchedTheoreticalFragment.IonNumber,
                            TheoreticalMass = matchedTheoreticalFragment.TheoreticalMass
                        };
                        var deltaM = new MatchedTheoreticalFragment(matchedTheoreticalFragment.Name,
                            matchedTheoreticalFragment.IonType)
                        {
                            CleavageSiteIndex = matchedTheoreticalFragment.CleavageSiteIndex,
                            IonNumber = matchedTheoreticalFragment.IonNumber,
                            TheoreticalMass = matchedTheoreticalFragment.TheoreticalMass
                        };
                        foreach (var match in matchedTheoreticalFragment.Matches)
                        {
                            if (match.IsDeltaM)
                            {
                                deltaM.CreateAndAddMatch(match.MatchingFragment, match.MassDifferenceDaltons, match.MassDifferencePpm, 0, match.IsDeltaM);
                            }
                            else
                            {
                                nonDeltaM.CreateAndAddMatch(match.MatchingFragment, match.MassDifferenceDaltons, match.MassDifferencePpm, 0, match.IsDeltaM);
                            }
                        }

                        // Shifted part: an N-terminal ion fills fragmentIndex down to 0, a
                        // C-terminal ion fragmentIndex up to the last residue. For length 10 and
                        // an N-terminal fragment at 3, that is 3, 2, 1, 0.
                        AddMatchedTheoreticalFragment(fragmentIndex,
                            matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? -1 : matchedFragmentCounts.Length,
                            matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? -1 : 1,
                            matchedFragmentCounts, deltaM);
                        // Unshifted part: the residues past the fragment's edge, where a shift
                        // would leave this fragment's mass unchanged. For length 10 and an
                        // N-terminal fragment at 3, this fills 4 through 9.
                        AddMatchedTheoreticalFragment(fragmentIndex + (matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? 1 : -1),
                            matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? matchedFragmentCounts.Length : -1,
                            matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? 1 : -1,
                            matchedFragmentCounts, nonDeltaM);
                    }
                    else
                    {
                        // Only shifted matches, so this fragment counts just for residues inside
                        // it.
                        AddMatchedTheoreticalFragment(fragmentIndex,
                            matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? -1 : matchedFragmentCounts.Length,
                            matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? -1 : 1,
                            matchedFragmentCounts, matchedTheoreticalFragment);
                    }
                }
                else
                {
                    // Only unshifted matches, so this fragment counts just for residues outside
                    // it.
                    AddMatchedTheoreticalFragment(fragmentIndex + (matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? 1 : -1),
                        matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? matchedFragmentCounts.Length : -1,
                        matchedTheoreticalFragment.IonType.Terminus == Terminus.N ? 1 : -1,
                        matchedFragmentCounts, matchedTheoreticalFragment);
                }
            }

            // For each location (amino acid residue) in the sequence.
            for (var i = 0; i < matchedFragmentCounts.Length; i++)
            {
                // Null for modified residues; a null count compares false in both tests, so those
                // residues are never picked.
                var previousLength = matchedFragmentCounts[i]?.Count;
                if (previousLength > longestStretch.Count)
                {
                    startIndex = i;
                    longestStretch = matchedFragmentCounts[i];
                }
                else if (previousLength == longestStretch.Count && IsCloserToTerminus(startIndex, i, matchedFragmentCounts.Length))
                {
                    // On a tie the residue nearer either end of the sequence wins; an equally near
                    // later residue doesn't replace an earlier one.
                    startIndex = i;
                    longestStretch = matchedFragmentCounts[i];
                }
            }

            // Fragments with any unshifted match, i.e. how many the unplaced hit already explains.
            var originalNumFragments =
                hit.MatchedTheoreticalFragments.Count(t => t.Matches.Any(o => !o.IsDeltaM));

            // The best residue must beat that count by at least _minDeltaMFragments: with 10
            // original fragments and a minimum of 3, it needs 13 or more.
            if (startIndex >= 0 && (originalNumFragments + (_minDeltaMFragments - 1)) < longestStretch.Count)
            {
                // The whole precursor mass difference becomes one modification at the chosen
                // residue, and the new hit keeps only the fragments counted for that residue.
                var deltaMModification = new IndexedModification(new DeltaMModification(hit.MassDifferenceDaltons), startIndex);
                var newCandidateProteoform = new CandidateProteoform(hit.Proteoform, deltaMModification);
                return new Hit(hit, newCandidateProteoform, longestStretch, true);
            }

            if (_removeWorseDeltaMHits)
            {
                return null;
            }

            // The best match wasn't good enough to move the hit, but we also want to purge any delta m matched theoretical fragments (the false delta m matches).
            var newFragments = new List<IMatchedTheoreticalFragment>();
            // Fragments with only unshifted matches are kept as they are, mixed ones are rebuilt
            // with their unshifted matches only, and purely shifted ones are dropped.
            foreach (var matchedTheoreticalFragment in hit.MatchedTheoreticalFragments)
            {
                if (!matchedTheoreticalFragment.Matches.Any(o => o.IsDeltaM))
                {
                    newFragments.Add(matchedTheoreticalFragment);
                    continue;
                }

                if (matchedTheoreticalFragment.Matches.Any(o => !o.IsDeltaM))
                {
                    var nonDeltaM = new MatchedTheoreticalFragment(matchedTheoreticalFragment.Name,
                        matchedTheoreticalFragment.IonType)
                    {
                        CleavageSiteIndex = matchedTheoreticalFragment.CleavageSiteIndex,
                        IonNumber = matchedTheoreticalFragment.IonNumber,
                        TheoreticalMass = matchedTheoreticalFragment.TheoreticalMass
                    };
                    foreach (var match in matchedTheoreticalFragment.Matches)
                    {
                        if (!match.IsDeltaM)
                        {
                            nonDeltaM.CreateAndAddMatch(match.MatchingFragment, match.MassDifferenceDaltons, match.MassDifferencePpm, 0, match.IsDeltaM);
                        }
                    }

                    newFragments.Add(nonDeltaM);
                }
            }

            // isAdjusted is false, so the original mass difference is still reported since no
            // shift was placed.
            return new Hit(hit, hit.Proteoform, newFragments, false);
        }

        /// <summary>
        /// Candidate view of the original with the shift attached at one residue; its mass comes
        /// from the inner proteoform, which adds the shift's delta mass.
        /// </summary>
        private class CandidateProteoform : ICandidateProteoform, IDualMass
        {
            private ICandidateProteoform _original;

            public CandidateProteoform(ICandidateProteoform original, IIndexedModification deltaMModification)
            {
                _original = original;
                Proteoform = new ResultChemicalProteoform(original.Proteoform, deltaMModification);
                // The residue array is copied, so replacing one residue with its modified form
                // leaves the original candidate's residues as they were.
                var residues = original.Residues.ToArray();
                residues[deltaMModification.Index] =
                    new ModifiedResidue(residues[deltaMModification.Index], deltaMModification);
                Residues = residues;
            }

            public IResultChemicalProteoform Proteoform { get; }

            public Memory<IResidue> Residues { get; }

            public double GetMass(MassType massType) => ((IDualMass) Proteoform).GetMass(massType);

            /// <summary>
            /// Proteoform that passes sequence, terminal modifications and biological proteoform
            /// through, but extends the modification list and the mass by the shift.
            /// </summary>
            private class ResultChemicalProteoform : IResultChemicalProteoform, IChemicalProteoform, IDualMass
            {
                private IResultChemicalProteoform _original;
                private IIndexedModification _deltaMModification;
                private IList<IIndexedModificationIdentifier> _modifications;

                public ResultChemicalProteoform(IResultChemicalProteoform original,
                    IIndexedModification deltaMModification)
                {
                    _original = original;
                    _deltaMModification = deltaMModification;
                    // A new list is built so that adding the shift doesn't change the original's
                    // modifications; a null original list starts empty.
                    _modifications = original.Modifications?.ToList() ??
                                     new List<IIndexedModificationIdentifier>();
                    _modifications.Add(deltaMModification);
                }

                public IBiologicalProteoform BiologicalProteoform => _original.BiologicalProteoform;

                public string Sequence => _original.Sequence;

                public IModificationIdentifier NTerminalModification => _original.NTerminalModification;

                public IModificationIdentifier CTerminalModification => _original.CTerminalModification;

                public ICollection<IIndexedModificationIdentifier> Modifications => _modifications;

                /// <summary>
                /// The mass type selects both terms, e.g. the original's monoisotopic mass plus the
                /// shift's monoisotopic delta.
                /// </summary>
                public double GetMass(MassType massType) =>
                    _original.GetMass(massType) + _deltaMModification.GetDeltaMass(massType);
            }
        }

        /// <summary>
        /// Hit wrapper that replaces the candidate and the fragment list and recomputes the ion
        /// counts. It forwards the precursor to the original hit, which Wrapped exposes.
        /// </summary>
        private class Hit : IHit, IWrapper<IHit>
        {
            private IHit _original;
            private bool _isAdjusted;

            public Hit(IHit original, ICandidateProteoform candidateProteoform, IReadOnlyCollection<IMatchedTheoreticalFragment> matchedTheoreticalFragments, bool isAdjusted)
            {
                _original = original;
                _isAdjusted = isAdjusted;
                Proteoform = candidateProteoform;
                MatchedTheoreticalFragments = matchedTheoreticalFragments;
                // With a null list all three counts stay 0.
                if (matchedTheoreticalFragments != null)
                {
                    MatchedTheoreticalFragmentsCount = matchedTheoreticalFragments.Count;
                    NTerminalIonsCount =
                        matchedTheoreticalFragments.Count(t => t.IonType.Terminus == Terminus.N);
                    // Any ion that isn't N-terminal is counted as C-terminal.
                    CTerminalIonsCount = MatchedTheoreticalFragmentsCount - NTerminalIonsCount;
                }

                // Scores start empty; none are copied from the original hit.
                Scores = new Dictionary<string, Quadruple.Quad>();
            }

            public IHit Wrapped => _original;

            public ICandidateProteoform Proteoform { get; }

            public IInferredNeutralMass MatchingPrecursor => _original.MatchingPrecursor;

            public IReadOnlyCollection<IMatchedTheoreticalFragment> MatchedTheoreticalFragments { get; }

            /// <summary>
            /// Zero once the shift has been placed, because the candidate's mass now includes it.
            /// </summary>
            public double MassDifferenceDaltons => _isAdjusted ? 0 : _original.MassDifferenceDaltons;

            public double MassDifferencePpm => _isAdjusted ? 0 : _original.MassDifferencePpm;

            public int MatchedTheoreticalFragmentsCount { get; }

            public int NTerminalIonsCount { get; }
            
            public int CTerminalIonsCount { get; }

            public IDictionary<string, Quadruple.Quad> Scores
            {
                get;
            }
            
            /// <summary>
            /// Always false, so passing a result back to Recalculate returns it at the first check.
            /// </summary>
            public bool IsDeltaM => false;
        }

        /// <summary>
        /// Adds the fragment to indexScores[i] for i = startIndex, startIndex+step, and so on, up
        /// to but excluding endIndex, skipping null entries. endIndex must be reachable by stepping
        /// within the array; if startIndex already equals endIndex, nothing is added.
        /// </summary>
        private void AddMatchedTheoreticalFragment<T>(int startIndex, int endIndex, int step, IList<T>[] indexScores, T matchedTheoreticalFragment)
        {
            for (var i = startIndex; i != endIndex; i += step)
            {
                indexScores[i]?.Add(matchedTheoreticalFragment);
            }
        }

        /// <summary>
        /// True only when newIndex is strictly nearer to either end than previousIndex.
        /// </summary>
        private bool IsCloserToTerminus(int previousIndex, int newIndex, int sequenceLength)
        {
            return DistanceFromTerminus(newIndex, sequenceLength) <
                   DistanceFromTerminus(previousIndex, sequenceLength);
        }

        /// <summary>
        /// Distance to the nearer end: for length 10, index 2 gives min(2, 7) = 2 and index 8 gives
        /// min(8, 1) = 1.
        /// </summary>
        private int DistanceFromTerminus(int index, int sequenceLength)
        {
            var distFromCTerminus = sequenceLength - index - 1;
            return Math.Min(index, distFromCTerminus);
        }
    }
}
