using System;
using System.Linq;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDownProteomics.MassSpectrometry;
using ThermoFisher.CommonCore.Data.Business;

namespace TopDown.Thermo
{
    #region Profile Data

    /// <summary>
    /// Implementation of a raw spectrum in profile format from a Thermo Scientific instrument.
    /// </summary>
    internal class RawProfileData 
        : IProfileSpectrum
    {
        private double[] _mz;
        private double[] _intensity;

        /// <summary>
        /// Initializes a new instance of the <see cref="RawProfileData"/> class;
        /// </summary>
        /// <param name="scanData">Object containing mz values and intensity values.</param>
        /// <param name="statistics">Object containing info used to create the mass range.</param> 
        /// <param name="noiseData">Values used to create the noise bass line array.</param>    
        internal RawProfileData(SegmentedScan scanData, ScanStatistics statistics, NoiseAndBaseline[] noiseData)
        {
            _mz = scanData.Positions;
            _intensity = scanData.Intensities;
            ScanRangeLow = statistics.LowMass;
            ScanRangeHigh = statistics.HighMass;
            if (noiseData != null && noiseData.Length != 0)
            {
                SampledNoise = CreateSampledNoise(noiseData);
            }
        }

        /// <summary>
        /// Returns null when there is no noise data, so a spectrum without noise keeps SampledNoise
        /// null rather than empty arrays.
        /// </summary>
        internal static ISampledNoise CreateSampledNoise(NoiseAndBaseline[] noiseData)
        {
            if (noiseData == null || noiseData.Length == 0) return null;

            var mz = new double[noiseData.Length];
            var noise = new double[noiseData.Length];
            var baseline = new double[noiseData.Length];

            for (int i = 0; i < noiseData.Length; i++)
            {
                mz[i] = noiseData[i].Mass;
                noise[i] = noiseData[i].Noise;
                baseline[i] = noiseData[i].Baseline;
            }

            // The three arrays must be flipped together so each mass keeps its own noise and
            // baseline values.
            FixNoiseArrays(ref mz, ref noise, ref baseline);

            return new SampledNoise(mz, noise, baseline);
        }

        /// <summary>
        /// Ported fix from PWiz, explanation from PWiz comments:
        /// Some of the files are sorted by m/z descending, rather than ascending. Unfortunately, even files that are wrong this way, will claim that 
        /// isValidNoiseData() returns true. The easiest solution here is to flip the arrays if they are sorted the wrong way, and then proceed as 
        /// before. Lucky for us, we still know that the array cannot be empty, <see cref="CreateSampledNoise"/> checks to make sure its length != 0
        /// </summary>
        /// <param name="mz">Ref array of mz values for the noise data.</param>
        /// <param name="intensity">Ref array of intensity values for the noise data.</param>
        /// <param name="baseline">Ref array of baseline values for the noise data.</param>
        private static void FixNoiseArrays(ref double[] mz, ref double[] intensity, ref double[] baseline)
        {
            // One point or none has no order to check.
            if (mz == null || mz.Length < 2)
                return;

            // Only the first two masses decide the order; a descending file such as 900, 800, 700
            // is reversed whole to 700, 800, 900.
            if (mz[1] < mz[0])
            {
                Array.Reverse(mz);
                Array.Reverse(intensity);
                Array.Reverse(baseline);
            }
        }

        /// <summary>
        /// Throws on an empty scan, because there is no first element to read.
        /// </summary>
        public double FirstMz
        {
            get { return _mz[0]; }
        }

        public double LastMz
        {
            get { return _mz[^1]; }
        }

        /// <summary>
        /// Returns the internal array itself, so a caller who edits it changes this spectrum.
        /// </summary>
        public double[] GetMz()
        {
            return _mz;
        }

        public double[] GetIntensity()
        {
            return _intensity;
        }

        public ISampledNoise SampledNoise { get; }

        public int Length => _mz.Length;
        public double ScanRangeLow { get; }
        public double ScanRangeHigh { get; }
    }

    #endregion

    #region Centroid Data

    /// <summary>
    /// Implementation of a centroid spectrum from a Thermo Scientific instrument.
    /// </summary>
    internal class RawCentroidData 
        : ICentroidSpectrum
    {
        private readonly double[] _mz;
        private readonly double[] _intensity;
        private readonly double[] _resolution;
        private readonly double[] _noiseFullIntensity;
        private readonly double[] _noiseFullBaseline;

        /// <summary>
        /// Initializes a new instance of the <see cref="RawCentroidData"/> class.
        /// </summary>
        /// <param name="labelData">Object containing the mz values, intensity values, noise values, baseline values, and more.</param>
        /// <param name="statistics">Object containing info used to create the mass range.</param>
        /// <param name="noiseData">Values used to create the noise bass line array.</param>
        internal RawCentroidData(CentroidStream labelData, ScanStatistics statistics, NoiseAndBaseline[] noiseData)
        {
            _mz = labelData.Masses;
            _intensity = labelData.Intensities;
            _resolution = labelData.Resolutions;
            _noiseFullIntensity = labelData.Noises;
            _noiseFullBaseline = labelData.Baselines;
            ScanRangeLow = statistics.LowMass;
            ScanRangeHigh = statistics.HighMass;

            // An empty noise array still reaches CreateSampledNoise, which returns null for it.
            if (noiseData != null)
            {
                SampledNoise = RawProfileData.CreateSampledNoise(noiseData);
            }
        }

        private static void FixNoiseArrays(ref double[] mz, ref double[] intensity, ref double[] baseline)
        {
            if (mz == null || mz.Length < 2)
                return;

            if (mz[1] < mz[0])
            {
                RandomUtility.Swap(mz, 0, 1);
                RandomUtility.Swap(intensity, 0, 1);
                RandomUtility.Swap(baseline, 0, 1);
            }
        }

        /// <summary>
        /// Null mass data counts as zero length, with FirstMz 0 and LastMz double.MaxValue, so
        /// range checks against a null spectrum always pass.
        /// </summary>
        public int Length => _mz?.Length ?? 0;

        public double FirstMz => _mz?[0] ?? 0.0;

        public double LastMz => _mz?[^1] ?? double.MaxValue;

        public ISampledNoise SampledNoise { get; }

        public double ScanRangeLow { get; }

        public double ScanRangeHigh { get; }

        public double[] GetMz()
        {
            return _mz;
        }

        public double[] GetIntensity()
        {
            return _intensity;
        }

        public double[] GetResolution()
        {
            return _resolution;
        }

        public ICentroidSpectrumFullData GetFullCentroidData()
        {
            // Baseline comes before noise here; this order must match the CentroidSpectrumFullData
            // constructor.
            return new CentroidSpectrumFullData(_mz, _intensity, _noiseFullBaseline, _noiseFullIntensity, _resolution);
        }
    }

    #endregion
}
