/*
 * Turns a per-fragment likelihood into a probability. It builds a distribution of per-fragment
 * scores from every cleavage site of the candidate plus a noise term, then raises that
 * distribution to the power of the fragment count by repeated convolution. It returns the
 * aggregate mass that falls below the observed likelihood, clamped to the global range given at
 * construction. GetBaseModel walks the sequence once, GetFullModel squares and multiplies
 * distributions recursively, and DiscreteProbabilityModel prunes pairs whose outcome is already
 * decided.
 */
namespace TopDown.Scoring.Lambda
{
    using InstrumentData;
    using Interfaces;
    using Quadruple;
    using Results;
    using Search;
    using System.Collections.Generic;
    using System.Linq;
    using TopDown.Biochemistry;
    using Tools;

    public class FragmentProbabilityTransform : ILikelihoodTransformation
    {
        private const double MinimumAllowedValue = 1e-300;

        private ICoreInformationProvider _coreInformationProvider;
        private Quad _globalMinLikelihood;
        private Quad _globalMaxLikelihood;

        private double _logBinSize = 0.01;

        public FragmentProbabilityTransform(ICoreInformationProvider coreInformationProvider, Quad minLikelihood, Quad maxLikelihood)
        {
            _coreInformationProvider = coreInformationProvider;
            _globalMinLikelihood = minLikelihood;
            _globalMaxLikelihood = maxLikelihood;
        }

        public Quad Transform(Quad likelihood, Quad minLikelihood, Quad maxLikelihood, ILambdaModel lambdaModel, MatcherTargetInfo targetInfo, Hit hit, ICandidateProteoform candidateProteoform, Tolerance tolerance)
        {
            // With no matched fragment, model construction is skipped and the global minimum is
            // returned.
            if (hit.FragmentCoverage.MatchingFragmentsCount < 1)
                return _globalMinLikelihood;

            DiscreteProbabilityModel model = GetBaseModel(lambdaModel, targetInfo, hit, candidateProteoform, tolerance);

            // The exponent is the count of all original fragments, not only the matched ones.
            int totalFragments = targetInfo.ShiftedFragments.OriginalFragments.Count;

            // The target is raised to the same power so it can be compared with products of
            // totalFragments per-fragment values; for example, 0.5 with 3 fragments becomes 0.125.
            likelihood = Quad.Pow(likelihood, totalFragments);

            DiscreteProbabilityModel fullModel = GetFullModel(model, totalFragments, likelihood);
            Quad p = fullModel.AggregateProbability;
            // With a single fragment the full model is the base model, whose aggregate is zero, so
            // this clamp returns the global minimum.
            if (p < _globalMinLikelihood)
                return _globalMinLikelihood;

            if (p > _globalMaxLikelihood)
                return _globalMaxLikelihood;

            return fullModel.AggregateProbability;
        }

        private DiscreteProbabilityModel GetBaseModel(ILambdaModel lambdaModel, MatcherTargetInfo targetInfo, Hit hit, ICandidateProteoform candidateProteoform, Tolerance tolerance)
        {
            FragmentationMethod fragmentationMethod = targetInfo.FragmentationMethod;

            IonType[] allIonTypes = targetInfo.ShiftedFragments.Iontypes;
            IList<IonType> nIonTypes = allIonTypes.Where(i => i.Terminus == Terminus.N).ToList();
            IList<IonType> cIonTypes = allIonTypes.Where(i => i.Terminus == Terminus.C).ToList();
            
            var baseProbabilities = new LogSpaceBinner(_logBinSize);

            double nTheoreticalMass = 0;
            // The C-terminal mass starts at the proteoform mass minus water and shrinks as
            // residues move to the N side; the N-terminal mass starts at 0 and grows by the same
            // masses.
            double cTheoreticalMass = candidateProteoform.Proteoform.GetMass(targetInfo.PrecursorMassType) - _coreInformationProvider.GetWaterMass(targetInfo.PrecursorMassType);

            Quad omegaMass = lambdaModel.CalculateOmegaNoiseMass(hit.Proteoform.GetMass(targetInfo.PrecursorMassType), hit.FragmentCoverage.MatchingPrecursor?.Mass);
            Quad largestAllowedFragment = targetInfo.ShiftedFragments.OriginalFragments.Max(n => n.Mass);
            // The noise width starts as the whole mass range up to the largest fragment. Each
            // fragment's width is subtracted from it, and what remains is the noise region.
            Quad omegaNoiseWidth = largestAllowedFragment;
            // The total area starts with the noise area and gains each fragment's area; it later
            // normalises all values.
            Quad totalArea = omegaMass * lambdaModel.OmegaNoise;

            // Each adjacent residue pair is one cleavage site, so there are Length − 1 sites. N
            // and C ion types use their own running mass at each site.
            for (int i = 0; i < candidateProteoform.Length - 1; i++)
            {
                IResidue nAminoAcid = candidateProteoform.FullLengthAminoAcids[i];
                IResidue cAminoAcid = candidateProteoform.FullLengthAminoAcids[i + 1];

                double mass = nAminoAcid.GetMass(targetInfo.FragmentMassType);
                nTheoreticalMass += mass;
                cTheoreticalMass -= mass;

                foreach (IonType type in nIonTypes)
                {
                    ApplyFragmentProbability(lambdaModel, tolerance, nAminoAcid, cAminoAcid, type, nTheoreticalMass, fragmentationMethod, baseProbabilities,
                        largestAllowedFragment, ref omegaNoiseWidth, ref totalArea);
                }

                foreach (IonType type in cIonTypes)
                {
                    ApplyFragmentProbability(lambdaModel, tolerance, nAminoAcid, cAminoAcid, type, cTheoreticalMass, fragmentationMethod, baseProbabilities,
                        largestAllowedFragment, ref omegaNoiseWidth, ref totalArea);
                }
            }

            // The remaining noise width, as a fraction of the largest fragment mass, becomes the
            // probability of scoring at the noise level.
            omegaNoiseWidth.Divide(largestAllowedFragment);
            baseProbabilities.Add(lambdaModel.OmegaNoise, omegaNoiseWidth);

            var probabilityModel = new DiscreteProbabilityModel(baseProbabilities, Quad.Zero);
            // Every value is divided by the total area; the probabilities stay as they are.
            return probabilityModel.Divide(totalArea);
        }

