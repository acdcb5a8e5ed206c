/*
 * Gives fragment match scores and integrated areas as Quad values, using the residues on each side
 * of the cleavage, the ion type, the theoretical mass, a tolerance and the fragmentation method.
 */
using Quadruple;
using TopDown.MassSpectrometry;

namespace TopDown.Interfaces
{
    public interface IIsoformMatcherFragmentModel
    {
        Quad GetFragmentScore(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType,
                              double theoreticalMass, double observedMass, Tolerance tolerance, FragmentationMethod fragmentationMethod);
        
        /// <summary>
        /// This overload takes several ion types at once, where the next one takes a single ion
        /// type.
        /// </summary>
        Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType[] ionTypes,
                     double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod);
        
        Quad GetArea(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, double theoreticalMass, Tolerance tolerance, FragmentationMethod fragmentationMethod);

        Quad GetBestPossibleFragmentScore();
    }
}
