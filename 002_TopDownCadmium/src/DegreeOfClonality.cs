/*
 * Measures how much of a spectrum's intensity, within a chosen mass range, lies outside its
 * strongest isotopic cluster. Each public method first trims the profile spectrum to the range
 * with TrimSpectrum. FindMaxandRemoveStd then zeroes every point inside the stdPeaks intervals and
 * returns their highest intensity, which sets the intensity cutoff. Calculate and CalculateNew
 * repeatedly take the most intense remaining centroid, sum the profile intensity in an
 * averagine-sized window around it and drop the centroids in that window, reporting the ratios in
 * a DOCResult. CalculateSimple instead returns the fraction of one-unit mass bins holding a
 * qualifying centroid.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Solvers;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace TopDown.Cadmium
{
    public class DegreeOfClonality
    {
        /// <summary>
        /// Closed mass intervals with the lower bound first. Profile points inside any of them are
        /// zeroed, and their highest intensity becomes the cutoff reference; Calculate also drops
        /// centroids inside them.
        /// </summary>
        List<Tuple<double, double>> stdPeaks = new List<Tuple<double, double>> { 
            new Tuple<double, double>(24226, 24349),
            new Tuple<double, double>(25020, 25201),
            new Tuple<double, double>(25339, 25440),
            new Tuple<double, double>(27655, 27720)
        };
        /// <summary>
        /// Returns null when no centroid survives the range and stdPeaks filter, or when the
        /// tallest one is below maxStd * percentCutoff. For example, with maxStd 2000 and the
        /// default 0.05 the tallest centroid must reach 100. The cutoff only gates the start:
        /// afterwards every remaining centroid is processed, and NoiseRemovalFunction, when given,
        /// decides which profile points count toward each window sum.
        /// </summary>
        public DOCResult? Calculate(IProfileSpectrum profileSpectrum, ICentroidSpectrum centroidSpectrum, double massLow, double massHigh, double lowWindowAdjustment, double highWindowAdjustment, IIsotopicDistributionGenerator isotopicDistributionGenerator, ICoreInformationProvider coreInformationProvider, double percentCutoff = 0.05, Func<double, bool>? NoiseRemovalFunction = null)
        {
            profileSpectrum = TrimSpectrum(profileSpectrum, massLow, massHigh);
            // Replaces profileSpectrum with a copy whose stdPeaks points have zero intensity, so
            // totalIntensity below leaves them out.
            var maxStd = FindMaxandRemoveStd(ref profileSpectrum, stdPeaks);

            var profileMasses = profileSpectrum.GetMz().ToList();
            var profileIntensities = profileSpectrum.GetIntensity().ToList();
            var allCentroidMasses = centroidSpectrum.GetMz();
            var allCentroidIntensities = centroidSpectrum.GetIntensity();
            // Centroids are filtered here because FindMaxandRemoveStd only rewrites the profile
            // spectrum. A centroid must lie in [massLow, massHigh] inclusive and outside every
            // stdPeaks interval.
            var keptCentroids = Enumerable.Range(0, allCentroidMasses.Length).Where(i => allCentroidMasses[i] >= massLow && allCentroidMasses[i] <= massHigh && !stdPeaks.Any(x => x.Item1 <= allCentroidMasses[i] && x.Item2 >= allCentroidMasses[i])).ToList();
            var centroidMasses = keptCentroids.Select(i => allCentroidMasses[i]).ToList();
            var centroidIntensities = keptCentroids.Select(i => allCentroidIntensities[i]).ToList();
            double totalIntensity = profileIntensities.Sum();

            double cumulativeSumIntensity = 0d;
            // Stays null until the first window is summed; it then holds the sum of the most
            // intense cluster and is the denominator of both final ratios.
            double? cumulativeSumIntensityFirstPeak = null;
            IList<DOCResult.PeakInformation> peakInformations = new List<DOCResult.PeakInformation> ();
            // Max() throws on an empty centroid list, so an empty list after filtering returns
            // null.
            if (!centroidIntensities.Any() || centroidIntensities.Max() < maxStd * percentCutoff)
                return null;

            while (centroidIntensities.Any())
            {
                // Each pass starts from the most intense centroid still left, so clusters are
                // visited in falling order of their tallest centroid.
                int maxIndex = centroidIntensities.IndexOfMax(d => d);
                double peakMass = centroidMasses[maxIndex];

                IIsotopicDistribution averagineDistribution = AveragineUtility.GetAveragineDistribution(isotopicDistributionGenerator, peakMass, coreInformationProvider);
                // Index of the most intense isotope of the averagine distribution, which is the
                // point that peakMass is aligned to.
                int monoisotopicPeak = averagineDistribution.Intensities.IndexOfMax(d => d);

                // The window spans the distribution's extent measured from its most intense
                // isotope. lowEnd is the distance down to the first isotope and highEnd the
                // distance up to the last, each widened by its adjustment. Isotopes from 24990 to
                // 25010 with the maximum at 25002 and adjustments of 1 give lowEnd 13 and highEnd
                // 9, so a centroid at 25100 covers 25087 to 25109.
                double lowEnd = averagineDistribution.Masses[monoisotopicPeak] - averagineDistribution.Masses[0] + lowWindowAdjustment;
                double highEnd = averagineDistribution.Masses[averagineDistribution.Length - 1] - averagineDistribution.Masses[monoisotopicPeak] + highWindowAdjustment;
                double massSumIntensity = 0d;

                // Scans from the highest mass downward and stops at the first point below the
                // window, which relies on profile masses being ascending.
                for (int i = profileMasses.Count - 1; i >= 0; --i)
                {
                    if (profileMasses[i] >= peakMass - lowEnd && profileMasses[i] <= peakMass + highEnd)
                    {
                        double windowPeakIntensity = profileIntensities[i];

                        if (NoiseRemovalFunction != null)
                        {
                            if (NoiseRemovalFunction(profileIntensities[i]))
                                massSumIntensity += profileIntensities[i];
                        }
                        else
                        {
                            massSumIntensity += profileIntensities[i];
                        }
                    }
                    else if (profileMasses[i] < peakMass - lowEnd)
                    {
                        break;
                    }
                }

                if (cumulativeSumIntensityFirstPeak == null)
                    cumulativeSumIntensityFirstPeak = massSumIntensity;

                cumulativeSumIntensity += massSumIntensity;

                // Drops every centroid inside the window, which includes the current maximum when
                // both window ends are non-negative, so the next pass moves to another cluster.
                // Iterating backwards keeps RemoveAt from shifting indices still to be visited,
                // and the early break again assumes ascending masses.
                for (int i = centroidMasses.Count - 1; i >= 0; --i)
                {
                    if (centroidMasses[i] >= peakMass - lowEnd && centroidMasses[i] <= peakMass + highEnd)
                    {
                        centroidMasses.RemoveAt(i);
                        centroidIntensities.RemoveAt(i);
                    }
                    else if (centroidMasses[i] < peakMass - lowEnd)
                        break;
                }

                // Records this window's offsets rather than absolute bounds, together with its own
                // sum and the running sum that includes it.
                peakInformations.Add(new DOCResult.PeakInformation(peakMass, lowEnd, highEnd, massSumIntensity, cumulativeSumIntensity, totalIntensity));
            }

            // DoC1 is the sum of all window sums over the first window's sum, and DoC2 is the
            // whole trimmed spectrum over the first window's sum. With window sums 100, 50 and 30
            // and a total of 200, DoC1 is 1.8 and DoC2 is 2.0. A first sum of zero makes the
            // divisions yield infinity or NaN.
            return new DOCResult(cumulativeSumIntensity / cumulativeSumIntensityFirstPeak.Value, totalIntensity/cumulativeSumIntensityFirstPeak.Value, peakInformations);
        }

        /// <summary>
        /// Works like Calculate but derives its centroids by running Centroider on the trimmed,
        /// stdPeaks-zeroed profile, so no separate centroid filtering is done. It also replaces
        /// NoiseRemovalFunction with a fixed rule: a profile point counts toward a window only if
        /// its intensity reaches maxStd * percentCutoff, the same cutoff that gates the start.
        /// </summary>
        public DOCResult? CalculateNew(IProfileSpectrum profileSpectrum, double massLow, double massHigh, double lowWindowAdjustment, double highWindowAdjustment, IIsotopicDistributionGenerator isotopicDistributionGenerator, ICoreInformationProvider coreInformationProvider, double percentCutoff = 0.1)
        {
            profileSpectrum = TrimSpectrum(profileSpectrum, massLow, massHigh);
            var maxStd = FindMaxandRemoveStd(ref profileSpectrum, stdPeaks);

            var centroidSpectrum = new Centroider().CalculateCentroidData(profileSpectrum, null);

            var profileMasses = profileSpectrum.GetMz().ToList();
            var profileIntensities = profileSpectrum.GetIntensity().ToList();
            var centroidMasses = centroidSpectrum.GetMz().ToList();
            var centroidIntensities = centroidSpectrum.GetIntensity().ToList();
            double totalIntensity = profileIntensities.Sum();

            double cumulativeSumIntensity = 0d;
            double? cumulativeSumIntensityFirstPeak = null;
            IList<DOCResult.PeakInformation> peakInformations = new List<DOCResult.PeakInformation>();
            if (centroidIntensities.Max() < maxStd * percentCutoff)
                return null;

            while (centroidIntensities.Any())
            {
                int maxIndex = centroidIntensities.IndexOfMax(d => d);
                double peakMass = centroidMasses[maxIndex];

                IIsotopicDistribution averagineDistribution = AveragineUtility.GetAveragineDistribution(isotopicDistributionGenerator, peakMass, coreInformationProvider);
                int monoisotopicPeak = averagineDistribution.Intensities.IndexOfMax(d => d);

                double lowEnd = averagineDistribution.Masses[monoisotopicPeak] - averagineDistribution.Masses[0] + lowWindowAdjustment;
                double highEnd = averagineDistribution.Masses[averagineDistribution.Length - 1] - averagineDistribution.Masses[monoisotopicPeak] + highWindowAdjustment;
                double massSumIntensity = 0d;

                for (int i = profileMasses.Count - 1; i >= 0; --i)
                {
                    if (profileMasses[i] >= peakMass - lowEnd && profileMasses[i] <= peakMass + highEnd)
                    {
                        double windowPeakIntensity = profileIntensities[i];

                        // With maxStd 2000 and the default 0.1, points under 200 add nothing, so
                        // weak points inside a window are skipped rather than summed.
                        if (profileIntensities[i] >= maxStd * percentCutoff)
                            massSumIntensity += profileIntensities[i];
                    }
                    else if (profileMasses[i] < peakMass - lowEnd)
                    {
                        break;
                    }
                }

                if (cumulativeSumIntensityFirstPeak == null)
                    cumulativeSumIntensityFirstPeak = massSumIntensity;

                cumulativeSumIntensity += massSumIntensity;

                for (int i = centroidMasses.Count - 1; i >= 0; --i)
                {
                    if (centroidMasses[i] >= peakMass - lowEnd && centroidMasses[i] <= peakMass + highEnd)
                    {
                        centroidMasses.RemoveAt(i);
                        centroidIntensities.RemoveAt(i);
                    }
                    else if (centroidMasses[i] < peakMass - lowEnd)
                        break;
                }

                peakInformations.Add(new DOCResult.PeakInformation(peakMass, lowEnd, highEnd, massSumIntensity, cumulativeSumIntensity, totalIntensity));
            }

            return new DOCResult(cumulativeSumIntensity / cumulativeSumIntensityFirstPeak.Value, totalIntensity / cumulativeSumIntensityFirstPeak.Value, peakInformations);
        }

        /// <summary>
        /// Returns the fraction of one-unit mass bins between massLow and massHigh that hold at
        /// least one qualifying centroid. The profile spectrum serves only to obtain maxStd.
        /// Centroids are not filtered by stdPeaks; a centroid is kept when it is strictly inside
        /// the range, at or above maxStd * percentCutoff and, if given, accepted by
        /// NoiseRemovalFunction.
        /// </summary>
        public double CalculateSimple(IProfileSpectrum profileSpectrum, ICentroidSpectrum centroidSpectrum, double massLow, double massHigh, double percentCutoff = 0.05, Func<double, bool>? NoiseRemovalFunction = null)
        {
            profileSpectrum = TrimSpectrum(profileSpectrum, massLow, massHigh);
            var maxStd = FindMaxandRemoveStd(ref profileSpectrum, stdPeaks);

            double[] massData = centroidSpectrum.GetMz();
            double[] intensityData = centroidSpectrum.GetIntensity();

            double spacing = 1.0;
            // Truncation plus one gives a bin for every unit step: massLow 20000 and massHigh
            // 30000 make 10001 bins, and a centroid at 24500.7 lands in bin 4500.
            int[] bins = new int[(int)((massHigh - massLow) / spacing) + 1];

            for (int i = 0; i < massData.Length; i++)
            {
                if (massData[i] > massLow && massData[i] < massHigh)
                {
                    double mass = massData[i];
                    double intensity = intensityData[i];

                    int binIndex = GetBinIndex(mass, massLow, spacing);
                    if (intensity >= maxStd * percentCutoff)
                    {
                        if (NoiseRemovalFunction == null || NoiseRemovalFunction(intensity))
                        {
                            bins[binIndex]++;
                        }
                    }
                }
            }

            int nBinsWithData = bins.Where(x => x > 0).Count();
            // Only occupancy matters, so several centroids in one bin count once, and the result
            // lies between 0 and 1.
            return (double)nBinsWithData / bins.Length;
        }

        private int GetBinIndex(double mass, double massLow, double spacing = 1d)
        {
            // The cast truncates toward zero, which for masses above massLow equals the floor.
            return (int)((mass - massLow) / spacing);
        }

        /// <summary>
        /// Keeps every point but sets its intensity to zero inside the stdPeaks intervals (bounds
        /// inclusive) and passes the sampled noise along. Returns the largest intensity seen inside
        /// those intervals; the maximum starts at 0, so it stays 0 when no point falls in any
        /// interval.
        /// </summary>
        private double FindMaxandRemoveStd(ref IProfileSpectrum profileSpectrum, List<Tuple<double, double>> stdPeaks)
        {
            var masses = profileSpectrum.GetMz();
            var intensities = profileSpectrum.GetIntensity();
            var noise = profileSpectrum.SampledNoise;
            List<double> newMasses = new List<double>();
            List<double> newIntensities = new List<double>();
            double maxIntensity = 0;
            for (int i = 0; i < masses.Length; i++)
            {
                if (stdPeaks.Where(x => x.Item1 <= masses[i] && x.Item2 >= masses[i]).ToArray().Length == 0)
                {
                    newIntensities.Add(intensities[i]);
                    newMasses.Add(masses[i]);
                }
                else
                {
                    if(maxIntensity<intensities[i])
                        maxIntensity=intensities[i];

                    newIntensities.Add(0);
                    newMasses.Add(masses[i]);
                }
            }
            // Assigning through ref replaces the caller's spectrum, so callers use the returned
            // maximum together with the rewritten spectrum.
            profileSpectrum = new ProfileSpectrum(newMasses.ToArray(), newIntensities.ToArray(), noise);
            return maxIntensity;
        }

        /// <summary>
        /// Copies only points with mass in [low, high], both ends inclusive, and keeps the original
        /// sampled noise.
        /// </summary>
        private IProfileSpectrum TrimSpectrum(IProfileSpectrum profileSpectrum, double low, double high)
        {
            var masses = profileSpectrum.GetMz();
            var intensities = profileSpectrum.GetIntensity();
            IList<double> newMasses = new List<double>();
            IList<double> newIntensities = new List<double>();
            for (int i = 0; i < profileSpectrum.Length; i++)
            {
                if (masses[i] >= low && masses[i] <= high)
                {
                    newMasses.Add(masses[i]);
                    newIntensities.Add(intensities[i]);
                }
            }
            return new ProfileSpectrum(newMasses.ToArray(), newIntensities.ToArray(), profileSpectrum.SampledNoise);
        }

        /// <summary>
        /// DoC1 and DoC2 are the two ratios computed at the end of Calculate and CalculateNew.
        /// PeakInformations lists the windows in the order they were taken, most intense first.
        /// </summary>
        public class DOCResult
        {
            public DOCResult(double doC1, double doC2, IList<PeakInformation> peakInformations)
            {
                DoC1 = doC1;
                DoC2 = doC2;
                PeakInformations = peakInformations;
            }
            public double DoC1 { get; }
            public double DoC2 { get; }
            public IList<PeakInformation> PeakInformations { get; }
            

            /// <summary>
            /// RangeLow and RangeHigh hold the offsets lowEnd and highEnd from PeakMass, not
            /// absolute masses. TotalIntensity is the same for every entry of one result, and
            /// CumulativeMassSumIntensity includes this entry's own sum.
            /// </summary>
            public class PeakInformation
            {
                public PeakInformation(double peakMass, double rangeLow, double rangeHigh, double massSumIntensity, double cumulativeMassSumIntensity, double totalIntensity)
                {
                    PeakMass = peakMass;
                    RangeLow = rangeLow;
                    RangeHigh = rangeHigh;
                    MassSumIntensity = massSumIntensity;
                    CumulativeMassSumIntensity = cumulativeMassSumIntensity;
                    TotalIntensity = totalIntensity;
                }
                public double PeakMass { get; }
                public double RangeLow { get; }
                public double RangeHigh { get; }
                public double MassSumIntensity { get; }
                public double CumulativeMassSumIntensity { get; }
                public double TotalIntensity { get; }
            }
        }
    }
}
