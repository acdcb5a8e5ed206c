// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>One sequence row: the sample a raw file was acquired from.</summary>
    public class SampleInformation
    {
        public SampleInformation()
        {
            Comment = string.Empty;
            SampleId = string.Empty;
            SampleName = string.Empty;
            Vial = string.Empty;
            Barcode = string.Empty;
            CalibrationLevel = string.Empty;
            InstrumentMethodFile = string.Empty;
            RawFileName = string.Empty;
            CalibrationFile = string.Empty;
            Path = string.Empty;
            ProcessingMethodFile = string.Empty;
            UserText = new string[5];
            for (int i = 0; i < UserText.Length; i++) UserText[i] = string.Empty;
        }

        public string Comment { get; set; }
        public string SampleId { get; set; }
        public string SampleName { get; set; }
        public string Vial { get; set; }
        public double InjectionVolume { get; set; }
        public string Barcode { get; set; }
        public BarcodeStatusType BarcodeStatus { get; set; }
        public string CalibrationLevel { get; set; }
        public double DilutionFactor { get; set; }
        public string InstrumentMethodFile { get; set; }
        public string RawFileName { get; set; }
        public string CalibrationFile { get; set; }
        public double IstdAmount { get; set; }
        public int RowNumber { get; set; }
        public string Path { get; set; }
        public string ProcessingMethodFile { get; set; }
        public SampleType SampleType { get; set; }
        public double SampleVolume { get; set; }
        public double SampleWeight { get; set; }
        public string[] UserText { get; set; }

        /// <summary>A copy that shares no array with this row.</summary>
        public SampleInformation DeepClone()
        {
            var copy = (SampleInformation)MemberwiseClone();
            copy.UserText = UserText == null ? null : (string[])UserText.Clone();
            return copy;
        }
    }
}
