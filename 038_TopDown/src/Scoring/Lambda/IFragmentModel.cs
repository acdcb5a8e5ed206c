using Quadruple;
using TopDown.Interfaces;
using TopDown.MassSpectrometry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// Scores one cleavage between two residues for an ion type, and gives the area of its
    /// permissible region within the tolerance.
    /// </summary>
    public interface IFragmentModel
    {
        Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass,
            double observedMass, ITolerance tolerance, string fragmentationMethod);

        Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, double theoreticalMass,
            ITolerance tolerance, string fragmentationMethod);

        Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IIonType[] ionTypes, double theoreticalMass,
            ITolerance tolerance, string fragmentationMethod);

        IFragmentPermissibleRegion GetFragmentPermissibleRegion(IResidue nAminoAcid, IResidue cAminoAcid,
            IIonType ionType, double theoreticalMass, ITolerance tolerance, string fragmentationMethod);

        Quad GetBestPossibleFragmentScore();
    }
}
