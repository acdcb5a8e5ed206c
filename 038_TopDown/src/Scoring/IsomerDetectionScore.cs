/*
 * Estimates which residue of a proteoform most likely carries one extra modification, and how
 * strongly the matched fragments support that choice. Both Score overloads build two copies of the
 * candidate, one with the modification on the first residue and one on the last, carry over its
 * existing and terminal modifications, and match each copy against the target.
 * CheckMatchedFragments turns the two hits into four per-site presence arrays. Each overload then
 * counts, for every trial position, the matched fragments that contradict a modification there,
 * keeps the position with the fewest, and turns that count into a PScore value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using Quadruple;
using TopDown.Search;
using TopDown.Results;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Scoring
{
    /// <summary>
    /// Stateless scorer; each call builds its own matcher and arrays, so calls do not share state.
    /// </summary>
    public class IsomerDetectionScore
    {
        /// <summary>
        /// Treats every residue index as a possible site. Ties go to the lowest index, because only
        /// a strictly smaller count replaces the best one.
        /// </summary>
        public Result Score(IMatcherTargetInfo target, ICandidateProteoform candidateProteoform, ITolerance tolerance, IModificationIdentifier modification, ICoreInformationProvider coreInformationProvider, bool containsUnmodifiedFragments)
        {
            var sequence = candidateProteoform.Proteoform.Sequence;
            var nMod = new ChemicalProteoform(sequence);
            // On residue 0 the modification is in every N-terminal fragment of this copy and in no
            // C-terminal one; cMod below mirrors this at the last residue.
            nMod.AddModification(0, modification);
            var cMod = new ChemicalProteoform(sequence);
            cMod.AddModification(sequence.Length - 1, modification);

            if (candidateProteoform.Proteoform.Modifications != null)
                foreach (var indexedMod in candidateProteoform.Proteoform.Modifications)
                {
                    nMod.AddModification(indexedMod.Index, indexedMod);
                    cMod.AddModification(indexedMod.Index, indexedMod);
                }

            if (candidateProteoform.Proteoform.NTerminalModification != null)
            {
                nMod.NTerminalModification = candidateProteoform.Proteoform.NTerminalModification;
                cMod.NTerminalModification = candidateProteoform.Proteoform.NTerminalModification;
            }
            if (candidateProteoform.Proteoform.CTerminalModification != null)
            {
                nMod.CTerminalModification = candidateProteoform.Proteoform.CTerminalModification;
                cMod.CTerminalModification = candidateProteoform.Proteoform.CTerminalModification;
            }

            var nCandidate = CandidateProteoform.CreateWithoutBiologicalInfo(nMod, coreInformationProvider);
            var cCandidate = CandidateProteoform.CreateWithoutBiologicalInfo(cMod, coreInformationProvider);
            var matcher = new ProteoformMatcher(1, coreInformationProvider);
            // Both copies are matched against the same precursors with the same flags, so their
            // hits differ only in where the added modification sits.
            var hitN = matcher.Match(target, nCandidate, target.Precursors, false, false);
            var hitC = matcher.Match(target, cCandidate, target.Precursors, false, false);
            var matchedFragments = CheckMatchedFragments(hitN, hitC, sequence.Length);
            var nUnmod = matchedFragments.nUnmod;
            var nMod_ = matchedFragments.nMod;
            var cUnmod = matchedFragments.cUnmod;
            var cMod_ = matchedFragments.cMod;

            int minConflict = Int32.MaxValue;
            int modIndex = -1;

            // Example with five residues, containsUnmodifiedFragments true, nMod_ = [0,0,0,1,0]
            // and cMod_ = [0,1,0,0,0]: i = 0 sums all of cMod_ to 1, while i = 2 sums nMod_[0..1]
            // and cMod_[2..4] to 0, so index 2 wins.
            for (int i = 0; i < sequence.Length; i++)
            {
                int conflictCount = 0;
                for (int j = 0; j < sequence.Length; j++)
                {
                    // Left of i, a modified N-terminal match contradicts a site at i. Unless
                    // unmodified fragments are excluded, an unmodified C-terminal match there
                    // contradicts it too.
                    if (j < i)
                    {
                        if (containsUnmodifiedFragments)
                            conflictCount += nMod_[j];
                        else
                            conflictCount += nMod_[j] + cUnmod[j];
                    }
                    else
                    {
                        // From i onward the roles flip: modified C-terminal matches conflict, and,
                        // when counted, unmodified N-terminal matches also conflict.
                        if (containsUnmodifiedFragments)
                            conflictCount += cMod_[j];
                        else
                            conflictCount += nUnmod[j] + cMod_[j];
                    }

                }
                if (conflictCount < minConflict)
                {
                    minConflict = conflictCount;
                    modIndex = i;
                }
            }
            
            // The tolerance is read at half the monoisotopic mass of the N-modified copy.
            var tol = tolerance.GetTolerance(nCandidate.GetMass(MassType.Monoisotopic) / 2);
            // The first argument is doubled when unmodified matches are also counted, and it grows
            // with the number of cleavage sites, length minus one.
            var p = new PScore((containsUnmodifiedFragments ? 1 : 2) * (sequence.Length - 1) * tol / 111.1, 2 * (sequence.Length - 1), 1);

            return new Result
            {
                MostLikelyModIndex = modIndex,
                Score = p.CalculatePScoreAsQuad(minConflict, false),
                ConflictCount = minConflict
            };
        }

        /// <summary>
        /// Scores only the given candidate sites and counts conflicts only between the neighbouring
        /// candidates, not over the whole sequence.
        /// </summary>
        public Result Score(IMatcherTargetInfo target, ICandidateProteoform candidateProteoform, ITolerance tolerance, IModificationIdentifier modification, IList<int> possibleLocations, ICoreInformationProvider coreInformationProvider, bool containsUnmodifiedFragments)
        {
            // With fewer than two sites there is nothing to choose between. The result has Score
            // 1, and its index and count keep their default of zero.
            if (possibleLocations.Count < 2)
            {
                return new Result
                {
                    Score = 1
                };
            }

            // Sorts into a new list, so the caller's list stays unchanged. The first, second,
            // second-last and last lookups below rely on this order.
            possibleLocations = possibleLocations.OrderBy(i => i).ToList();

            var smallest = possibleLocations[0];
            var largest = possibleLocations[possibleLocations.Count - 1];

            var sequence = candidateProteoform.Proteoform.Sequence;
            var nMod = new ChemicalProteoform(sequence);
            nMod.AddModification(0, modification);
            var cMod = new ChemicalProteoform(sequence);
            cMod.AddModification(sequence.Length - 1, modification);

            if (candidateProteoform.Proteoform.Modifications != null)
                foreach (var indexedMod in candidateProteoform.Proteoform.Modifications)
                {
                    nMod.AddModification(indexedMod.Index, indexedMod);
                    cMod.AddModification(indexedMod.Index, indexedMod);
                }

            if (candidateProteoform.Proteoform.NTerminalModification != null)
            {
                nMod.NTerminalModification = candidateProteoform.Proteoform.NTerminalModification;
                cMod.NTerminalModification = candidateProteoform.Proteoform.NTerminalModification;
            }
            if (candidateProteoform.Proteoform.CTerminalModification != null)
            {
                nMod.CTerminalModification = candidateProteoform.Proteoform.CTerminalModification;
                cMod.CTerminalModification = candidateProteoform.Proteoform.CTerminalModification;
            }

            var nCandidate = CandidateProteoform.CreateWithoutBiologicalInfo(nMod, coreInformationProvider);
            var cCandidate = CandidateProteoform.CreateWithoutBiologicalInfo(cMod, coreInformationProvider);
            var matcher = new ProteoformMatcher(1, coreInformationProvider);
            var hitN = matcher.Match(target, nCandidate, target.Precursors, false, false);
            var hitC = matcher.Match(target, cCandidate, target.Precursors, false, false);
            var matchedFragments = CheckMatchedFragments(hitN, hitC, sequence.Length);
            var nUnmod = matchedFragments.nUnmod;
            var nMod_ = matchedFragments.nMod;
            var cUnmod = matchedFragments.cUnmod;
            var cMod_ = matchedFragments.cMod;

            var minConflict = Int32.MaxValue;
            var modIndex = -1;

            foreach (var possibleIndex in possibleLocations)
            {
                var conflictCount = 0;

                var smaller = smallest;
                var larger = largest;

                // The window reaches from the nearest other candidate on the left to the one on
                // the right. For sites [2,5,9], site 5 counts sites 2–4 on the left and 5–8 on the
                // right. Site 2 gets smaller = 5, so its left side counts nothing. Site 9 gets
                // larger = 5, so its right side counts nothing.
                if (possibleIndex == smaller)
                    smaller = possibleLocations[1];
                if (possibleIndex == larger)
                    larger = possibleLocations[possibleLocations.Count - 2];

                for (int i = 0; i < sequence.Length; i++)
                {
                    // Left-side conflicts count only from smaller upward and right-side ones only
                    // below larger. Sites outside the span of the candidate list never add to the
                    // count.
                    if (i < possibleIndex)
                    {
                        if(i >= smaller)
                            conflictCount += nMod_[i];
                        if (!containsUnmodifiedFragments && i >= smaller)
                            conflictCount += cUnmod[i];
                    }
                    else
                    {
                        if(i < larger)
                            conflictCount += cMod_[i];
                        if(!containsUnmodifiedFragments && i < larger)
                            conflictCount += nUnmod[i];
                    }
                }

                if (conflictCount < minConflict)
                {
                    minConflict = conflictCount;
                    modIndex = possibleIndex;
                }
            }

            var tol = tolerance.GetTolerance(nCandidate.GetMass(MassType.Monoisotopic) / 2);
            // Uses the span between the outer candidates instead of length minus one, so a narrow
            // set of sites gives a smaller first argument while the second still uses the whole
            // sequence.
            var p = new PScore((containsUnmodifiedFragments ? 1 : 2) * (largest - smallest) * tol / 111.1, 2 * (sequence.Length - 1), 1);

            return new Result
            {
                MostLikelyModIndex = modIndex,
                Score = p.CalculatePScoreAsQuad(minConflict, false),
                ConflictCount = minConflict
            };
        }

        /// <summary>
        /// Marks, per site, whether each kind of fragment was matched at all. A repeated match at
        /// the same site leaves the flag at 1, so the arrays hold presence, not counts.
        /// </summary>
        private MatchedFragments CheckMatchedFragments(IHit hitN, IHit hitC, int seqLength)
        {
            var nUnmod = new int[seqLength];
            var nMod = new int[seqLength];
            var cUnmod = new int[seqLength];
            var cMod = new int[seqLength];

            if (hitN.MatchedTheoreticalFragments != null)
                foreach (var frag in hitN.MatchedTheoreticalFragments)
                {
                    // CleavageSiteIndex must lie between 1 and seqLength for the index below to
                    // fall inside the array. Fragments whose terminus is neither N nor C are
                    // skipped.
                    if (frag.IonType.Terminus == Terminus.N)
                        nMod[frag.CleavageSiteIndex - 1] = 1;
                    else if (frag.IonType.Terminus == Terminus.C)
                        cUnmod[frag.CleavageSiteIndex - 1] = 1;
                }

            // The C-modified copy supplies the mirror-image evidence: its N-terminal fragments
            // lack the modification and its C-terminal ones carry it.
            if (hitC.MatchedTheoreticalFragments != null)
                foreach (var frag in hitC.MatchedTheoreticalFragments)
                {
                    if (frag.IonType.Terminus == Terminus.N)
                        nUnmod[frag.CleavageSiteIndex - 1] = 1;
                    else if (frag.IonType.Terminus == Terminus.C)
                        cMod[frag.CleavageSiteIndex - 1] = 1;
                }


            return new MatchedFragments(nUnmod, nMod, cUnmod, cMod);
        }
        
        /// <summary>
        /// Four flag arrays of equal length, one entry per site, in the order unmodified N,
        /// modified N, unmodified C, modified C.
        /// </summary>
        private record MatchedFragments(int[] nUnmod, int[] nMod, int[] cUnmod, int[] cMod);

        public class Result
        {
            public Quadruple.Quad Score { get; set; }

            /// <summary>
            /// The chosen residue index; in the second overload it is always one of the supplied
            /// sites.
            /// </summary>
            public int MostLikelyModIndex { get; set; }

            /// <summary>
            /// The smallest conflict count that was found; it is the value passed to the PScore
            /// calculation.
            /// </summary>
            public int ConflictCount { get; set; }
        }
    }
}
