/*
 * Wraps another fragment model and multiplies its scores and areas by a factor that depends on
 * theoretical mass. The factor is 1 below the starting mass, the end multiplier above the ending
 * mass, and a straight-line blend in between. Permissible regions have their area and height
 * scaled but keep their width, so area still equals height times width when it does in the wrapped
 * model. The best possible score is passed through unscaled.
 */
namespace TopDown.Scoring.Lambda
{
    using InstrumentData;
    using Quadruple;
    using Results;
    using Search;
    using TopDown.Biochemistry;
    using Interfaces;

    public class ScalingByMassFragmentModel : IFragmentModel
    {
        private readonly double _endMultiplier;
        private readonly double _endingMass;
        private readonly IFragmentModel _fragmentModel;
        private readonly double _startingMass;

        public ScalingByMassFragmentModel
           (
               IFragmentModel fragmentModel,
               double startingMass,
               double endingMass,
               double endMultiplier
           )
        {
            _fragmentModel = fragmentModel;
            _startingMass = startingMass;
            _endingMass = endingMass;
            _endMultiplier = endMultiplier;
        }

        public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, double observedMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            double scalar = GetScalar(theoreticalMass);

            Quad result = _fragmentModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass, tolerance, fragmentationMethod) * scalar;

            return result;
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            double scalar = GetScalar(theoreticalMass);

            Quad result = _fragmentModel.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod) * scalar;

            return result;
        }

        /// <summary>
        /// Each ion type's area goes through this class's GetArea, so each is scaled, and all use
        /// the same mass; an empty array gives 0.
        /// </summary>
        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType[] ionTypes, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            Quad result = 0;
            for (int i = 0; i < ionTypes.Length; i++)
            {
                result.Add(GetArea(nAminoAcid, cAminoAcid, ionTypes[i], theoreticalMass, tolerance, fragmentationMethod));
            }

            return result;
        }

        public FragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            FragmentPermissibleRegion region = _fragmentModel.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);

            double scalar = GetScalar(theoreticalMass);

            // Area and height get the same factor, so their ratio, the width, is unchanged.
            return new FragmentPermissibleRegion
                (
                    region.Area * scalar,
                    region.Height * scalar,
                    region.Width
                );
        }

        public Quad GetBestPossibleFragmentScore()
        {
            // Returned without the mass factor.
            return _fragmentModel.GetBestPossibleFragmentScore();
        }

        private double GetScalar(double theoreticalMass)
        {
            if (theoreticalMass < _startingMass)
                return 1;
            if (theoreticalMass > _endingMass)
                return _endMultiplier;

            // The factor falls linearly from 1 at the starting mass to the end multiplier at the
            // ending mass. For example, a start of 1000, an end of 3000 and a multiplier of 0.5
            // give, at mass 2000, 1 − 0.5 × 0.5 = 0.75.
            return 1 - (theoreticalMass - _startingMass) / (_endingMass - _startingMass) * (1 - _endMultiplier);
        }
    }
}
