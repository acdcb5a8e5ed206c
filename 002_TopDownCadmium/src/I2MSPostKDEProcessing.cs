/*
 * Collapses a centroid spectrum by grouping peaks that belong to the same species. The peaks are
 * first paired with mass-sorted charge-assigned ions, and then grouped greedily by intensity.
 * Every peak mass is walked in step with the sorted ion masses, and each I2MSPeak receives the
 * ions that fall within ±DaTol of it. The peaks are then visited from most to least intense. Each
 * peak not yet grouped seeds a PeakGroup and claims the other ungrouped peaks whose mass matches
 * one of the averaged masses from GetPossibleGhostMasses. The AddedToGroup flag on each peak is
 * shared state that keeps each peak in exactly one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Interfaces;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDownProteomics;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.TopDownSearch;

namespace TopDown.Cadmium
{
    public class I2MSPostKDEProcessing
    {
        #region Subclasses
        /// <summary>
        /// One spectrum peak with its centroid mass, its intensity and the ions paired with it
        /// during the merge walk.
        /// </summary>
        private class I2MSPeak
        {
            #region Properties
            public double Mass { get; set; }
            public double Intensity { get; set; }
            public ISingleIon[] SingleIons { get; set; }
            /// <summary>
            /// Set once the peak seeds or joins a PeakGroup; the grouping loops skip flagged peaks,
            /// so each peak joins at most one group. Peaks are created fresh on each call, so flags
            /// never carry over between calls.
            /// </summary>
            private bool _AddedToGroup;
            public bool AddedToGroup
            {
                get
                {
                    return _AddedToGroup;
                }
                set
                {
                    _AddedToGroup = value;
                }
            }
            #endregion
        }
        /// <summary>
        /// A seed peak plus the peaks it claimed; the seed is added first through the one-argument
        /// constructor.
        /// </summary>
        private class PeakGroup
        {
            #region Fields
            private I2MSPeak _majorPeak;
            private ICollection<I2MSPeak> _peaks = new List<I2MSPeak>();
            #endregion
            #region Methods
            public PeakGroup()
            { }
            public PeakGroup(I2MSPeak peak)
            {
                Peaks.Add(peak);
            }
            public void Add(I2MSPeak peak)
            {
                Peaks.Add(peak);
            }
            #endregion
            #region Properties
            public ICollection<I2MSPeak> Peaks
            {
                get
                {
                    return _peaks;
                }
            }
            /// <summary>
            /// Recomputed from Peaks on every read with MathUtility.FirstWithMax on Intensity, and
            /// the _majorPeak field is overwritten each time. Because peaks are visited in
            /// descending intensity, later members never outrank the seed.
            /// </summary>
            public I2MSPeak MajorPeak
            {
                get
                {
                    _majorPeak = MathUtility.FirstWithMax(Peaks, x => x.Intensity);
                    return _majorPeak;
                }
            }
            #endregion
        }
        #endregion
        #region Methods
        /// <summary>
        /// ChargeStateConvolution is the charge state convolution algorithm.  The premise is that each feature must have a charge state.  Isotopes should
        /// be closer than half a Dalton away from any peak (less than 0.48 Da away), as defined in the i2MS-TD paper.
        /// The most intense peak is taken and all nearby peaks are consolidated into its isotopic cluster.  In this algorithm we start with an intensity
        /// ordered list and any near peaks for the most intense peak will be consolidated, regardless of isotopic shape.
        /// </summary>
        public static ICentroidSpectrum ChargeStateConvolution(IChargeAssignedIon[] CCips, ICentroidSpectrum centroidSpectrum, double DaTol = 0.48)
        {
            double[] mzs = centroidSpectrum.GetMz();
            double[] intensities = centroidSpectrum.GetIntensity();
            // The merge walk below only moves the ion index c forward, so the ions must ascend by
            // mass and the spectrum m/z values are expected to ascend too. CCips must hold at
            // least one ion, because CCips[c] is read before any other check.
            CCips = CCips.OrderBy(m => ChargeAssignmentUtility.GetMass(m)).ToArray();
            int c = 0;
            int p = 0;
            I2MSPeak[] peaks = new I2MSPeak[mzs.Length];
            List<ISingleIon> SingleIons = new List<ISingleIon>();
            // Two-pointer walk: p steps through spectrum peaks and c steps through ions. With
            // DaTol 0.48, peak 1000 and ions 999.8, 1000.3 and 1009.9, the first two land in
            // [999.52, 1000.48] and are collected. Then 1009.9 exceeds 1000.48, so peak 0 is
            // finalized with two ions and p advances without moving c.
            while (p < mzs.Length)
            {
                double m = ChargeAssignmentUtility.GetMass(CCips[c]);
                if (m >= (mzs[p] - DaTol) && m <= (mzs[p] + DaTol) && c != CCips.Length - 1)
                {
                    SingleIons.Add(CCips[c]);
                }
                // Once an ion lies past the current window, the peak is finalized with the
                // collected ions and the list is reset. The same ion is then tested against the
                // next peak. After c reaches the last ion, every remaining peak is finalized on
                // successive passes.
                if (m > (mzs[p] + DaTol) || c == CCips.Length - 1)
                {
                    peaks[p] = new I2MSPeak() { Mass = mzs[p], Intensity = intensities[p], SingleIons = SingleIons.ToArray() };
                    SingleIons = new List<ISingleIon>();
                    p++;
                    continue;
                }
                if (c != CCips.Length - 1)
                {
                    c++;
                }
                if (p == mzs.Length - 1)
                {
                    peaks[p] = new I2MSPeak() { Mass = mzs[p], Intensity = intensities[p], SingleIons = SingleIons.ToArray() };
                    break;
                }
            }
            // Descending intensity makes the most intense ungrouped peak the seed of each new
            // group.
            I2MSPeak[] OrderedPeaksByIntensity = peaks.OrderByDescending(x => x.Intensity).ToArray();
            ICollection<PeakGroup> peakGroups = new List<PeakGroup>();
            // counter is a double so that counter / Length is a fractional percentage rather than
            // integer division; it is printed after every outer peak, including peaks skipped as
            // already grouped.
            double counter = 0;
            foreach (I2MSPeak OrderedPeak in OrderedPeaksByIntensity)
            {
                if (!OrderedPeak.AddedToGroup)
                {
                    Dictionary<double, double> PossibleGhostMasses = GetPossibleGhostMasses(OrderedPeak);
                    OrderedPeak.AddedToGroup = true;
                    PeakGroup peakGroup = new PeakGroup(OrderedPeak);
                    // The inner scan covers all peaks in intensity order, but flagged peaks, the
                    // seed included, are skipped.
                    foreach (I2MSPeak p2 in OrderedPeaksByIntensity)
                    {
                        if (!p2.AddedToGroup)
                        {
                            foreach (KeyValuePair<double, double> item in PossibleGhostMasses)
                            {
                                if (p2.Mass >= item.Value - item.Value * 0.0 && p2.Mass <= item.Value + item.Value * 0.0)
                                {
                                    p2.AddedToGroup = true;
                                    peakGroup.Add(p2);
                                }
                            }
                        }
                    }
                    peakGroups.Add(peakGroup);                    
                }
                counter++;
                Console.WriteLine((counter / OrderedPeaksByIntensity.Length) * 100);
            }
            List<double> FinalMasses = new List<double>(peakGroups.Count);
            List<double> FinalIntensities = new List<double>(peakGroups.Count);
            // Groups are emitted in ascending order of their major peak's mass, one centroid per
            // group.
            foreach (PeakGroup FinalPeakGroup in peakGroups.OrderBy(x => x.MajorPeak.Mass).ToArray())
            {
                FinalMasses.Add(FinalPeakGroup.MajorPeak.Mass);
                // The centroid intensity is the sum over every member of the group, not only the
                // major peak.
                double intensity = FinalPeakGroup.Peaks.Sum(x => x.Intensity);
                FinalIntensities.Add(intensity);
            }
            // The third array is all zeros, one entry per group, and the fourth argument is null.
            return new CentroidSpectrum(FinalMasses.ToArray(), FinalIntensities.ToArray(), new double[peakGroups.Count], null);
        }
        /// <summary>
        /// This algorithm comes from the 2017 paper "i2MS-TD: Combining Efficient Identification of Intact Proteins and
        /// Sensitive Proteoform Characterization within a Universal Platform of Chemical Modifications, " JAmSocMassSpectrom (2017) 28:502-512.
        /// It is claimed to mimic an Orbitrap mass spectrum, but no experimental results were included with the paper.  We 
        /// attempted to recreate their technique here.
        /// </summary>
        public static IChargeAssignedIon[] ChargeStateConvelution2(IChargeAssignedIon[] CCips, ICentroidSpectrum centroidSpectrum, double DaTol = 0.48)
        {
            // Pairing and grouping follow ChargeStateConvolution above step for step; this method
            // differs only in its matching window and in returning ions instead of a spectrum.
            double[] mzs = centroidSpectrum.GetMz();
            double[] intensities = centroidSpectrum.GetIntensity();
            CCips = CCips.OrderBy(m => ChargeAssignmentUtility.GetMass(m)).ToArray();
            int c = 0;
            int p = 0;
            I2MSPeak[] peaks = new I2MSPeak[mzs.Length];
            List<ISingleIon> SingleIons = new List<ISingleIon>();
            while (p < mzs.Length)
            {
                double m = ChargeAssignmentUtility.GetMass(CCips[c]);
                if (m >= (mzs[p] - DaTol) && m <= (mzs[p] + DaTol) && c != CCips.Length - 1)
                {
                    SingleIons.Add(CCips[c]);
                }
                if (m > (mzs[p] + DaTol) || c == CCips.Length - 1)
                {
                    peaks[p] = new I2MSPeak() { Mass = mzs[p], Intensity = intensities[p], SingleIons = SingleIons.ToArray() };
                    SingleIons = new List<ISingleIon>();
                    p++;
                    continue;
                }
                if (c != CCips.Length - 1)
                {
                    c++;
                }
                if (p == mzs.Length - 1)
                {
                    peaks[p] = new I2MSPeak() { Mass = mzs[p], Intensity = intensities[p], SingleIons = SingleIons.ToArray() };
                    break;
                }
            }
            I2MSPeak[] OrderedPeaksByIntensity = peaks.OrderByDescending(x => x.Intensity).ToArray();
            ICollection<PeakGroup> peakGroups = new List<PeakGroup>();
            double counter = 0;
            foreach (I2MSPeak OrderedPeak in OrderedPeaksByIntensity)
            {
                if (!OrderedPeak.AddedToGroup)
                {
                    Dictionary<double, double> PossibleGhostMasses = GetPossibleGhostMasses(OrderedPeak);
                    OrderedPeak.AddedToGroup = true;
                    PeakGroup peakGroup = new PeakGroup(OrderedPeak);
                    foreach (I2MSPeak p2 in OrderedPeaksByIntensity)
                    {
                        if (!p2.AddedToGroup)
                        {
                            foreach (KeyValuePair<double, double> item in PossibleGhostMasses)
                            {
                                // A candidate peak joins when its mass lies within ±DaTol,
                                // inclusive, of any averaged ghost mass. Its flag is set on the
                                // first match, but the loop over ghost masses continues.
                                if (p2.Mass >= item.Value - DaTol && p2.Mass <= item.Value + DaTol)
                                {
                                    p2.AddedToGroup = true;
                                    peakGroup.Add(p2);
                                }
                            }
                        }
                    }
                    peakGroups.Add(peakGroup);
                }
                counter++;
                Console.WriteLine((counter / OrderedPeaksByIntensity.Length) * 100);
            }
            List<IChargeAssignedIon> ReducedCCIs = new List<IChargeAssignedIon>();
            foreach (PeakGroup group in peakGroups)
            {
                double MajorPeakMass = group.MajorPeak.Mass;
                foreach (I2MSPeak peak in group.Peaks)
                {
                    foreach (ISingleIon singleIon in peak.SingleIons)
                    {
                        throw new Exception("We no longer have charge finder results.");
                    }
                }
            }
            return ReducedCCIs.ToArray();
        }
        /// <summary>
        /// Builds a map from each key to the mean of the masses collected under it. The grouping
        /// loops read only the values and ignore the keys.
        /// </summary>
        private static Dictionary<double, double> GetPossibleGhostMasses(I2MSPeak peak)
        {
        Dictionary<double, List<double>> dic = new Dictionary<double, List<double>>();
        foreach (ISingleIon SingleIon in peak.SingleIons)
        {
            throw new Exception("We no longer have charge finder results.");
        }
        // Each key's list is reduced with Average into a single mass. An empty dic yields an empty
        // map, and the seed then claims no other peaks.
        Dictionary<double, double> AvgMasses = new Dictionary<double, double>();
        foreach (KeyValuePair<double, List<double>> kvp in dic)
        {
            AvgMasses.Add(kvp.Key, kvp.Value.Average());
        }
        return AvgMasses;
        }
        #endregion
    }
}
