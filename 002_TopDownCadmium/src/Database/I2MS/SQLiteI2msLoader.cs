/*
 * Stages ion results in memory and writes them, along with run metadata, into the I2MS SQLite
 * database inside one open transaction. The path constructor creates or upgrades the schema
 * through the admin and records metadata, then opens its own connection and begins the
 * transaction. AddStoriGroupLoader inserts a group row whose offset is the running scan total.
 * Per-transient calls then fill two dictionaries: scan counts keyed "group_scan" and ions keyed
 * "group_scan_ion". LoadTotalTransientPeakCount must come first for a scan, because the later
 * count updates skip scans with no entry. FinalizeIons inserts and clears the staged data, and
 * Commit commits it. The other Load methods insert straight away.
 */
using TopDown.Cadmium.Database.Dto;
using TopDown.Tools;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using TopDown.MassSpectrometry;
using TopDown.Cadmium.Database.I2MS;
using TopDown.Cadmium.Transients;
using System.Linq;
using TopDown.Cadmium.ChargeAssignment;
using System.Buffers;
using System.IO.Compression;
using MathNet.Numerics.LinearAlgebra;
using System.Reflection;
using TopDown.Cadmium.IO;

namespace TopDown.Cadmium.Database.I2MS
{
    public class SQLiteI2msLoader
        : IDisposable
    {
        private readonly SQLiteConnection _conn;
        /// <summary>
        /// Each ion's entry is replaced with a new I2msIon as it passes through the loading stages,
        /// and is written out only by FinalizeIons.
        /// </summary>
        private ConcurrentDictionary<string, IChargeAssignedIon> _i2msIons;
        private ConcurrentDictionary<string, ScanIonCount> _scanIonCounts;

        /// <summary>
        /// This is the sum of ScanCount over the groups added through this loader, and it becomes
        /// the next group's Offset.
        /// </summary>
        private int _totalScans;

        public SQLiteI2msLoader(string databasePath)
        {
            // Schema creation and metadata go through the admin before this loader's own
            // connection and transaction are opened.
            Initialize(databasePath);
            _conn = new SQLiteConnection(databasePath);
            // The transaction stays open until Commit, and every insert below runs inside it.
            _conn.BeginTransaction();
        }

        public void BeginTransaction()
        {
            _conn.BeginTransaction();
        }

        /// <summary>
        /// A connection passed in gets no schema creation or metadata write; only the staging state
        /// is reset.
        /// </summary>
        public SQLiteI2msLoader(SQLiteConnection conn)
        {
            _conn = conn;
            _conn.BeginTransaction();
            InitializeDatabases();
        }

        public void Initialize(string databasePath)
        {
            var admin = new SQLiteI2msDatabaseAdmin(databasePath);
            admin.CreateDatabase();

            // The entry assembly's name and version are recorded as database metadata.
            var assembly = Assembly.GetEntryAssembly();
            var asmName = assembly.GetName();
            admin.WriteMetadata(asmName.Name, asmName.Version.ToString());

            InitializeDatabases();
        }

        public void InitializeDatabases()
        {
            _i2msIons = new ConcurrentDictionary<string, IChargeAssignedIon>();
            _scanIonCounts = new ConcurrentDictionary<string, ScanIonCount>();
            _totalScans = 0;
        }

        public void LoadCalibrationSummary(IEnumerable<CalibrationChargeState> chargeStates)
        {
            foreach (var chargeState in chargeStates)
            {
                _conn.Insert(CalibrationChargeStateDto.Wrap(chargeState));
            }
        }

        
        /// <summary>
        /// The check rejects both a null chargeData and a null SingleChargeDatas, and reports
        /// either one under the name chargeData.
        /// </summary>
        public void LoadCalibrationSummary(IChargeData chargeData)
        {
            if (chargeData?.SingleChargeDatas == null) throw new ArgumentNullException(nameof(chargeData));

            foreach (var chargeState in chargeData.SingleChargeDatas)
            {
                _conn.Insert(CalibrationChargeStateDto.Wrap(chargeState));
            }
        }

        public StoriGroupLoader AddStoriGroupLoader(string filePath, Transients.IStoriBytesProvider flatBufferProvider, 
            int? storiGroupId = null)
        {
            return AddStoriGroupLoader(filePath, flatBufferProvider.GetFileCount(), storiGroupId);
        }

        /// <summary>
        /// The offset is taken before the total grows. For example, adding groups of 100 and then
        /// 50 scans gives them offsets 0 and 100, and leaves _totalScans at 150. Without an
        /// explicit id, the group gets one more than the largest existing Id.
        /// </summary>
        public StoriGroupLoader AddStoriGroupLoader(string filePath, int currentScanCount, int? storiGroupId = null)
        {
            var storigroup = new StoriGroupDto()
            {
                FilePath = filePath,
                ScanCount = currentScanCount,
                Offset = _totalScans,
                Id = storiGroupId ?? AutoIncrementId()
            };

            _conn.Insert(storigroup);

            _totalScans += currentScanCount;

            return new StoriGroupLoader(this, storigroup.Id);
        }

        private int AutoIncrementId()
        {
            var sql = $"Select Max(Id) from StoriGroup";
            var maxId = _conn.ExecuteScalar<int>(sql);

            return maxId + 1;
        }

        /// <summary>
        /// Inserts every staged count and then empties the dictionary, so a later flush writes only
        /// counts staged after this one.
        /// </summary>
        private void LoadScanIonCounts()
        {
            foreach (var (_, value) in _scanIonCounts)
            {
                _conn.Insert(ScanIonCountDto.Wrap(value));
            }

            _scanIonCounts.Clear();
        }

        private void LoadIons()
        {
            foreach (var (_, value) in _i2msIons)
            {
                _conn.Insert(I2msIonDto.Wrap(value));
            }

            _i2msIons.Clear();
        }

        /// <summary>
        /// Each key/value pair from GetAllParameters becomes one parameter row under groupName.
        /// </summary>
        public void LoadParameters(string groupName, ParametersBase parameters)
        {
            LoadParameters(parameters.GetAllParameters().
                Select(x => new I2msParameter(groupName, x.Key, x.Value)));
        }

        public void LoadParameters(IEnumerable<II2msParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                _conn.Insert(I2msParameterDto.Wrap(parameter));
            }
        }

