/*
 * Scores fragments whose observed mass lies a whole number of isotope steps, up to a configured
 * maximum, away from the theoretical mass, by wrapping another fragment model. An exact match
 * passes straight to the wrapped model's score. An offset match scales that score by a weight that
 * shrinks sixfold per step. Areas and permissible regions are scaled by the summed weights of
 * every offset from minus the maximum to plus it, so they include these extra matches.
 */
using System;
using Quadruple;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Search;

namespace TopDown.Scoring.Lambda
{
    // Extends the original fragment model to also match fragments that are off by a number of isotopes.
    public class IsotopeOffsetsFragmentModel : IFragmentModel
    {
        /// <summary>
        /// Inner model whose scores, areas and regions are reweighted here.
        /// </summary>
        private readonly IFragmentModel _fragmentModel;
        private readonly int _maxIsotopeOffsets;
        /// <summary>
        /// Mass of one isotope step, read once at construction and used for every shifted check.
        /// </summary>
        private readonly double _isotopeOffsetMass;

        public IsotopeOffsetsFragmentModel(IFragmentModel fragmentModel, SearchParameters searchParameters, ICoreInformationProvider coreInformationProvider)
        {
            _fragmentModel = fragmentModel;
            _maxIsotopeOffsets = searchParameters.MaximumFragmentIsotopeOffsets;
            _isotopeOffsetMass = coreInformationProvider.GetIsotopeDifferenceMass();
        }

        /// <summary>
        /// Checks the unshifted theoretical mass first, then walks offsets only in the direction
        /// the sign of the tolerance check points to.
        /// </summary>
        public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, double observedMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            var toleranceCheck = tolerance.IsWithinTolerance(theoreticalMass, observedMass);

            if (toleranceCheck == 0)
            {
                return _fragmentModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass, tolerance, fragmentationMethod);
            }

            // A positive check leads to trying theoretical masses lowered by 1 up to the maximum
            // number of isotope steps.
            if (toleranceCheck > 0)
            {
                for (var i = 1; i <= _maxIsotopeOffsets; i++)
                {
                    toleranceCheck = tolerance.IsWithinTolerance(theoreticalMass - i * _isotopeOffsetMass, observedMass);

                    // The sign flipped without a match, so no larger step is tried and the score
                    // is zero.
                    if (toleranceCheck < 0)
                    {
                        return (Quad)0;
                    }

                    if (toleranceCheck == 0)
                    {
                        // The offset weight, for example 1/6 when i is 1, multiplies the inner
                        // score computed at the unshifted theoretical mass.
                        return (Quad)GetOffByNWeight(-i, theoreticalMass) * _fragmentModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass, tolerance, fragmentationMethod);
                    }
                }

                return (Quad)0;
            }

            // A negative check is the mirror case, raising the theoretical mass one step at a
            // time.
            for (var i = 1; i <= _maxIsotopeOffsets; i++)
            {
                toleranceCheck = tolerance.IsWithinTolerance(theoreticalMass + i * _isotopeOffsetMass, observedMass);

                if (toleranceCheck > 0)
                {
                    return (Quad)0;
                }

                if (toleranceCheck == 0)
                {
                    return (Quad)GetOffByNWeight(i, theoreticalMass) * _fragmentModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass, tolerance, fragmentationMethod);
                }
            }

            // No offset up to the maximum came within tolerance.
            return (Quad)0;
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            // Scales the inner area by the total weight of all offsets, matching the extra scores
            // that GetFragmentScore can return.
            return GetTotalWeight(theoreticalMass) * _fragmentModel.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType[] ionTypes, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            var result = (Quad)0;

            // Sums the per-ion-type areas, so an empty array gives zero.
            foreach (var ionType in ionTypes)
            {
                result.Add(GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod));
            }

            return result;
        }

        public FragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            var fragmentPermissibleRegion = _fragmentModel.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);

            var totalWeight = GetTotalWeight(theoreticalMass);

            // Area and height grow by the total weight, while the width is kept from the inner
            // region.
            return new FragmentPermissibleRegion(fragmentPermissibleRegion.Area * totalWeight, fragmentPermissibleRegion.Height * totalWeight, fragmentPermissibleRegion.Width);
        }

        private Quad GetTotalWeight(double theoreticalMass)
        {
            var totalWeight = (Quad)0;

            // Sums weights from -max to max, including zero; with max 2 this gives 1 + 2/6 + 2/36
            // ≈ 1.389, and with max 0 it gives 1.
            for (var i = -_maxIsotopeOffsets; i <= _maxIsotopeOffsets; i++)
            {
                totalWeight.Add(GetOffByNWeight(i, theoreticalMass));
            }

            return totalWeight;
        }

        public Quad GetBestPossibleFragmentScore()
        {
            return _fragmentModel.GetBestPossibleFragmentScore();
        }

        private double GetOffByNWeight(int n, double theoreticalMass)
        {
            // Offsets of 0, ±1 and ±2 get weights of 1, 1/6 and 1/36.
            return 1/Math.Pow(6, Math.Abs(n));
        }
    }
}
