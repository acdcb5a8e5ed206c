/*
 * Scores every possible position of one modification on a proteoform against one or several
 * fragment spectra, and turns the scores into relative likelihoods for the N-terminus, each
 * residue and the C-terminus. Score takes the modification off the original hit and places it
 * again at each position. It matches each variant with ProteoformMatcher and rates it with a
 * LambdaModel fitted once per spectrum to the original hit's fragment mass errors. Residues the
 * modification does not allow are penalised, and every position is divided by a shared marginal
 * likelihood. Results then picks a short run of positions that reaches a probability threshold and
 * extends it across strong neighbours. The private fragment-model wrappers recentre observed
 * masses, weight them by a Gaussian curve or scale listed masses, and a lambda weight rewards
 * matched cleavage sites that form contiguous runs.
 */
using System;
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using System.Collections.Generic;
using Quadruple;
using TopDown.Scoring.Lambda;
using TopDown.Search;
using TopDown.Interfaces;
using TopDownProteomics.Biochemistry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;
using TopDown.Results;
using System.Linq;
using TopDown.Tools;
using TopDown.Proteomics;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Scoring
{
    /// <summary>
    /// Keeps no state between calls apart from a constant: every Score call builds its own models,
    /// matcher and posterior.
    /// </summary>
    public class MScore
    {
        /// <summary>
        /// Factor for the likelihood of a residue position whose symbol is not in the
        /// modification's allowed set, so 2e-5 becomes 2e-7. Terminal positions are never
        /// penalised.
        /// </summary>
        const double _unallowedResiduePenalty = 0.01;

        /// <summary>
        /// Single-spectrum form. A modLocation below zero selects the N-terminal modification, one
        /// at or past the sequence length selects the C-terminal one, and any other value selects
        /// the residue modification with that index.
        /// </summary>
        public Results Score(
            MatcherTargetInfo target, 
            ITolerance fragmentTolerance,
            IHit originalHit, 
            int modLocation, 
            ICoreInformationProvider informationProvider)
        {
            ICandidateProteoform candidate = originalHit.Proteoform;
            IModificationIdentifier? modId;
            IList<IIndexedModificationIdentifier>? modifications;
            if (modLocation < 0)
            {
                modId = candidate.Proteoform.NTerminalModification;
                modifications = candidate.Proteoform.Modifications?.ToList();
            }
            else if (modLocation >= candidate.Proteoform.Sequence.Length)
            {
                modId = candidate.Proteoform.CTerminalModification;
                modifications = candidate.Proteoform.Modifications?.ToList();
            }
            else
            {
                // SingleOrDefault throws if more than one residue modification has this index.
                modId = candidate.Proteoform.Modifications?.SingleOrDefault(m => m.Index == modLocation);
                // The remaining residue modifications stay fixed in every variant. For a terminal
                // modLocation the whole list is kept, because the modification that moves is a
                // terminal one.
                modifications = candidate.Proteoform.Modifications?.Where(m => m.Index != modLocation).ToList();
            }
            // Nothing sits at modLocation, so no variant can be built. The caller gets an empty
            // residue list and zero for both termini.
            if (modId == null)
            {
                return new Results(new Quad[0], 0, 0);
            }
            string sequence = candidate.Proteoform.Sequence;
            // When the set is null, the penalty step below is skipped for every position.
            ICollection<char>? allowedResidues = informationProvider.GetModification(modId).AllowedResidueSymbols;
            // Base candidate without the modification being localised. Either its terminus is
            // cleared or its residue entry was dropped above, so placing the modification again at
            // each position never doubles it.
            ICandidateProteoform candidateWithoutMods = CandidateProteoform.CreateWithoutBiologicalInfo(new ChemicalProteoform(sequence)
            {
                NTerminalModification = modLocation < 0 ? null : candidate.Proteoform.NTerminalModification,
                CTerminalModification = modLocation >= sequence.Length ? null : candidate.Proteoform.CTerminalModification,
                Modifications = modifications
            }, informationProvider);
            // Fitted once, to the original hit's fragment mass errors, so every variant below is
            // judged with the same calibration.
            LambdaModel? model = GetModel(originalHit, target, fragmentTolerance);
            // The same posterior object is passed to every likelihood call in the loop, and its
            // MarginalLikelihood later divides all scores.
            IPosteriorProbabilityScore posteriorProbability = new PosteriorProbabilityScore();
            ProteoformMatcher matcher = new ProteoformMatcher(1.0, informationProvider);
            // One entry per residue. The two termini are held separately in nTermScore and
            // cTermScore.
            Quad[] scores = new Quad[sequence.Length];
            Quad nTermScore = 0;
            Quad cTermScore = 0;
            int[] theoreticalCounts = new int[sequence.Length];
            int[] nSpecificCounts = new int[sequence.Length];
            int[] cSpecificCounts = new int[sequence.Length];
            // index runs from -1 to sequence.Length inclusive: -1 is the N-terminus, Length is the
            // C-terminus, and the values between are residues. A 5-residue sequence gives 7
            // variants.
            for (int index = -1; index <= sequence.Length; index++)
            {
                ICandidateProteoform canWithMod = GetCandidateProteoformWithModAt(candidateWithoutMods, modId, index, informationProvider);
                IHit hit = matcher.Match(target, canWithMod, target.Precursors, false, false);
                // Every variant is rated over the same span, positions 0 through Length - 1, so
                // the placements are compared on equal terms.
                Quad likelihood = model.CalculateAndAggregateLikelihood(target, hit, canWithMod, 0, sequence.Length - 1, fragmentTolerance, posteriorProbability);
                if (index < 0) // n-term
                {
                    nTermScore = likelihood;
                    int num = hit.MatchedTheoreticalFragmentsCount;
                }
                else if (index >= sequence.Length)
                {
                    cTermScore = likelihood;
                    int num = hit.MatchedTheoreticalFragmentsCount;
                }
                else
                {
                    // The penalty comes after the model call, and the penalised value is never
                    // given to posteriorProbability, so only the stored score shrinks.
                    if (allowedResidues != null)
                    {
                        char residue = canWithMod.Proteoform.Sequence[index];
                        if (!allowedResidues.Contains(residue))
                        {
                            likelihood *= _unallowedResiduePenalty;
                        }
                    }
                    scores[index] = likelihood;
                    theoreticalCounts[index] = hit.MatchedTheoreticalFragmentsCount;
                    nSpecificCounts[index] = hit.NTerminalIonsCount;
                    cSpecificCounts[index] = hit.CTerminalIonsCount;
                }
            }
            // Dividing by the one shared marginal puts the residues and both termini on a common
            // scale.
            for (int i = 0; i < scores.Length; i++)
            {
                scores[i] /= posteriorProbability.MarginalLikelihood;
            }
            nTermScore /= posteriorProbability.MarginalLikelihood;
            cTermScore /= posteriorProbability.MarginalLikelihood;
            return new Results(scores, nTermScore, cTermScore);
        }

        /// <summary>
        /// Multi-spectrum form. originalHits[i] is paired with targets[i], so originalHits needs at
        /// least as many entries as targets. Only the first hit's proteoform defines the sequence
        /// and the modification, and First throws if the list is empty.
        /// </summary>
        public Results Score(
            IList<MatcherTargetInfo> targets, 
            ITolerance fragmentTolerance, 
            IList<IHit> originalHits,
            int modLocation,
            ICoreInformationProvider informationProvider)
        {
            ICandidateProteoform originalCandidate = originalHits.First().Proteoform;
            IModificationIdentifier? modId;
            IList<IIndexedModificationIdentifier>? modifications;
            if (modLocation < 0)
            {
                modId = originalCandidate.Proteoform.NTerminalModification;
                modifications = originalCandidate.Proteoform.Modifications?.ToList();
            }
            else if (modLocation >= originalCandidate.Proteoform.Sequence.Length)
            {
                modId = originalCandidate.Proteoform.CTerminalModification;
                modifications = originalCandidate.Proteoform.Modifications?.ToList();
            }
            else
            {
                modId = originalCandidate.Proteoform.Modifications?.SingleOrDefault(m => m.Index == modLocation);
                modifications = originalCandidate.Proteoform.Modifications?.Where(m => m.Index != modLocation).ToList();
            }
            if (modId == null)
            {
                return new Results(new Quad[0], 0, 0);
            }
            string sequence = originalCandidate.Proteoform.Sequence;
            ICollection<char>? allowedResidueSymbols = informationProvider.GetModification(modId).AllowedResidueSymbols;
            ICandidateProteoform candidateWithoutMods = CandidateProteoform.CreateWithoutBiologicalInfo(new ChemicalProteoform(sequence)
            {
                NTerminalModification = modLocation < 0 ? null : originalCandidate.Proteoform.NTerminalModification,
                CTerminalModification = modLocation >= sequence.Length ? null : originalCandidate.Proteoform.CTerminalModification,
                Modifications = modifications
            }, informationProvider);
            // One model per spectrum, each fitted to its own original hit, so differing mass
            // calibrations between spectra stay separate.
            ILambdaModel[] models = new ILambdaModel[targets.Count];
            for (int i = 0; i < targets.Count; i++)
            {
                LambdaModel model = GetModel(originalHits[i], targets[i], fragmentTolerance);
                models[i] = model;
            }
            IPosteriorProbabilityScore posteriorProbability = new PosteriorProbabilityScore();
            ProteoformMatcher matcher = new ProteoformMatcher(1.0, informationProvider);
            Quad[] scores = new Quad[sequence.Length];
            // Start at 1 because each target's likelihood is multiplied in, whereas the
            // single-spectrum form assigns the value directly.
            Quad nTermScore = 1;
            Quad cTermScore = 1;
            int[] theoreticalCounts = new int[sequence.Length];
            // Per-target tables with position columns shifted by one, so column 0 stands for the
            // N-terminus and column Length + 1 for the C-terminus. The loop writes only the
            // residue columns.
            Quad[,] aggregationAddence = new Quad[targets.Count, sequence.Length + 2];
            int[,] componentsCounts = new int[targets.Count, sequence.Length + 2];
            
            for (int index = -1; index <= sequence.Length; index++)
            {
                ICandidateProteoform canWithMod = GetCandidateProteoformWithModAt(candidateWithoutMods, modId, index, informationProvider);
                // Every spectrum is matched against the same variant and its likelihoods are
                // multiplied together, so a position scores well only if it fits all the spectra.
                for (int i = 0; i < targets.Count; i++)
                {
                    MatcherTargetInfo target = targets[i];
                    IHit hit = matcher.Match(target, canWithMod, target.Precursors, false, false);
                    Quad likelihood = models[i].CalculateAndAggregateLikelihood(
                        target, hit, canWithMod, 0, sequence.Length - 1, fragmentTolerance, new PosteriorProbabilityScore());
                    if (index < 0) // n-term
                    {                       
                        nTermScore *= likelihood;
                        int num = hit.MatchedTheoreticalFragmentsCount;
                    }
                    else if (index >= sequence.Length)
                    {                        
                        cTermScore *= likelihood;
                        int num = hit.MatchedTheoreticalFragmentsCount;
                    }
                    else
                    {
                        // The penalty is applied once per spectrum. With two spectra an unallowed
                        // residue is scaled by 0.01 twice, which is 1e-4 overall.
                        if (allowedResidueSymbols != null)
                        {
                            char residue = canWithMod.Proteoform.Sequence[index];
                            if (!allowedResidueSymbols.Contains(residue))
                            {
                                likelihood *= _unallowedResiduePenalty;
                            }
                        }
                        // The array starts at zero, so the first target's pass sets the entry to 1
                        // before multiplying. Likelihoods of 0.2 and 0.5 from two spectra give 1 ×
                        // 0.2 × 0.5 = 0.1.
                        if (scores[index] <= 0)
                        {
                            scores[index] = 1;
                        }
                        scores[index] *= likelihood;
                        theoreticalCounts[index] += hit.MatchedTheoreticalFragmentsCount;
                        aggregationAddence[i, index + 1] = likelihood;
                        componentsCounts[i, index + 1] = hit.MatchedTheoreticalFragmentsCount;
                    }
                }                
            }
            for (int i = 0; i < scores.Length; i++)
            {
                // Each target was scored with a throwaway posterior, so the marginal is rebuilt
                // here from the products across targets. The terminus scores are aggregated too,
                // so the residues and both termini are normalised together.
                posteriorProbability.AggregateMarginalLikelihoodAndPrior(scores[i], 1);
            }
            posteriorProbability.AggregateMarginalLikelihoodAndPrior(nTermScore, 1);
            posteriorProbability.AggregateMarginalLikelihoodAndPrior(cTermScore, 1);
            // Division happens only after the residues and both termini have been aggregated;
            // dividing earlier would use a marginal missing some positions.
            for (int i = 0; i < scores.Length; i++)
            {
                 scores[i] /= posteriorProbability.MarginalLikelihood;
            }
            nTermScore /= posteriorProbability.MarginalLikelihood;
            cTermScore /= posteriorProbability.MarginalLikelihood;
            
            return new Results(scores, nTermScore, cTermScore);
        }

        /// <summary>
        /// Builds the variant with modificationId at index, using the same -1 / Length convention
        /// as the Score loops. The other terminus and the fixed modifications come from
        /// candidateWithoutMod.
        /// </summary>
        private ICandidateProteoform GetCandidateProteoformWithModAt(
            ICandidateProteoform candidateWithoutMod,
            IModificationIdentifier modificationId,
            int index,
            ICoreInformationProvider coreInformationProvider)
        {
            ChemicalProteoform result = new ChemicalProteoform(candidateWithoutMod.Proteoform.Sequence)
            {
                NTerminalModification = index < 0 ?
                    modificationId :
                    candidateWithoutMod.Proteoform.NTerminalModification,
                CTerminalModification = index >= candidateWithoutMod.Proteoform.Sequence.Length ?
                    modificationId :
                    candidateWithoutMod.Proteoform.CTerminalModification,
                Modifications = candidateWithoutMod.Proteoform.Modifications?.ToList()
            };
            // Only residue positions go through AddModification; terminal placements were already
            // set in the initializer. Modifications is a new list from ToList, so the base
            // candidate's own list is not the one handed over.
            if (index >= 0 && index < candidateWithoutMod.Proteoform.Sequence.Length)
            {
                result.AddModification(index, modificationId);
            }
            return CandidateProteoform.CreateWithoutBiologicalInfo(result, coreInformationProvider);
        }

        /// <summary>
        /// Assembles one spectrum's lambda model from fixed settings plus a fragment model fitted
        /// to the hit's matches. The explicit cast throws if CreateCustom returns any other
        /// ILambdaModel implementation.
        /// </summary>
        private LambdaModel GetModel(IHit hit, IMatcherTargetInfo targetInfo, ITolerance tolerance)
        {
            // The same floor is given to the Gaussian precursor model and to the identity
            // transformation.
            Quad worstLikelihood = 1e-300;
            GaussianPrecursorModel gaussianModel = new GaussianPrecursorModel(
                30,
                worstLikelihood);
            ISingleFragmentModel fragmentModel = GetFragmentModel(hit, tolerance);
            // Fixed to the original hit's proteoform mass, computed with the target's fragment
            // mass type, so all positional variants share it.
            IOmegaNoiseCalculator noiseMass = new ConstantCalculateOmegaNoiseMass(hit.Proteoform.Proteoform.GetMass(targetInfo.FragmentMassType));
            ILambdaWeight weightTheoreticalCount = new FragmentClosenessWeight(0.05);
            double falseDiscoveryRate = 1.0;
            ILikelihoodTransformation identity = new IdentityTransformation(worstLikelihood);
            // Bounded by the precursor model's own worst and best likelihoods, so it has to be
            // built after gaussianModel.
            ILikelihoodTransformation linear = new LinearLogSpaceTransformation(
                gaussianModel.WorstPrecursorLikelihood,                                           
                gaussianModel.BestPrecursorLikelihood);

            LambdaModel lambdaModel = (LambdaModel)LambdaModel.CreateCustom(
                gaussianModel,
                fragmentModel,
                noiseMass,
                new ILambdaWeight[]{ weightTheoreticalCount },
                identity,
                linear,
                1,
                falseDiscoveryRate
                );
            
            return lambdaModel;
        }

        /// <summary>
        /// The median of the signed errors gives the systematic offset, and the mean absolute
        /// deviation from that median sets the Gaussian width.
        /// </summary>
        private ISingleFragmentModel GetFragmentModel(IHit hit, ITolerance tolerance)
        {
            // Each match of each matched fragment adds one signed ppm error. With no matches the
            // list is empty, and Enumerable.Average on an empty sequence throws
            // InvalidOperationException.
            IList<double> signedPpms = hit.MatchedTheoreticalFragments == null ?
                new double[0] :
                hit.MatchedTheoreticalFragments.SelectMany(f => f.Matches).Select(m => m.MassDifferencePpm).OrderBy(d => d).ToList();
            double median = MathNet.Numerics.Statistics.Statistics.Median(signedPpms);
            // Averaging instead of stdev to make the distribution more stringent.
            double average = signedPpms.Average(p => Math.Abs(p - median));

            IFragmentModel fragmentModel = new FragmentModel(CleavageLikelihoods.CreateOriginal());
            // sdAtEdge is the tolerance measured in mean deviations. A tolerance.Value of 10 with
            // a mean deviation of 2.5 gives 4, so an error at the tolerance edge lies four
            // standard deviations out.
            fragmentModel = new GaussianCurveFragmentModel(fragmentModel, tolerance.Value / average);
            
            // Wrapped last, so the shift acts first: observed masses are recentred on the median
            // error before the Gaussian weighting sees them.
            fragmentModel = new ShiftedFragmentModel(fragmentModel, median);
            return new SingleFragmentModel(
                0.0006,
                fragmentModel);
        }

        /// <summary>
        /// Relative scores for each placement. Position -1 and position IndexScores.Count stand for
        /// the N- and C-terminus throughout.
        /// </summary>
        public class Results
        {
            public Results(IList<Quad> indexScores, Quad nTermScore, Quad cTermScore)
            {
                IndexScores = indexScores;
                NTermScore = nTermScore;
                CTermScore = cTermScore;
            }

            public IList<Quad> IndexScores { get; private set; }
            public Quad NTermScore { get; private set; }
            public Quad CTermScore { get; private set; }

            /// <summary>
            /// Finds the shortest run of positions, termini included, whose scores sum to at least
            /// minTotalProbability. It moves the start left while the preceding score exceeds
            /// peakRelativeTolerance × peak, then moves the end right likewise, and returns
            /// inclusive positions. With residues 0.1, 0.6, 0.2, termini 0.05, threshold 0.75 and
            /// tolerance 0.1, the run is residues 1–2; the start moves to 0 (0.1 &gt; 0.06), and
            /// the end is rebuilt at 1 and then moves to 2, giving (0, 2).
            /// </summary>
            public Tuple<int, int> FindRangeAboveProbability(double minTotalProbability, double peakRelativeTolerance)
            {
                int bestStart = -1;
                // Longer than any real window of Count + 2 positions, so the first window that
                // reaches the threshold is always recorded.
                int bestLength = IndexScores.Count + 3;
                Quad bestProbability = 0;
                int start = -1;
                int end = 0;
                Quad startValue = NTermScore;
                Quad endValue = NTermScore;
                // The window holds positions start to end - 1, and endValue is their sum. It grows
                // on the right while the sum is below the threshold and shrinks from the left once
                // the threshold is reached.
                while (end <= IndexScores.Count + 1)
                {
                    Quad newEndValue = GetScoreAtIndex(end);
                    if (endValue < minTotalProbability)
                    {
                        endValue += newEndValue;
                        end++;
                        continue;
                    }
                    // A strictly shorter window always replaces the best; a window of equal length
                    // replaces it only with a larger sum.
                    if (end - start < bestLength)
                    {
                        bestLength = end - start;
                        bestStart = start;
                        bestProbability = endValue;
                    }
                    else if (end - start == bestLength && endValue > bestProbability)
                    {
                        bestLength = end - start;
                        bestStart = start;
                        bestProbability = endValue;
                    }
                    endValue -= startValue;
                    start++;
                    startValue = GetScoreAtIndex(start);
                }

                // If no window reached the threshold, bestStart stays -1 and the whole span from
                // the N-terminus to the C-terminus is used.
                if (bestLength > IndexScores.Count + 2)
                {
                    bestLength = IndexScores.Count + 2;
                }
                Quad peakProb = 0.0;
                for (int i = bestStart; i < bestStart + bestLength; i++)
                {
                    Quad prob = GetScoreAtIndex(i);
                    if (prob > peakProb)
                    {
                        peakProb = prob;
                    }
                }
                // Stops at -1, so widening to the left can reach the N-terminus position.
                while (bestStart > -1)
                {
                    if (GetScoreAtIndex(bestStart - 1) <= peakRelativeTolerance * peakProb)
                    {
                        break;
                    }
                    bestStart--;
                }
                // The end is set bestLength - 1 positions after the start as moved by the loop
                // above, and the right-hand scan begins from there.
                int bestEnd = bestStart + bestLength - 1;
                while (bestEnd < IndexScores.Count)
                {
                    if (GetScoreAtIndex(bestEnd + 1) <= peakRelativeTolerance * peakProb)
                    {
                        break;
                    }
                    bestEnd++;
                }
                return Tuple.Create<int, int>(bestStart, bestEnd);
            }

            /// <summary>
            /// Maps any index below zero to the N-terminus and any index at or past Count to the
            /// C-terminus, so callers can step past either end without a range check.
            /// </summary>
            private Quad GetScoreAtIndex(int index)
            {
                if (index < 0)
                {
                    return NTermScore;
                }
                if (index >= IndexScores.Count)
                {
                    return CTermScore;
                }
                return IndexScores[index];
            }

        }

        /// <summary>
        /// Corrects observed fragment masses for a systematic ppm offset. Only GetFragmentScore
        /// changes; areas, permissible regions and the best score pass through unchanged.
        /// </summary>
        private class ShiftedFragmentModel : IFragmentModel
        {
            IFragmentModel _original;
            double _ppmShift;
            double _adjustment;

            public ShiftedFragmentModel(IFragmentModel original, double ppmShift)
            {
                _original = original;
                _ppmShift = ppmShift;
                // With a median of +5 ppm, an observed 10000.05 becomes 10000.05 × 0.999995 ≈
                // 10000.0.
                _adjustment = 1 - ppmShift / 1000000.0;
            }

            public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType[] ionTypes, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
                return _original.GetArea(nAminoAcid, cAminoAcid, ionTypes, theoreticalMass, tolerance, fragmentationMethod);
            }

            public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
                return _original.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
            }

            public Quad GetBestPossibleFragmentScore()
            {
                return _original.GetBestPossibleFragmentScore();
            }

            public IFragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
                return _original.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
            }

            public Quad GetFragmentScore(
                IResidue nAminoAcid,
                IResidue cAminoAcid,
                IIonType ionType,
                double theoreticalMass,
                double observedMass,
                ITolerance tolerance,
                string fragmentationMethod)
            {
                return _original.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass * _adjustment, tolerance, fragmentationMethod);
            }
        }
        /// <summary>
        /// Multiplies fragment scores by a Gaussian in the mass error, with sdAtEdge standard
        /// deviations at the tolerance edge. It scales areas by the share of a normal distribution
        /// that lies inside that range.
        /// </summary>
        private class GaussianCurveFragmentModel : IFragmentModel
        {
            private IFragmentModel _original;
            private double _sdAtEdge;
            private MathNet.Numerics.Distributions.Normal _normal;
            /// <summary>
            /// Multiplying the standard normal density by sqrt(2π) makes the curve equal 1 at zero
            /// error, so a perfect match keeps the wrapped score.
            /// </summary>
            private double _heightAdjust = Math.Sqrt(2.0 * Math.PI);
            private double _areaRatio;            

            public GaussianCurveFragmentModel(IFragmentModel original, double sdAtEdge)
            {
                _original = original;
                _sdAtEdge = sdAtEdge;
                _normal = new MathNet.Numerics.Distributions.Normal();
                // Share of a standard normal within ±sdAtEdge. For sdAtEdge 2 this is 1 - 2 ×
                // 0.0228 ≈ 0.954.
                _areaRatio = 1.0 - 2.0 * _normal.CumulativeDistribution(-_sdAtEdge);
            }

            public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType[] ionTypes, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
                return _areaRatio * _original.GetArea(nAminoAcid, cAminoAcid, ionTypes, theoreticalMass, tolerance, fragmentationMethod);
            }

            public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
                return _areaRatio * _original.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
            }

            public Quad GetBestPossibleFragmentScore()
            {
                return _original.GetBestPossibleFragmentScore();
            }

            public IFragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
                return _original.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
            }

            public Quad GetFragmentScore(
                IResidue nAminoAcid, 
                IResidue cAminoAcid, 
                IIonType ionType, 
                double theoreticalMass, 
                double observedMass, 
                ITolerance tolerance, 
                string fragmentationMethod)
            {
                double tol = tolerance.GetTolerance(theoreticalMass);
                // value is the error in tolerance widths, ±1 at the edge. With sdAtEdge 2, an
                // error at the edge keeps exp(-2) ≈ 0.135 of the wrapped score, and half that
                // error keeps exp(-0.5) ≈ 0.61.
                double value = (theoreticalMass - observedMass) / tol;
                double ratio = _normal.Density(value * _sdAtEdge) * _heightAdjust;
                return ratio * _original.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass, tolerance, fragmentationMethod);
            }            
        }
        /// <summary>
        /// Scales scores, areas and permissible regions by a fixed multiplier for fragments whose
        /// theoretical mass is within tolerance of a listed mass. All other fragments are left
        /// unchanged.
        /// </summary>
        private class SpecificFragmentMultiplierFragmentModel : IFragmentModel
        {
            private IFragmentModel _original;
            /// <summary>
            /// Needs ascending order for the binary search in FindMultiplier.
            /// </summary>
            private double[] _sortedTheoMasses;
            private double _multiplier;

            public SpecificFragmentMultiplierFragmentModel(IFragmentModel original, double[] sortedTheoMasses, double multiplier)
            {
                _original = original;
                _sortedTheoMasses = sortedTheoMasses;  
                _multiplier = multiplier;
            }

            public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType[] ionTypes, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
                return FindMultiplier(theoreticalMass, tolerance) * _original.GetArea(nAminoAcid, cAminoAcid, ionTypes, theoreticalMass, tolerance, fragmentationMethod);                
            }

            public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
                return FindMultiplier(theoreticalMass, tolerance) * _original.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
            }

            public Quad GetBestPossibleFragmentScore()
            {
                // Only some fragments are scaled, so the best attainable score is the wrapped best
                // times the multiplier when that multiplier exceeds 1, and the wrapped best
                // otherwise.
                return Math.Max(1.0, _multiplier) * _original.GetBestPossibleFragmentScore();                
            }

            public IFragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
                IFragmentPermissibleRegion original = _original.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
                double multiplier = FindMultiplier(theoreticalMass, tolerance);
                // An unscaled region is returned as the wrapped object itself. A scaled one gets a
                // new region with area and height multiplied and the width kept.
                if (multiplier != 1.0)
                {
                    original = new FragmentPermissibleRegion(
                        multiplier * original.Area,
                        multiplier * original.Height,
                        original.Width);
                }
                return original;
            }

            public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, double observedMass, ITolerance tolerance, string fragmentationMethod)
            {
                return FindMultiplier(theoreticalMass, tolerance) * _original.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass, tolerance, fragmentationMethod);
            }

            /// <summary>
            /// Finds the closest listed mass and applies the multiplier only when IsWithinTolerance
            /// returns 0 for that pair.
            /// </summary>
            private double FindMultiplier(double theoreticalMass, ITolerance tolerance)
            {
                int foundIndex = _sortedTheoMasses.BinarySearchClosestOrEqualValue(theoreticalMass);
                if (tolerance.IsWithinTolerance(theoreticalMass, _sortedTheoMasses[foundIndex]) == 0)
                {
                    return _multiplier;
                }
                return 1.0;
            }
        }

        /// <summary>
        /// Weights a hit by how contiguous its matched cleavage sites are, from 1 for a single
        /// unbroken run down toward WorstWeight.
        /// </summary>
        private class FragmentClosenessWeight : ILambdaWeight
        {
            public FragmentClosenessWeight(Quad worstWeight)
            {
                WorstWeight = worstWeight;
            }

            public Quad WorstWeight { get; private set; }

            public Quad CalculateWeight(ILambdaModelTarget targetInfo, IHit hit)
            {
                int[] indices = hit.MatchedTheoreticalFragments?.Select(t => t.CleavageSiteIndex).OrderBy(c => c).ToArray() ?? new int[0];
                // With fewer than two matched fragments, none included, there is nothing to
                // compare, so the weight is 1.
                if (indices.Length < 2)
                {
                    return 1;
                }
                // Counts runs: it starts at 1 and adds one at each jump of more than one position.
                // Repeated indices do not break a run.
                double gaps = 1;
                for (int i = 1; i < indices.Length; i++)
                {
                    if (indices[i] > indices[i - 1] + 1)
                    {
                        gaps++;
                    }
                }
                // One run gives 1, and a separate run for every site gives WorstWeight. Sites 3,
                // 4, 5, 9 form 2 runs over 4 sites, so 0.05 + (1 - 1/3) × 0.95 ≈ 0.683.
                return WorstWeight + (1 - (gaps - 1.0) / (indices.Length - 1)) * (1 - WorstWeight);
            }
        }
    }
}
