// Stand-in for the instrument vendor's CommonCore data SDK (raw-file reader).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>Run header of a device, worked out from its stored scans and records.</summary>
    internal class RunHeaderData : IRunHeader
    {
        public RunHeaderData(DeviceModel d)
        {
            if (d == null) return;
            SpectraCount = d.Scans.Count;
            FirstSpectrum = SpectraCount > 0 ? 1 : 0;
            LastSpectrum = SpectraCount;
            if (SpectraCount > 0)
            {
                StartTime = d.Scans.Min(s => s.Statistics.StartTime);
                EndTime = d.Scans.Max(s => s.Statistics.StartTime);
                LowMass = d.Scans.Min(s => s.Statistics.LowMass);
                HighMass = d.Scans.Max(s => s.Statistics.HighMass);
            }
            MassResolution = d.RunInfo.MassResolution;
            FilterMassPrecision = d.RunInfo.Precision;
            ExpectedRunTime = d.RunInfo.ExpectedRunTime;
            Comment1 = d.RunInfo.Comment1 ?? string.Empty;
            Comment2 = d.RunInfo.Comment2 ?? string.Empty;
            StatusLogCount = d.StatusLog.Count;
            TuneDataCount = d.Tunes.Count;
            ErrorLogCount = d.Errors.Count;
            TrailerExtraCount = d.Trailers.Count;
        }

        public int FirstSpectrum { get; }
        public int LastSpectrum { get; }
        public double StartTime { get; }
        public double EndTime { get; }
        public double LowMass { get; }
        public double HighMass { get; }
        public double MassResolution { get; }
        public int FilterMassPrecision { get; }
        public double ExpectedRunTime { get; }
        public string Comment1 { get; } = string.Empty;
        public string Comment2 { get; } = string.Empty;
        public int SpectraCount { get; }
        public int StatusLogCount { get; }
        public int TuneDataCount { get; }
        public int ErrorLogCount { get; }
        public int TrailerExtraCount { get; }
    }
}
