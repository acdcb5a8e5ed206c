/*
 * Assigns proteoform-level scores and flag bits to the hits of each target after a wrapped search
 * algorithm has run. Run wraps every context, lets the child add its hits, then calls
 * CalculateProteoformLevels on each wrapper. That step keeps only the target hits with the highest
 * matched-fragment count and compares the tied hits on accession, sequence, PTM masses and PTM
 * positions. It writes a count of failed checks under SimpleProteoformLevelAlgorithm.ScoreKey and
 * a bit mask under ProteoformLevelFlagsKey. When merging is enabled, tied hits that share a
 * sequence and the same set of PTM masses are then collapsed into one AmbiguousHit.
 */
using Quadruple;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using TopDown.Collections;
using TopDown.MassSpectrometry;
using TopDown.Scoring;
using TopDown.SpectralProcessing;
using TopDown.Tools;

namespace TopDown.Search
{
    public class ProteoformLevelAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
    {
        /// <summary>
        /// Compared hits store a bit mask under this key: 1 for localized PTMs, 2 for identified
        /// PTMs, 4 for a single sequence and 8 for a single accession among the tied hits.
        /// </summary>
        public static string ProteoformLevelFlagsKey = "ProteoformLevelFlags";
        private bool _mergeAmbiguousHits;

        public ProteoformLevelAlgorithm(ISearchAlgorithm childAlgorithm, bool mergeAmbiguousHits = false) :
            base(childAlgorithm)
        {
            _mergeAmbiguousHits = mergeAmbiguousHits;
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider,
            CancellationToken cancellationToken, IProgress<double> progress)
        {
            var inputTargetSearchContexts = targetSearchContexts.Select(t => new TargetSearchContext(t, _mergeAmbiguousHits)).ToArray();

            WrappedAlgorithm.Run(inputTargetSearchContexts, runForward, numDecoyTrials, searchRunnerParameters, coreInformationProvider, cancellationToken, progress);

            // Levels are computed only after the child returns, so they see every hit the child
            // added.
            foreach (var targetSearchContext in inputTargetSearchContexts)
            {
                targetSearchContext.CalculateProteoformLevels(coreInformationProvider);
            }
        }

        /// <summary>
        /// The Quad is truncated to a long and single bits are tested: bit 4 gives the third
        /// argument and bit 8 the fourth, while the first two are both read from bit 1. A flags
        /// value of -1 has every bit set, so all four come out true; the value 8 given to discarded
        /// hits sets only the last one.
        /// </summary>
        public static ProteoformLevelClassifiers GetProteoformLevelClassifiers(Quad score)
        {
            bool matchedFragmentCountIsTopRanked = 1 == ((long)score & 1);
            bool ptMsLocalized = 1 == ((long)score & 1);
            bool sequencelIdentified = 4 == ((long)score & 4);
            bool geneIdentified = 8 == ((long)score & 8);
            return new ProteoformLevelClassifiers(matchedFragmentCountIsTopRanked, ptMsLocalized, sequencelIdentified, geneIdentified);
        }

        private class TargetSearchContext : ITargetSearchContextNew
        {
            private ITargetSearchContextNew _original;
            private bool _mergeAmbiguousHits;

            public TargetSearchContext(ITargetSearchContextNew original, bool mergeAmbiguousHits)
            {
                _original = original;
                _mergeAmbiguousHits = mergeAmbiguousHits;
            }

            public static TargetSearchContext Create(ITargetSearchContextNew targetSearchContext, bool mergeAmbiguousHits)
            {
                var ionTypes = targetSearchContext.TargetMatchInfo.IonTypes.Where(i => i.Terminus == Terminus.N).ToArray();
                var inferredIonTypes = targetSearchContext.TargetMatchInfo.IonTypes.Where(i => i.Terminus == Terminus.C).ToArray();
                return new TargetSearchContext(targetSearchContext, mergeAmbiguousHits);
            }

            public IEnumerable<IHit> Hits => _original.Hits;

            public IEnumerable<IHit>[] DecoyHits => _original.DecoyHits;

            public int ObservedFragmentCount => TargetMatchInfo.Fragments.Count;

