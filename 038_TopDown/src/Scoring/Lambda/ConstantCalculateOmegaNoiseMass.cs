/*
 * Implements IOmegaNoiseCalculator with a fixed value: the number given to the constructor is
 * returned on every call, whatever theoretical or observed mass is passed, including a null
 * observed mass.
 */
using TopDown.MassSpectrometry;
using TopDown.Search;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using TopDownProteomics.Proteomics.ProteinModification;

namespace TopDown.Scoring.Lambda
    {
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