        public void LoadLogLines(IEnumerable<ILogLine> logLines)
        {
            foreach (var line in logLines)
            {
                _conn.Insert(LogLineDto.Wrap(line));
            }
        }

        public void LoadStoriGroupFilters(IEnumerable<IStoriGroupFilter> storiGroupFilters)
        {
            foreach (var storiFilter in storiGroupFilters)
            {
                _conn.Insert(StoriGroupFilterDto.Wrap(storiFilter));
            }
        }

        public void LoadStoriGroupScanInfoRanges(IEnumerable<IScanInfoRange> ranges, int storiGroupId)
        {
            foreach (var range in ranges)
            {
                var rangeDto = StoriGroupScanInfoRangeDto.Wrap(storiGroupId, range);
                _conn.Insert(rangeDto);
            }
        }

        /// <summary>
        /// Writes one row for every ThresholdEvent enum value, whatever its count, and then one row
        /// per rejected ion.
        /// </summary>
        public void LoadThresholdAggregates(ThresholdAggregator agg)
        {
            if (agg == null) throw new ArgumentNullException(nameof(agg));

            var events = (ThresholdEvent[])Enum.GetValues(typeof(ThresholdEvent));

            foreach (var e in events)
            {
                var dto = ThresholdAggregateDto.Create(e, agg.GetName(e), agg.GetDescription(e),
                    agg.GetParameter(e), agg.GetCount(e), agg.GetIsChargeAssignment(e));

                _conn.Insert(dto);
            }

            foreach (var rejectedIon in agg.RejectedIons)
            {
                _conn.Insert(RejectedIonDto.Wrap(rejectedIon));
            }
        }

        /// <summary>
        /// Counts are written before ions. Both dictionaries are emptied, so calling this again
        /// writes only what was staged since the last call.
        /// </summary>
        public void FinalizeIons()
        {
            LoadScanIonCounts();
            LoadIons();
        }