            public string FragmentationMethodId => TargetMatchInfo.FragmentationMethodId;

            public ITargetMatchInfo TargetMatchInfo => _original.TargetMatchInfo;

            public ITarget Target => _original.Target;

            public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                _original.AddHit(hit, isDecoy, decoyTrial);
            }

            public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                return _original.RemoveHit(hit, isDecoy, decoyTrial);
            }

            /// <summary>
            /// Works on target hits only, never DecoyHits; a null Hits sequence leaves every hit
            /// unscored.
            /// </summary>
            public void CalculateProteoformLevels(ICoreInformationProvider coreInformationProvider)
            {
                if (null == Hits)
                {
                    return;
                }

                // Starting at int.MinValue lets the first hit with matched fragments set the
                // maximum; if no hit has them, the maximum stays there and every hit is discarded.
                int highMatchedFragmentCount = int.MinValue;

                foreach (var hit in Hits)
                {
                    if (null != hit.MatchedTheoreticalFragments && hit.MatchedTheoreticalFragmentsCount > highMatchedFragmentCount)
                    {
                        highMatchedFragmentCount = hit.MatchedTheoreticalFragmentsCount;
                    }
                }

                var filteredHits = new List<IHit>();
                var discardedHits = new List<IHit>();

                // Every hit tied at the top count is kept, so counts of 12, 12 and 9 keep two hits
                // and discard one; hits with no matched-fragment list are always discarded.
                foreach (var hit in Hits)
                {
                    if (null != hit.MatchedTheoreticalFragments)
                    {
                        if (hit.MatchedTheoreticalFragmentsCount == highMatchedFragmentCount)
                        {
                            filteredHits.Add(hit);
                        }
                        else
                        {
                            discardedHits.Add(hit);
                        }
                    }
                    else
                    {
                        discardedHits.Add(hit);
                    }
                }

                // Discarded hits get a fixed score of 4 and flags of 8, whatever their content.
                foreach (var hit in discardedHits)
                {
                    hit.Scores[SimpleProteoformLevelAlgorithm.ScoreKey] = 4;
                    hit.Scores["ProteoformLevelFlags"] = 8;
                }

                // Comparison needs at least two hits; a lone top hit, or none at all, goes to the
                // else branch.
                if (filteredHits.Count > 1)
                {
                    CalculateMatchingFragmentCountScores(filteredHits, coreInformationProvider);

                    if (_mergeAmbiguousHits)
                    {
                        MergeAmbiguousHits(filteredHits, coreInformationProvider);
                    }
                }
                else
                {
                    // A single top hit is unambiguous: it gets score 1 and flags -1, which the
                    // classifier reader treats as every bit set.
                    foreach (var hit in filteredHits)
                    {
                        hit.Scores[SimpleProteoformLevelAlgorithm.ScoreKey] = 1;
                        hit.Scores["ProteoformLevelFlags"] = -1;
                    }
                }
            }

            /// <summary>
            /// The four checks are made once over the whole tied group, so every hit in it gets the
            /// same score and flags. Example: one accession and one sequence with the same PTM
            /// masses at different sites give flags 2 + 4 + 8 = 14 and score 5 - 3 = 2; when all
            /// four checks pass, the score is 1.
            /// </summary>
            private void CalculateMatchingFragmentCountScores(List<IHit> hits, ICoreInformationProvider coreInformationProvider)
            {
                bool isGeneIdentified = ProteoformLevelAlgorithm.TargetSearchContext.HasGeneIdentified(hits);
                bool isSequenceIdentified = ProteoformLevelAlgorithm.TargetSearchContext.HasSequenceIdentified(hits);
                var (hasLocalizedIdentifiedPtms, hasIdentifiedPtms) = HasLocalizedIdentifiedPtms(hits, coreInformationProvider);

                foreach (var hit in hits)
                {
                    int numClassifiersTrue = Convert.ToInt16(hasLocalizedIdentifiedPtms) + Convert.ToInt16(hasIdentifiedPtms) + Convert.ToInt16(isSequenceIdentified) + Convert.ToInt16(isGeneIdentified);
                    int numClassifiersFalse = 5 - numClassifiersTrue;
                    hit.Scores[SimpleProteoformLevelAlgorithm.ScoreKey] = numClassifiersFalse;

                    int classifiers = 0;

                    if (hasLocalizedIdentifiedPtms)
                    {
                        classifiers += 1;
                    }

                    if (hasIdentifiedPtms)
                    {
                        classifiers += 2;
                    }

                    if (isSequenceIdentified)
                    {
                        classifiers += 4;
                    }

                    if (isGeneIdentified)
                    {
                        classifiers += 8;
                    }

                    hit.Scores[ProteoformLevelAlgorithm.ProteoformLevelFlagsKey] = classifiers;
                }
            }

