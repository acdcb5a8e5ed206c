// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDownProteomics.MassSpectrometry
{
    /// <summary>A neutral isotope pattern. The arrays are used as given (callers shift them in place).</summary>
    public class IsotopicDistribution : IIsotopicDistribution
    {
        private readonly double[] _masses;
        private readonly double[] _intensities;

        public IsotopicDistribution(double monoisotopicMass, IList<double> masses, IList<double> intensities)
        {
            if (masses.Count != intensities.Count)
                throw new ArgumentException("Masses and intensities must have the same length.");
            MonoisotopicMass = monoisotopicMass;
            _masses = masses as double[] ?? masses.ToArray();
            _intensities = intensities as double[] ?? intensities.ToArray();
        }

        public double MonoisotopicMass { get; }
        public int Length => _masses.Length;
        public IList<double> Masses => _masses;
        public IList<double> Intensities => _intensities;

        public IChargedIsotopicDistribution CreateChargedDistribution(int charge, bool positiveCharge = true)
        {
            int z = positiveCharge ? Math.Abs(charge) : -Math.Abs(charge);
            return new ChargedIsotopicDistribution(MonoisotopicMass, _masses.Select(m => Utility.ConvertMassToMz(m, z)).ToArray(),
                (double[])_intensities.Clone(), z);
        }

        public IIsotopicDistribution CloneAndShift(double shift)
        {
            return new IsotopicDistribution(MonoisotopicMass + shift, _masses.Select(m => m + shift).ToArray(), (double[])_intensities.Clone());
        }
    }
}