        /// <summary>
        /// The new loader gets its own database through the path constructor. Ion entries still
        /// point to the same ion objects, but scan counts are copied into new objects, because
        /// counts are changed in place by later calls.
        /// </summary>
        public SQLiteI2msLoader Clone(string databasePath)
        {
            var storigroup = new SQLiteI2msLoader(databasePath)
            {
                _i2msIons = new ConcurrentDictionary<string, IChargeAssignedIon>()
            };

            foreach (var (key, value) in _i2msIons)
            {
                storigroup._i2msIons[key] = value;
            }

            storigroup._totalScans = _totalScans;
            storigroup._scanIonCounts = new ConcurrentDictionary<string, ScanIonCount>();

            foreach (var (key, value) in _scanIonCounts)
            {
                storigroup._scanIonCounts[key] = new ScanIonCount(value.StoriGroupId, value.ScanNumber,
                    value.Total, value.Preprocessed, value.Processed, value.ChargeAssigned);
            }

            return storigroup;
        }

        public void Commit()
        {
            _conn?.Commit();
        }

        public void Dispose()
        {
            _conn?.Dispose();
        }

        /// <summary>
        /// Opens the staging entry for a scan, with Total set to the unfiltered peak count and the
        /// other counts at 0. A second call for the same group and scan throws.
        /// </summary>
        internal void LoadTotalTransientPeakCount(TransientInfo transient, int storiGroupId)
        {
            if (!_scanIonCounts.ContainsKey($@"{storiGroupId}_{transient.ScanNumber}"))
            {
                _scanIonCounts.TryAdd($@"{storiGroupId}_{transient.ScanNumber}", new ScanIonCount(storiGroupId, transient.ScanNumber, transient.UnfilteredPeakCount, 0, 0, 0));
            }
            else
            {
                throw new Exception("Transient Key Already present");
            }
        }

        /// <summary>
        /// Sets Preprocessed to the filtered peak count. If no entry was opened for this scan,
        /// nothing happens.
        /// </summary>
        internal void LoadFilteredTransientPeakCount(TransientInfo transient, int storiGroupId)
        {
            if (_scanIonCounts.ContainsKey($@"{storiGroupId}_{transient.ScanNumber}"))
            {
                _scanIonCounts[$@"{storiGroupId}_{transient.ScanNumber}"].Preprocessed = transient.Peaks.Count;
            }
        }

        /// <summary>
        /// First lowers Processed by the number of removed ions that GenerateSingleIonScanCounts
        /// counts. For example, Processed 10 minus 2 counted removals gives 8. It then drops each
        /// ion, and an unknown key throws after the counts have already been lowered.
        /// </summary>
        internal void RemoveIons(IReadOnlyCollection<ISingleIon> ions)
        {
            var dict = GenerateSingleIonScanCounts(ions); ;

            foreach (var (key, e) in dict)
            {
                if (_scanIonCounts.ContainsKey(key))
                {
                    _scanIonCounts[key].Processed -= e;
                }
            }

            foreach (var ion in ions)
            {
                if (_i2msIons.ContainsKey($@"{ion.StoriGroupId}_{ion.ScanNumber}_{ion.IonNumber}"))
                {
                    _i2msIons.TryRemove($@"{ion.StoriGroupId}_{ion.ScanNumber}_{ion.IonNumber}", out _);
                }
                else
                {
                    throw new Exception("Single Ion Key Cannot Be Found");
                }
            }
        }

        private string GetIonKey(ISingleIon ion)
        {
            return $@"{ion.StoriGroupId}_{ion.ScanNumber}_{ion.IonNumber}";
        }

        /// <summary>
        /// Charge and ChargeScore are 0 unless the ion also implements IChargeAssignedIon.
        /// </summary>
        private IChargeAssignedIon CreateI2msIon(ISingleIon ion)
        {
            int i2msStoriId = ion.StoriGroupId;
            int scanNumber = ion.ScanNumber;
            int ionNumber = ion.IonNumber;
            double mz = ion.Mz;
            double slope = ion.Slope;
            double r2 = TopDown.Tools.Utility.GetSafe<double>(ion.RSquared);
            double tob = TopDown.Tools.Utility.GetSafe<double>(ion.TimeOfBirth);
            double tod = TopDown.Tools.Utility.GetSafe<double>(ion.TimeOfDeath);
            int charge = (ion as IChargeAssignedIon)?.Charge ?? 0;
            double chargeScore = (ion as IChargeAssignedIon)?.ChargeScore ?? 0;

            return new I2msIon(i2msStoriId, scanNumber, ionNumber, mz, slope, r2, tob, tod, charge, chargeScore,
                ion.IsMultiIonProduct, ion.InverseInjectionTimeSeconds, ion.FrequencyCorrectionMzDistance);
        }

