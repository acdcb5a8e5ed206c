// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Summary of the selected device's run.</summary>
    public interface IRunHeader
    {
        int FirstSpectrum { get; }
        int LastSpectrum { get; }
        double StartTime { get; }
        double EndTime { get; }
        double LowMass { get; }
        double HighMass { get; }
        double MassResolution { get; }
        int FilterMassPrecision { get; }
        double ExpectedRunTime { get; }
        string Comment1 { get; }
        string Comment2 { get; }
        int SpectraCount { get; }
        int StatusLogCount { get; }
        int TuneDataCount { get; }
        int ErrorLogCount { get; }
        int TrailerExtraCount { get; }
    }
}
