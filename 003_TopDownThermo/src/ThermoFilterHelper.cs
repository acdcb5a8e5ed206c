/*
 * Parses a scan filter string through a freshly created filter parser; the rules overload
 * serializes its rules to a string first.
 */
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using TopDown.SpectralProcessing;

namespace TopDown.Thermo
{
    public static class ThermoFilterHelper
    {
        public static bool TryGetThermoFilter(string filterString, out IScanFilter scanFilter)
        {
            var fpf = FilterParserFactory.CreateFilterParser();
            scanFilter = fpf.GetFilterFromString(filterString);
            // A null filter is the only failure reported; exceptions from parsing are not caught
            // here.
            if (scanFilter == null)
                return false;
            return true;
        }

        public static bool TryGetThermoFilter(IScanFilterRules filter, out IScanFilter scanFilter)
        {
            return TryGetThermoFilter(ScanFilterUtility.WriteString(filter), out scanFilter);
        }
    }
}
