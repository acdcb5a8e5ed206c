/*
 * Estimates a permutation p-value for an isomer-detection result. Each Score overload first scores
 * the real candidate with IsomerDetectionScore, matches the proteoform that carries the
 * modification at the most likely index, and splits the observed fragments into matched and
 * unmatched peaks. It then runs numTrials trials. Each trial builds a decoy, places the
 * modification, computes the decoy's theoretical fragments and moves each matched peak to the
 * decoy mass for the same fragment name. It then joins those peaks with the unmatched shifted
 * peaks and rescores. The decoy conflict counts form the null distribution against which the real
 * conflict count is ranked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quadruple;
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDown.Results;
using TopDown.SpectralProcessing;
using TopDown.Search;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Scoring
{
    public class IsomerDetectionPValue
    {
        /// <summary>
        /// In this overload every decoy carries the modification at the same index that the real
        /// result ranked most likely.
        /// </summary>
        public Result Score(IMatcherTargetInfo target, ICandidateProteoform candidateProteoform,
            ITolerance tolerance, IModificationIdentifier modification, ICoreInformationProvider coreInformationProvider, bool containsUnmodifiedFragments, int numTrials,
            IDecoyCandidateProteoformFactory decoyCandidateProteoformFactory)
        {
            var isomerDetectionScore = new IsomerDetectionScore();
            var originalResult = isomerDetectionScore.Score(target, candidateProteoform, tolerance, modification,
                coreInformationProvider, containsUnmodifiedFragments);

            var chemicalProteoform = new ChemicalProteoform(candidateProteoform.Proteoform.Sequence);
            // The modification goes at the index that IsomerDetectionScore ranked most likely, so
            // the matched fragments below are the ones explained by that placement.
            chemicalProteoform.AddModification(originalResult.MostLikelyModIndex, modification);
            var proteoformLibrary = CandidateProteoform.CreateWithoutBiologicalInfo(chemicalProteoform, coreInformationProvider);
            var proteoformMatcher = new ProteoformMatcher(1, coreInformationProvider);
            var hit = proteoformMatcher.Match(target, proteoformLibrary, target.Precursors, false, false);
            // With no matched fragments there is nothing to permute, so the result carries an
            // empty null distribution and a p-value of 1.
            if (hit.MatchedTheoreticalFragments == null)
            {
                return new Result(originalResult, new List<int>(), 1);
            }

            var matchedFragments = hit.MatchedTheoreticalFragments.ToList();
            var matchedMasses = matchedFragments.SelectMany(m => m.Matches)
                .Select(m => m.MatchingFragment)
                .ToList();
            // Observed peaks that no match used keep their original masses in every trial; only
            // matched peaks are given decoy masses.
            var unmatchedFragments = target.ShiftedFragments.OriginalFragments
                .Where(f => !matchedMasses.Contains(f))
                .ToList();
            var ionTypes = target.ShiftedFragments.NTerminalIonTypes.Concat(target.ShiftedFragments.CTerminalIonTypes).ToArray();
            // The unmatched peaks are shifted once, outside the loop, and every trial reuses the
            // same object.
            var unmatchedShiftedFragments = ShiftedFragments.CreateFromFragments(coreInformationProvider, unmatchedFragments, ionTypes, MassType.Monoisotopic, 0,
                tolerance, new ShiftedFragmentFactory());

            var nulldistribution = new List<Quad>();
            var nullConflictCounts = new List<int>();
            for (var i = 0; i < numTrials; i++)
            {
                var decoy =
                    decoyCandidateProteoformFactory.GenerateDecoy(candidateProteoform,
                        coreInformationProvider);
                // The decoy's sequence is rebuilt carrying only this one modification, so its
                // theoretical masses reflect the chosen placement.
                var updatedDecoy = new ChemicalProteoform(decoy.Proteoform.Sequence);
                updatedDecoy.AddModification(originalResult.MostLikelyModIndex, modification);
                {
                    var theoretical = TheoreticalFragmentation.CreateFromProteoform(updatedDecoy, ionTypes,
                        coreInformationProvider, 1, false, false, false);
                    // Each matched peak takes the mass of the decoy fragment with the same name
                    // and keeps its own intensity.
                    IList<IInferredNeutralMass> newMatchedFragments = GetNewMatchedFragments(target, matchedFragments, theoretical);
                    var info = GetMatcherTargetInfo(target.Precursors, newMatchedFragments, unmatchedShiftedFragments,
                        tolerance, coreInformationProvider, ionTypes);
                    var conflictScore = isomerDetectionScore.Score(info, decoy, tolerance, modification,
                        coreInformationProvider, containsUnmodifiedFragments);

                    // Each trial adds one score and one conflict count, but only the counts feed
                    // the p-value.
                    nulldistribution.Add(conflictScore.Score);
                    nullConflictCounts.Add(conflictScore.ConflictCount);
                }
            }

            // The p-value counts decoys at least as extreme as the real result, with one added on
            // top and bottom. For example, 99 trials with 4 decoys at or above the real count give
            // (1 + 4) / (1 + 99) = 0.05.
            var extreme = nullConflictCounts.Count(s => s >= originalResult.ConflictCount);
            var pvalue = (1d + extreme)/(1d + nulldistribution.Count);
            // When no decoy reaches the real count, PScore estimates the tail from the mean null
            // count instead. With numTrials of zero, Average on the empty list throws
            // InvalidOperationException.
            if (extreme == 0)
            {
                var pScore = new PScore(nullConflictCounts.Average(), 1, 1);
                pvalue = pScore.Calculate(originalResult.ConflictCount, false);
            }

            return new Result(originalResult, nullConflictCounts, pvalue);
        }

        /// <summary>
        /// This overload follows the same procedure but limits placements to possibleLocations.
        /// Each decoy comes from a proteoform modified at every possible location, and one of the
        /// decoy's modified sites is chosen at random for each trial.
        /// </summary>
        public Result Score(IMatcherTargetInfo target, ICandidateProteoform candidateProteoform,
            ITolerance tolerance, IModificationIdentifier modification, IList<int> possibleLocations, ICoreInformationProvider coreInformationProvider, bool containsUnmodifiedFragments,
            int numTrials, IDecoyCandidateProteoformFactory decoyCandidateProteoformFactory)
        {
            var isomerDetectionScore = new IsomerDetectionScore();
            var originalResult = isomerDetectionScore.Score(target, candidateProteoform, tolerance, modification,
                possibleLocations, coreInformationProvider, containsUnmodifiedFragments);

            var chemicalProteoform = new ChemicalProteoform(candidateProteoform.Proteoform.Sequence);
            chemicalProteoform.AddModification(originalResult.MostLikelyModIndex, modification);
            var proteoformLibrary = CandidateProteoform.CreateWithoutBiologicalInfo(chemicalProteoform, coreInformationProvider);

            // This copy carries the modification at every possible location, so the decoy factory
            // receives all candidate sites.
            var chemicalProteoform2 = new ChemicalProteoform(candidateProteoform.Proteoform.Sequence);
            foreach (var possibleLocation in possibleLocations)
            {
                chemicalProteoform2.AddModification(possibleLocation, modification);
            }
            var proteoformLibrary2 = CandidateProteoform.CreateWithoutBiologicalInfo(chemicalProteoform2, coreInformationProvider);
            
            var proteoformMatcher = new ProteoformMatcher(1, coreInformationProvider);
            var hit = proteoformMatcher.Match(target, proteoformLibrary, target.Precursors, false, false);
            if (hit.MatchedTheoreticalFragments == null)
            {
                return new Result(originalResult, new List<int>(), 1);
            }

            var matchedFragments = hit.MatchedTheoreticalFragments.ToList();
            var matchedMasses = matchedFragments.SelectMany(m => m.Matches)
                .Select(m => m.MatchingFragment)
                .ToList();
            var unmatchedFragments = target.ShiftedFragments.OriginalFragments
                .Where(f => !matchedMasses.Contains(f))
                .ToList();
            var ionTypes = target.ShiftedFragments.NTerminalIonTypes.Concat(target.ShiftedFragments.CTerminalIonTypes).ToArray();
            var unmatchedShiftedFragments = ShiftedFragments.CreateFromFragments(coreInformationProvider, unmatchedFragments, ionTypes, MassType.Monoisotopic, 0,
                tolerance, new ShiftedFragmentFactory());

            var nulldistribution = new List<Quad>();
            var nullConflictCounts = new List<int>();
            for (var i = 0; i < numTrials; i++)
            {
                var decoy =
                    decoyCandidateProteoformFactory.GenerateDecoy(proteoformLibrary2,
                        coreInformationProvider);
                var updatedDecoy = new ChemicalProteoform(decoy.Proteoform.Sequence);
                // The decoy's own modification indices become the candidate sites for this trial.
                var possibleLocs = decoy.Proteoform.Modifications.Select(m => m.Index).ToList();
                // One of those sites, picked through RandomUtility, gets the single modification
                // whose fragment masses replace the matched peaks.
                var modLoc = possibleLocs[RandomUtility.GetRandomInt(possibleLocs.Count)];
                updatedDecoy.AddModification(modLoc, modification);
                {
                    var theoretical = TheoreticalFragmentation.CreateFromProteoform(updatedDecoy, ionTypes,
                        coreInformationProvider, 1, false, false, false);
                    IList<IInferredNeutralMass> newMatchedFragments = GetNewMatchedFragments(target, matchedFragments, theoretical);
                    var info = GetMatcherTargetInfo(target.Precursors, newMatchedFragments, unmatchedShiftedFragments,
                        tolerance, coreInformationProvider, ionTypes);
                    // The decoy is scored with its own sites as the allowed locations, matching
                    // how possibleLocations limits the real score.
                    var conflictScore = isomerDetectionScore.Score(info, decoy, tolerance, modification, possibleLocs,
                        coreInformationProvider, containsUnmodifiedFragments);

                    nulldistribution.Add(conflictScore.Score);
                    nullConflictCounts.Add(conflictScore.ConflictCount);
                }
            }

            var extreme = nullConflictCounts.Count(s => s >= originalResult.ConflictCount);
            var pvalue = (1d + extreme)/(1d + nulldistribution.Count);
            if (extreme == 0)
            {
                var pScore = new PScore(nullConflictCounts.Average(), 1, 1);
                pvalue = pScore.Calculate(originalResult.ConflictCount, false);
            }

            return new Result(originalResult, nullConflictCounts, pvalue);
        }

        /// <summary>
        /// Builds a table of theoretical mass by fragment name, then gives each matched fragment's
        /// first observed peak the mass listed under that fragment's name.
        /// </summary>
        private IList<IInferredNeutralMass> GetNewMatchedFragments(IMatcherTargetInfo target, ICollection<IMatchedTheoreticalFragment> matchedFragments,
            TheoreticalFragmentation theoreticalFragmentation)
        {
            IList<IInferredNeutralMass> newMatchedFragments = new List<IInferredNeutralMass>();
            IDictionary<string, double> theoreticalHash = new Dictionary<string, double>();
            foreach (TheoreticalChemicalFragment chemical in theoreticalFragmentation.TheoreticalChemicalFragments)
            {
                foreach (var named in chemical.NamedFragments)
                {
                    // Names ending in +H or -H have the suffix moved after the first character so
                    // that they can be looked up by the matched fragment Name. For example,
                    // "b60-H" has length 5, so Substring(1, 2) is "60" and the key becomes
                    // "b-H60".
                    var name = named.Name; // "b60-H"
                    if (name.EndsWith("+H"))
                    {
                        name = name[0] + "+H" + named.Name.Substring(1, named.Name.Length-3);
                    }
                    else if (name.EndsWith("-H"))
                    {
                        name = name[0] + "-H" + named.Name.Substring(1, named.Name.Length-3);
                    }
                    // Dictionary.Add throws if two fragments yield the same key, so every name
                    // must be unique across the fragmentation.
                    theoreticalHash.Add(name, chemical.GetMass(target.FragmentMassType));
                }
            }
            
            foreach (var matchedTheoreticals in matchedFragments)
            {
                // Only the first match of each matched fragment is used. The indexer throws
                // KeyNotFoundException if the decoy has no fragment under that name.
                newMatchedFragments.Add(new InferredNeutralMass(matchedTheoreticals.Matches.First().MatchingFragment, theoreticalHash[matchedTheoreticals.Name]));
            }

            return newMatchedFragments;
        }

        /// <summary>
        /// Wraps the reassigned peaks and the unmatched peaks as one target with the original
        /// precursors, using monoisotopic mass for both precursors and fragments.
        /// </summary>
        private MatcherTargetInfo GetMatcherTargetInfo(
            IInferredNeutralMass[] precursors,
            IList<IInferredNeutralMass> newFragments,
            IShiftedFragments oldShiftedFragments,
            ITolerance fragmentTolerance,
            ICoreInformationProvider coreInformationProvider,
            IIonType[] ionTypes)
        {
            IShiftedFragments shiftedFragments = ShiftedFragments.CreateFromFragments(coreInformationProvider, newFragments, ionTypes,
                MassType.Monoisotopic, 0, fragmentTolerance, new ShiftedFragmentFactory());
            // The new fragments go first, because ConcatShiftedFragments takes its N-terminal ion
            // types and original fragments from its first argument.
            shiftedFragments = new ConcatShiftedFragments(shiftedFragments, oldShiftedFragments);
            return new MatcherTargetInfo(precursors, MassType.Monoisotopic, shiftedFragments, MassType.Monoisotopic, "");
        }

        /// <summary>
        /// A peak that reports a substituted mass but keeps the original intensity, summed
        /// intensity and mass type. Its score is zero and it lists no charge states.
        /// </summary>
        private class InferredNeutralMass : IInferredNeutralMass
        {
            IInferredNeutralMass _original;
            double _newMass;
            public InferredNeutralMass(IInferredNeutralMass original, double newMass)
            {
                _original = original;
                _newMass = newMass;
            }

            public double Score => 0;
            public MassType MassType => _original.MassType;
            public ICollection<IInferredChargeState> ChargeStates => new IInferredChargeState[0];
            public double SumIntensity => _original.SumIntensity;
            public double Mass => _newMass;
            public double Intensity => _original.Intensity;
        }

        /// <summary>
        /// Pairs the IsomerDetectionScore result for the real candidate with the decoy conflict
        /// counts and the p-value.
        /// </summary>
        public class Result
        {
            public Result(IsomerDetectionScore.Result originalResult, 
                IEnumerable<int> nullDistribution, double pValue)
            {
                OriginalResult = originalResult;
                NullDistribution = nullDistribution;
                PValue = pValue;
            }

            public IsomerDetectionScore.Result OriginalResult { get; private set; }
            public IEnumerable<int> NullDistribution { get; private set; }
            public double PValue { get; private set; }
        }

        /// <summary>
        /// Joins two shifted-fragment sets into one read-only view. N-terminal ion types and
        /// original fragments come from the first set, and C-terminal ion types come from the
        /// second.
        /// </summary>
        private class ConcatShiftedFragments : IShiftedFragments
        {
            private IShiftedFragment[] _shiftedFragments;
            private IShiftedFragment[] _nShiftedFragments;
            private IShiftedFragment[] _cShiftedFragments;

            public ConcatShiftedFragments(IShiftedFragments shiftedFragments1, IShiftedFragments shiftedFragments2)
            {
                NTerminalIonTypes = shiftedFragments1.NTerminalIonTypes;
                CTerminalIonTypes = shiftedFragments2.CTerminalIonTypes;
                OriginalFragments = shiftedFragments1.OriginalFragments;
                _shiftedFragments = shiftedFragments1.GetShiftedFragments().Concat(shiftedFragments2.GetShiftedFragments()).ToArray();
                // The joined list is split by terminus once here, so GetShiftedFragments(terminus)
                // returns cached arrays.
                _nShiftedFragments = _shiftedFragments.Where(s => s.IonType.Terminus == Terminus.N).ToArray();
                _cShiftedFragments = _shiftedFragments.Where(s => s.IonType.Terminus == Terminus.C).ToArray();
            }

            public IIonType[] NTerminalIonTypes { get; private set; }
            public IIonType[] CTerminalIonTypes { get; private set; }
            public IList<IInferredNeutralMass> OriginalFragments { get; private set; }

            public IShiftedFragments CreateNewWithDeltaMFragments(double deltaM)
            {
                // Applying a mass shift to the joined set is not supported.
                throw new NotSupportedException();
            }

            public IShiftedFragment[] GetShiftedFragments()
            {
                return _shiftedFragments;
            }

            public IShiftedFragment[] GetShiftedFragments(Terminus terminus)
            {
                // Any terminus other than N gets the C-terminal array.
                return terminus == Terminus.N ? _nShiftedFragments : _cShiftedFragments;
            }
        }
    }
}
