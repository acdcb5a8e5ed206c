/*
 * Scores how well a candidate proteoform explains a spectrum hit by multiplying a transformed
 * precursor (MS1) likelihood, a transformed fragment (MS2) likelihood and a product of weights.
 * Factory methods assemble fixed component sets by version string, or a custom set, and most
 * interface members simply forward to the held precursor model, single-fragment model and
 * omega-noise calculator. CalculateAndAggregateLikelihood is the main path: MS1 likelihood and
 * weight first, then, only when fragments matched, the total area and the MS2 likelihood, all
 * combined in CalculateLikelihood. The per-Da fragment area is cached on the proteoform per
 * fragmentation method when the proteoform supports that cache.
 */
using Quadruple;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Interfaces;
using TopDown.MassSpectrometry;
using TopDown.Results;
using TopDown.Search;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;
using TopDownProteomics.Chemistry;
using static TopDown.Interfaces.IPrecursorModel;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Scoring.Lambda
{
    public class LambdaModel : ILambdaModel
    {
        /// <summary>
        /// Two-component version, so ToString() yields "0.9", which is exactly the string
        /// CreateFromVersion matches.
        /// </summary>
        private static readonly System.Version _currentVersion = new System.Version(0, 9);

        /// <summary>
        /// Multiplied together by CalculateWeight and WorstWeight; the built-in versions leave it
        /// empty, so the weight is then one.
        /// </summary>
        private ILambdaWeight[] _lambdaWeights;
        private ILikelihoodTransformation _ms1LikelihoodTransformation;
        private ILikelihoodTransformation _ms2LikelihoodTransformation;
        private IOmegaNoiseCalculator _omegaNoiseCalculator;
        private IPrecursorModel _precursorModel;
        private ISingleFragmentModel _singleFragmentModel;
        private Version _version;

        private LambdaModel(ILambdaWeight[] lambdaWeights, ILikelihoodTransformation ms1LikelihoodTransformation, ILikelihoodTransformation ms2LikelihoodTransformation, IOmegaNoiseCalculator omegaNoiseCalculator, IPrecursorModel precursorModel, ISingleFragmentModel singleFragmentModel, Version version)
        {
            _lambdaWeights = lambdaWeights;
            _ms1LikelihoodTransformation = ms1LikelihoodTransformation;
            _ms2LikelihoodTransformation = ms2LikelihoodTransformation;
            _omegaNoiseCalculator = omegaNoiseCalculator;
            _precursorModel = precursorModel;
            _singleFragmentModel = singleFragmentModel;
            _version = version;
        }

        public static ILambdaModel CreateFromCurrentVersion(ICoreInformationProvider coreInformationProvider)
        {
            return CreateFromVersion(_currentVersion, coreInformationProvider);
        }

        public static ILambdaModel CreateFromVersion(Version version, ICoreInformationProvider coreInformationProvider)
        {
            switch (version.ToString())
            {
                case "0.9":
                    return Create0_9_0_0(coreInformationProvider);

                case "1.0":
                    return Create1_0_0_0(coreInformationProvider);

                default:
                    throw new ArgumentException("Invalid version for LambdaModel", nameof(version));
            }
        }

        /// <summary>
        /// Identical to the 1.0 configuration except for the default-constructed
        /// CleavageLikelihoods and the version number.
        /// </summary>
        private static LambdaModel Create0_9_0_0(ICoreInformationProvider coreInformationProvider)
        {
            IFragmentModel fragmentModel = new FragmentModel(new CleavageLikelihoods());
            // Lowest likelihood floor shared by the precursor model and the identity MS1
            // transformation.
            Quad worstScore = 1E-300;
            Version version = new Version(0, 9);
            IPrecursorModel precursorModel = new GaussianPrecursorModel(30, worstScore);
            ISingleFragmentModel singleFragmentModel = new SingleFragmentModel(0.06, fragmentModel);
            IOmegaNoiseCalculator calculateOmegaNoiseMass = new ConstantCalculateOmegaNoiseMass(4000000);
            ILambdaWeight[] lambdaWeights = new ILambdaWeight[] { };
            IdentityTransformation ms1Tranformation = new IdentityTransformation(worstScore);
            // The MS2 transformation maps onto the precursor model's worst..best range, so both
            // transformed likelihoods end up on the same scale before being multiplied.
            LinearLogSpaceTransformation ms2Tranformation = new LinearLogSpaceTransformation(precursorModel.WorstPrecursorLikelihood, precursorModel.BestPrecursorLikelihood);
            return new LambdaModel(lambdaWeights, ms1Tranformation, ms2Tranformation, calculateOmegaNoiseMass, precursorModel, singleFragmentModel, version);
        }

        private static LambdaModel Create1_0_0_0(ICoreInformationProvider coreInformationProvider)
        {
            // Differs from 0.9 only in using CleavageLikelihoods.CreateOriginal() for the fragment
            // model.
            IFragmentModel fragmentModel = new FragmentModel(CleavageLikelihoods.CreateOriginal());
            Quad worstScore = 1E-300;
            Version version = new Version(1, 0);
            IPrecursorModel precursorModel = new GaussianPrecursorModel(30, worstScore);
            ISingleFragmentModel singleFragmentModel = new SingleFragmentModel(0.06, fragmentModel);
            IOmegaNoiseCalculator calculateOmegaNoiseMass = new ConstantCalculateOmegaNoiseMass(4000000);
            ILambdaWeight[] lambdaWeights = new ILambdaWeight[] { };
            IdentityTransformation ms1Tranformation = new IdentityTransformation(worstScore);
            LinearLogSpaceTransformation ms2Tranformation = new LinearLogSpaceTransformation(precursorModel.WorstPrecursorLikelihood, precursorModel.BestPrecursorLikelihood);
            return new LambdaModel(lambdaWeights, ms1Tranformation, ms2Tranformation, calculateOmegaNoiseMass, precursorModel, singleFragmentModel, version);
        }

        public static Version CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
        }

        /// <summary>
        /// A null transformation falls back to an identity transformation floored at 1E-300. The
        /// weights are copied into an array by ToArray, and the version is new Version(), which is
        /// "0.0" and so is not one CreateFromVersion accepts.
        /// </summary>
        public static ILambdaModel CreateCustom(IPrecursorModel precursorModel, ISingleFragmentModel singleFragmentModel, IOmegaNoiseCalculator calculateOmegaNoiseMass, ICollection<ILambdaWeight> lambdaWeights, ILikelihoodTransformation ms1LikelihoodTransformation = null, ILikelihoodTransformation ms2LikelihoodTransformation = null, double ms1Weight = 1, double ms2Weight = 1)
        {
            Quad worstMSLikelihood = 1E-300;
            ms1LikelihoodTransformation = ms1LikelihoodTransformation ?? new IdentityTransformation(worstMSLikelihood);
            ms2LikelihoodTransformation = ms2LikelihoodTransformation ?? new IdentityTransformation(worstMSLikelihood);
            return new LambdaModel(lambdaWeights.ToArray(), ms1LikelihoodTransformation, ms2LikelihoodTransformation, calculateOmegaNoiseMass, precursorModel, singleFragmentModel, new Version());
        }

        public Version Version
        {
            get
            {
                return _version;
            }
        }

        public IPrecursorModel PrecursorModel
        {
            get { return _precursorModel; }
        }

        public ISingleFragmentModel SingleFragmentModel
        {
            get { return _singleFragmentModel; }
        }

        public IOmegaNoiseCalculator OmegaNoiseCalculator
        {
            get { return _omegaNoiseCalculator; }
        }

        public IEnumerable<ILambdaWeight> LambdaWeights
        {
            get
            {
                return _lambdaWeights;
            }
        }

        #region IPrecursorModel Members

        public Quad WorstPrecursorLikelihood
        {
            get { return _precursorModel.WorstPrecursorLikelihood; }
        }

        public Quad BestPrecursorLikelihood
        {
            get { return _precursorModel.BestPrecursorLikelihood; }
        }

        public Quad GetPrecursorLikelihoodAtMass(double theoreticalMass, double? observedMass)
        {
            return _precursorModel.GetPrecursorLikelihoodAtMass(theoreticalMass, observedMass);
        }

        #endregion

        #region ISingleFragmentModel Members

        public Quad OmegaNoise
        {
            get { return _singleFragmentModel.OmegaNoise; }
        }

        public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, double observedMass, ITolerance tolerance, string fragmentationMethod)
        {
            return _singleFragmentModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass, tolerance, fragmentationMethod);
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
        {
            return _singleFragmentModel.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType[] ionTypes, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
        {
            return _singleFragmentModel.GetArea(nAminoAcid, cAminoAcid, ionTypes, theoreticalMass, tolerance, fragmentationMethod);
        }

        public Quad GetOmegaNoiseArea(double theoreticalMass)
        {
            return _singleFragmentModel.GetOmegaNoiseArea(theoreticalMass);
        }

        /// <summary>
        /// The theoretical and observed masses are first reduced to one mass by the omega-noise
        /// calculator, and the noise area is then taken at that mass.
        /// </summary>
        public Quad GetOmegaNoiseArea(double theoreticalMass, double? observedMass)
        {
            var omegaNoiseMass = CalculateOmegaNoiseMass(theoreticalMass, observedMass);
            return _singleFragmentModel.GetOmegaNoiseArea(omegaNoiseMass);
        }

        /// <summary>
        /// Lower bound of a per-fragment MS2 likelihood: a fragment explained only by noise,
        /// normalised by the total area. CalculateLikelihood passes it as the transformation
        /// minimum.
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
        /// Upper bound paired with GetWorstPossibleMs2Likelihood: the best single-fragment score
        /// over the same area.
        /// </summary>
        public Quad GetBestPossibleMs2LIkelihood(Quad area)
        {
            return GetBestPossibleFragmentScore() / area;
        }

        #endregion ISingleFragmentModel Members

        #region ILambdaWeight Member

        /// <summary>
        /// Product of each weight's worst value; with no weights the result stays at one, matching
        /// CalculateWeight's empty case.
        /// </summary>
        public Quad WorstWeight
        {
            get
            {
                Quad result = 1L;
                foreach (var weight in _lambdaWeights)
                    result.Multiply(weight.WorstWeight);
                return result;
            }
        }

        /// <summary>
        /// Product of every weight's value for this target and hit; an empty weight array gives
        /// Quad.One.
        /// </summary>
        public Quad CalculateWeight(ILambdaModelTarget lambdaModelTarget, IHit hit)
        {
            Quad result = Quad.One;
            for (int i = 0; i < _lambdaWeights.Length; i++)
            {
                result.Multiply(_lambdaWeights[i].CalculateWeight(lambdaModelTarget, hit));
            }
            return result;
        }

        #endregion ILambdaWeight Member

        #region IOmegaNoiseCalculator Members

        public double CalculateOmegaNoiseMass(double theoreticalMass, double? observedMass)
        {
            return _omegaNoiseCalculator.CalculateOmegaNoiseMass(theoreticalMass, observedMass);
        }

        #endregion IOmegaNoiseCalculator Members

        /// <summary>
        /// Sums the single-fragment area over each cleavage between adjacent residues, once per
        /// N-terminal ion type using prefix masses and once per C-terminal ion type using suffix
        /// masses. For residues A,B,C the N loop visits prefixes m(A) and m(A)+m(B) with neighbours
        /// (A,B) and (B,C); the C loop visits suffixes m(C) and m(C)+m(B) with neighbours (B,C) and
        /// (A,B). A proteoform of zero or one residue gives zero area.
        /// </summary>
        private FragmentArea GetFragmentAreas(ICandidateProteoform candidateProteoform, IIonType[] nIonTypes, IIonType[] cIonTypes, Tolerance tolerance, MassType fragmentMassType, string fragmentationMethod)
        {
            Quad totalArea = Quad.Zero;
            var aminoAcids = candidateProteoform.Residues;
            var aminoAcidsSpan = aminoAcids.Span;
            double massFromNTerminus = 0;
            for (int i = 0; i < aminoAcids.Length - 1; i++)
            {
                massFromNTerminus += aminoAcidsSpan[i].GetMass(fragmentMassType);
                for (int k = 0; k < nIonTypes.Length; k++)
                {
                    // Fragment mass is the running residue mass plus the ion type's own mass
                    // offset.
                    Quad area = _singleFragmentModel.GetArea(aminoAcidsSpan[i], aminoAcidsSpan[i + 1], nIonTypes[k], massFromNTerminus + nIonTypes[k].GetMass(fragmentMassType), tolerance, fragmentationMethod);
                    totalArea.Add(area);
                }
            }
            // Reused as the running suffix mass, built from the C terminus inward.
            massFromNTerminus = 0;
            for (int i = aminoAcids.Length - 1; i > 0; i--)
            {
                massFromNTerminus += aminoAcidsSpan[i].GetMass(fragmentMassType);
                for (int k = 0; k < cIonTypes.Length; k++)
                {
                    Quad area = _singleFragmentModel.GetArea(aminoAcidsSpan[i - 1], aminoAcidsSpan[i], cIonTypes[k], massFromNTerminus + cIonTypes[k].GetMass(fragmentMassType), tolerance, fragmentationMethod);
                    totalArea.Add(area);
                }
            }
            return new FragmentArea(totalArea);
        }

        #region ISingleFragmentModel Members

        public IFragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
        {
            return _singleFragmentModel.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
        }

        #endregion

        private Quad CalculateUnmatchedFragmentScore(Quad area)
        {
            return OmegaNoise / area;
        }

        /// <summary>
        /// The MS2 likelihood is first reduced to a per-fragment geometric mean by raising it to
        /// 1/numObservedFragments; for example, 1E-12 over 4 fragments becomes 1E-3. It is then
        /// transformed between the worst and best per-fragment bounds for this area, while MS1 is
        /// transformed between the precursor model's bounds.
        /// </summary>
        public Quad CalculateLikelihood(Quad ms1Likelihood, Quad ms2Likelihood, Quad weight, int numObservedFragments, Quad area, ILambdaModelTarget lambdaModelTarget, IHit hit, ICandidateProteoform candidateProteoform, ITolerance fragmentTolerance)
        {
            Quad transformedMs1Likelihood = _ms1LikelihoodTransformation.Transform(ms1Likelihood, WorstPrecursorLikelihood, BestPrecursorLikelihood, this, lambdaModelTarget, hit, candidateProteoform, fragmentTolerance);
            Quad transformedMs2Likelihood = _ms2LikelihoodTransformation.Transform(Quad.Pow(ms2Likelihood, 1.0 / numObservedFragments, out var isNaN), GetWorstPossibleMs2Likelihood(area), GetBestPossibleMs2LIkelihood(area), this, lambdaModelTarget, hit, candidateProteoform, fragmentTolerance);
            return CalculateLikelihoodPostTransform(transformedMs1Likelihood, transformedMs2Likelihood, weight);
        }

        /// <summary>
        /// With no matched fragments there is no area or MS2 term, so the MS2 side takes the
        /// transformation's worst value directly.
        /// </summary>
        private Quad CalculateLikelihoodZeroMatchingFragments(Quad ms1Likelihood, Quad weight, ILambdaModelTarget lambdaModelTarget, IHit hit, ICandidateProteoform candidateProteoform, ITolerance fragmentTolerance)
        {
            Quad transformedMs1Likelihood = _ms1LikelihoodTransformation.Transform(ms1Likelihood, WorstPrecursorLikelihood, BestPrecursorLikelihood, this, lambdaModelTarget, hit, candidateProteoform, fragmentTolerance);
            Quad transformedMs2Likelihood = _ms2LikelihoodTransformation.WorstLikelihood;
            return CalculateLikelihoodPostTransform(transformedMs1Likelihood, transformedMs2Likelihood, weight);
        }

        private Quad CalculateLikelihoodPostTransform(Quad ms1Likelihood, Quad ms2Likelihood, Quad weight)
        {
            return ms1Likelihood * ms2Likelihood * weight;
        }

        /// <summary>
        /// Computes the likelihood of one hit and, when a posterior score is supplied, feeds it in
        /// with a prior of 1. startIndex and endIndex select the residue range; GetUnitFragmentArea
        /// throws unless they span the whole proteoform.
        /// </summary>
        public Quad CalculateAndAggregateLikelihood(ILambdaModelTarget lambdaModelTarget, IHit hit, ICandidateProteoform candidateProteoform, int startIndex, int endIndex, ITolerance fragmentTolerance, IPosteriorProbabilityScore posteriorProbabilityScore)
        {
            var aminoAcids = GetAminoAcids(candidateProteoform, startIndex, endIndex);
            var ms1Likelihood = CalculateMs1Likelihood(lambdaModelTarget, hit);
            // hit.Proteoform must implement IDualMass or this cast throws InvalidCastException;
            // the mass type comes from the target.
            var matchingPrecursorMass = ((IDualMass)hit.Proteoform).GetMass(lambdaModelTarget.PrecursorMassType);
            // Null when the hit has no matching precursor; the precursor and omega-noise models
            // receive that null as the observed mass.
            double? matchingPrecursorMz = hit.MatchingPrecursor?.Mass;
            var weight = CalculateWeight(lambdaModelTarget, hit);
            Quad likelihood;
            // Skips the area and MS2 computations entirely when nothing matched, which also avoids
            // the 1/numObservedFragments exponent.
            if (hit.MatchedTheoreticalFragmentsCount == 0)
            {
                likelihood = CalculateLikelihoodZeroMatchingFragments(ms1Likelihood, weight, lambdaModelTarget, hit, candidateProteoform, fragmentTolerance);
            }
            else
            {
                var totalArea = GetTotalArea(lambdaModelTarget, matchingPrecursorMass, matchingPrecursorMz, candidateProteoform, startIndex, endIndex, fragmentTolerance);
                var ms2Likelihood = CalculateMs2Likelihood(aminoAcids, lambdaModelTarget, hit, fragmentTolerance, totalArea);
                likelihood = CalculateLikelihood(ms1Likelihood, ms2Likelihood, weight, lambdaModelTarget.ObservedFragmentCount, totalArea, lambdaModelTarget, hit, candidateProteoform, fragmentTolerance);
            }
            if (posteriorProbabilityScore != null)
                posteriorProbabilityScore.AggregateMarginalLikelihoodAndPrior(likelihood, 1);
            return likelihood;
        }

        /// <summary>
        /// For the full range the proteoform's own residue memory is returned; otherwise the
        /// inclusive range is copied, so start 2 and end 4 give three residues. Cleavage indices
        /// used later then index into this returned sequence.
        /// </summary>
        private Memory<IResidue> GetAminoAcids(ICandidateProteoform candidateProteoform, int startIndex, int endIndex)
        {
            if (startIndex == 0 && endIndex == candidateProteoform.Residues.Length - 1)
            {
                return candidateProteoform.Residues;
            }
            else
            {
                var newAminoAcidsNC = new IResidue[endIndex - startIndex + 1];
                for (int i = startIndex; i <= endIndex; i++)
                    newAminoAcidsNC[i - startIndex] = candidateProteoform.Residues.Span[i];
                return newAminoAcidsNC;
            }
        }

        /// <summary>
        /// Compares the proteoform's theoretical mass, in the target's precursor mass type, with
        /// the observed precursor mass, or with null when no precursor matched.
        /// </summary>
        private Quad CalculateMs1Likelihood(ILambdaModelTarget lambdaModelTarget, IHit hit)
        {
            double? observedMass = hit.MatchingPrecursor?.Mass;
            return GetPrecursorLikelihoodAtMass(((IDualMass)hit.Proteoform).GetMass(lambdaModelTarget.PrecursorMassType), observedMass);
        }

        /// <summary>
        /// Multiplies one score per matched theoretical fragment, taken from its matches via
        /// maxScore, which starts at 0 and is updated by ref, so a fragment with no matches
        /// contributes zero. Each observed but unmatched peak then contributes a factor of
        /// OmegaNoise, and the product is divided by totalArea per observed fragment: with 5
        /// observed and 3 matched, the result is scores × OmegaNoise^2 / totalArea^5. A null
        /// fragment list leaves only the noise and area factors.
        /// </summary>
        private Quad CalculateMs2Likelihood(Memory<IResidue> aminoAcids, ILambdaModelTarget lambdaModelTarget, IHit hit, ITolerance fragmentTolerance, Quad totalArea)
        {
            Quad ms2Likelihood = 1L;
            if(hit.MatchedTheoreticalFragments!=null)
            {
                foreach (var theoreticalFragment in hit.MatchedTheoreticalFragments)
                {
                    var ionType = theoreticalFragment.IonType;
                    var (nResidue, cResidue) = GetAminoAcidsAtCleavage(aminoAcids.Span, theoreticalFragment.CleavageSiteIndex);
                    Quad maxScore = 0;
                    foreach (var match in theoreticalFragment.Matches)
                        MathUtility.ReplaceIfMore(GetFragmentScore(nResidue, cResidue, ionType, theoreticalFragment.TheoreticalMass, match.MatchingFragment.Mass, fragmentTolerance, lambdaModelTarget.FragmentationMethodId), ref maxScore);
                    ms2Likelihood.Multiply(maxScore);
                }
            }
            Quad noiseTerm = Quad.Pow(OmegaNoise, lambdaModelTarget.ObservedFragmentCount - hit.MatchedTheoreticalFragmentsCount, out _);
            ms2Likelihood.Multiply(noiseTerm);
            Quad totalAreaScale = Quad.Pow(totalArea, lambdaModelTarget.ObservedFragmentCount, out _);
            ms2Likelihood.Divide(totalAreaScale);
            return ms2Likelihood;
        }

        /// <summary>
        /// Noise area at the omega-noise mass plus the per-unit fragment area scaled by the
        /// tolerance value; with a 10 ppm tolerance, the ppm unit area is multiplied by 10.
        /// </summary>
        public Quad GetTotalArea(ILambdaModelTarget lambdaModelTarget, double theoreticalMass, double? observedMass, ICandidateProteoform candidateProteoform, int startIndex, int endIndex, ITolerance fragmentTolerance)
        {
            Quad unitFragmentArea = GetUnitFragmentArea(lambdaModelTarget, candidateProteoform, startIndex, endIndex, fragmentTolerance.Unit);
            return GetOmegaNoiseArea(theoreticalMass, observedMass) + unitFragmentArea * fragmentTolerance.Value;
        }

        /// <summary>
        /// Only the full proteoform is supported; any range that trims either terminus throws
        /// TopDownException.
        /// </summary>
        private Quad GetUnitFragmentArea(ILambdaModelTarget lambdaModelTarget, ICandidateProteoform candidateProteoform, int startIndex, int endIndex, MassUnit massUnit)
        {
            var unitAreaForFullProteoform = GetUnitFragmentAreaForFullProteoform(lambdaModelTarget, candidateProteoform).GetUnitArea(massUnit);
            int nTerminalCut = startIndex;
            int cTerminalCut = endIndex;
            if (nTerminalCut > 0 || cTerminalCut < candidateProteoform.Residues.Length - 1)
                throw new TopDownException("Shouldn't happen with the new algorithm setup!");
            else
                return unitAreaForFullProteoform;
        }

        /// <summary>
        /// When the proteoform implements the cache interface, results are stored per fragmentation
        /// method id, creating the dictionary on first use. Later calls for the same method reuse
        /// the stored value, even if the target's ion types or mass type differ. Proteoforms
        /// without the cache are recomputed on every call.
        /// </summary>
        private IUnitArea GetUnitFragmentAreaForFullProteoform(ILambdaModelTarget lambdaModelTarget, ICandidateProteoform candidateProteoform)
        {
            IUnitArea unitArea;
            if (candidateProteoform is IProteoformScoreCalculationCache scoreCalculationCache)
            {
                if (scoreCalculationCache.UnitAreasByFragmentationMethod == null)
                {
                    unitArea = CalculateFragmentUnitAreaForFullProteoform(candidateProteoform, lambdaModelTarget.FragmentationMethodId, lambdaModelTarget.NTerminalIonTypes, lambdaModelTarget.CTerminalIonTypes, lambdaModelTarget.FragmentMassType);
                    scoreCalculationCache.UnitAreasByFragmentationMethod = new Dictionary<string, IUnitArea>() { { lambdaModelTarget.FragmentationMethodId, unitArea } };
                }
                else if (!scoreCalculationCache.UnitAreasByFragmentationMethod.ContainsKey(lambdaModelTarget.FragmentationMethodId))
                {
                    unitArea = CalculateFragmentUnitAreaForFullProteoform(candidateProteoform, lambdaModelTarget.FragmentationMethodId, lambdaModelTarget.NTerminalIonTypes, lambdaModelTarget.CTerminalIonTypes, lambdaModelTarget.FragmentMassType);
                    scoreCalculationCache.UnitAreasByFragmentationMethod.Add(lambdaModelTarget.FragmentationMethodId, unitArea);
                }
                else
                {
                    unitArea = scoreCalculationCache.UnitAreasByFragmentationMethod[lambdaModelTarget.FragmentationMethodId];
                }
            }
            else
            {
                unitArea = CalculateFragmentUnitAreaForFullProteoform(candidateProteoform, lambdaModelTarget.FragmentationMethodId, lambdaModelTarget.NTerminalIonTypes, lambdaModelTarget.CTerminalIonTypes, lambdaModelTarget.FragmentMassType);
            }

            return unitArea;
        }

        /// <summary>
        /// The cleavage index names the C-side residue and the residue before it is the N side, so
        /// index 0 throws IndexOutOfRangeException on the span.
        /// </summary>
        private Tuple<IResidue, IResidue> GetAminoAcidsAtCleavage(Span<IResidue> aminoAcids, int cleavageSiteIndex)
        {
            IResidue cAminoAcid = aminoAcids[cleavageSiteIndex];
            IResidue nAminoAcid = aminoAcids[cleavageSiteIndex - 1];
            return Tuple.Create(nAminoAcid, cAminoAcid);
        }

        /// <summary>
        /// Areas are computed at a fixed 1 Da tolerance, giving the fragment area per Da that
        /// GetUnitArea later converts to the requested mass unit.
        /// </summary>
        public UnitArea CalculateFragmentUnitAreaForFullProteoform(ICandidateProteoform candidateProteoform, string fragmentationMethod, IIonType[] nIonTypes, IIonType[] cIonTypes, MassType fragmentMassType)
        {
            var tolerance = Tolerance.Create(1, MassUnit.Da);
            var fragmentArea = GetFragmentAreas(candidateProteoform, nIonTypes, cIonTypes, tolerance, fragmentMassType, fragmentationMethod);
            return new UnitArea(Quad.Zero, fragmentArea.TotalFragmentArea);
        }

        /// <summary>
        /// Phred-style scale: 1 - posterior = 0.001 gives -10 × log10(0.001) = 30.
        /// </summary>
        public double CalculateCScore(Quad oneMinusPostProbability)
        {
            double cScore = -10.0 * oneMinusPostProbability.Log(10L);
            return cScore;
        }

        /// <summary>
        /// Product of the worst transformed MS1 value, the worst transformed MS2 value and
        /// WorstWeight.
        /// </summary>
        public Quad GetWorstLikelihood(Quad area)
        {
            var scoreMs1 = _ms1LikelihoodTransformation.WorstLikelihood;
            var scoreMs2 = _ms2LikelihoodTransformation.WorstLikelihood;
            var weight = WorstWeight;
            return scoreMs1 * scoreMs2 * weight;
        }
    }
}
