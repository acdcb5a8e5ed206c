/*
 * Gives precursor likelihoods as Quad values, with best and worst bounds; the observed mass may be
 * null.
 */
using Quadruple;

namespace TopDown.Interfaces
{
    public interface IPrecursorModel
    {
        Quad WorstPrecursorLikelihood { get; }
        Quad BestPrecursorLikelihood { get; }
        Quad GetPrecursorLikelihoodAtMass(double theoreticalMass, double? observedMass);
    }
}
