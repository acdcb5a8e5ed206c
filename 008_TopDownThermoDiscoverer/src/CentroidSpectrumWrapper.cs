/*
 * Exposes a spectrum's centroid peaks as parallel arrays of m/z, intensity, baseline, resolution
 * and noise behind ICentroidSpectrum, where the same index in every array describes the same peak.
 * One constructor reads the peaks from a MassSpectrum through LoadData. The other keeps arrays
 * that a caller has already built, together with an optional spectrum reference. Both constructors
 * set Length, FirstMz and LastMz from the m/z array. The getters and GetFullCentroidData hand out
 * the stored array references themselves.
 */
using System;
using System.Linq;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using TopDown.Deconvolution;
using ICentroidSpectrumFullData = TopDown.Deconvolution.ICentroidSpectrumFullData;

namespace TopDown.Thermo.Discoverer
{
    public class CentroidSpectrumWrapper : ICentroidSpectrum
    {
        /// <summary>
        /// Null when the array constructor is called without a spectrum.
        /// </summary>
        private readonly MassSpectrum _massSpectrum;
        private double[] _mzArray;
        private double[] _intensityArray;
        private double[] _baselineArray;
        private double[] _resolutionArray;
        private double[] _noiseArray;

        public CentroidSpectrumWrapper(MassSpectrum massSpectrum)
        {
            _massSpectrum = massSpectrum;
            LoadData();
        }

        /// <summary>
        /// With an empty m/z array, the fallback values apply.
        /// </summary>
        public CentroidSpectrumWrapper(double[] mzArray, double[] intensityArray, double[] baselineArray, double[] resolutionArray, double[] noiseArray, MassSpectrum massSpectrum = null)
        {
            _massSpectrum = massSpectrum;
            _mzArray = mzArray;
            _intensityArray = intensityArray;
            _baselineArray = baselineArray;
            _resolutionArray = resolutionArray;
            _noiseArray = noiseArray;
            // A null mzArray throws here. The other arrays are neither checked nor compared in
            // length against it. FirstMz and LastMz are simply the first and last entries, so they
            // bound the range only when the caller passes the m/z values in ascending order.
            Length = _mzArray.Length;
            FirstMz = _mzArray.Length > 0 ? _mzArray[0] : 0;
            LastMz = _mzArray.Length > 0 ? _mzArray[_mzArray.Length - 1] : double.MaxValue;
        }

        public int Length { get; set; }
        public double FirstMz { get; set; }
        public double LastMz { get; set; }
        public ISampledNoise SampledNoise { get;  }

        public double[] GetMz()
        {
            return _mzArray;
        }

        public double[] GetIntensity()
        {
            return _intensityArray;
        }

        public double[] GetResolution()
        {
            return _resolutionArray;
        }

        public double[] GetNoise()
        {
            return _noiseArray;
        }

        public double[] GetBaseline()
        {
            return _baselineArray;
        }


        /// <summary>
        /// Noise is intensity divided by signal-to-noise, for example 2000 / 40 = 50, and baseline
        /// is always 0. With no centroids, the fallback values apply.
        /// </summary>
        private void LoadData()
        {
            // Each array is sized to the centroid count, so an empty centroid list gives five
            // empty arrays and Length 0.
            _mzArray = new double[_massSpectrum.PeakCentroids.Count];
            _intensityArray = new double[_massSpectrum.PeakCentroids.Count];
            _baselineArray = new double[_massSpectrum.PeakCentroids.Count];
            _resolutionArray = new double[_massSpectrum.PeakCentroids.Count];
            _noiseArray = new double[_massSpectrum.PeakCentroids.Count];

            for (int i = 0; i < _massSpectrum.PeakCentroids.Count; i++)
            {
                _mzArray[i] = _massSpectrum.PeakCentroids[i].Position;
                _intensityArray[i] = _massSpectrum.PeakCentroids[i].Intensity;
                _baselineArray[i] = 0;
                _resolutionArray[i] = _massSpectrum.PeakCentroids[i].Resolution;
                // The division follows floating-point rules, so a SignalToNoise of 0 yields
                // infinity, or NaN when the intensity is also 0.
                _noiseArray[i] = _massSpectrum.PeakCentroids[i].Intensity / _massSpectrum.PeakCentroids[i].SignalToNoise;
            }

            Length = _mzArray.Length;
            FirstMz = _mzArray.Length > 0 ? _mzArray[0] : 0;
            LastMz = _mzArray.Length > 0 ? _mzArray[_mzArray.Length - 1] : double.MaxValue;
        }

        /// <summary>
        /// The argument order here is m/z, intensity, baseline, noise, resolution, which puts noise
        /// before resolution, unlike the wrapper's own array constructor.
        /// </summary>
        public ICentroidSpectrumFullData GetFullCentroidData()
        {
            return new CentroidSpectrumFullData(
                _mzArray, 
                _intensityArray,
                _baselineArray, 
                _noiseArray,
                _resolutionArray);
        }
    }
}