        /// <summary>
        /// Replaces each stored ion with a fresh copy built from the new values, leaving scan
        /// counts unchanged. TryUpdate succeeds only if the entry still holds the value read just
        /// before, and an ion that was never loaded throws.
        /// </summary>
        internal void UpdateIons(IReadOnlyCollection<ISingleIon> ions)
        {
            foreach (var ion in ions)
            {
                var key = GetIonKey(ion);

                if (_i2msIons.ContainsKey(key))
                {
                    _i2msIons.TryUpdate(key, CreateI2msIon(ion), _i2msIons[key]);
                }
                else
                {
                    throw new Exception("Single Ion Key Cannot Be Found");
                }
            }

        }

        /// <summary>
        /// Processed is assigned, not added to, so a second batch for the same scan replaces the
        /// first batch's count. Ions are then added, and a key that is already present throws.
        /// </summary>
        internal void LoadSingleIons(IReadOnlyCollection<ISingleIon> ions)
        {
            var dict = GenerateSingleIonScanCounts(ions);
            foreach (var (key, e) in dict)
            {
                if (_scanIonCounts.ContainsKey(key))
                {
                    _scanIonCounts[key].Processed = e;
                }
            }

            foreach (var ion in ions)
            {
                var key = GetIonKey(ion);

                if (!_i2msIons.ContainsKey(key))
                {
                    _i2msIons.TryAdd(key, CreateI2msIon(ion));
                }
                else
                {
                    throw new Exception("Single Ion Key Already present");
                }
            }
        }

        /// <summary>
        /// Counts ions per "group_scan" key, leaving out ions whose slope, time of birth and time
        /// of death are all 0. Those ions are still stored by LoadSingleIons. For example, a scan
        /// whose ions have slopes 1.2, 0 and 0.8, where the zero-slope ion has zero times, counts
        /// 2.
        /// </summary>
        private static Dictionary<string, int> GenerateSingleIonScanCounts(IReadOnlyCollection<ISingleIon> ions)
        {
            var dict = new Dictionary<string, int>();
            foreach (var ion in ions.Where(ion => ion.Slope != 0 || ion.TimeOfBirth != 0 || ion.TimeOfDeath != 0))
            {
                if (dict.ContainsKey($@"{ion.StoriGroupId}_{ion.ScanNumber}"))
                {
                    dict[$@"{ion.StoriGroupId}_{ion.ScanNumber}"]++;
                }
                else
                {
                    dict.Add($@"{ion.StoriGroupId}_{ion.ScanNumber}", 1);
                }
            }

            return dict;
        }

        /// <summary>
        /// Sets ChargeAssigned per scan to the number of ions with a nonzero charge. Every ion must
        /// already have been loaded as a single ion, or this throws. The ions sequence is
        /// enumerated twice, once for the counts and once for the replacement.
        /// </summary>
        public void LoadChargeAssignedIons(IEnumerable<IChargeAssignedIon> ions)
        {
            var dict = GenerateChargeAssignedScanCounts(ions);
            foreach (var (key, e) in dict)
            {
                if (_scanIonCounts.ContainsKey(key))
                {
                    _scanIonCounts[key].ChargeAssigned = e;
                }
            }

            foreach (var ion in ions)
            {
                var key = GetIonKey(ion);

                if (_i2msIons.ContainsKey(key))
                {
                    _i2msIons[key] = CreateI2msIon(ion);
                }
                else
                {
                    throw new Exception("No single ion");
                }
            }
        }

        private static Dictionary<string, int> GenerateChargeAssignedScanCounts(IEnumerable<IChargeAssignedIon> ions)
        {
            var dict = new Dictionary<string, int>();
            foreach (var ion in ions.Where(ion => ion.Charge != 0))
            {
                if (dict.ContainsKey($"{ion.StoriGroupId}_{ion.ScanNumber}"))
                {
                    dict[$"{ion.StoriGroupId}_{ion.ScanNumber}"]++;
                }
                else
                {
                    dict.Add($"{ion.StoriGroupId}_{ion.ScanNumber}", 1);
                }
            }

            return dict;
        }
    }
}
