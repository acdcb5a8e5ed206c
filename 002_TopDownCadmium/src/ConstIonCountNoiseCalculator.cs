/*
 * Builds a noise model over a mass range by assuming a fixed ion count. Each sample mass gets a
 * density from two normal kernels, placed at its lowest and highest charge states inside the
 * configured m/z window, and that density is scaled by the ion count. The overload taking arrays
 * plus a range does the work; the other two only derive its inputs, taking the range from the
 * first and last m/z values. Sample masses come from GetMassSample and charge bounds from
 * FindChargeRange, and the spectrum's intensities are not read.
 */
using System;
using TopDown.Cadmium.Kernel;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.Cadmium
{
    /// <summary>
    /// Represents a noise calculator that always assumes an ion count.
    /// </summary>
    public class ConstIonCountNoiseCalculator : INoiseCalculator
    {
        private double _ionCount;
        private double _minMz;
        private double _maxMz;
        private int _numSamples;
        private IBandwidthCalculator _bandwidthCalculator;
        private ICoreInformationProvider _coreInformationProvider;

        public ConstIonCountNoiseCalculator(double ionCount, double minMz, double maxMz, int numSamples, IBandwidthCalculator bandwidthCalculator, ICoreInformationProvider coreInformationProvider)
        {
            _ionCount = ionCount;
            _minMz = minMz;
            _maxMz = maxMz;
            _numSamples = numSamples;
            _bandwidthCalculator = bandwidthCalculator;
            _coreInformationProvider = coreInformationProvider;
        }

        public ISampledNoise CalculateNoise(IMzIntensityData mzIntensityData)
        {
            return CalculateNoise(mzIntensityData.GetMz(), mzIntensityData.GetIntensity());
        }

        public ISampledNoise CalculateNoise(double[] mz, double[] intensity)
        {
            // An empty m/z array throws IndexOutOfRangeException here; the first and last values
            // bound the sampled range.
            double startMZ = mz[0];
            double endMZ = mz[mz.Length - 1];
            return CalculateNoise(mz, intensity, startMZ, endMZ);
        }

        public ISampledNoise CalculateNoise(double[] mz, double[] intensity, double startMZ, double endMz)
        {
            // calculate density
            double[] masses = new double[_numSamples];
            double[] noiseInt = new double[_numSamples];
            double[] noiseBase = new double[_numSamples];
            for (int i = 0; i < _numSamples; i++)
            {
                double mass = GetMassSample(startMZ, endMz, _numSamples, i);
                (int lowestCharge, int highestCharge) = FindChargeRange(mass, _minMz, _maxMz);
                double mzHigh = ProteomicsUtility.ConvertMassToMz(mass, highestCharge, 1.007276466);
                double mzLow = ProteomicsUtility.ConvertMassToMz(mass, lowestCharge, 1.007276466);
                var kdeHigh = new NormalKDE(mzHigh, highestCharge, _bandwidthCalculator);
                var kdeLow = new NormalKDE(mzLow, lowestCharge, _bandwidthCalculator);
                // Each kernel is built for one charge, and the noise at this mass is whichever of
                // the two densities is larger, not their sum.
                double kdeNoise = Math.Max(kdeHigh.Density(mass), kdeLow.Density(mass));
                masses[i] = mass;
                // Noise height is the density times the fixed ion count, with a baseline of zero.
                noiseInt[i] = kdeNoise * _ionCount;
                noiseBase[i] = 0;
            }

            return new SampledNoise(masses, noiseInt, noiseBase);
        }

        private (int lowestCharge, int highestCharge) FindChargeRange(double mass, double mzMin, double mzMax)
        {
            // Dividing the mass by an m/z bound minus one hydrogen mass gives the charge that puts
            // the ion exactly at that bound. Rounding up against the upper bound and down against
            // the lower keeps both charges inside the window. The upper-bound result, which is the
            // smaller charge, is returned first.
            int highestCharge =
                (int) Math.Ceiling(mass / (mzMax - _coreInformationProvider.GetHydrogenMass(MassType.Monoisotopic)));
            int lowestCharge =
                (int) Math.Floor(mass / (mzMin - _coreInformationProvider.GetHydrogenMass(MassType.Monoisotopic)));
            return (highestCharge, lowestCharge);
        }

        private double GetMassSample(double minMass, double maxMass, int numSamples, int currentSample)
        {
            // Samples are evenly spaced in 1/mass, so they crowd toward the low end. With minMass
            // 1000, maxMass 2000 and two samples, the step in 1/m is 0.00025, giving 1000 and
            // about 1333.3; maxMass itself is never reached because currentSample stops at
            // numSamples - 1.
            double inverseMinM = 1 / minMass;
            double inverseMaxM = 1 / maxMass;
            double direceDelta = (inverseMinM - inverseMaxM) / numSamples;
            double inverseDirectM = inverseMinM - (currentSample * direceDelta);
            return 1 / inverseDirectM;
        }
    }
}
