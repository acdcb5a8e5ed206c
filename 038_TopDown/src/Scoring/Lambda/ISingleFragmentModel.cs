using Quadruple;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// A fragment model with a noise term spread over the mass range.
    /// </summary>
    public interface ISingleFragmentModel : IFragmentModel
    {
        Quad OmegaNoise { get; }

        Quad GetOmegaNoiseArea(double theoreticalMass);
    }
}
