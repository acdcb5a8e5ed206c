/*
 * Base for candidate providers that cut each candidate's residue sequence into contiguous windows
 * whose mass matches a target precursor within a tolerance. The per-candidate GetCandidates runs
 * one two-pointer sweep per precursor of each target, collecting SubCandidateProteoform windows
 * with both monoisotopic and average masses; the overload over many candidates streams those
 * windows lazily, dropping repeats by the given comparer. Derived classes implement the public
 * GetCandidates, and IsCandidateValidForTarget can be overridden to decide which candidate fits a
 * target.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown.Proteomics;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDown.Messaging;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    public abstract class SlidingCandidateProteoformProvider : ICandidateProteoformProvider
    {
        /// <summary>
        /// Stores the precursor window tolerance, defaulting to 1000 Da, and the subsequence-only
        /// flag, defaulting to false, under string keys.
        /// </summary>
        public class SlidingParameters : ParametersBase
        {
            public const string PrecursorWindowToleranceKey = "precursor_window_tolerance";
            public const string OnlyConsiderSubsequencesKey = "only_consider_subsequence";

            public SlidingParameters(ITolerance precursorTolerance, bool onlyConsiderSubsequences = false)
            {
                this.PrecursorTolerance = precursorTolerance;
                this.OnlyConsiderSubsequences = onlyConsiderSubsequences;
            }

            public ITolerance PrecursorTolerance
            {
                get => GetTolerance(PrecursorWindowToleranceKey);
                set
                {
                    SetParameter(PrecursorWindowToleranceKey, value, true);
                }
            }

            public bool OnlyConsiderSubsequences
            {
                get => GetParameter<bool>(OnlyConsiderSubsequencesKey);
                set
                {
                    SetParameter(OnlyConsiderSubsequencesKey, value, true);
                }
            }

            public override void EnsureDefaultValues()
            {
                SetParameter(PrecursorWindowToleranceKey, Tolerance.Create(1000, MassUnit.Da), false);
                SetParameter(OnlyConsiderSubsequencesKey, false, false);
            }
        }

        private SlidingParameters _parameters;
        private ITolerance _precursorTolerance;

        protected SlidingCandidateProteoformProvider(SlidingParameters parameters)
        {
            this._parameters = parameters;
            // The tolerance is taken once at construction and used by every later sweep and check.
            this._precursorTolerance = parameters.PrecursorTolerance;
        }

        /// <summary>
        /// Returns true as soon as one precursor is within tolerance of the candidate mass of that
        /// precursor's own mass type, and also for a target with no precursors; otherwise false.
        /// </summary>
        public virtual bool IsCandidateValidForTarget(ICandidateProteoform candidateProteoform, ITarget target)
        {
            var precursors = target.Precursors;
            for (int i = 0; i < precursors.Count; i++)
            {
                var p = precursors[i];
                // Only a result of 0 counts as a match here.
                if (_precursorTolerance.IsWithinTolerance(candidateProteoform.GetMass(p.MassType), p.Mass) == 0)
                {
                    return true;
                }
            }

            return target.Precursors.Count == 0;
        }

        /// <summary>
        /// Lazy and ordered: each window is yielded the first time the comparer sees it, and later
        /// equal windows, from the same or another candidate, are skipped. The set of seen windows
        /// grows for the whole enumeration.
        /// </summary>
        protected IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ICandidateProteoform> candidates, IEnumerable<ITarget> targets, ICoreInformationProvider coreInformationProvider, IEqualityComparer<ICandidateProteoform> comparer)
        {
            HashSet<ICandidateProteoform> seenCandidates = new HashSet<ICandidateProteoform>(comparer);
            foreach (var candidate in candidates)
            {
                foreach (var subCandidate in GetCandidates(candidate, targets, coreInformationProvider))
                {
                    if (!seenCandidates.Contains(subCandidate))
                    {
                        yield return subCandidate;
                        seenCandidates.Add(subCandidate);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list, empty when targets is null or the candidate is a truncated form without
        /// the matching terminal modification. Unlike ProteoformSlider, the full-length window is
        /// included when it matches.
        /// </summary>
        protected IEnumerable<ICandidateProteoform> GetCandidates(ICandidateProteoform candidate, IEnumerable<ITarget> targets, ICoreInformationProvider coreInformationProvider)
        {
            var outputSequences = new List<ICandidateProteoform>();

            if (targets == null)
                return outputSequences;

            // If this candidate has a start index of at least 1 or an end index before the sequence length,
            // this means that it is a subsequence we do not want to analyze because it isn't a legitimate fragment of the protein
            // that we could actually observe
            if ((candidate.Proteoform.NTerminalModification == null && candidate.Proteoform.BiologicalProteoform.StartIndex > 0) || 
                (candidate.Proteoform.CTerminalModification == null && candidate.Proteoform.BiologicalProteoform.EndIndex < candidate.Proteoform.BiologicalProteoform.Isoform.Sequence.Length - 1))
            {
                return outputSequences;
            }

            var sequence = candidate.Residues;

            // Mass from the amino acids of the whole sequence, used only to skip precursors that
            // no window can reach.
            var fullCandidateMass = ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(sequence, coreInformationProvider);

            foreach (var target in targets)
            {
                // Each precursor of each target not skipped below gets its own sweep, so a window
                // matching several precursors is added several times; the many-candidate overload
                // removes these repeats.
                for (int i = 0; i < target.Precursors.Count; i++)
                {
                    var precursor = target.Precursors[i];
                    var precursorMass = precursor.Mass;
                    var precursorMassType = precursor.MassType;
                    var precursorAbsoluteTolerance = _precursorTolerance.GetTolerance(precursorMass);

                    // This precursor is too big to be observed in this sequence
                    if (fullCandidateMass.GetMass(precursorMassType) < precursorMass - precursorAbsoluteTolerance)
                        continue;

                    // Both mass sums start at one water for the empty window and move together;
                    // only the one for the precursor's mass type decides the branch.
                    double currentMonoMass = coreInformationProvider.GetWaterMass(MassType.Monoisotopic);
                    double currentAvgMass = coreInformationProvider.GetWaterMass(MassType.Average);

                    int leftIndex = 0;
                    // leftIndex is the inclusive start, rightIndex the exclusive end and
                    // leftPreviousIndex the last residue added, reported as the inclusive end of a
                    // hit.
                    int leftPreviousIndex = leftIndex;
                    int rightIndex = leftIndex;
                    var span = sequence.Span;
                    var sequenceMaxIndex = sequence.Length;

                    while (leftIndex <= sequenceMaxIndex && rightIndex <= sequenceMaxIndex)
                    {
                        // Leftmost match the current mass to the precursor.
                        double proteoformMass = precursorMassType == MassType.Monoisotopic ? currentMonoMass : currentAvgMass;
                        // Example with residues 100, 50, 80, water 18, precursor 168 and a wide
                        // tolerance of 100: the first hit is window 0..0 at 118, whose
                        // right-extensions add 0..1 at 168 and 0..2 at 248; then 1..1 at 68 with
                        // 1..2 at 148, and 2..2 at 98, six windows including the full sequence.
                        double remainingMass = precursorMass - proteoformMass;

                        // we're starting a new window -- need to move right bound over by 1.
                        if (leftIndex > rightIndex)
                        {
                            leftPreviousIndex = rightIndex;
                            rightIndex++;
                        }
                        else if (remainingMass > precursorAbsoluteTolerance)
                        {
                            // A too-light window with no residues left to add ends the sweep for
                            // this precursor.
                            if (rightIndex == sequenceMaxIndex)
                                break;

                            currentMonoMass += span[rightIndex].GetMass(MassType.Monoisotopic);
                            currentAvgMass += span[rightIndex].GetMass(MassType.Average);

                            leftPreviousIndex = rightIndex;
                            rightIndex++;
                        }
                        else if (remainingMass < -precursorAbsoluteTolerance)
                        {
                            if (leftIndex == sequenceMaxIndex)
                                break;

                            currentMonoMass -= span[leftIndex].GetMass(MassType.Monoisotopic);
                            currentAvgMass -= span[leftIndex].GetMass(MassType.Average);
                            leftIndex++;
                        }
                        else
                        {
                            outputSequences.Add(new SubCandidateProteoform(candidate, leftIndex, leftPreviousIndex, new MassPair(currentMonoMass, currentAvgMass)));

                            // If the start of the N-sequence occurs at the last residue, stop considering it.
                            // This is because as long as there are residues to the right of this, we will add subsequences starting at later points
                            if (leftIndex == sequenceMaxIndex)
                                break;

                            // if there are residues left to the right, find all their combinations
                            if (rightIndex < sequenceMaxIndex)
                            {
                                // The extension starts by adding residue rightIndex, then each
                                // step tests window leftIndex..r-1 against the upper bound only,
                                // since adding residues can only raise the mass, and adds residue
                                // r before moving on.
                                double tempMonoMass = currentMonoMass;
                                double tempAvgMass = currentAvgMass;

                                tempMonoMass += span[rightIndex].GetMass(MassType.Monoisotopic);
                                tempAvgMass += span[rightIndex].GetMass(MassType.Average);

                                for (int r = rightIndex + 1; r <= sequenceMaxIndex; r++)
                                {
                                    double proteoformMassNew = precursorMassType == MassType.Monoisotopic ? tempMonoMass : tempAvgMass;

                                    if (precursorMass - proteoformMassNew >= -precursorAbsoluteTolerance)
                                    {
                                        outputSequences.Add(new SubCandidateProteoform(candidate, leftIndex, r - 1, new MassPair(tempMonoMass, tempAvgMass)));
                                    }

                                    // Stops before reading past the last residue.
                                    if (r == sequenceMaxIndex)
                                        break;

                                    tempMonoMass += span[r].GetMass(MassType.Monoisotopic);
                                    tempAvgMass += span[r].GetMass(MassType.Average);
                                }
                            }

                            // Dropping the left residue after a hit lets the sweep look for
                            // windows starting one residue later.
                            currentMonoMass -= span[leftIndex].GetMass(MassType.Monoisotopic);
                            currentAvgMass -= span[leftIndex].GetMass(MassType.Average);
                            leftIndex++;
                        }
                    }
                }
            }

            return outputSequences;
        }

        /// <summary>
        /// SlidingCandidateProteoformProducer calls this through ICandidateProteoformProvider with
        /// null targets.
        /// </summary>
        public abstract IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets, IMessenger messenger, CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }
}
