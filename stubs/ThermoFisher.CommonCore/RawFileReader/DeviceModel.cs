// Stand-in for the instrument vendor's CommonCore data SDK (raw-file container).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>One device of a raw file: identity, run settings, record headers, scans and logs.</summary>
    internal class DeviceModel
    {
        public Device Type;
        public SpectrumPacketType HighestPacketType = SpectrumPacketType.LowResolutionSpectrum;
        public InstrumentData Instrument = new InstrumentData();
        public MassSpecRunHeaderInfo RunInfo = new MassSpecRunHeaderInfo { Comment1 = string.Empty, Comment2 = string.Empty, Precision = 2 };
        public HeaderItem[] StatusHeader = new HeaderItem[0];
        public HeaderItem[] TrailerHeader = new HeaderItem[0];
        public HeaderItem[] TuneHeader = new HeaderItem[0];
        public List<ScanEventBuilder[]> EventSegments = new List<ScanEventBuilder[]>();
        public List<ScanRecord> Scans = new List<ScanRecord>();
        public List<object[]> Trailers = new List<object[]>();
        public List<KeyValuePair<double, object[]>> StatusLog = new List<KeyValuePair<double, object[]>>();
        public List<object[]> Tunes = new List<object[]>();
        public List<KeyValuePair<double, string>> Errors = new List<KeyValuePair<double, string>>();
    }
}