            /// <summary>
            /// True only when all hits share exactly one accession number; an empty input gives
            /// zero distinct values and so false.
            /// </summary>
            private static bool HasGeneIdentified(IEnumerable<IHit> hits)
            {
                return 1 == hits.Select(x => x.Proteoform.Proteoform.BiologicalProteoform.Isoform.ProteinEntry.AccessionNumber).Distinct().Count();
            }

            /// <summary>
            /// True only when all hits share exactly one sequence string.
            /// </summary>
            private static bool HasSequenceIdentified(IEnumerable<IHit> hits)
            {
                return 1 == hits.Select(x => x.Proteoform.Proteoform.Sequence).Distinct().Count();
            }

            /// <summary>
            /// Needs at least one hit, since hits[0] is the reference. Identified PTMs need each
            /// hit's mass list to match the reference's length and contain each reference mass, in
            /// any order. Localized PTMs need matching positions and the mass list in the same
            /// order. Example: masses [42.01, 79.97] against [79.97, 42.01] pass the first test but
            /// fail the order check.
            /// </summary>
            private (bool, bool) HasLocalizedIdentifiedPtms(List<IHit> hits, ICoreInformationProvider coreInformationProvider)
            {
                int n = hits.Count;
                bool hasLocalizedIdentifiedPtms = true;
                bool hasIdentifiedPtms = true;

                var baseHitModificationHash = GetHitModificationHash(hits[0], coreInformationProvider);

                for (int i = 1; i < n; i++)
                {
                    var nextHitModificationHash = GetHitModificationHash(hits[i], coreInformationProvider);

                    if (baseHitModificationHash.Count != nextHitModificationHash.Count || !baseHitModificationHash.All(nextHitModificationHash.Contains))
                    {
                        hasIdentifiedPtms = false;
                        break;
                    }
                }

                var baseHitModificationIndexes = GetHitModificationIndexes(hits[0]);

                for (int i = 1; i < n; i++)
                {
                    var nextHitModificationIndexes = GetHitModificationIndexes(hits[i]);

                    if (baseHitModificationIndexes.Count != nextHitModificationIndexes.Count || !baseHitModificationIndexes.All(nextHitModificationIndexes.Contains))
                    {
                        hasLocalizedIdentifiedPtms = false;
                        break;
                    }

                    // The masses are also required to match in the same order. Combined with
                    // equal positions, this ties each mass to its site.
                    if (hasLocalizedIdentifiedPtms)
                    {
                        var nextHitModificationHash = GetHitModificationHash(hits[i], coreInformationProvider);

                        if (!baseHitModificationHash.SequenceEqual(nextHitModificationHash))
                        {
                            hasLocalizedIdentifiedPtms = false;
                            break;
                        }
                    }
                }

                return (hasLocalizedIdentifiedPtms, hasIdentifiedPtms);
            }

            /// <summary>
            /// Masses are listed N-terminal first, then C-terminal, then site modifications in
            /// enumeration order, all as monoisotopic deltas, so an in-order comparison only
            /// succeeds when two hits' modifications line up this way.
            /// </summary>
            private List<double> GetHitModificationHash(IHit hit, ICoreInformationProvider coreInformationProvider)
            {
                var hash = new List<double>();

                if (null != hit.Proteoform.Proteoform.NTerminalModification)
                {
                    hash.Add(coreInformationProvider.GetModification(hit.Proteoform.Proteoform.NTerminalModification).GetDeltaMass(MassType.Monoisotopic));
                }

                if (null != hit.Proteoform.Proteoform.CTerminalModification)
                {
                    hash.Add(coreInformationProvider.GetModification(hit.Proteoform.Proteoform.CTerminalModification).GetDeltaMass(MassType.Monoisotopic));
                }

                if (null != hit.Proteoform.Proteoform.Modifications)
                {
                    foreach (var mod in hit.Proteoform.Proteoform.Modifications)
                    {
                        hash.Add(coreInformationProvider.GetModification(mod).GetDeltaMass(MassType.Monoisotopic));
                    }
                }

                return hash;
            }

