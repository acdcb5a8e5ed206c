using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Averagine;
using ThermoFisher.ProteinDeconvolution.DataStructure;

namespace ThermoFisher.ProteinDeconvolution.Tests
{
    /// <summary>Spectra made by the tests.</summary>
    internal static class SimulatedSpectra
    {
        internal const double Proton = 1.00727646688;

        /// <summary>
        /// Profile spectrum of one protein of neutral mass <paramref name="mass"/>: one Gaussian peak per charge
        /// state (FWHM 0.5 m/z) at (mass + z * proton) / z, charges zLow to zHigh (12 to 26 by default) under a Gaussian envelope, sampled
        /// every 0.02 m/z over 700 to 2000.
        /// </summary>
        internal static Spectrum Profile(double mass, double scale = 1e6, int zLow = 12, int zHigh = 26)
        {
            var spectrum = new Spectrum { IsCentroid = false, Position = new List<double>(), Intensity = new List<double>() };
            double sigma = 0.5 / 2.3548;
            for (double mz = 700; mz <= 2000; mz += 0.02)
            {
                double y = 10;
                for (int z = zLow; z <= zHigh; z++)
                {
                    double centre = (mass + z * Proton) / z;
                    double d = mz - centre;
                    if (Math.Abs(d) > 5 * sigma) continue;
                    double envelope = Math.Exp(-0.5 * Math.Pow((z - 19) / 4.0, 2));
                    y += scale * envelope * Math.Exp(-0.5 * d * d / (sigma * sigma));
                }
                spectrum.Position.Add(mz);
                spectrum.Intensity.Add(y);
            }
            return spectrum;
        }

        /// <summary>
        /// Centroid spectrum of one molecule of monoisotopic mass <paramref name="mass"/> at the given charges:
        /// its averagine isotope peaks 1.00235/z apart.
        /// </summary>
        internal static Spectrum Centroid(double mass, params int[] charges)
        {
            var peaks = new SortedDictionary<double, double>();
            AveragineEntry entry = Averagines.Calculate(mass);
            foreach (int z in charges)
            {
                for (int i = 0; i < entry.Intensities.Length; i++)
                {
                    if (entry.Intensities[i] < 1) continue;
                    peaks[(mass + z * Proton) / z + i * Averagines.IsotopeStep / z] = 1000.0 * entry.Intensities[i] * (1 + z);
                }
            }
            var spectrum = new Spectrum { IsCentroid = true, Position = new List<double>(), Intensity = new List<double>() };
            foreach (var p in peaks)
            {
                spectrum.Position.Add(p.Key);
                spectrum.Intensity.Add(p.Value);
            }
            return spectrum;
        }
    }
}
