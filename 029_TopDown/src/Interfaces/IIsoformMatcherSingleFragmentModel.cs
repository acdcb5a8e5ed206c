/*
 * Extends the fragment model with a noise term, OmegaNoise, and its area at a theoretical mass.
 */
using Quadruple;

namespace TopDown.Interfaces
{
    public interface IIsoformMatcherSingleFragmentModel : IIsoformMatcherFragmentModel
    {
        Quad OmegaNoise { get; }

        Quad GetOmegaNoiseArea(double theoreticalMass);
        
        new Quad GetBestPossibleFragmentScore();
    }
}