            /// <summary>
            /// The N-terminal modification is recorded at -1 and the C-terminal one at the sequence
            /// length, so terminal sites get positions of their own next to each modification's
            /// Index.
            /// </summary>
            private List<int> GetHitModificationIndexes(IHit hit)
            {
                var indexes = new List<int>();

                if (null != hit.Proteoform.Proteoform.NTerminalModification)
                {
                    indexes.Add(-1);
                }

                if (null != hit.Proteoform.Proteoform.CTerminalModification)
                {
                    indexes.Add(hit.Proteoform.Proteoform.Sequence.Length);
                }

                var modifications = hit.Proteoform.Proteoform.Modifications;

                if (null != modifications)
                {
                    foreach (var mod in modifications)
                    {
                        indexes.Add(mod.Index);
                    }
                }

                return indexes;
            }

            /// <summary>
            /// Every hit in the list carries the same flags from
            /// CalculateMatchingFragmentCountScores, so either all of them or none pass the
            /// PTMsLocalized filter. Passing hits are grouped by sequence, then by their masses
            /// sorted ascending and joined with colons, so the same masses in a different order
            /// give the same key.
            /// </summary>
            private void MergeAmbiguousHits(IList<IHit> hits, ICoreInformationProvider coreInformationProvider)
            {
                var seqMultiMap = new MultiValueDictionary<string, IHit>();

                foreach (var hit in hits)
                {
                    var classifiers = ProteoformLevelAlgorithm.GetProteoformLevelClassifiers(hit.Scores[ProteoformLevelAlgorithm.ProteoformLevelFlagsKey]);

                    if (!classifiers.PTMsLocalized)
                    {
                        seqMultiMap.Add(hit.Proteoform.Proteoform.Sequence, hit);
                    }
                }

                foreach (string sequence in seqMultiMap.Keys)
                {
                    if (seqMultiMap[sequence].Count > 1)
                    {
                        var modHashMap = new MultiValueDictionary<string, IHit>();

                        foreach (var hit in seqMultiMap[sequence])
                        {
                            var modHash = GetHitModificationHash(hit, coreInformationProvider);
                            string modHashKey = string.Join(":", modHash.OrderBy(d => d));
                            modHashMap.Add(modHashKey, hit);
                        }

                        foreach (string similarHitKeys in modHashMap.Keys)
                        {
                            if (modHashMap[similarHitKeys].Count > 1)
                            {
                                var similarHits = modHashMap[similarHitKeys].ToList();

                                IHit bestLocalHit;

                                // The likelihood decides the representative only when every hit in
                                // the group has one; otherwise the group's first hit is used.
                                if (similarHits.All(h => h.Scores.ContainsKey(CScoreAlgorithm.LikelihoodKey)))
                                {
                                    bestLocalHit = similarHits.FirstWithMax(h => h.Scores[CScoreAlgorithm.LikelihoodKey]);
                                }
                                else
                                {
                                    bestLocalHit = similarHits.First();
                                }

                                // The representative is replaced in the context by an AmbiguousHit
                                // that wraps the whole group. Every hit of the group is removed
                                // here.
                                foreach (var similarHit in similarHits)
                                {
                                    // Removal and addition go through this wrapper as target hits
                                    // in decoy trial 0, so the wrapped context ends up with one
                                    // entry in place of the group.
                                    RemoveHit(similarHit, false, 0);
                                }

                                var ambiguousHit = new AmbiguousHit(bestLocalHit, similarHits);
                                AddHit(ambiguousHit, false, 0);
                            }
                        }
                    }
                }
            }
        }
    }
}
