/*
 * Holds the outcome of fitting theoretical isotope peaks to one window of an experimental
 * spectrum. It keeps the fit scalars, the fit and L scores, the summed intensities, noise and
 * signal-to-noise, m/z error, and the windowed experimental and theoretical peak sets. The
 * constructor only stores the values it is given, and every property has a private setter.
 * IsFragment is the one derived value.
 */
using System.Collections.Generic;

namespace TopDown.Deconvolution
{
    public class IsFragmentResult
    {
        /// <summary>
        /// The maxExpIndex argument is stored as MostIntenseExperimentalIndex. No argument is
        /// checked or copied, so the lists and peak sets stay shared with the caller.
        /// </summary>
        public IsFragmentResult(List<double> fitScalar, double fitScore, double lScore, List<double> sumIntensity, double noise, double signalToNoise, int spectrumWindowStartIndex, double averageMzError, int maxExpIndex, IMzIntensityData windowExperimentalPeaks, IMzIntensityData windowTheoreticalPeaks1, IMzIntensityData windowTheoreticalPeaks2, IMzIntensityData windowTheoreticalPeaksSum)
        {
            FitScalar = fitScalar;
            FitScore = fitScore;
            LScore = lScore;
            SumIntensity = sumIntensity;
            SignalToNoise = signalToNoise;
            SpectrumWindowStartIndex = spectrumWindowStartIndex;
            AverageMzError = averageMzError;
            MostIntenseExperimentalIndex = maxExpIndex;
            WindowExperimentalPeaks = windowExperimentalPeaks;
            WindowTheoreticalPeaks1 = windowTheoreticalPeaks1;
            WindowTheoreticalPeaks2 = windowTheoreticalPeaks2;
            WindowTheoreticalPeaksSum = windowTheoreticalPeaksSum;
            Noise = noise;
        }

        /// <summary>
        /// True only when the first fit scalar is positive. A null FitScalar throws
        /// NullReferenceException, and an empty one throws ArgumentOutOfRangeException from the
        /// List indexer.
        /// </summary>
        public bool IsFragment { get { return FitScalar[0] > 0; } }

        public List<double> FitScalar { get; private set; }
        public double FitScore { get; private set; }
        public double LScore { get; private set; }
        public List<double> SumIntensity { get; private set; }
        public double Noise { get; private set; }
        public double SignalToNoise { get; private set; }
        public int SpectrumWindowStartIndex { get; private set; }
        public double AverageMzError { get; private set; }
        public int MostIntenseExperimentalIndex { get; private set; }
        public IMzIntensityData WindowExperimentalPeaks { get; private set; }
        public IMzIntensityData WindowTheoreticalPeaks1 { get; private set; }
        public IMzIntensityData WindowTheoreticalPeaks2 { get; private set; }
        public IMzIntensityData WindowTheoreticalPeaksSum { get; private set; }
    }
}
