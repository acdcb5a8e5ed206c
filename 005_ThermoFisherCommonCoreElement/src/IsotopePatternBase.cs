/*
 * Base for isotope pattern finders: subclasses implement FindIsotopePatterns over a list of peaks.
 * GetIsotopeClusters turns peaks carrying daughter indices into IsotopeCluster objects. Settings
 * starts as a new IsotopePatternMatchingSettings, and the virtual members for subsets, result
 * dumping and RDB limits do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ThermoFisher.CommonCore.Element
{
    public abstract class IsotopePatternBase
    {
        public abstract int FindIsotopePatterns(List<IsotopePatternPeak> peaks);
        public IsotopePatternMatchingSettings Settings { get; set; }
        /// <summary>
        /// Element ranges, one element per line: symbol, minimum and maximum, with lines separated
        /// by newline characters.
        /// </summary>
        public static string TraditionalSubset = "C 0 100\nH 0 200\nN 0 5\nO 0 5\nS 0 2";
        public static string ProteomicsRelSubset = "C 40.0 65.0\nH 5.5 9.5\nN 11.5 28.0\nO 13.0 35.0\nS 0.0 15.0";
        private RDBLimit _rdbLimit;

        public RDBLimit RDBLimitUsed { get { return _rdbLimit; } set { _rdbLimit = value; } }

        protected IsotopePatternBase()
        {
            Settings = new IsotopePatternMatchingSettings();
        }

        /// <summary>
        /// By default any subset is accepted, with no error text.
        /// </summary>
        public virtual bool SetSubsetString(string subset, out string errstring)
        {
            errstring = String.Empty;
            return true;
        }

        public List<IsotopeCluster> GetIsotopeClusters(List<IsotopePatternPeak> peaks)
        {
            IsotopePeak isp;
            List<IsotopeCluster> output = new List<IsotopeCluster>();

            // For each monoisotopic peak, create an IsotopeCluster
            foreach (IsotopePatternPeak peak in peaks)
            {
                // Only peaks with PeakType 0 start a cluster; other peaks appear only as daughters
                // of one.
                if (peak.PeakType == 0)
                {
                    IsotopeCluster newCluster = new IsotopeCluster();
                    newCluster.MonoisotopicMass = peak.Mass;

                    // add a new IsotopePeak based on the peak at this position
                    isp = new IsotopePeak
                        {
                            IsotopeMass = peak.Mass,
                            IsotopeName = "A" + peak.PeakType.ToString(CultureInfo.InvariantCulture),
                            IsotopeNumber = peak.PeakType,
                            LabelDataIndex = peak.LabelIndex
                        };
                    newCluster.ListOfIsotopes.Add(isp);

                    // grab all the daughters and add them to the list
                    foreach (int daughterIndex in peak.DaughterPeaks)
                    {
                        // DaughterPeaks holds indices into the same peaks list, and each daughter
                        // is named A plus its PeakType, so type 2 gives A2.
                        isp = new IsotopePeak
                            {
                                IsotopeMass = peaks[daughterIndex].Mass,
                                IsotopeName = "A" + peaks[daughterIndex].PeakType.ToString(CultureInfo.InvariantCulture),
                                IsotopeNumber = peaks[daughterIndex].PeakType,
                                LabelDataIndex = peaks[daughterIndex].LabelIndex
                            };

                        newCluster.ListOfIsotopes.Add(isp);
                    }

                    // add the new isotope cluster to the output list
                    output.Add(newCluster);
                }
            }
            return output;
        }


        public virtual bool DumpResults()
        {
            return true;
        }

        public virtual void SetRdbLimits(RDBLimit limit)
        {
        }
    }
}
