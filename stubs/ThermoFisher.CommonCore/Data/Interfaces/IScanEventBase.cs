// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>What a scan event and a scan filter share: the fields of a filter text.</summary>
    public interface IScanEventBase
    {
        MSOrderType MSOrder { get; }
        PolarityType Polarity { get; }
        ScanDataType ScanData { get; }
        IonizationModeType IonizationMode { get; }
        MassAnalyzerType MassAnalyzer { get; }
        ScanModeType ScanMode { get; }
        TriState Dependent { get; }
        EventAccurateMass AccurateMass { get; }
        TriState HigherEnergyCiD { get; }
        TriState SourceFragmentation { get; }
        int MassRangeCount { get; }
        Range GetMassRange(int index);
        int SourceFragmentationInfoCount { get; }
        double GetSourceFragmentationInfo(int index);
        /// <summary>Number of precursor reactions.</summary>
        int MassCount { get; }
        IReaction GetReaction(int index);
        double GetMass(int index);
        double GetEnergy(int index);
        ActivationType GetActivation(int index);
        double GetIsolationWidth(int index);
    }
}
