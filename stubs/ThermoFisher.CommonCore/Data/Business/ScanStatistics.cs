// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Summary (index entry) of one scan.</summary>
    public class ScanStatistics
    {
        public int ScanNumber { get; set; }
        public double StartTime { get; set; }
        public double TIC { get; set; }
        public double BasePeakMass { get; set; }
        public double BasePeakIntensity { get; set; }
        public double LowMass { get; set; }
        public double HighMass { get; set; }
        public int PacketCount { get; set; }
        public int PacketType { get; set; }
        public int ScanEventNumber { get; set; }
        public int SegmentNumber { get; set; }
        public bool IsCentroidScan { get; set; }
        public double ShortWavelength { get; set; }
        public double LongWavelength { get; set; }
        public string ScanType { get; set; }

        /// <summary>The packet layout, kept in PacketType as its number.</summary>
        public SpectrumPacketType SpectrumPacketType
        {
            get { return (SpectrumPacketType)PacketType; }
            set { PacketType = (int)value; }
        }

        public ScanStatistics Clone()
        {
            return (ScanStatistics)MemberwiseClone();
        }
    }
}