        private void ApplyFragmentProbability(ILambdaModel lambdaModel, Tolerance tolerance, IResidue nAminoAcid, IResidue cAminoAcid,
            IonType ionType, double nTheoreticalMass, FragmentationMethod fragmentationMethod, LogSpaceBinner probabilities,
            Quad largestAllowedFragment, ref Quad omegaNoiseWidth, ref Quad totalArea)
        {
            var area = lambdaModel.GetArea(nAminoAcid, cAminoAcid, ionType, nTheoreticalMass, tolerance, fragmentationMethod);
            var height = lambdaModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, nTheoreticalMass, nTheoreticalMass, tolerance, fragmentationMethod);
            // If the lambda model's score adds OmegaNoise on top of the bare height, subtracting
            // it leaves the bare height, and area / height gives the fragment's width. For
            // example, area 0.04 over a bare height of 2 gives 0.02.
            var probability = area / (height - lambdaModel.OmegaNoise);

            // The width is subtracted in mass units, before normalisation, so it matches the noise
            // width's starting value.
            omegaNoiseWidth.Subtract(probability);

            totalArea.Add(area);

            // Dividing by the largest fragment mass puts fragment and noise probabilities on one
            // scale.
            probability.Divide(largestAllowedFragment);

            probabilities.Add(height, probability);
        }

        private DiscreteProbabilityModel GetFullModel(DiscreteProbabilityModel baseProbabilityModel, int totalFragments, Quad likelihood)
        {
            // Opposite infinities make the first value set both bounds.
            Quad worstScore = Quad.PositiveInfinity;
            Quad bestScore = Quad.NegativeInfinity;

            foreach (ValueProbabilityPair pair in baseProbabilityModel.Probabilities)
            {
                Quad value = pair.Value;
                if (value < worstScore)
                    worstScore = value;
                if (value > bestScore)
                    bestScore = value;
            }

            DiscreteProbabilityModel fullModel = GetFullModel(baseProbabilityModel, totalFragments, totalFragments, likelihood, worstScore, bestScore);
            return fullModel;
        }

        private DiscreteProbabilityModel GetFullModel(DiscreteProbabilityModel probabilityModel, int totalFragments, int currentFragments, Quad likelihood, Quad worstScore, Quad bestScore)
        {
            if (currentFragments == 1)
                return probabilityModel;

            // This is exponentiation by halving. For 5 fragments the recursion goes 5 → 2 → 1; 2 =
            // 1⊗1, 4 = 2⊗2, and 5 = 4⊗1.
            int numToConvolute = currentFragments / 2;
            DiscreteProbabilityModel distribution = GetFullModel(probabilityModel, totalFragments, numToConvolute, likelihood, worstScore, bestScore);

            DiscreteProbabilityModel result;
            if (currentFragments % 2 == 1)
            {
                // The squared half covers currentFragments − 1 factors, so the pruning bounds
                // still allow for the one base factor that remains.
                result = distribution.ConvoluteWithSelf(totalFragments, currentFragments - 1, likelihood, worstScore, bestScore);
                result = result.Convolute(probabilityModel, totalFragments, currentFragments, likelihood, worstScore, bestScore);
            }
            else
            {
                // At the top level currentFragments equals totalFragments, so the bounds use power
                // 0 and every pair is decided into the aggregate or dropped.
                result = distribution.ConvoluteWithSelf(totalFragments, currentFragments, likelihood, worstScore, bestScore);
            }

            return result;
        }

        /// <summary>
        /// This reports the 1e-300 floor, not the global minimum used to clamp Transform.
        /// </summary>
        public Quad WorstLikelihood => MinimumAllowedValue;
    }
}
