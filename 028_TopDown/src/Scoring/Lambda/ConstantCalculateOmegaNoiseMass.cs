/*
 * Returns a fixed omega noise mass: every call gives back the constructor's value, whatever
 * theoretical or observed mass is passed in.
 */
namespace TopDown.Scoring.Lambda
{
    using Interfaces;
    using Search;

    public class ConstantCalculateOmegaNoiseMass : IOmegaNoiseCalculator
    {
        private readonly double _omegaNoiseMass;

        public ConstantCalculateOmegaNoiseMass(double omegaNoiseMass)
        {
            _omegaNoiseMass = omegaNoiseMass;
        }

        public double CalculateOmegaNoiseMass(double theoreticalMass, double? observedMass)
        {
            return _omegaNoiseMass;
        }
    }
}
