/*
 * Returns the larger of the theoretical and observed masses, or the theoretical mass when none was
 * observed; for example, 1000.5 and 1001.2 give 1001.2.
 */
using System;
using TopDown.Interfaces;

namespace TopDown.Scoring.Lambda
{
    public class TheoMassCalculateOmegaNoiseMass : IOmegaNoiseCalculator
    {
        public double CalculateOmegaNoiseMass(double theoreticalMass, double? observedMass)
        {
            if (!observedMass.HasValue)
                return theoreticalMass;

            return Math.Max(theoreticalMass, observedMass.Value);
        }
    }
}
