// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>A scan event prepared for testing against filters.</summary>
    public class ScanEventHelper
    {
        private readonly IScanEvent _event;

        private ScanEventHelper(IScanEvent scanEvent, int scanNumber)
        {
            _event = scanEvent;
            ScanNumber = scanNumber;
        }

        /// <summary>The scan number the event belongs to (-1 when none).</summary>
        public int ScanNumber { get; }

        public static ScanEventHelper ScanEventHelperFactory(IScanEvent scanEvent, int scanNumber)
        {
            return new ScanEventHelper(scanEvent, scanNumber);
        }

        /// <summary>True when the event passes the filter.</summary>
        public bool TestScanAgainstFilter(ScanFilterHelper filter)
        {
            return ScanFilterText.Matches(_event, filter.Filter, filter.CompareMassRanges, filter.Precision);
        }
    }
}
