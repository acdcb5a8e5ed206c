// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Identity of the instrument (device) that acquired the data.</summary>
    public class InstrumentData : IInstrumentDataAccess
    {
        public InstrumentData()
        {
            Name = string.Empty;
            Model = string.Empty;
            SerialNumber = string.Empty;
            SoftwareVersion = string.Empty;
            HardwareVersion = string.Empty;
            ChannelLabels = new string[0];
            Flags = string.Empty;
            AxisLabelX = string.Empty;
            AxisLabelY = string.Empty;
        }

        public string Name { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public string HardwareVersion { get; set; }
        public string[] ChannelLabels { get; set; }
        public DataUnits Units { get; set; }
        public string Flags { get; set; }
        public string AxisLabelX { get; set; }
        public string AxisLabelY { get; set; }
        public bool IsValid { get; set; }

        /// <summary>Copies the values of any instrument description.</summary>
        public static InstrumentData From(IInstrumentDataAccess source)
        {
            if (source == null) return new InstrumentData();
            return new InstrumentData
            {
                Name = source.Name ?? string.Empty,
                Model = source.Model ?? string.Empty,
                SerialNumber = source.SerialNumber ?? string.Empty,
                SoftwareVersion = source.SoftwareVersion ?? string.Empty,
                HardwareVersion = source.HardwareVersion ?? string.Empty,
                ChannelLabels = source.ChannelLabels == null ? new string[0] : (string[])source.ChannelLabels.Clone(),
                Units = source.Units,
                Flags = source.Flags ?? string.Empty,
                AxisLabelX = source.AxisLabelX ?? string.Empty,
                AxisLabelY = source.AxisLabelY ?? string.Empty,
                IsValid = source.IsValid
            };
        }
    }
}
