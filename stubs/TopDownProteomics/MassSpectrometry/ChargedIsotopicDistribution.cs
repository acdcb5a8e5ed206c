// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Linq;

namespace TopDownProteomics.MassSpectrometry
{
    /// <summary>
    /// An isotope pattern at one charge: m/z and intensity arrays, the neutral monoisotopic mass,
    /// the charge and the charge carrier used (a proton by default).
    /// </summary>
    public class ChargedIsotopicDistribution : IChargedIsotopicDistribution
    {
        private readonly double[] _mz;
        private readonly double[] _intensity;

        public ChargedIsotopicDistribution(double monoisotopicMass, double[] mz, double[] intensity, int charge,
            double chargeCarrier = Utility.Proton)
        {
            if (mz.Length != intensity.Length)
                throw new ArgumentException("m/z and intensity arrays must have the same length.");
            MonoisotopicMass = monoisotopicMass;
            _mz = mz;
            _intensity = intensity;
            Charge = charge;
            ChargeCarrier = chargeCarrier;
        }

        public int Charge { get; }
        public double ChargeCarrier { get; }
        public double MonoisotopicMass { get; }
        public double MonoisotopicMz => Utility.ConvertMassToMz(MonoisotopicMass, Charge, ChargeCarrier);
        public int Length => _mz.Length;
        public double FirstMz => _mz.Length > 0 ? _mz[0] : 0;
        public double LastMz => _mz.Length > 0 ? _mz[_mz.Length - 1] : 0;

        /// <summary>The stored array itself, so callers can shift it in place.</summary>
        public double[] GetMz() => _mz;
        public double[] GetIntensity() => _intensity;

        /// <summary>Keeps the most intense points, still in m/z order.</summary>
        public IChargedIsotopicDistribution CloneWithMostIntensePoints(int numberOfPoints)
        {
            var keep = Enumerable.Range(0, _mz.Length)
                .OrderByDescending(i => _intensity[i])
                .Take(Math.Max(0, numberOfPoints))
                .OrderBy(i => i)
                .ToArray();
            return new ChargedIsotopicDistribution(MonoisotopicMass, keep.Select(i => _mz[i]).ToArray(),
                keep.Select(i => _intensity[i]).ToArray(), Charge, ChargeCarrier);
        }

        public IChargedIsotopicDistribution CloneAndShift(double shiftMz)
        {
            return new ChargedIsotopicDistribution(MonoisotopicMass + shiftMz * Math.Abs(Charge), _mz.Select(x => x + shiftMz).ToArray(),
                (double[])_intensity.Clone(), Charge, ChargeCarrier);
        }
    }
}
