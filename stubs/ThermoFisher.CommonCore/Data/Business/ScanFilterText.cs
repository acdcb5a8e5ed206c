// Stand-in for the instrument vendor's CommonCore data SDK (scan filter text).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Writes and reads filter texts such as "FTMS + p ESI Full ms [400.00-2000.00]" or
    /// "ITMS + c NSI d Full ms2 750.40@cid35.00 [200.00-2000.00]". Open (Any) fields are left out.
    /// </summary>
    internal static class ScanFilterText
    {
        private static readonly string[][] Analyzers =
        {
            new[] { "FTMS", "MassAnalyzerFTMS" }, new[] { "ITMS", "MassAnalyzerITMS" }, new[] { "TQMS", "MassAnalyzerTQMS" },
            new[] { "SQMS", "MassAnalyzerSQMS" }, new[] { "TOFMS", "MassAnalyzerTOFMS" }, new[] { "TOF", "MassAnalyzerTOFMS" },
            new[] { "SECTOR", "MassAnalyzerSector" }, new[] { "ASTMS", "MassAnalyzerASTMS" }
        };

        private static readonly Dictionary<string, IonizationModeType> Ionizations = new Dictionary<string, IonizationModeType>(StringComparer.OrdinalIgnoreCase)
        {
            { "EI", IonizationModeType.ElectronImpact }, { "CI", IonizationModeType.ChemicalIonization },
            { "FAB", IonizationModeType.FastAtomBombardment }, { "ESI", IonizationModeType.ElectroSpray },
            { "APCI", IonizationModeType.AtmosphericPressureChemicalIonization }, { "NSI", IonizationModeType.NanoSpray },
            { "TSP", IonizationModeType.ThermoSpray }, { "FD", IonizationModeType.FieldDesorption },
            { "MALDI", IonizationModeType.MatrixAssistedLaserDesorptionIonization }, { "GD", IonizationModeType.GlowDischarge }
        };

        private static readonly Dictionary<string, ScanModeType> ScanModes = new Dictionary<string, ScanModeType>(StringComparer.OrdinalIgnoreCase)
        {
            { "Full", ScanModeType.Full }, { "Scan", ScanModeType.Full }, { "Z", ScanModeType.Zoom }, { "SIM", ScanModeType.SIM },
            { "SRM", ScanModeType.SRM }, { "CRM", ScanModeType.CRM }, { "Q1MS", ScanModeType.Q1MS }, { "Q3MS", ScanModeType.Q3MS }
        };

        private static readonly Dictionary<string, ActivationType> Activations = new Dictionary<string, ActivationType>(StringComparer.OrdinalIgnoreCase)
        {
            { "cid", ActivationType.CollisionInducedDissociation }, { "mpd", ActivationType.MultiPhotonDissociation },
            { "ecd", ActivationType.ElectronCaptureDissociation }, { "pqd", ActivationType.PQD },
            { "etd", ActivationType.ElectronTransferDissociation }, { "hcd", ActivationType.HigherEnergyCollisionalDissociation },
            { "sa", ActivationType.SAactivation }, { "ptr", ActivationType.ProtonTransferReaction },
            { "netd", ActivationType.NegativeElectronTransferDissociation }, { "nptr", ActivationType.NegativeProtonTransferReaction },
            { "uvpd", ActivationType.UltraVioletPhotoDissociation }
        };

        private static readonly Regex ReactionToken = new Regex(@"^(\d+(?:\.\d+)?)((?:@[a-zA-Z]+\d*(?:\.\d+)?)*)$");
        private static readonly Regex ActivationPart = new Regex(@"@([a-zA-Z]+?)(\d+(?:\.\d+)?)?(?=@|$)");
        private static readonly Regex RangePart = new Regex(@"\[([^\]]*)\]");

        public static string Format(IScanEventBase e, int precision)
        {
            var c = CultureInfo.InvariantCulture;
            string massFormat = "F" + Math.Max(0, precision);
            var parts = new List<string>();
            if (e.MassAnalyzer != MassAnalyzerType.Any)
            {
                parts.Add(Analyzers.First(a => a[1] == e.MassAnalyzer.ToString())[0]);
            }
            if (e.Polarity != PolarityType.Any) parts.Add(e.Polarity == PolarityType.Positive ? "+" : "-");
            if (e.ScanData != ScanDataType.Any) parts.Add(e.ScanData == ScanDataType.Centroid ? "c" : "p");
            if (e.IonizationMode != IonizationModeType.Any) parts.Add(Ionizations.First(p => p.Value == e.IonizationMode).Key);
            if (e.AccurateMass == EventAccurateMass.On) parts.Add("AM");
            if (e.SourceFragmentation == TriState.On)
            {
                for (int i = 0; i < e.SourceFragmentationInfoCount; i++)
                {
                    parts.Add("sid=" + e.GetSourceFragmentationInfo(i).ToString("F2", c));
                }
            }
            if (e.Dependent == TriState.On) parts.Add("d");
            if (e.ScanMode != ScanModeType.Any) parts.Add(ScanModes.First(p => p.Value == e.ScanMode).Key);
            if (e.MSOrder != MSOrderType.Any) parts.Add(e.MSOrder == MSOrderType.Ms ? "ms" : "ms" + (int)e.MSOrder);
            for (int i = 0; i < e.MassCount; i++)
            {
                var r = e.GetReaction(i);
                string activation = r.ActivationType == ActivationType.Any
                    ? string.Empty
                    : "@" + Activations.First(p => p.Value == r.ActivationType).Key + r.CollisionEnergy.ToString("F2", c);
                if (r.MultipleActivation && i > 0)
                {
                    parts[parts.Count - 1] += activation;
                }
                else
                {
                    parts.Add(r.PrecursorMass.ToString(massFormat, c) + activation);
                }
            }
            if (e.MassRangeCount > 0)
            {
                var ranges = new List<string>();
                for (int i = 0; i < e.MassRangeCount; i++)
                {
                    var r = e.GetMassRange(i);
                    ranges.Add(r.Low.ToString(massFormat, c) + "-" + r.High.ToString(massFormat, c));
                }
                parts.Add("[" + string.Join(", ", ranges) + "]");
            }
            return string.Join(" ", parts);
        }

        /// <summary>Reads a filter text; null when a word is not understood.</summary>
        public static ScanEventBuilder Parse(string text, int precision)
        {
            if (text == null) return null;
            var c = CultureInfo.InvariantCulture;
            var filter = new ScanEventBuilder { MassPrecision = precision };
            string rest = text;
            foreach (Match m in RangePart.Matches(text))
            {
                foreach (var piece in m.Groups[1].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var ends = piece.Trim().Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    double low, high;
                    if (ends.Length == 1 && double.TryParse(ends[0], NumberStyles.Float, c, out low))
                    {
                        filter.AddMassRange(new Range(low, low));
                    }
                    else if (ends.Length == 2 && double.TryParse(ends[0], NumberStyles.Float, c, out low)
                        && double.TryParse(ends[1], NumberStyles.Float, c, out high))
                    {
                        filter.AddMassRange(new Range(low, high));
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            rest = RangePart.Replace(rest, " ");
            foreach (var word in rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var analyzer = Analyzers.FirstOrDefault(a => string.Equals(a[0], word, StringComparison.OrdinalIgnoreCase));
                IonizationModeType ionization;
                ScanModeType scanMode;
                if (analyzer != null)
                {
                    filter.MassAnalyzer = (MassAnalyzerType)Enum.Parse(typeof(MassAnalyzerType), analyzer[1]);
                }
                else if (word == "+" || word == "-")
                {
                    filter.Polarity = word == "+" ? PolarityType.Positive : PolarityType.Negative;
                }
                else if (word == "c" || word == "p")
                {
                    filter.ScanData = word == "c" ? ScanDataType.Centroid : ScanDataType.Profile;
                }
                else if (word == "d" || word == "!d")
                {
                    filter.Dependent = word == "d" ? TriState.On : TriState.Off;
                }
                else if (word == "AM" || word == "!AM")
                {
                    filter.AccurateMass = word == "AM" ? EventAccurateMass.On : EventAccurateMass.Off;
                }
                else if (Ionizations.TryGetValue(word, out ionization))
                {
                    filter.IonizationMode = ionization;
                }
                else if (ScanModes.TryGetValue(word, out scanMode))
                {
                    filter.ScanMode = scanMode;
                }
                else if (word.StartsWith("sid=", StringComparison.OrdinalIgnoreCase))
                {
                    double sid;
                    if (!double.TryParse(word.Substring(4), NumberStyles.Float, c, out sid)) return null;
                    filter.AddSourceFragmentationInfo(sid);
                }
                else if (word.Equals("ms", StringComparison.OrdinalIgnoreCase))
                {
                    filter.MSOrder = MSOrderType.Ms;
                }
                else if (word.StartsWith("ms", StringComparison.OrdinalIgnoreCase) && word.Length > 2 && char.IsDigit(word[2]))
                {
                    int order;
                    if (!int.TryParse(word.Substring(2), NumberStyles.Integer, c, out order) || order < 1 || order > 10) return null;
                    filter.MSOrder = (MSOrderType)order;
                }
                else
                {
                    var rm = ReactionToken.Match(word);
                    if (!rm.Success) return null;
                    double mass = double.Parse(rm.Groups[1].Value, c);
                    var activations = ActivationPart.Matches(rm.Groups[2].Value);
                    if (activations.Count == 0)
                    {
                        filter.AddReaction(new MsReaction { PrecursorMass = mass, ActivationType = ActivationType.Any });
                    }
                    for (int i = 0; i < activations.Count; i++)
                    {
                        ActivationType type;
                        if (!Activations.TryGetValue(activations[i].Groups[1].Value, out type)) return null;
                        double energy = activations[i].Groups[2].Success ? double.Parse(activations[i].Groups[2].Value, c) : 0;
                        filter.AddReaction(new MsReaction { PrecursorMass = mass, ActivationType = type, CollisionEnergy = energy, MultipleActivation = i > 0 });
                    }
                }
            }
            return filter;
        }

        /// <summary>True when every field the filter fixes equals the event's (masses compared at the given decimals).</summary>
        public static bool Matches(IScanEventBase scan, IScanEventBase filter, bool compareMassRanges, int precision)
        {
            if (filter == null) return true;
            if (filter.MSOrder != MSOrderType.Any && filter.MSOrder != scan.MSOrder) return false;
            if (filter.Polarity != PolarityType.Any && filter.Polarity != scan.Polarity) return false;
            if (filter.ScanData != ScanDataType.Any && filter.ScanData != scan.ScanData) return false;
            if (filter.IonizationMode != IonizationModeType.Any && filter.IonizationMode != scan.IonizationMode) return false;
            if (filter.MassAnalyzer != MassAnalyzerType.Any && filter.MassAnalyzer != scan.MassAnalyzer) return false;
            if (filter.ScanMode != ScanModeType.Any && filter.ScanMode != scan.ScanMode) return false;
            if (filter.Dependent != TriState.Any && filter.Dependent != scan.Dependent) return false;
            if (filter.MassCount > 0)
            {
                if (filter.MassCount != scan.MassCount) return false;
                for (int i = 0; i < filter.MassCount; i++)
                {
                    var f = filter.GetReaction(i);
                    var s = scan.GetReaction(i);
                    if (!SameMass(f.PrecursorMass, s.PrecursorMass, precision)) return false;
                    if (f.ActivationType != ActivationType.Any && f.ActivationType != s.ActivationType) return false;
                    if (f.ActivationType != ActivationType.Any && f.CollisionEnergy > 0 && !SameMass(f.CollisionEnergy, s.CollisionEnergy, 2)) return false;
                }
            }
            if (compareMassRanges && filter.MassRangeCount > 0)
            {
                if (filter.MassRangeCount != scan.MassRangeCount) return false;
                for (int i = 0; i < filter.MassRangeCount; i++)
                {
                    if (!SameMass(filter.GetMassRange(i).Low, scan.GetMassRange(i).Low, precision)
                        || !SameMass(filter.GetMassRange(i).High, scan.GetMassRange(i).High, precision)) return false;
                }
            }
            return true;
        }

        private static bool SameMass(double a, double b, int precision)
        {
            return Math.Round(a, precision) == Math.Round(b, precision);
        }
    }
}
