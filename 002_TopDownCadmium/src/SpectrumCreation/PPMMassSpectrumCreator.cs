using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TopDown.Cadmium.ChargeAssignment;
using MzIntensityData = TopDown.Deconvolution.MzIntensityData;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using MathNet.Numerics.Distributions;

namespace TopDown.Cadmium.SpectrumCreation
{
    /// <summary>
    /// Builds spectra by counting ions into log-spaced bins of fixed ppm width.
    /// </summary>
    public class PPMMassSpectrumCreator
    {
        private ParallelOptions _po;
        private INoiseCalculator _noiseCalculator;

        public PPMMassSpectrumCreator(ParallelOptions po, INoiseCalculator noiseCalculator)
        {
            _po = po;
            _noiseCalculator = noiseCalculator;
        }

        /// <summary>
        /// Creates a centroided mass spectrum from a set of charge assigned ions.
        /// </summary>
        /// <param name="source">A set of ions with precise mass and abundance as well as charge and precursor mass information.</param>
        /// <param name="PPM">The parts per million to segment the masses.</param>
        /// <returns></returns>
        public CentroidSpectrum CreateCentroidSpec(IEnumerable<ISpectralIon> source, double PPM = 5.0)
        {
            // Each resolution is left at 0 because the ions carry none.
            MzIntensityData sourceMzInts = CreateMzIntensityData(source, PPM);
            var masses = sourceMzInts.GetMz();
            var ints = sourceMzInts.GetIntensity();
            var resolutions = new double[masses.Length];

            return new CentroidSpectrum(masses, ints, resolutions);
        }

        public ProfileSpectrum CreateProfileSpec(IEnumerable<ISpectralIon> source, double PPM = 5.0)
        {
            MzIntensityData sourceMzInts = CreateMzIntensityData(source, PPM);
            double[] mzData = sourceMzInts.GetMz();
            double[] intData = sourceMzInts.GetIntensity();


            // Generate a profile spectrum by using a normal distribution with a fixed standard deviation around each centroid.
            double minMass = mzData[0];
            // The bins come back in ascending mass order, so the first and last entries span the
            // map. An empty bin list throws here.
            double maxMass = mzData[mzData.Length - 1];
            // The grid is fixed at 0.05 and the peak width at 0.1, both independent of the PPM
            // argument.
            double sampleRate = 0.05;
            int mapLength = (int)((maxMass - minMass) / sampleRate);
            double[] intensities = new double[mapLength];
            var masses = new double[mapLength];
            // The last centroid falls at or beyond mapLength, so its own point is dropped and the
            // spread to its right stops at the array end.
            Parallel.For(0, mapLength, _po, i =>
            {
                double mass = minMass + i * sampleRate;
                masses[i] = mass;
            });

            Parallel.For(0, mzData.Length, _po, i =>
            {
                Normal dist = new Normal(mzData[i], 0.1);
                int index = (int)((mzData[i] - minMass) / sampleRate);
                // Each peak stops spreading once density falls below 1% of its own apex, e.g.
                // about 2.1 standard deviations.
                double cutoff = (dist.Density(mzData[i]) * intData[i]) * 0.01;
                int leftIndex = Math.Min(index, masses.Length - 1);
                while (leftIndex < masses.Length && leftIndex >= 0)
                {
                    double pointWithErrorAdded = mzData[i] - (index - leftIndex) * sampleRate;
                    double val = dist.Density(pointWithErrorAdded) * intData[i];
                    if (val < cutoff)
                    {
                        break;
                    }
                    // Neighbouring peaks overlap in parallel, so the additions must be atomic.
                    Utility.AtomicDoubleAdd(ref intensities[leftIndex--], val);
                }
                int rightIndex = index + 1;
                while (rightIndex < masses.Length && rightIndex >= 0)
                {
                    double pointWithErrorAdded = mzData[i] + (rightIndex - index) * sampleRate;
                    double val = dist.Density(pointWithErrorAdded) * intData[i];
                    if (val < cutoff)
                    {
                        break;
                    }
                    Utility.AtomicDoubleAdd(ref intensities[rightIndex++], val);
                }
            });

            ISampledNoise sampledNoise = null;
            if (_noiseCalculator != null)
            {
                sampledNoise = _noiseCalculator.CalculateNoise(masses, intensities);
            }
            return new ProfileSpectrum(masses, intensities, sampledNoise);
        }

        /// <summary>
        /// Creates a lighter mass mz spectrum (MzIntensityData) from a set of charge assigned ions.
        /// </summary>
        /// <param name="source">A set of ions with precise mass and abundance as well as charge and precursor mass information.</param>
        /// <param name="PPM">The parts per million to segment the masses.</param>
        /// <returns></returns>
        private MzIntensityData CreateMzIntensityData(IEnumerable<ISpectralIon> source, double PPM)
        {
            // Log spacing gives equal relative width, e.g. 5 ppm bins are 0.005 Da wide at 1000 Da
            // and 0.05 Da at 10000 Da.
            double ppMerror = PPM * 0.000001;
            var logSegmentSize = ppMerror;
            double minMass = 1000.0; // Informed decision, 100 Da is the limit of bottom-up proteomics. We set 1000.0 here with a little breathing room.
            // The extra 5000 makes the top bin sit far above any ion, so the highest mass stays
            // within the array.
            double maxMass = source.Max(o => ChargeAssignmentUtility.GetMass(o) + 5000.0); // Informed decision, max protein mass, 5 KDa to give breathing room. 
            int length = (int)((Math.Log(maxMass) - Math.Log(minMass)) / logSegmentSize);
            int[] massBins = new int[length];

            foreach (IChargeAssignedIon ion in source)
            {
                // Masses below 1000 fall below the first bin and are left out.
                int massBin = (int)((Math.Log(ChargeAssignmentUtility.GetMass(ion)) - Math.Log(minMass)) / logSegmentSize);
                if (massBin < 0)
                {
                    continue;
                }
                if(massBin == maxMass)
                {
                    massBin--;
                }
                massBins[massBin]++;
            }

            var masses = new List<double>(massBins.Length);
            var abundances = new List<double>(massBins.Length);
            for (int i = 0; i < massBins.Length; i++)
            {
                if (massBins[i] > 0)
                {
                    // Each reported mass is the lower edge of its bin, and the abundance is the
                    // count of ions in that bin.
                    masses.Add(Math.Exp((Math.Log(minMass) + (logSegmentSize * i))));
                    abundances.Add(massBins[i]);
                }
            }
            return new MzIntensityData(masses.ToArray(), abundances.ToArray());
        }


    }
}
