// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// A scan event (or filter) made field by field or copied from a filter. Fields left at Any are open when
    /// used as a filter. ToString gives the filter text, e.g. "FTMS + p ESI Full ms [400.00-2000.00]".
    /// </summary>
    public class ScanEventBuilder : IScanEvent, IScanFilter
    {
        private readonly List<Range> _massRanges = new List<Range>();
        private readonly List<MsReaction> _reactions = new List<MsReaction>();
        private readonly List<double> _sourceFragmentations = new List<double>();
        private readonly List<double> _massCalibrators = new List<double>();

        public ScanEventBuilder()
        {
            MSOrder = MSOrderType.Any;
            Polarity = PolarityType.Any;
            ScanData = ScanDataType.Any;
            IonizationMode = IonizationModeType.Any;
            MassAnalyzer = MassAnalyzerType.Any;
            ScanMode = ScanModeType.Any;
            Dependent = TriState.Any;
            AccurateMass = EventAccurateMass.Off;
            HigherEnergyCiD = TriState.Any;
            SourceFragmentation = TriState.Any;
            MassPrecision = 2;
            Name = string.Empty;
        }

        /// <summary>A copy of the fields of an event or filter.</summary>
        public ScanEventBuilder(IScanEventBase source) : this()
        {
            if (source == null) return;
            MSOrder = source.MSOrder;
            Polarity = source.Polarity;
            ScanData = source.ScanData;
            IonizationMode = source.IonizationMode;
            MassAnalyzer = source.MassAnalyzer;
            ScanMode = source.ScanMode;
            Dependent = source.Dependent;
            AccurateMass = source.AccurateMass;
            HigherEnergyCiD = source.HigherEnergyCiD;
            SourceFragmentation = source.SourceFragmentation;
            for (int i = 0; i < source.MassRangeCount; i++)
            {
                var r = source.GetMassRange(i);
                _massRanges.Add(new Range(r.Low, r.High));
            }
            for (int i = 0; i < source.SourceFragmentationInfoCount; i++)
            {
                _sourceFragmentations.Add(source.GetSourceFragmentationInfo(i));
            }
            for (int i = 0; i < source.MassCount; i++)
            {
                _reactions.Add(MsReaction.From(source.GetReaction(i)));
            }
            if (source is IScanEvent ev)
            {
                IsCustom = ev.IsCustom;
                ScanTypeIndex = ev.ScanTypeIndex;
                for (int i = 0; i < ev.MassCalibratorCount; i++)
                {
                    _massCalibrators.Add(ev.GetMassCalibrator(i));
                }
            }
            if (source is IScanFilter f)
            {
                MassPrecision = f.MassPrecision;
            }
            if (source is ScanEventBuilder b)
            {
                Name = b.Name;
            }
        }

        public MSOrderType MSOrder { get; set; }
        public PolarityType Polarity { get; set; }
        public ScanDataType ScanData { get; set; }
        public IonizationModeType IonizationMode { get; set; }
        public MassAnalyzerType MassAnalyzer { get; set; }
        public ScanModeType ScanMode { get; set; }
        public TriState Dependent { get; set; }
        public EventAccurateMass AccurateMass { get; set; }
        public TriState HigherEnergyCiD { get; set; }
        public TriState SourceFragmentation { get; set; }
        public bool IsCustom { get; set; }
        public int ScanTypeIndex { get; set; }
        public int MassPrecision { get; set; }

        /// <summary>Compound name of the event (what the scans of one compound share).</summary>
        public string Name { get; set; }

        public int MassRangeCount { get { return _massRanges.Count; } }
        public int SourceFragmentationInfoCount { get { return _sourceFragmentations.Count; } }
        public int MassCount { get { return _reactions.Count; } }
        public int MassCalibratorCount { get { return _massCalibrators.Count; } }

        public void AddMassRange(IRangeAccess range)
        {
            _massRanges.Add(new Range(range.Low, range.High));
        }

        /// <summary>Adds the reactions of a stage; a later reaction on the same precursor is a multiple activation.</summary>
        public void AddMsStage(MsStage stage)
        {
            foreach (var r in stage.Reactions)
            {
                _reactions.Add(MsReaction.From(r));
            }
        }

        public void AddReaction(IReaction reaction)
        {
            _reactions.Add(MsReaction.From(reaction));
        }

        public void AddSourceFragmentationInfo(double value)
        {
            _sourceFragmentations.Add(value);
            SourceFragmentation = TriState.On;
        }

        public void AddMassCalibrator(double value)
        {
            _massCalibrators.Add(value);
        }

        public Range GetMassRange(int index)
        {
            return _massRanges[index];
        }

        public double GetSourceFragmentationInfo(int index)
        {
            return _sourceFragmentations[index];
        }

        public IReaction GetReaction(int index)
        {
            return _reactions[index];
        }

        public double GetMass(int index)
        {
            return _reactions[index].PrecursorMass;
        }

        public double GetEnergy(int index)
        {
            return _reactions[index].CollisionEnergy;
        }

        public ActivationType GetActivation(int index)
        {
            return _reactions[index].ActivationType;
        }

        public double GetIsolationWidth(int index)
        {
            return _reactions[index].IsolationWidth;
        }

        public double GetMassCalibrator(int index)
        {
            return _massCalibrators[index];
        }

        /// <summary>The filter text of this event.</summary>
        public override string ToString()
        {
            return ScanFilterText.Format(this, MassPrecision);
        }
    }
}
