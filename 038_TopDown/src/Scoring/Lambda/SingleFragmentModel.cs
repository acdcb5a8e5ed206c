/*
 * Wraps a fragment model and adds a constant omega noise term to each fragment score and to the
 * best possible score. Areas and permissible regions come from the wrapped model without the
 * noise. The noise's own area is given separately by GetOmegaNoiseArea as noise times mass.
 */
using System;
using Quadruple;
using TopDown.Interfaces;
using TopDownProteomics.Biochemistry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;
using TopDownProteomics.Chemistry;
using TopDown.MassSpectrometry;

namespace TopDown.Scoring.Lambda
    {
    /// <summary>
    ///     Single fragment model returns heights and widths in the area.
    ///     single fragment models only require omega noise as the extra terms.
    /// </summary>
    public class SingleFragmentModel : ISingleFragmentModel
        {
        private readonly IFragmentModel _fragmentModel;
        
        private readonly Quad _omegaNoise;

        public SingleFragmentModel(double omegaNoise, IFragmentModel fragmentModel)
            {
            _omegaNoise = (Quad)omegaNoise;
            _fragmentModel = fragmentModel;
            
            }


        public Quad OmegaNoise
            {
            get { return _omegaNoise; }
            }

        public Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass,
            double observedMass, ITolerance tolerance, string fragmentationMethod)
            {
            // The noise is added, not multiplied, so a fragment whose inner score is 0 still
            // scores omegaNoise.
            return _fragmentModel.GetFragmentScore(nAminoAcid, cAminoAcid, ionType, theoreticalMass,
                observedMass, tolerance, fragmentationMethod) + _omegaNoise;
            }

        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass,
            ITolerance tolerance, string fragmentationMethod)
            {
            return _fragmentModel.GetArea(nAminoAcid, cAminoAcid, ionType, theoreticalMass,
                tolerance, fragmentationMethod);
            }

        /// <summary>
        /// Unlike FragmentModel's overload, each ion type is evaluated at theoreticalMass plus that
        /// ion type's monoisotopic mass, so the wrapped model computes its width at the shifted
        /// mass. An empty array gives 0.
        /// </summary>
        public Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType[] ionTypes, double theoreticalMass,
            ITolerance tolerance, string fragmentationMethod)
            {
            Quad area = Quad.Zero;
            for (int i = 0; i < ionTypes.Length; i++)
                {
                area.Add(GetArea(nAminoAcid, cAminoAcid, ionTypes[i], theoreticalMass + ionTypes[i].GetMass(MassType.Monoisotopic), tolerance, fragmentationMethod));
                }
            return area;
            }

        public IFragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid,
            IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod)
            {
            return _fragmentModel.GetFragmentPermissibleRegion(nAminoAcid, cAminoAcid, ionType, theoreticalMass,
                tolerance, fragmentationMethod);
            }

        /// <summary>
        /// Treats the noise as a constant height across a width equal to the mass: omegaNoise 0.001
        /// at mass 5000 gives 5.
        /// </summary>
        public Quad GetOmegaNoiseArea(double theoreticalMass)
            {
            return _omegaNoise*(Quad) theoreticalMass;
            }

        /// <summary>
        /// Matches GetFragmentScore, which adds the same noise to each inner score.
        /// </summary>
        public Quad GetBestPossibleFragmentScore()
            {
            return OmegaNoise + _fragmentModel.GetBestPossibleFragmentScore();
            }
        }
    }
