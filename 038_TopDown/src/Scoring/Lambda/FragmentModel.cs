/*
 * Base fragment model: a fragment's height is the cleavage likelihood of its two flanking residues
 * under the fragmentation method, its width is twice the tolerance at the theoretical mass, and
 * its area is height times width. GetFragmentPermissibleRegion packages all three values, the
 * multi-ion GetArea sums single-ion areas, and the best possible score comes straight from the
 * likelihood source. Masses never change the height; only the width depends on mass.
 */
using Quadruple;
using TopDown.Interfaces;
using TopDownProteomics.Biochemistry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;
using TopDown.MassSpectrometry;


namespace TopDown.Scoring.Lambda
    {
    /// <summary>
    ///     Creates a likelihood score that a candidate fragment is reliable given the amino acids.
    /// </summary>
    /// <remarks>
    ///     this class returns unnormalized heights and widths.
    ///     The maxes must be normalized across candidate "likelihoods" as many are created during each scan.
    /// </remarks>
    public class FragmentModel : IFragmentModel
        {
        /// <summary>
        /// Supplies every height. With CleavageLikelihoods the ion type is ignored, so all ion
        /// types get the same height.
        /// </summary>
        private readonly ICleavageLikelihoods _cleavageLikelihoods;

        public FragmentModel(ICleavageLikelihoods cleavageLikelihoods)
            {
            _cleavageLikelihoods = cleavageLikelihoods;
            }

        public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass,
            double observedMass, ITolerance tolerance, string fragmentationMethod)
            {
            return _cleavageLikelihoods.GetCleavageLikelihood(nAminoAcid, cAminoAcid, ionType, fragmentationMethod);
            }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass,
            ITolerance tolerance, string fragmentationMethod)
            {
            // The theoretical mass is passed as the observed mass as well. This has no effect,
            // because the score reads neither mass.
            Quad height = GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, theoreticalMass, tolerance, fragmentationMethod);
            Quad width = GetWidth(tolerance, theoreticalMass);
            return GetArea(height, width);
            }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType[] ionTypes, double theoreticalMass,
            ITolerance tolerance, string fragmentationMethod)
            {
            var area = (Quad)0;
            // Every ion type is evaluated at the same theoretical mass, and an empty array leaves
            // the area at 0.
            for (int i = 0; i < ionTypes.Length; i++)
                {
                area.Add(GetArea(nAminoAcid, cAminoAcid, ionTypes[i], theoreticalMass, tolerance, fragmentationMethod));
                }
            return area;
            }

        public IFragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid,
            IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
            Quad fragmentHeight = GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass, theoreticalMass,
                tolerance, fragmentationMethod);
            Quad fragmentWidth = GetWidth(tolerance, theoreticalMass);

            return new FragmentPermissibleRegion(GetArea(fragmentHeight, fragmentWidth), fragmentHeight, fragmentWidth);
            }

        private Quad GetWidth(ITolerance tolerance, double theoreticalMass)
            {
            // For example, if GetTolerance returns 0.01 at this mass, the width is 0.02.
            return 2 * tolerance.GetTolerance(theoreticalMass);
            }

        private Quad GetArea(Quad height, Quad width)
            {
            return height * width;
            }

        public Quad GetBestPossibleFragmentScore()
            {
            return (Quad)_cleavageLikelihoods.GetHighestLikelihood();
            }
        }
    }
