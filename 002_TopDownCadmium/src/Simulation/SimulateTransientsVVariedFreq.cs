/*
 * Builds a synthetic transient whose ions may change frequency and amplitude over time, then
 * Fourier-transforms it and describes a peak for each ion. SimulateTransient sums optional noise
 * and every ion's sine into one sample array. GetFT turns that array into a complex spectrum, and
 * GetFTPeak reads each ion's bin at its frequency at time zero. The nested SimulatedIonParameters
 * supplies frequency and amplitude as functions of time; it is a different type from the
 * namespace-level SimulatedIonParameters that TransientSimulator uses.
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

namespace TopDown.Cadmium.Simulation
{
    public class SimulateTransientsVVariedFreq
    {

        public TransientInfoWithTransient SimulateTransient(IList<SimulatedIonParameters> simulatedIons, double sampleRate, double length, int ftSectionWidth,
            double calB, double calC, IContinuousDistribution noise, ParallelOptions parallelOptions)
        {
            // sampleRate is the time step between samples, so the sample count is length divided
            // by it, rounded down.
            var transientSampleCount = (int)Math.Floor(length / sampleRate);
            var transient = new double[transientSampleCount];

            // freqs holds each ion's frequency at the previous sample. Seeding it with the
            // time-zero value makes the first step average f(0) with itself.
            var freqs = new double[simulatedIons.Count];
            for (var index = 0; index < simulatedIons.Count; index++)
            {
                var ion = simulatedIons[index];
                freqs[index] = ion.TimeToFrequency(0);
            }

            // Running phase per ion, in cycles. Integrating the frequency keeps the phase
            // continuous as the frequency drifts; evaluating sin(2πft) directly with a changing f
            // would not.
            var tempTransientPhases = new double[simulatedIons.Count];
            for (int i = 0; i < transientSampleCount; i++)
            {
                var time = i * sampleRate;
                // Noise is written first so the ion signals add onto it; with null noise each
                // sample starts at zero.
                if (noise != null)
                {
                    transient[i] =  noise.Sample();
                }

                for (int j = 0; j < simulatedIons.Count; j++)
                {
                    var ion = simulatedIons[j];
                    var freq = ion.TimeToFrequency(time);
                    var prevFreq = freqs[j];
                    var tempPhase = tempTransientPhases[j];
                    // Trapezoidal step: the phase grows by the time step times the mean of the
                    // previous and current frequency, so 0.001 s at 100 Hz adds 0.1 cycle.
                    tempPhase += sampleRate/2.0 * (freq + prevFreq);
                    freqs[j] = freq;
                    tempTransientPhases[j] = tempPhase;
                    var ionValue = ion.TimeToAmplitude(time) *  Math.Sin((2*Math.PI * tempPhase) - (ion.PhaseShift));
                    transient[i] += ionValue;
                }
            }

            var ft = GetFT(transient);
            // Spacing of the FFT bins in Hz, 1 / (step × bin count); a 0.001 s step over 1000
            // samples gives 1 Hz per bin.
            var freqRate = 1.0 / sampleRate / ft.Length;
            var ftPeaks = simulatedIons.Select(s => GetFTPeak(transient, sampleRate, ft, freqRate, s, ftSectionWidth)).ToList();
            var transientInfo = new TransientInfo
            {
                CalB = calB,
                CalC = calC,
                DeltaFrequencyKhz = freqRate / 1000d,
                DigitizationRate = 1.0 / sampleRate,
                PaddedTransientSize = transient.Length,
                Peaks = ftPeaks,
                ScanNumber = 0,
                TransientSize = transient.Length,
            };
            // Half the digitization rate, so a 0.001 s step gives 500.
            var slopePerIntensity = 0.5 / sampleRate;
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
            // Fractional bin of the ion's time-zero frequency; 100.4 Hz with 1 Hz bins gives
            // 100.4.
            var index = FreqToIndex(simulatedIon.TimeToFrequency(0), freqRate);
            var indexFloored = (int)Math.Floor(index);
            var indexCeil = (int)Math.Ceiling(index);
            double intensity;
            // On an exact bin the magnitude is read once. Between bins, the larger magnitude of
            // the two neighboring bins is taken as the apex.
            if (indexFloored == indexCeil)
            {
                intensity = Complex.Abs(fourierTransform[indexFloored]);
            }
            else
            {
                intensity = Math.Max(Complex.Abs(fourierTransform[indexFloored]), Complex.Abs(fourierTransform[indexCeil]));
            }

            // The section is centered on the floored bin. Index 100.4 with width 10 gives start
            // 95, bins 95 to 104, and a peak position of 5.4 within the section.
            int start = indexFloored - (ftSectionWidth / 2);
            var ftSection = new FTSection(fourierTransform.Skip(start).Take(ftSectionWidth).ToArray(), index - start);
            // Noise statistics are fixed at zero and the SNR equals the apex magnitude.
            var peak = new FTPeak
            {
                ApexY = intensity,
                FTSection = ftSection,
                FTSectionOffset = start,
                Hz = (float)simulatedIon.TimeToFrequency(0),
                IonNumber = 0,
                Mz = (float)simulatedIon.Mz,
                NoiseMad = 0,
                NoiseMed = 0,
                SNR = (float)intensity,
            };
            return peak;
        }

        private Complex[] GetFT(double[] transient)
        {
            // Converts the real samples to complex values and transforms in place with MathNet's
            // Matlab convention, so the result has one bin per sample.
            var complexArray = transient.Select(d => new Complex(d, 0)).ToArray();
            Fourier.Forward(complexArray, FourierOptions.Matlab);

            return complexArray;
        }

        public double FreqToIndex(double frequency, double freqRate)
        {
            // Converts Hz to a fractional bin index by dividing by the bin spacing.
            return frequency / freqRate;
        }

        /// <summary>
        /// Describes one ion for this simulator; both functions are evaluated at each sample time.
        /// </summary>
        public class SimulatedIonParameters
        {
            public double Mz { get; set; }
            public Func<double, double> TimeToFrequency { get; set; }
            public Func<double, double> TimeToAmplitude { get; set; }
            public double PhaseShift { get; set; }
        }
    }
}
