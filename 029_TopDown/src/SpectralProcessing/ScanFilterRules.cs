/*
 * Decides whether scans match a set of acquisition rules, orders rules and scans against each
 * other, and renders the rules as a filter-style string. Rules are built either by copying the
 * fields of a scan or from explicit values. Every Equals overload funnels into one private
 * matcher, so PassesFilter, FilterScans and the public Equals all apply the same checks. Every
 * CompareTo overload funnels into one private ordering by MS level and then first precursor target
 * m/z. Mass comparisons go through two tolerances: one for precursor m/z and one for the m/z
 * range, source fragmentation energy and compensation voltage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.SpectralProcessing
{
    public class ScanFilterRules : IScanFilterRules
    {
        private readonly ITolerance _precursorTolerance;
        private readonly ITolerance _otherTolerances;

        /// <summary>
        /// Without explicit tolerances, precursors are matched within 10 ppm and all other tolerant
        /// fields within 0.1 Da.
        /// </summary>
        private ScanFilterRules(ITolerance? precursorTolerance, ITolerance? otherTolerances)
        {
            _precursorTolerance = precursorTolerance ?? Tolerance.Create(10, MassUnit.ppm);
            _otherTolerances = otherTolerances ?? Tolerance.Create(0.1, MassUnit.Da);
        }

        public ScanFilterRules(IScanInfo scanInfo, bool includePrecursors = true,
            ITolerance? precursorTolerance = null, ITolerance? otherTolerances = null) : this(precursorTolerance, otherTolerances)
        {
            Level = scanInfo.Level;
            DetectionType = scanInfo.DetectionType;
            ScanMode = scanInfo.ScanMode;
            // An m/z range is kept only when the scan reports both ends; with either end missing
            // the rule places no range condition.
            MzRange = scanInfo.StartMz is not null && scanInfo.EndMz is not null ? new Range(scanInfo.StartMz.Value, scanInfo.EndMz.Value) : null;
            CompensationVoltage = scanInfo.CompensationVoltage;
            SourceFragmentationEnergy = scanInfo.SourceFragmentationEnergy;
            // When includePrecursors is false, Precursors stays null, and the matcher then accepts
            // scans with any precursors.
            Precursors = includePrecursors ? scanInfo.Precursors?.Select(x => new ScanFilterPrecursor(x)).ToList<IScanFilterPrecursor>() : null;
            PeakDataType = scanInfo.PeakDataType;
            IsNegativeMode = scanInfo.IsNegativeMode;
        }

        public ScanFilterRules(int level, DetectionType? detectionType = null, ScanMode? scanMode = null, Range? mzRange = null,
            double? compensationVoltage = null, IList<IScanFilterPrecursor>? precursors = null, double? sourceFragmentationEnergy = null,
            ITolerance? precursorTolerance = null, ITolerance? otherTolerances = null, bool isNegativeMode = false, PeakDataType? peakDataType = null) : this(precursorTolerance, otherTolerances)
        {
            Level = level;
            DetectionType = detectionType;
            ScanMode = scanMode;
            MzRange = mzRange;
            CompensationVoltage = compensationVoltage;
            Precursors = precursors;
            SourceFragmentationEnergy = sourceFragmentationEnergy;
            IsNegativeMode = isNegativeMode;
            PeakDataType = peakDataType;
        }

        public DetectionType? DetectionType { get; }
        public PeakDataType? PeakDataType { get; }
        public ScanMode? ScanMode { get; }
        public int Level { get; }
        public Range? MzRange { get; }
        public double? CompensationVoltage { get; }
        public IList<IScanFilterPrecursor>? Precursors { get; }
        public double? SourceFragmentationEnergy { get; }
        public bool IsNegativeMode { get; }

        /// <summary>
        /// A null scan returns 1, so this rule sorts after it.
        /// </summary>
        public int CompareTo(IScanInfo? other)
        {
            if (other is null)
            {
                return 1;
            }

            return CompareTo(other.Level, other.Precursors?.Select(x => x.TargetMz) ?? Array.Empty<double>());
        }

        /// <summary>
        /// Level is compared first, then only the first precursor target of each side. For example,
        /// with this rule at level 2 and first precursor 500 m/z, another at level 2 with first
        /// precursor 450 gives 1, and one at level 3 gives -1. A null level fails both level tests
        /// and falls through to the precursor comparison.
        /// </summary>
        private int CompareTo(int? level, IEnumerable<double> precursorTargetMzs)
        {
            if (level < Level)
            {
                return 1;
            }
            else if (level > Level)
            {
                return -1;
            }

            if (precursorTargetMzs.Any())
            {
                // The other side has precursors but this rule has none, so the rule sorts after
                // it.
                if (Precursors is null || !Precursors.Any())
                {
                    return 1;
                }

                if (precursorTargetMzs.First() < Precursors?.First().TargetMz)
                {
                    return 1;
                }

                if (precursorTargetMzs.First() > Precursors?.First().TargetMz)
                {
                    return -1;
                }

                return 0;
            }

            // Only reached when the other side has no precursor targets: the rule sorts first if
            // it has some, and ties if neither side has any.
            return Precursors?.Any() == true ? -1 : 0;
        }

        /// <summary>
        /// The match is one-sided: a rule field left null (peak data type, m/z range, precursors,
        /// detection type, scan mode, energies) accepts any value from the other side. Polarity and
        /// MS level must always be equal. A tolerance result of zero is treated as within
        /// tolerance.
        /// </summary>
        private bool Equals<T>(int? level, double? startMz, double? endMz, ICollection<T>? precursorTargets,
            DetectionType? detectionType, ScanMode? scanMode, double? sourceFragmentationEnergy, double? compensationVoltage, bool isNegativeMode, PeakDataType? peakDataType)
            where T : IScanFilterPrecursor
        {
            if (this.PeakDataType is not null && this.PeakDataType != peakDataType)
            {
                return false;
            }
            if (isNegativeMode != IsNegativeMode)
            {
                return false;
            }
            if (level != Level)
            {
                return false;
            }
            // Both range ends must lie within the other-fields tolerance, e.g. with 0.1 Da a rule
            // of 400–2000 accepts 400.05–1999.95 but not 400.2–2000. If either side has no range,
            // the range is not checked.
            if (MzRange is not null && startMz is not null && endMz is not null)
            {
                if (_otherTolerances.IsWithinTolerance(startMz.Value, MzRange.Value.Min) != 0
                    || _otherTolerances.IsWithinTolerance(endMz.Value, MzRange.Value.Max) != 0)
                {
                    return false;
                }
            }
            // When the rule lists precursors, the other side must have the same count, and each of
            // its precursors must be within precursor tolerance of some rule precursor with the
            // same fragmentation method id.
            if (Precursors?.Any() == true)
            {
                if (precursorTargets is null || precursorTargets.Any() == false)
                {
                    return false;
                }
                if (precursorTargets.Count != Precursors.Count)
                {
                    return false;
                }

                foreach (var precursor in precursorTargets)
                {
                    if (Precursors.Any(x => _precursorTolerance.IsWithinTolerance(x.TargetMz, precursor.TargetMz) == 0 && x.FragmentationMethodId == precursor.FragmentationMethodId) == false)
                    {
                        return false;
                    }
                }
            }
            if (DetectionType is not null && detectionType != DetectionType)
            {
                return false;
            }

            if (ScanMode is not null && scanMode != ScanMode)
            {
                return false;
            }

            // A rule with a source fragmentation energy rejects scans that have none, and
            // otherwise requires the energies to be within tolerance.
            if (SourceFragmentationEnergy is not null)
            {
                if (sourceFragmentationEnergy is not null)
                {
                    if (_otherTolerances.IsWithinTolerance(sourceFragmentationEnergy.Value, SourceFragmentationEnergy.Value) != 0)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // A rule compensation voltage is checked against the scan's voltage only when the scan
            // has one; a scan without a voltage is accepted here.
            if (CompensationVoltage is not null)
            {
                if (compensationVoltage is not null)
                {
                    if (_otherTolerances.IsWithinTolerance(compensationVoltage.Value, CompensationVoltage.Value) != 0)                   
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }

            return true;
        }

        public bool Equals(IScanInfo? other)
        {
            if (other is null)
            {
                return false;
            }

            return Equals(other.Level, other.StartMz, other.EndMz, other.Precursors, other.DetectionType,
                other.ScanMode, other.SourceFragmentationEnergy, other.CompensationVoltage, other.IsNegativeMode, other.PeakDataType);
        }

        public bool PassesFilter(IScanInfo scanInfo)
        {
            return Equals(scanInfo);
        }

        /// <summary>
        /// Returns the scans that fail the rule, in input order; the passed collection itself is
        /// not changed.
        /// </summary>
        public ICollection<IScanInfo> FilterScans(ICollection<IScanInfo> scans)
        {
            var removed = new List<IScanInfo>();
            foreach (var scan in scans)
            {
                if (PassesFilter(scan) == false)
                {
                    removed.Add(scan);
                }
            }

            return removed;
        }

        public override string ToString()
        {
            return this.WriteString();
        }

        public int CompareTo(IScanFilterRules? other)
        {
            if (other is null)
            {
                return 1; ;
            }

            return CompareTo(other.Level, other.Precursors?.Select(x => x.TargetMz) ?? Array.Empty<double>());
        }

        public bool Equals(IScanFilterRules? other)
        {
            if (other is null)
            {
                return false;
            }

            return Equals(
                level: other.Level,
                startMz: other.MzRange?.Min,
                endMz: other.MzRange?.Max,
                precursorTargets: other.Precursors,
                detectionType: other.DetectionType,
                scanMode: other.ScanMode,
                sourceFragmentationEnergy: other.SourceFragmentationEnergy,
                compensationVoltage: other.CompensationVoltage,
                other.IsNegativeMode,
                other.PeakDataType);
        }

        /// <summary>
        /// Dispatches to the rule or scan comparison; any other type, including null, throws
        /// NotSupportedException.
        /// </summary>
        public int CompareTo(object? obj)
        {
            if (obj is IScanFilterRules scanFilterRules)
            {
                return CompareTo(scanFilterRules);
            }
            else if (obj is IScanInfo scanInfo)
            {
                return CompareTo(scanInfo);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Combines the scalar fields and then folds in each precursor's target, energy, method id
        /// and reaction time in list order, so the same precursors in a different order give a
        /// different hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hc = HashCode.Combine(DetectionType, ScanMode, Level, MzRange?.Min, MzRange?.Max, CompensationVoltage, SourceFragmentationEnergy);
            if (Precursors?.Any() == true)
            {
                foreach (var pre in Precursors)
                {
                    var hc2 = HashCode.Combine(pre.TargetMz, pre.CollisionEnergy, pre.FragmentationMethodId, pre.ReactionTime);
                    hc = HashCode.Combine(hc, hc2);
                }
            }

            return hc;
        }
    }
}
