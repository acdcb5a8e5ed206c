// Stand-in for the instrument vendor's CommonCore data SDK (scan filter text).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>Makes filter parsers.</summary>
    public static class FilterParserFactory
    {
        public static IFilterParser CreateFilterParser()
        {
            return new FilterParser();
        }

        private class FilterParser : IFilterParser
        {
            public int MassPrecision { get; set; } = 2;

            public IScanFilter GetFilterFromString(string filterText)
            {
                return ScanFilterText.Parse(filterText, MassPrecision);
            }
        }
    }
}
