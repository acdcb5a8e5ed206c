/*
 * Adds a constant omega noise level to a wrapped fragment model: every fragment score and the best
 * possible score are raised by the same amount. Areas and permissible regions come straight from
 * the wrapped model without the noise. The noise area over a mass range is the noise height times
 * that mass.
 */
namespace TopDown.Scoring.Lambda
{
    using InstrumentData;
    using Quadruple;
    using Results;
    using Search;
    using TopDown.Biochemistry;
    using Interfaces;

    public class SingleFragmentModel : ISingleFragmentModel
    {
        private readonly IFragmentModel _fragmentModel;
        private readonly Quad _omegaNoise;

        public SingleFragmentModel
            (
                double omegaNoise,
                IFragmentModel fragmentModel
            )
        {
            _omegaNoise = omegaNoise;
            _fragmentModel = fragmentModel;
        }

        public Quad OmegaNoise => _omegaNoise;

        public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, double observedMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            // The noise is added after the wrapped score, so an unmatched-looking fragment still
            // scores at least the wrapped score plus the noise.
            Quad result = _fragmentModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, observedMass, tolerance, fragmentationMethod) + _omegaNoise;

            return result;
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            return _fragmentModel.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType[] ionTypes, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            Quad result = Quad.Zero;
            for (int i = 0; i < ionTypes.Length; i++)
            {
                // Each ion type's area is taken at the theoretical mass plus that type's
                // monoisotopic shift, whereas the single-type overload uses the mass as given; an
                // empty array gives zero.
                result.Add(GetArea(nAminoAcid, cAminoAcid, ionTypes[i], theoreticalMass + ionTypes[i].MonoisotopicShift, tolerance, fragmentationMethod));
            }

            return result;
        }

        public FragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            return _fragmentModel.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType, theoreticalMass, tolerance, fragmentationMethod);
        }

        public Quad GetOmegaNoiseArea(double theoreticalMass)
        {
            // A noise height of 0.001 over a mass of 20000 gives an area of 20.
            return _omegaNoise * theoreticalMass;
        }

        public Quad GetBestPossibleFragmentScore()
        {
            // This matches GetFragmentScore, which also adds the noise to the wrapped score.
            return OmegaNoise + _fragmentModel.GetBestPossibleFragmentScore();
        }
    }
}
