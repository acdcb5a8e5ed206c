/*
 * Computes how likely it is that a candidate proteoform explains an observed spectrum. It combines
 * a precursor (MS1) term, a fragment (MS2) term and a product of weights, each built from
 * pluggable components. CalculateAndAggregateLikelihood drives the work: it picks the residues for
 * the requested index range and scores the precursor mass. It then sums the fragment areas for the
 * range into a total area, scores each matched fragment against that area and multiplies the
 * weights. Finally it passes the MS1 and MS2 values through their transformations and multiplies
 * the three. Per-cleavage-site areas for the whole proteoform are computed at 1 ppm and 1 Da, can
 * be reused through a cache attached to the proteoform, and are cut down to partial ranges with
 * prefix and suffix sums. Instances come only from the static factories, which choose a set of
 * components by version string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using Quadruple;
using TopDown.Search;
using TopDown.Mocks;
using TopDown.Results;
using TopDown.Tools;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// Keeps little logic of its own beyond combining results: each likelihood piece is delegated
    /// to one of the component fields, and the class multiplies, divides and slices their outputs.
    /// </summary>
    public class LambdaModel : ILambdaModel
    {
        /// <summary>
        /// Multiplied together by WorstWeight and CalculateWeight; an empty array yields a weight
        /// of exactly one.
        /// </summary>
        private ILambdaWeight[] _lambdaWeights;
        /// <summary>
        /// Applied to the raw precursor likelihood in CalculateLikelihood, bounded by the precursor
        /// model's worst and best likelihoods; its WorstLikelihood also feeds GetWorstLikelihood.
        /// </summary>
        private ILikelihoodTransformation _ms1LikelihoodTransformation;
        /// <summary>
        /// Applied in CalculateLikelihood to the per-fragment MS2 value (the N-th root of the MS2
        /// product), bounded by GetWorstPossibleMs2Likelihood and GetBestPossibleMs2LIkelihood for
        /// the same area.
        /// </summary>
        private ILikelihoodTransformation _ms2LikelihoodTransformation;
        /// <summary>
        /// Maps a theoretical mass and an optional observed mass to the mass at which the noise
        /// area is taken; used by the two-argument GetOmegaNoiseArea and so by GetTotalArea.
        /// </summary>
        private IOmegaNoiseCalculator _omegaNoiseCalculator;
        private IPrecursorModel _precursorModel;
        private ISingleFragmentModel _singleFragmentModel;
        /// <summary>
        /// Set by each versioned factory; CreateCustom leaves it unset, so Version is null for
        /// custom models.
        /// </summary>
        private Version _version;
        /// <summary>
        /// Private so that instances come only from the static factories below, which fill the
        /// private fields through object initializers.
        /// </summary>
        private LambdaModel() { }


        /// <summary>
        /// Used by CreateFromCurrentVersion; its string form "0.9" selects Create0_9_0_0 in
        /// CreateFromVersion.
        /// </summary>
        private static readonly Version _currentVersion = new Version(0, 9);
        public static Version CurrentVersion { get { return _currentVersion; } }

        #region IScoringModel Members

        public Version Version { get { return _version; } }
        public IPrecursorModel PrecursorModel { get { return _precursorModel; } }
        public ISingleFragmentModel SingleFragmentModel { get { return _singleFragmentModel; } }
        public IOmegaNoiseCalculator OmegaNoiseCalculator { get { return _omegaNoiseCalculator; } }

        public IEnumerable<ILambdaWeight> LambdaWeights { get { return _lambdaWeights; } }

        /// <summary>
        /// The worst possible likelihood of any precursor.
        /// </summary>
        public Quad WorstPrecursorLikelihood { get { return _precursorModel.WorstPrecursorLikelihood; } }

        /// <summary>
        /// The best possible likelihood of any precursor.
        /// </summary>
        public Quad BestPrecursorLikelihood { get { return _precursorModel.BestPrecursorLikelihood; } }

        /// <summary>
        /// observedMass is null when the hit has no matching precursor; the precursor model decides
        /// what likelihood that case gets.
        /// </summary>
        public Quad GetPrecursorLikelihoodAtMass(double theoreticalMass, double? observedMass)
        {
            return _precursorModel.GetPrecursorLikelihoodAtMass(theoreticalMass, observedMass);
        }


        /// <summary>
        /// The fragment model's noise score; it is the numerator of the worst per-fragment MS2
        /// likelihood and is raised to FragmentCount minus TotalTheoreticalIons in
        /// CalculateMs2Likelihood.
        /// </summary>
        public Quad OmegaNoise { get { return _singleFragmentModel.OmegaNoise; } }
        /// <summary>
        /// Score for one observed peak matched to a theoretical fragment at the cleavage between
        /// nAminoAcid and cAminoAcid; CalculateMs2Likelihood calls it once per observed match.
        /// </summary>
        public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass,
                                                    double observedMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            return _singleFragmentModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass, tolerance, fragmentationMethod);
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            return _singleFragmentModel.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
        }

        /// <summary>
        /// Array form hands several ion types to the fragment model in a single call.
        /// </summary>
        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType[] ionTypes, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            return _singleFragmentModel.GetArea(nAminoAcid, cAminoAcid, ionTypes, theoreticalMass, tolerance, fragmentationMethod);
        }

        /// <summary>
        /// Takes the noise area directly at theoreticalMass, without going through the omega noise
        /// calculator.
        /// </summary>
        public Quad GetOmegaNoiseArea(double theoreticalMass)
        {
            return _singleFragmentModel.GetOmegaNoiseArea(theoreticalMass);
        }


        /// <summary>
        /// Unlike the one-argument overload, first maps the masses through the omega noise
        /// calculator; GetTotalArea uses this form.
        /// </summary>
        public Quad GetOmegaNoiseArea(double theoreticalMass, double? observedMass)
        {
            double omegaNoiseMass = CalculateOmegaNoiseMass(theoreticalMass, observedMass);
            return _singleFragmentModel.GetOmegaNoiseArea(omegaNoiseMass);
        }


        /// <summary>
        /// Per-fragment floor for the MS2 transformation. Example: with no matching fragments and
        /// TotalTheoreticalIons zero, CalculateMs2Likelihood gives OmegaNoise^N / area^N, and the
        /// N-th root taken in CalculateLikelihood is exactly OmegaNoise / area.
        /// </summary>
        public Quad GetWorstPossibleMs2Likelihood(Quad area)
        {
            return OmegaNoise / area;
        }

        public Quad GetBestPossibleFragmentScore()
        {
            return _singleFragmentModel.GetBestPossibleFragmentScore();
        }

        /// <summary>
        /// Per-fragment ceiling for the MS2 transformation: the best single fragment score over the
        /// same area. It equals the N-th root when all N fragments score the best possible and
        /// FragmentCount equals TotalTheoreticalIons.
        /// </summary>
        public Quad GetBestPossibleMs2LIkelihood(Quad area)
        {
            return GetBestPossibleFragmentScore() / area;
        }

        /// <summary>
        /// Product of each weight's WorstWeight, starting from one; with no weights the result is
        /// one. GetWorstLikelihood uses it as the weight factor.
        /// </summary>
        public Quad WorstWeight
        {
            get
            {
                Quad result = (Quad)1;
                foreach (ILambdaWeight lambdaWeight in _lambdaWeights)
                {
                    result.Multiply(lambdaWeight.WorstWeight);
                }
                return result;
            }
        }

        /// <summary>
        /// Starts from Quad.One and multiplies each weight's value for this target and coverage, so
        /// a model with no weights returns one.
        /// </summary>
        public Quad CalculateWeight(MatcherTargetInfo targetInfo, FragmentCoverage hit)
        {
            Quad result = Quad.One;
            for (int i = 0; i < _lambdaWeights.Length; i++ )
            {
                result.Multiply(_lambdaWeights[i].CalculateWeight(targetInfo, hit));
            }
            return result;
        }

        public double CalculateOmegaNoiseMass(double theoreticalMass, double? observedMass)
        {
            return _omegaNoiseCalculator.CalculateOmegaNoiseMass(theoreticalMass, observedMass);
        }

        /// <summary>
        /// Builds per-cleavage-site fragment areas for the whole residue list at one tolerance. A
        /// list of n residues has n - 1 sites, and site k lies between residues k and k + 1.
        /// nCumulative[k] sums the N-terminal areas of sites 0..k, and cCumulative[k] sums the
        /// C-terminal areas of sites k..n-2; heights accumulate the same way. Example with four
        /// residues: nCumulative = [s0, s0+s1, s0+s1+s2] and cCumulative = [c0+c1+c2, c1+c2, c2].
        /// The total adds every site of both termini.
        /// </summary>
        private FragmentArea GetFragmentAreas(ICandidateProteoform candidateProteoform, IonType[] nIonTypes, IonType[] cIonTypes, Tolerance tolerance, MassType fragmentMassType, FragmentationMethod fragmentationMethod)
        {
            Quad totalFragmentArea = Quad.Zero;

            IList<IResidue> aminoAcids = candidateProteoform.NonNullAminoAcids;
            // One slot per cleavage site. A single residue gives empty arrays and a total of zero;
            // an empty residue list fails because the array length would be negative.
            IList<Quad> nCumulativeFragmentAreas = new Quad[aminoAcids.Count - 1];
            IList<Quad> cCumulativeFragmentAreas = new Quad[aminoAcids.Count - 1];
            IList<Quad> nCumulativeFragmentHeights = new Quad[aminoAcids.Count - 1];
            IList<Quad> cCumulativeFragmentHeights = new Quad[aminoAcids.Count - 1];

            // N-Term
            double cumulativeMass = default(double);
            // After the addition, cumulativeMass is the summed mass of residues 0..i, the
            // N-terminal fragment ending at site i.
            for (int i = 0; i < aminoAcids.Count - 1; i++)
            {
                cumulativeMass += aminoAcids[i].GetMass(fragmentMassType);
                Quad currCumlFragArea;
                Quad currCumlFragHeight;
                // The first site starts from zero; each later site extends the running sum stored
                // for the previous site.
                if (i == 0)
                {
                    currCumlFragArea = Quad.Zero;
                    currCumlFragHeight = Quad.Zero;
                }
                else
                {
                    currCumlFragArea = nCumulativeFragmentAreas[i-1];
                    currCumlFragHeight = nCumulativeFragmentHeights[i-1];
                }
                foreach (IonType ionType in nIonTypes)
                {
                    // Each N-terminal ion type adds its own mass offset to the residue prefix
                    // mass; residues i and i + 1 flank the site.
                    FragmentPermissibleRegion fragmentPermissibleRegion = GetFragmentPermissibleRegion(aminoAcids[i], aminoAcids[i + 1],ionType, cumulativeMass + ionType.GetMass(fragmentMassType), tolerance, fragmentationMethod);
                    totalFragmentArea.Add(fragmentPermissibleRegion.Area);
                    currCumlFragArea.Add(fragmentPermissibleRegion.Area);
                    currCumlFragHeight.Add(fragmentPermissibleRegion.Height);
                }
                nCumulativeFragmentAreas[i] = currCumlFragArea;
                nCumulativeFragmentHeights[i] = currCumlFragHeight;
            }

            // C-Term
            cumulativeMass = default(double);
            // Walks from the C-terminus. At residue i the summed mass of residues i..n-1 is the
            // C-terminal fragment for the site between i - 1 and i, and its running sum is stored
            // at index i - 1.
            for (int i = aminoAcids.Count - 1; i > 0; i--)
            {
                cumulativeMass += aminoAcids[i].GetMass(fragmentMassType);
                Quad currCumlFragArea;
                Quad currCumlFragHeight;
                if (i == aminoAcids.Count - 1)
                {
                    currCumlFragArea = Quad.Zero;
                    currCumlFragHeight = Quad.Zero;
                }
                else
                {
                    // Reads the slot written in the previous iteration (site i), so the suffix sum
                    // grows toward the N-terminus.
                    currCumlFragArea = cCumulativeFragmentAreas[i];
                    currCumlFragHeight = cCumulativeFragmentHeights[i];
                }


                foreach (IonType ionType in cIonTypes)
                {
                    FragmentPermissibleRegion fragmentPermissibleRegion = GetFragmentPermissibleRegion(aminoAcids[i - 1], aminoAcids[i], ionType, cumulativeMass + ionType.GetMass(fragmentMassType), tolerance, fragmentationMethod);
                    totalFragmentArea.Add(fragmentPermissibleRegion.Area);
                    currCumlFragArea.Add(fragmentPermissibleRegion.Area);
                    currCumlFragHeight.Add(fragmentPermissibleRegion.Height);
                }
                cCumulativeFragmentAreas[i-1] = currCumlFragArea;
                cCumulativeFragmentHeights[i-1] = currCumlFragHeight;
            }
            return new FragmentArea(
                totalFragmentArea,
                nCumulativeFragmentAreas,
                cCumulativeFragmentAreas,
                nCumulativeFragmentHeights,
                cCumulativeFragmentHeights);
        }


        public FragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            return _singleFragmentModel.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType, theoreticalMass,
                                                      tolerance, fragmentationMethod);
        }


        /// <summary>
        /// Same value as GetWorstPossibleMs2Likelihood: the score given to a fragment explained
        /// only by noise.
        /// </summary>
        public Quad CalculateUnmatchedFragmentScore(Quad area)
        {
            return OmegaNoise / area;
        }

        /// <summary>
        /// Raises the MS2 product to 1 / numObservedFragments (its geometric mean over fragments)
        /// so that it sits on the same scale as the per-fragment worst and best bounds given to the
        /// transformation. Example: an MS2 product of 1e-20 over 10 fragments becomes 1e-2. The MS1
        /// value is transformed between the precursor model's worst and best likelihoods. Both
        /// transformations also receive this model and the hit details.
        /// </summary>
        public Quad CalculateLikelihood(Quad ms1Likelihood, Quad ms2Likelihood, Quad weight, int numObservedFragments,
                                        Quad area, MatcherTargetInfo targetInfo, Hit hit, ICandidateProteoform candidateProteoform, Tolerance fragmentTolerance)
        {

            Quad ms1LikelihoodPostTransform = _ms1LikelihoodTransformation.Transform(ms1Likelihood,
                                                                        WorstPrecursorLikelihood, BestPrecursorLikelihood, this, targetInfo, hit, candidateProteoform, fragmentTolerance);
            Quad ms2LikelihoodPostTransform = _ms2LikelihoodTransformation.Transform(
                Quad.Pow(ms2Likelihood, 1.0 / numObservedFragments),
                GetWorstPossibleMs2Likelihood(area), GetBestPossibleMs2LIkelihood(area), this, targetInfo, hit, candidateProteoform, fragmentTolerance);

            return CalculateLikelihoodPostTransform(ms1LikelihoodPostTransform, ms2LikelihoodPostTransform, weight);
        }

        private Quad CalculateLikelihoodPostTransform(Quad ms1Likelihood, Quad ms2Likelihood, Quad weight)
        {
            return ms1Likelihood*ms2Likelihood*weight;
        }

        /// <summary>
        /// Main scoring entry for one hit over residues startIndex..endIndex. The total area is
        /// computed before the MS2 likelihood because every fragment score is divided by it. The
        /// proteoform mass and the matching precursor mass feed both the MS1 score and the noise
        /// area. targetInfo.FragmentCount is the N used for the area power and for the N-th root.
        /// </summary>
        public Quad CalculateAndAggregateLikelihood(MatcherTargetInfo targetInfo, Hit hit, ICandidateProteoform candidateProteoform,
                                                    int startIndex, int endIndex, Tolerance fragmentTolerance)
        {
            IResidue[] aminoAcids = GetAminoAcids(candidateProteoform, startIndex, endIndex);
            Quad ms1Likelihood = CalculateMs1Likelihood(targetInfo, hit);
            double precursorMass = hit.Proteoform.GetMass(targetInfo.PrecursorMassType);
            // A hit without a matching precursor passes null as the observed mass to the
            // noise-area calculation.
            double? matchingPrecursorMz = hit.FragmentCoverage.MatchingPrecursor == null
                                              ? (double?) null
                                              : hit.FragmentCoverage.MatchingPrecursor.Mass;
            Quad totalArea = GetTotalArea(targetInfo, precursorMass, matchingPrecursorMz, candidateProteoform, startIndex,
                                          endIndex, fragmentTolerance);
            Quad ms2Likelihood = CalculateMs2Likelihood(aminoAcids, targetInfo, hit, fragmentTolerance, totalArea);

            Quad weight = CalculateWeight(targetInfo, hit.FragmentCoverage);

            Quad likelihood = CalculateLikelihood(ms1Likelihood, ms2Likelihood, weight,
                                                             targetInfo.FragmentCount, totalArea, targetInfo, hit, candidateProteoform, fragmentTolerance);

            // The likelihood is written to the hit; when the target carries a posterior score, the
            // likelihood is also aggregated there with the proteoform's prior weight.
            hit.LikelihoodQuad = likelihood;
            if (targetInfo.PosteriorProbabilityScore != null)
            {
                targetInfo.PosteriorProbabilityScore.AggregateMarginalLikelihoodAndPrior(likelihood, (Quad)hit.Proteoform.PriorWeight);
            }
            return likelihood;
        }

        /// <summary>
        /// Returns the residues for the range in NonNullAminoAcids coordinates. The full-range test
        /// compares the unshifted indices against Length; any other range is copied out after
        /// shifting past removed positions.
        /// </summary>
        private IResidue[] GetAminoAcids(ICandidateProteoform candidateProteoform, int startIndex, int endIndex)
        {
            if (startIndex == 0 && endIndex == candidateProteoform.Length - 1)
            {
                return candidateProteoform.NonNullAminoAcids;
            }
            Tuple<int, int> indices = GetShiftedIndices(candidateProteoform, startIndex, endIndex);
            int shiftedStartIndex = indices.Item1;
            int shiftedEndIndex = indices.Item2;
            // The range is inclusive, so its length is end - start + 1; shifted indices (2, 4)
            // copy three residues.
            var result = new IResidue[shiftedEndIndex - shiftedStartIndex + 1];
            for (int i = shiftedStartIndex; i <= shiftedEndIndex; i++)
            {
                result[i - shiftedStartIndex] = candidateProteoform.NonNullAminoAcids[i];
            }
            return result;
        }

        /// <summary>
        /// Looks up the precursor likelihood for the proteoform's mass in the target's precursor
        /// mass type, against the matched precursor mass or null, as
        /// CalculateAndAggregateLikelihood also does.
        /// </summary>
        private Quad CalculateMs1Likelihood(MatcherTargetInfo targetInfo, Hit hit)
        {
            double? matchingPrecursorMz = hit.FragmentCoverage.MatchingPrecursor == null
                                              ? (double?)null
                                              : hit.FragmentCoverage.MatchingPrecursor.Mass;
            return GetPrecursorLikelihoodAtMass(hit.Proteoform.GetMass(targetInfo.PrecursorMassType), matchingPrecursorMz);
        }

        /// <summary>
        /// For each matching theoretical fragment, multiplies in the score held in maxScore after
        /// visiting its observed matches. A fragment whose Matches is empty leaves maxScore at
        /// zero, which makes the whole product zero. Example: FragmentCount 10 and
        /// TotalTheoreticalIons 6 add a factor OmegaNoise^4 and a divisor totalArea^10.
        /// </summary>
        private Quad CalculateMs2Likelihood(IResidue[] aminoAcids, MatcherTargetInfo targetInfo, Hit hit, Tolerance fragmentTolerance, Quad totalArea)
        {
            Quad ms2Likelihood = (Quad)1;
            foreach (MatchingTheoreticalFragment matchingTheoreticalFragment in hit.FragmentCoverage.MatchingFragments)
            {
                IIonType ionType = matchingTheoreticalFragment.IonType;
                // CleavageSiteIndex indexes the sliced aminoAcids array and must lie in
                // 1..length-1 so that both neighbours exist.
                Tuple<IResidue, IResidue> votes = GetAminoAcidsAtCleavage(aminoAcids, matchingTheoreticalFragment.CleavageSiteIndex);
                IResidue leftAmino = votes.Item1;
                IResidue rightAmino = votes.Item2;
                Quad maxScore = (Quad)0;
                foreach (var observedIonMatch in matchingTheoreticalFragment.Matches)
                {
                    Quad size = GetFragmentScore(leftAmino, rightAmino, ionType,
                                                 matchingTheoreticalFragment.TheoreticalMass,
                                                 observedIonMatch.MatchingFragment.Mass, fragmentTolerance, targetInfo.FragmentationMethod);
                    // maxScore starts at zero for each fragment and is passed by reference to
                    // MathUtility.ReplaceIfMore with each match's score.
                    MathUtility.ReplaceIfMore(size, ref maxScore);
                }
                ms2Likelihood.Multiply(maxScore);
            }
            // Each of the FragmentCount minus TotalTheoreticalIons remaining fragments is credited
            // with OmegaNoise.
            ms2Likelihood.Multiply(Quad.Pow(OmegaNoise, (targetInfo.FragmentCount - hit.FragmentCoverage.TotalTheoreticalIons)));
            // Dividing by totalArea to the power FragmentCount divides every fragment, matched or
            // noise, by the same area once.
            ms2Likelihood.Divide(Quad.Pow(totalArea, targetInfo.FragmentCount));
            return ms2Likelihood;
        }

        /// <summary>
        /// Area against which fragment scores are normalised. It is the omega noise area at the
        /// mapped precursor mass plus the unit fragment area for the range, scaled linearly by the
        /// tolerance value. Example: a 10 ppm tolerance uses the 1 ppm unit area times 10.
        /// </summary>
        public Quad GetTotalArea(MatcherTargetInfo targetInfo, double theoreticalMass, double? observedMass, ICandidateProteoform candidateProteoform,
                                 int startIndex, int endIndex, Tolerance fragmentTolerance)
        {
            Quad fragmentArea = GetUnitFragmentArea(targetInfo, candidateProteoform, startIndex, endIndex,
                                                    fragmentTolerance.Unit);

            return GetOmegaNoiseArea(theoreticalMass, observedMass)
                   + fragmentArea * (Quad)fragmentTolerance.Value;
        }

        /// <summary>
        /// Area of the range at a tolerance of one unit (ppm or Da). For the full proteoform the
        /// stored total is returned. For a sub-range the area is rebuilt from the prefix and suffix
        /// sums, so only sites between the range's own residues count. Example: with five residues
        /// and shifted range 1..3, the N part is NCum[2] - NCum[0] (sites 1 and 2) and the C part
        /// is CCum[1] - CCum[3] (sites 1 and 2).
        /// </summary>
        private Quad GetUnitFragmentArea(MatcherTargetInfo targetInfo, ICandidateProteoform candidateProteoform,
                                         int startIndex, int endIndex, MassUnit massUnit)
        {
            // Whole-proteoform areas at 1 ppm and 1 Da, read from the cache when available.
            UnitArea allArea = GetUnitFragmentAreaForFullProteoform(targetInfo, candidateProteoform);
            Quad result = allArea.GetUnitArea(massUnit);
            var NCumulativeFragments = allArea.GetUnitFragmentAreas(massUnit, Terminus.N);
            var CCumulativeFragments = allArea.GetUnitFragmentAreas(massUnit, Terminus.C);
            Tuple<int, int> indices = GetShiftedIndices(candidateProteoform, startIndex, endIndex);
            int shiftedStartIndex = indices.Item1;
            int shiftedEndIndex = indices.Item2;
            // A range is partial if it starts after the first residue or ends before the last
            // non-null residue.
            if ((shiftedStartIndex > 0) || (shiftedEndIndex < candidateProteoform.NonNullAminoAcids.Length - 1))
            {
                result = NCumulativeFragments[shiftedEndIndex - 1];
                if (shiftedStartIndex > 0)
                {
                    result.Subtract(NCumulativeFragments[shiftedStartIndex - 1]);
                }
                // CCum[start] sums the C sites from start onward; subtracting CCum[end] when the
                // range stops early leaves sites start..end-1.
                result.Add(CCumulativeFragments[shiftedStartIndex]);
                if (shiftedEndIndex < CCumulativeFragments.Count)
                {
                    result.Subtract(CCumulativeFragments[shiftedEndIndex]);
                }
                // For Da only, one more term is subtracted for each side that was cut. It is twice
                // the difference of the stored omega sums over the same sites, times what
                // Tolerance.GetTolerance returns for a 1 Da tolerance at the mass of the cut-off
                // terminal fragment. The fragment lists are indexed with the unshifted startIndex
                // and endIndex.
                if(massUnit == MassUnit.Da)
                {
                    Tolerance tol = Tolerance.Create(1.0, MassUnit.Da);
                    if (shiftedStartIndex > 0)
                    {
                        Quad TwoTimesOmegaN = (Quad)2 * (allArea.NCumulativeOmegaSums[shiftedEndIndex - 1] -
                           allArea.NCumulativeOmegaSums[shiftedStartIndex - 1]) *
                          (Quad)tol.GetTolerance(candidateProteoform.NTerminalUnshiftedFragments[startIndex - 1].GetMass(targetInfo.FragmentMassType));
                        result.Subtract(TwoTimesOmegaN);
                    }
                    if (shiftedEndIndex < CCumulativeFragments.Count)
                    {
                        Quad TwoTimesOmegaC = (Quad)2 *
                            (allArea.CCumulativeOmegaSums[shiftedStartIndex] - allArea.CCumulativeOmegaSums[shiftedEndIndex]) * (
                            Quad)tol.GetTolerance(
                                candidateProteoform.CTerminalUnshiftedFragments[
                                    candidateProteoform.Length - endIndex - 2].GetMass(targetInfo.FragmentMassType));
                        result.Subtract(TwoTimesOmegaC);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Converts indices in the full sequence into NonNullAminoAcids indices by counting removed
        /// positions. A removal before startIndex shifts the start; a removal at or before endIndex
        /// shifts the end. Example: removals {1, 4} and range 3..6 give (2, 4); a removal exactly
        /// at startIndex moves only the end.
        /// </summary>
        private Tuple<int, int> GetShiftedIndices(ICandidateProteoform candidateProteoform, int startIndex, int endIndex)
        {
            int shiftedStartIndex = startIndex;
            int shiftedEndIndex = endIndex;
            foreach (int removalIndex in candidateProteoform.RemovalIndices)
            {
                if (removalIndex < startIndex)
                    shiftedStartIndex--;
                if (removalIndex <= endIndex)
                    shiftedEndIndex--;
            }
            return Tuple.Create(shiftedStartIndex, shiftedEndIndex);
        }

        //Retrieve the total fragment area along with k-th fragmentation area for the entire candidateproteoform. This will be stored in candidateProteoform
        private UnitArea GetUnitFragmentAreaForFullProteoform(MatcherTargetInfo targetInfo, ICandidateProteoform candidateProteoform)
        {
            // The cache key is the fragmentation method alone; the ion types and fragment mass
            // type of targetInfo are not part of it.
            UnitArea nodeArea;
            //If the calculation cache is empty, create the cache, calculate the area and return it
            if (candidateProteoform.ProteoformScoreCalculationCache == null)
            {
                // The new cache starts with an empty dictionary and is attached to the proteoform,
                // so the next call takes the typed-cache branch.
                LambdaModelCalculationCache lambdaModelCalculationCache = new LambdaModelCalculationCache(new Dictionary<FragmentationMethod, UnitArea>());
                nodeArea = CalculateFragmentUnitAreaForFullProteoform(candidateProteoform, targetInfo.FragmentationMethod, targetInfo.ShiftedFragments.NTerminalIonTypes,
                                                                        targetInfo.ShiftedFragments.CTerminalIonTypes, targetInfo.FragmentMassType);
                candidateProteoform.ProteoformScoreCalculationCache = lambdaModelCalculationCache;
            }
            //Otherwise if the type of the candidateProteoform cache is known (a LamdaModelCalculation cache)
            else if (candidateProteoform.ProteoformScoreCalculationCache is LambdaModelCalculationCache)
            {
                LambdaModelCalculationCache lambdaModelCalculationCache = (LambdaModelCalculationCache)candidateProteoform.ProteoformScoreCalculationCache;
                // If the cache exists for this fragmentation method, get the area as calculated before
                if (lambdaModelCalculationCache.UnitAreasByFragmentationMethod.ContainsKey(targetInfo.FragmentationMethod))
                {
                    nodeArea = lambdaModelCalculationCache.UnitAreasByFragmentationMethod[targetInfo.FragmentationMethod];
                }
                //otherwise calculate, store and return the value
                else
                {
                    nodeArea = CalculateFragmentUnitAreaForFullProteoform(candidateProteoform, targetInfo.FragmentationMethod, targetInfo.ShiftedFragments.NTerminalIonTypes,
                                                                        targetInfo.ShiftedFragments.CTerminalIonTypes, targetInfo.FragmentMassType);
                    lambdaModelCalculationCache.UnitAreasByFragmentationMethod.Add(targetInfo.FragmentationMethod, nodeArea);
                }
            }
            //if the cache is of unknown type, calculate from scratch and return the value
            else
            {
                // A cache of another type is left in place, so this branch computes afresh on
                // every call.
                nodeArea = CalculateFragmentUnitAreaForFullProteoform(candidateProteoform, targetInfo.FragmentationMethod, targetInfo.ShiftedFragments.NTerminalIonTypes,
                                                                        targetInfo.ShiftedFragments.CTerminalIonTypes, targetInfo.FragmentMassType);
            }
            return nodeArea;
        }

        /// <summary>
        /// cleavageSiteIndex k names the gap between residues k - 1 and k; k = 0 or k = length
        /// throws IndexOutOfRangeException.
        /// </summary>
        private Tuple<IResidue, IResidue> GetAminoAcidsAtCleavage(IResidue[] aminoAcids, int cleavageSiteIndex)
        {
            IResidue aminoAcidLeftOfCleavage = aminoAcids[cleavageSiteIndex - 1];
            IResidue aminoAcidRightOfCleavage = aminoAcids[cleavageSiteIndex];
            return Tuple.Create(aminoAcidLeftOfCleavage, aminoAcidRightOfCleavage);
        }

        /// <summary>
        /// Runs GetFragmentAreas twice, at 1 ppm and at 1 Da, so that GetTotalArea can scale
        /// whichever unit the search uses. The N and C omega sums come from the ppm pass only and
        /// are reused for the Da correction in GetUnitFragmentArea.
        /// </summary>
        private UnitArea CalculateFragmentUnitAreaForFullProteoform(ICandidateProteoform candidateProteoform, FragmentationMethod fragmentationMethod,
            IonType[] nIonTypes, IonType[] cIonTypes, MassType fragmentMassType)
        {
            Tolerance onePpm = Tolerance.Create(1.0, MassUnit.PartsPerMillion);
            Tolerance oneDa = Tolerance.Create(1.0, MassUnit.Da);
            FragmentArea ppmFragArea = GetFragmentAreas(candidateProteoform, nIonTypes, cIonTypes, onePpm, fragmentMassType, fragmentationMethod);
            FragmentArea daFragArea = GetFragmentAreas(candidateProteoform, nIonTypes, cIonTypes, oneDa, fragmentMassType, fragmentationMethod);
            
            return new UnitArea(
                ppmFragArea.TotalFragmentArea, 
                daFragArea.TotalFragmentArea,
                ppmFragArea.NCumulativeFragmentAreas, 
                daFragArea.NCumulativeFragmentAreas,
                ppmFragArea.CCumulativeFragmentAreas, 
                daFragArea.CCumulativeFragmentAreas,
                ppmFragArea.NCumulativeOmegaSums, 
                ppmFragArea.CCumulativeOmegaSums);
        }

        /// <summary>
        /// Turns one minus the posterior probability into a negative base-10 log score times ten:
        /// 1e-3 gives 30, 1e-6 gives 60, and an input of one gives 0.
        /// </summary>
        public double CalculateCScore(Quad oneMinusPostProbability)
        {
            return -10*MathUtility.Log(oneMinusPostProbability, (Quad)10);
        }

        /// <summary>
        /// Multiplies the two transformations' worst likelihoods and WorstWeight, the same three
        /// kinds of factor CalculateLikelihoodPostTransform multiplies for a real hit.
        /// </summary>
        public Quad GetWorstLikelihood(Quad area)
        {
            Quad ms1Likelihood = _ms1LikelihoodTransformation.WorstLikelihood;
            Quad ms2Likelihood = _ms2LikelihoodTransformation.WorstLikelihood;
            Quad weight = WorstWeight;
            return ms1Likelihood * ms2Likelihood * weight;
        }

        #endregion

        #region Create

        /// <summary>
        /// Creates a LambdaModel of the current version.
        /// <see cref="CurrentVersion"/>
        /// </summary>
        /// <param name="coreInformationProvider">
        /// The coreInformationProvider.
        /// <see cref="ICoreInformationProvider"/>
        /// </param>
        /// <param name="searchParameters">
        /// The searchParameters.
        /// <see cref="SearchParameters"/>
        /// </param>
        /// <returns>LambdaModel</returns>
        public static LambdaModel CreateFromCurrentVersion(ICoreInformationProvider coreInformationProvider,
                                                           SearchParameters searchParameters)
        {
            return CreateFromVersion(_currentVersion, coreInformationProvider, searchParameters);
        }

        public static LambdaModel CreateFromVersion(Version version, ICoreInformationProvider coreInformationProvider,
                                                    SearchParameters searchParameters)
        {
            // Matches on Version.ToString(), which prints only the components that were set: new
            // Version(1, 0) gives "1.0", while new Version(1, 0, 0) gives "1.0.0" and falls to the
            // default.
            switch (version.ToString())
            {
                case "0.1":
                    return Create0_1_0_0(searchParameters, coreInformationProvider);
                case "0.9":
                    return Create0_9_0_0(searchParameters, coreInformationProvider);
                case "1.0":
                    return Create1_0_0_0(searchParameters, coreInformationProvider);
                case "1.0.1":
                    return Create1_0_1_0(searchParameters, coreInformationProvider);
                case "1.0.2":
                    return Create1_0_2_0(searchParameters, coreInformationProvider);
                case "1.0.3":
                    return Create1_0_3_0(searchParameters, coreInformationProvider);
                case "1.1":
                    return Create1_1_0_0(searchParameters, coreInformationProvider);
                default:
                    throw new ArgumentException("Invalid version for LambdaModel", "version");
            }
        }

        /// <summary>
        /// Uses mock precursor and fragment models, no weights and a FragmentProbabilityTransform
        /// for MS2; the returned model reports Version 0.9.
        /// </summary>
        private static LambdaModel Create0_1_0_0(SearchParameters searchParameters, ICoreInformationProvider coreInformationProvider)
        {
            Quad worstEverLikelihood = (Quad)1e-300; //Very small but has to actually be non-zero
            return new LambdaModel
            {
                _version = new Version(0, 9),
                _precursorModel = new MockIsoformMatcherPrecursorModel((Quad)1),
                _singleFragmentModel = new SingleFragmentModel(1, new MockIsoformMatcherFragmentModel()),
                _omegaNoiseCalculator = new ConstantCalculateOmegaNoiseMass(4000000),
                _lambdaWeights = new ILambdaWeight[0],
                _ms1LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood),
                _ms2LikelihoodTransformation = new FragmentProbabilityTransform(coreInformationProvider, worstEverLikelihood, (Quad)1)
            };
        }

        private static LambdaModel Create0_9_0_0(SearchParameters searchParameters, ICoreInformationProvider coreInformationProvider)
        {
            // Original cleavage likelihoods, a Gaussian precursor model and no weights.
            IFragmentModel fragmentModel = new FragmentModel(new CleavageLikelihoods(CleavageLikelihoods.IsoformMatcherCleavageLikelihoodsVersion.Original));
            Quad worstEverLikelihood = (Quad)1e-300;
            var worstEverLikelihoodForProteoform = new LambdaModel
            {
                _version = new Version(0, 9),
                _precursorModel = new GaussianPrecursorModel(30, worstEverLikelihood),
                _singleFragmentModel = new SingleFragmentModel(0.06, fragmentModel),
                _omegaNoiseCalculator = new ConstantCalculateOmegaNoiseMass(4000000),
                _lambdaWeights = new ILambdaWeight[0],
                _ms1LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood)

            };

            // Set after the initializer because it needs the precursor model already built: the
            // MS2 transformation takes the precursor model's worst and best likelihoods as its
            // range.
            worstEverLikelihoodForProteoform._ms2LikelihoodTransformation = new LinearLogSpaceTransformation(worstEverLikelihoodForProteoform._precursorModel.WorstPrecursorLikelihood,
                                                                                worstEverLikelihoodForProteoform._precursorModel.BestPrecursorLikelihood);
            return worstEverLikelihoodForProteoform;
        }

        /// <summary>
        /// Same components as 0.9, except that the cleavage likelihoods come from
        /// CleavageLikelihoods.CreateOriginal and the version is 1.0.
        /// </summary>
        private static LambdaModel Create1_0_0_0(SearchParameters searchParameters, ICoreInformationProvider coreInformationProvider)
        {
            IFragmentModel fragmentModel = new FragmentModel(CleavageLikelihoods.CreateOriginal());
            Quad worstEverLikelihood = (Quad)1e-300;
            var lambdaModel = new LambdaModel
            {
                _version = new Version(1, 0),
                _precursorModel = new GaussianPrecursorModel(30, worstEverLikelihood),
                _singleFragmentModel = new SingleFragmentModel(0.06, fragmentModel),
                _omegaNoiseCalculator = new ConstantCalculateOmegaNoiseMass(4000000),
                _lambdaWeights = new ILambdaWeight[0],
                _ms1LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood)

            };
            lambdaModel._ms2LikelihoodTransformation = new LinearLogSpaceTransformation(lambdaModel._precursorModel.WorstPrecursorLikelihood,
                                                                                lambdaModel._precursorModel.BestPrecursorLikelihood);
            return lambdaModel;
        }

        private static LambdaModel Create1_0_1_0(SearchParameters searchParameters, ICoreInformationProvider coreInformationProvider)
        {
            IFragmentModel fragmentModel = new FragmentModel(new CleavageLikelihoods(CleavageLikelihoods.IsoformMatcherCleavageLikelihoodsVersion.Original));
            // Wraps the base fragment model in IsotopeOffsetsFragmentModel, which also takes the
            // search parameters and the information provider; from this factory on, both
            // transformations are identity.
            fragmentModel = new IsotopeOffsetsFragmentModel(fragmentModel, searchParameters,
                                                            coreInformationProvider);
            Quad worstEverLikelihood = (Quad)1e-300;
            return new LambdaModel
                       {
                           _version = new Version(1, 0, 1),
                           _precursorModel = new GaussianPrecursorModel(500, (Quad)1e-300),
                           _singleFragmentModel = new SingleFragmentModel(0.06, fragmentModel),
                           _omegaNoiseCalculator = new ConstantCalculateOmegaNoiseMass(4000000),
                           _lambdaWeights = new ILambdaWeight[] { new NumMatchingFragmentsWeight(2) },
                           _ms1LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood),
                           _ms2LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood)
                       };
        }

        /// <summary>
        /// Like 1.0.1 but without the isotope-offset wrapper, and with FragmentIntensityWeight
        /// added to the weights.
        /// </summary>
        private static LambdaModel Create1_0_2_0(SearchParameters searchParameters, ICoreInformationProvider coreInformationProvider)
        {
            IFragmentModel fragmentModel = new FragmentModel(new CleavageLikelihoods(CleavageLikelihoods.IsoformMatcherCleavageLikelihoodsVersion.Original));

            Quad worstEverLikelihood = (Quad)1e-300;
            return new LambdaModel
            {
                _version = new Version(1, 0, 2),
                _precursorModel = new GaussianPrecursorModel(500, worstEverLikelihood),
                _singleFragmentModel = new SingleFragmentModel(0.06, fragmentModel),
                _omegaNoiseCalculator = new ConstantCalculateOmegaNoiseMass(4000000),
                _lambdaWeights = new ILambdaWeight[] { new NumMatchingFragmentsWeight(2), new FragmentIntensityWeight() },
                _ms1LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood),
                _ms2LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood)
            };
        }

        /// <summary>
        /// Nature cleavage likelihoods with the isotope-offset wrapper, a first SingleFragmentModel
        /// argument of 1e-10 instead of 0.06, and only the matching-fragments weight.
        /// </summary>
        private static LambdaModel Create1_0_3_0(SearchParameters searchParameters, ICoreInformationProvider coreInformationProvider)
        {
            IFragmentModel fragmentModel = new FragmentModel(new CleavageLikelihoods(CleavageLikelihoods.IsoformMatcherCleavageLikelihoodsVersion.Nature));
            fragmentModel = new IsotopeOffsetsFragmentModel(fragmentModel, searchParameters,
                                                            coreInformationProvider);
            Quad worstEverLikelihood = (Quad)1e-300;
            return new LambdaModel
            {
                _version = new Version(1, 0, 3),
                _precursorModel = new GaussianPrecursorModel(500, worstEverLikelihood),
                _singleFragmentModel = new SingleFragmentModel(0.0000000001, fragmentModel),
                _omegaNoiseCalculator = new ConstantCalculateOmegaNoiseMass(4000000),
                _lambdaWeights = new ILambdaWeight[] { new NumMatchingFragmentsWeight(2) },
                _ms1LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood),
                _ms2LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood)
            };
        }

        /// <summary>
        /// Nature likelihoods from CleavageLikelihoods.CreateNature with isotope offsets, both
        /// weights and identity transformations.
        /// </summary>
        private static LambdaModel Create1_1_0_0(SearchParameters searchParameters, ICoreInformationProvider coreInformationProvider)
        {
            IFragmentModel fragmentModel = new FragmentModel(CleavageLikelihoods.CreateNature());
            fragmentModel = new IsotopeOffsetsFragmentModel(fragmentModel, searchParameters,
                                                            coreInformationProvider);
            Quad worstEverLikelihood = (Quad)1e-300;
            return new LambdaModel
                       {
                           _version = new Version(1, 1),
                           _precursorModel = new GaussianPrecursorModel(500, worstEverLikelihood),
                           _singleFragmentModel = new SingleFragmentModel(0.0000000001, fragmentModel),
                           _omegaNoiseCalculator = new ConstantCalculateOmegaNoiseMass(4000000),
                           _lambdaWeights = new ILambdaWeight[] { new NumMatchingFragmentsWeight(2), new FragmentIntensityWeight() },
                           _ms1LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood),
                           _ms2LikelihoodTransformation = new IdentityTransformation(worstEverLikelihood)
                       };
        }


        /// <summary>
        /// Builds a model from caller-supplied components. Version stays null, and lambdaWeights is
        /// copied with ToArray, so a null collection throws ArgumentNullException. A null
        /// transformation is replaced by an IdentityTransformation built with 1e-300.
        /// </summary>
        public static LambdaModel CreateCustom(IPrecursorModel precursorModel,
                                               ISingleFragmentModel singleFragmentModel,
                                               IOmegaNoiseCalculator calculateOmegaNoiseMass,
                                               ICollection<ILambdaWeight> lambdaWeights,
                                               ILikelihoodTransformation ms1LikelihoodTransformation = null,
                                               ILikelihoodTransformation ms2LikelihoodTransformation = null,
                                               double ms1Weight = 1.0,
                                               double ms2Weight = 1.0)
        {
            Quad worstEverLikelihood = (Quad)1e-300;
            return new LambdaModel
            {
                _precursorModel = precursorModel,
                _singleFragmentModel = singleFragmentModel,
                _omegaNoiseCalculator = calculateOmegaNoiseMass,
                _lambdaWeights = lambdaWeights.ToArray(),
                _ms1LikelihoodTransformation = ms1LikelihoodTransformation ?? new IdentityTransformation(worstEverLikelihood),
                _ms2LikelihoodTransformation = ms2LikelihoodTransformation ?? new IdentityTransformation(worstEverLikelihood)

            };
        }

        #endregion
    }
}
