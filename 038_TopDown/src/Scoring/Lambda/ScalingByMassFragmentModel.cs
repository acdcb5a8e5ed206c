/*
 * Wraps another fragment model and multiplies its score, its area, and its permissible-region
 * height and area by a factor that depends on theoretical mass. The factor is 1 below the starting
 * mass, the end multiplier above the ending mass, and changes linearly in between. Width and the
 * best possible score pass through unscaled.
 */
using Quadruple;
using TopDown.Interfaces;
using TopDownProteomics.Biochemistry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;
using TopDown.MassSpectrometry;

namespace TopDown.Scoring.Lambda
    {
    public class ScalingByMassFragmentModel : IFragmentModel
        {
        private readonly double _endMultiplier;
        private readonly double _endingMass;
        private readonly double _startingMass;
        private readonly IFragmentModel _fragmentModel;

        public ScalingByMassFragmentModel(IFragmentModel fragmentModel, double startingMass, double endingMass, double endMultiplier)
            {
                _fragmentModel = fragmentModel;
                _startingMass = startingMass;
                _endingMass = endingMass;
                _endMultiplier = endMultiplier;
            }

        public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass,
            double observedMass, ITolerance tolerance, string fragmentationMethod)
            {
            return _fragmentModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass,
                observedMass, tolerance, fragmentationMethod)
                *(Quad)GetScalar(theoreticalMass);

            }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass,
            ITolerance tolerance, string fragmentationMethod)
            {
            return _fragmentModel.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass,
                tolerance, fragmentationMethod)*(Quad)GetScalar(theoreticalMass);
            }

        /// <summary>
        /// Calls this class's own single-ion GetArea, so each ion type's area is scaled. An empty
        /// array gives 0.
        /// </summary>
        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType[] ionTypes, double theoreticalMass,
            ITolerance tolerance, string fragmentationMethod)
            {
            var area = (Quad)0;
            for (int i = 0; i < ionTypes.Length; i++)
                {
                area.Add(GetArea(nAminoAcid, cAminoAcid, ionTypes[i], theoreticalMass, tolerance, fragmentationMethod));
                }
            return area;
            }

        public IFragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid,
            IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {

            IFragmentPermissibleRegion perm = _fragmentModel.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType,
                theoreticalMass, tolerance, fragmentationMethod);
            double scalar = GetScalar(theoreticalMass);

            // Width is left unscaled. Area and height are therefore scaled by the same factor, so
            // area still equals height times width whenever it did for the inner region.
            return new FragmentPermissibleRegion(perm.Area*(Quad)scalar,perm.Height*(Quad)scalar,perm.Width);
            }

        public Quad GetBestPossibleFragmentScore()
            {
            return _fragmentModel.GetBestPossibleFragmentScore();
            }

        /// <summary>
        /// Worked example: start 1000, end 3000, multiplier 0.5 and mass 2000 give 1 - (1000 / 2000
        /// * 0.5) = 0.75. The formula gives 1 at the start mass and the multiplier at the end mass,
        /// so the factor is continuous. The division requires endingMass and startingMass to
        /// differ.
        /// </summary>
        private double GetScalar(double theoreticalMass)
            {
            if (theoreticalMass < _startingMass)
                return 1;
            if (theoreticalMass > _endingMass)
                return _endMultiplier;

            return 1 - ((theoreticalMass - _startingMass) / (_endingMass - _startingMass) * (1 - _endMultiplier));
            }
        }

    }
