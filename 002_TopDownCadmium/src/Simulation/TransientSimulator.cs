/*
 * Simulates a transient from fixed-frequency ions, transforms it with a real-input FFT, and
 * reports a peak for each ion along with the samples. SimulateTransient fills each sample in
 * parallel from every ion's GetSignal(int). It scales that sum by the base amplitude given to the
 * constructor and adds optional noise. GetFT and GetFTPeak then locate each ion's frequency in the
 * spectrum. TransientInfoWithTransient bundles the samples, the spectrum description, the step
 * between samples and an intensity slope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.IntegralTransforms;
using TopDown.Cadmium.Transients;
using TopDown.Thermo;
using TopDown.Tools;

namespace TopDown.Cadmium.Simulation
{
    public class TransientSimulator
    {
        /// <summary>
        /// Multiplies the summed ion signal of every sample and also scales IntensitySlope.
        /// </summary>
        private double _baseAmplitude;

        public TransientSimulator(double baseAmplitude)
        {
            _baseAmplitude = baseAmplitude;
        }

        public TransientInfoWithTransient SimulateTransient(IList<SimulatedIonParameters> simulatedIons, double sampleRate, double length, int ftSectionWidth,
            double calB, double calC, IContinuousDistribution noise, ParallelOptions parallelOptions)
        {
            var transientSampleCount = (int)Math.Floor(length / sampleRate);
            var transient = new double[transientSampleCount];
            // Each iteration writes only its own sample, so the samples can be computed in
            // parallel. Ions are read with GetSignal(int), which takes the sample index rather
            // than a time.
            Parallel.For(0, transientSampleCount, parallelOptions, i =>
            {
                for (var j = 0; j < simulatedIons.Count; j++)
                {
                    var ion = simulatedIons[j];
                    transient[i] += ion.SimulatedIon.GetSignal(i);
                }

                // Scaling comes before noise is added, so the noise level does not depend on the
                // base amplitude.
                transient[i] *= _baseAmplitude;

                if (noise != null)
                {
                    transient[i] += noise.Sample();
                }
            });
            var ft = GetFT(transient);
            // Bin spacing uses the sample count, not the length of ft, which holds two extra
            // entries.
            var freqRate = 1.0/sampleRate/transient.Length;
            var ftPeaks = simulatedIons.Select(s => GetFTPeak(transient, sampleRate, ft, freqRate, s, ftSectionWidth)).ToList();
            var transientInfo = new TransientInfo
            {
                CalB = calB,
                CalC = calC,
                DeltaFrequencyKhz = freqRate/1000d,
                DigitizationRate = 1.0/sampleRate,
                PaddedTransientSize = transient.Length,
                Peaks = ftPeaks,
                ScanNumber = 0,
                TransientSize = transient.Length,
            };

            // Half the digitization rate times the base amplitude; a 0.001 s step with base
            // amplitude 2 gives 500 × 2 = 1000.
            var slopePerIntensity = 0.5/sampleRate * _baseAmplitude;
            return new TransientInfoWithTransient
            {
                Transient = transient,
                TransientInfo = transientInfo,
                SampleRate = sampleRate,
                IntensitySlope = slopePerIntensity
            };
        }


        private FTPeak GetFTPeak(double[] transient, double sampleRate, Complex[] fourierTransform, double freqRate,
     SimulatedIonParameters simulatedIon, int ftSectionWidth)
        {
            // Uses the ion's fixed Frequency. 2500 Hz with 2 Hz bins gives exactly bin 1250, so
            // floor and ceiling match and a single magnitude is read.
            var index = FreqToIndex(simulatedIon.SimulatedIon.Frequency, freqRate);
            var indexFloored = (int) Math.Floor(index);
            var indexCeil = (int) Math.Ceiling(index);
            double intensity;
            if (indexFloored == indexCeil)
            {
                intensity = Complex.Abs(fourierTransform[indexFloored]);
            }
            else
            {
                intensity = Math.Max(Complex.Abs(fourierTransform[indexFloored]), Complex.Abs(fourierTransform[indexCeil]));
            }
            // The section starts half its width below the floored bin. The peak's position inside
            // the section is the fractional index minus that start.
            int start = indexFloored - (ftSectionWidth/2);
            var ftSection = new FTSection(fourierTransform.Skip(start).Take(ftSectionWidth).ToArray(), index - start);
            var peak = new FTPeak
            {
                ApexY = intensity,
                FTSection = ftSection,
                FTSectionOffset = start,
                Hz = (float) simulatedIon.SimulatedIon.Frequency,
                IonNumber = 0,
                Mz = (float) simulatedIon.SimulatedIon.Mz,
                NoiseMad = 0,
                NoiseMed = 0,
                SNR = (float)intensity,
            };
            return peak;
        }

        private Complex[] GetFT(double[] transient)
        {
            // ForwardReal works in place and needs two extra slots to hold its packed complex
            // output for the given sample count.
            var padded = new double[transient.Length + 2];
            Array.Copy(transient, padded, transient.Length);
            Fourier.ForwardReal(padded, transient.Length, FourierOptions.Matlab);
            var ft = new Complex[padded.Length];
            // Each interleaved real/imaginary pair becomes one complex bin, so ft[i / 2] receives
            // the non-negative-frequency bins that GetFTPeak reads.
            for (int i = 0; i < padded.Length; i += 2)
            {
                ft[i / 2] = new Complex(padded[i], padded[i + 1]);
                ft[(transient.Length + i) / 2] = new Complex(padded[i], -padded[i + 1]);
            }

            return ft;
        }

        public double FreqToIndex(double frequency, double freqRate)
        {
            return frequency / freqRate;
        }
    }

    /// <summary>
    /// Result of a simulation: the raw samples, the spectrum description with one peak per ion, the
    /// step between samples, and the intensity slope.
    /// </summary>
    public class TransientInfoWithTransient
    {
        public TransientInfo TransientInfo { get; set; }
        public double[] Transient { get; set; }
        public double SampleRate { get; set; }
        public double IntensitySlope { get; set; }
    }
}
