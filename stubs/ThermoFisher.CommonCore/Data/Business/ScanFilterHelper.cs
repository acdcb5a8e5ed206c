// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>A filter prepared for testing scans: which fields count and at how many decimals masses compare.</summary>
    public class ScanFilterHelper
    {
        /// <param name="filter">The filter.</param>
        /// <param name="compareMassRanges">When true, the filter's mass ranges (if any) must equal the scan's.</param>
        /// <param name="precision">Decimal places at which masses compare.</param>
        public ScanFilterHelper(IScanFilter filter, bool compareMassRanges, int precision)
        {
            Filter = filter;
            CompareMassRanges = compareMassRanges;
            Precision = precision;
        }

        public IScanFilter Filter { get; }
        public bool CompareMassRanges { get; }
        public int Precision { get; }
    }
}
