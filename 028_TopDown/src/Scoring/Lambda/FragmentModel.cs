/*
 * A fragment model whose score is only the cleavage likelihood for the flanking residues, the ion
 * type and the fragmentation method; the masses and tolerance passed in do not change the height.
 * An area treats each fragment as a rectangle of that height with a width of twice the mass
 * tolerance at the theoretical mass. The permissible region bundles the area, height and width
 * from that same computation.
 */
namespace TopDown.Scoring.Lambda
{
    using InstrumentData;
    using Quadruple;
    using Results;
    using Search;
    using TopDown.Biochemistry;
    using Interfaces;

    public class FragmentModel : IFragmentModel
    {
        private readonly ICleavageLikelihoods _cleavageLikelihoods;

        public FragmentModel
            (
                ICleavageLikelihoods cleavageLikelihoods
            )
        {
            _cleavageLikelihoods = cleavageLikelihoods;
        }

        public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass, double observedMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            Quad result = _cleavageLikelihoods.GetCleavageLikelihood(nAminoAcid, cAminoAcid, ionType, fragmentationMethod);

            return result;
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            // The theoretical mass is also passed as the observed mass; because the score ignores
            // masses, this is the peak height.
            Quad height = GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, theoreticalMass, tolerance, fragmentationMethod);
            Quad width = GetWidth(tolerance, theoreticalMass);

            return GetArea(height, width);
        }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType[] ionTypes, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            // Accumulates each ion type's area at the same theoretical mass; an empty array gives
            // 0.
            Quad result = 0;
            for (int i = 0; i < ionTypes.Length; i++)
            {
                result.Add(GetArea(nAminoAcid, cAminoAcid, ionTypes[i], theoreticalMass, tolerance, fragmentationMethod));
            }

            return result;
        }

        public FragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod)
        {
            Quad height = GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, theoreticalMass, tolerance, fragmentationMethod);
            Quad width = GetWidth(tolerance, theoreticalMass);

            return new FragmentPermissibleRegion
                (
                    GetArea(height, width),
                    height,
                    width
                );
        }

        private Quad GetWidth(Tolerance tolerance, double theoreticalMass)
        {
            // The window spans the tolerance on each side of the theoretical mass; if GetTolerance
            // returns 0.01 for this mass, the width is 0.02.
            return 2.0 * tolerance.GetTolerance(theoreticalMass);
        }

        private Quad GetArea(Quad height, Quad width)
        {
            Quad result = height * width;
            return result;
        }

        /// <summary>
        /// Every fragment score here is a cleavage likelihood, so the highest cleavage likelihood
        /// serves as the best score.
        /// </summary>
        public Quad GetBestPossibleFragmentScore()
        {
            return _cleavageLikelihoods.GetHighestLikelihood();
        }
    }
}
