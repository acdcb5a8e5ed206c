/*
 * Reads a PUF-DB SQLite file and rebuilds its contents as in-memory search targets, each with its
 * precursor masses and its fragment sets. CreateTargets runs three queries: the Target rows, one
 * flat join down to fragment charge states, and one flat join down to precursor charge states.
 * Each join is sorted so that rows of the same target, set, fragment or precursor sit next to each
 * other, and a single pass folds these runs into nested objects keyed by target id. Targets are
 * then assembled only where both mappings have an entry. All queries go through the one connection
 * held by the reader, which Dispose closes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using TopDown.Interfaces;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Chemistry;

namespace TopDown.Search.PufDb
{
    /// <summary>
    /// A class for reading in targets from an SQLite file.
    /// </summary>
    public class SQLitePufDbReader : IDisposable
    {
        /// <summary>
        /// Used by every query; Dispose disposes it whichever constructor supplied it.
        /// </summary>
        private SQLiteConnection _conn;

        /// <summary>
        /// Create a new SQLitePufDbReader from a database path to a PUF-DB file.
        /// </summary>
        /// <param name="databasePath">The path of the PUFDB file.</param>
        public SQLitePufDbReader(string databasePath)
        {
            // In sqlite-net the second argument is storeDateTimeAsTicks.
            _conn = new SQLiteConnection(databasePath, true);
            // Every later query of this reader runs inside this one transaction; nothing in the
            // class commits or rolls it back.
            _conn.BeginTransaction();
        }

        /// <summary>
        /// Create a new SQLitePufDbReader from a database path to a PUF-DB-based SQLiteConnection.
        /// </summary>
        /// <param name="conn">The SQLiteConenction to the PUF-DB SQL database.</param>
        public SQLitePufDbReader(SQLiteConnection conn)
        {
            // No transaction is begun on a supplied connection, and Dispose still disposes it, so
            // the reader takes ownership of it.
            _conn = conn;
        }

        public Exception Exception { get; private set; }

        /// <summary>
        /// One row of the Target query; sqlite-net fills these properties by matching the column
        /// aliases in the SQL to the property names.
        /// </summary>
        private class TargetInfo
        {
            public int Id { get; set; }

            public double Mz { get; set; }

            /// <summary>
            /// Comma-separated scan numbers, split and parsed in GenerateTarget.
            /// </summary>
            public string PrecursorScanNumbers { get; set; }
        }

        /// <summary>
        /// One row of the precursor join, that is one precursor charge state; the target and
        /// precursor columns repeat on every row of the same precursor.
        /// </summary>
        private class PrecursorInfo
        {
            public int TargetId { get; set; }

            public int DataFileId { get; set; }

            public double TargetMz { get; set; }

            public string PrecursorScans { get; set; }

            public int PrecursorId { get; set; }

            public double PrecursorIntensity { get; set; }

            public double PrecursorMass { get; set; }

            /// <summary>
            /// 0 maps to MassType.Monoisotopic and any other value to MassType.Average.
            /// </summary>
            public int PrecursorMassType { get; set; }

            public double PrecursorSumIntensity { get; set; }

            public double PrecursorScore { get; set; }

            public double PrecursorChargeStateScalingFactor { get; set; }

            public double PrecursorChargeStateAverageMz { get; set; }
            
            public int PrecursorChargeStateCharge { get; set; }

            public double PrecursorChargeStateIntensity { get; set; }

            public double PrecursorChargeStateMonoMz { get; set; }

            public double PrecursorChargeStateMostAbundantMz { get; set; }

            public double PrecursorChargeStateScore { get; set; }

            /// <summary>
            /// Nullable so that a NULL column stays null instead of becoming 0.
            /// </summary>
            public double? PrecursorChargeStateAppliedPpmShift { get; set; }
        }

        /// <summary>
        /// One row of the fragment join, that is one fragment charge state; target, set and
        /// fragment columns repeat across the rows that share them.
        /// </summary>
        private class FragmentInfo
        {
            public int TargetId { get; set; }

            public int DataFileId { get; set; }

            public double TargetMz { get; set; }

            public string PrecursorScans { get; set; }

            /// <summary>
            /// Must not be null on any row; the grouping pass throws TopDownException if it is.
            /// </summary>
            public string FragmentSetFragmentationMethodId { get; set; }

            public int FragmentSetId { get; set; }

            /// <summary>
            /// Comma-separated scan numbers; null makes the grouping pass throw when the set is
            /// closed.
            /// </summary>
            public string FragmentScans { get; set; }

            public int FragmentSetTargetId { get; set; }

            public int FragmentId { get; set; }

            public double FragmentIntensity { get; set; }

            public double FragmentMass { get; set; }

            /// <summary>
            /// Not read when building masses; every fragment mass is created as monoisotopic.
            /// </summary>
            public int FragmentMassType { get; set; }

            public double FragmentSumIntensity { get; set; }

            public double FragmentScore { get; set; }

            public double FragmentChargeStateScalingFactor { get; set; }

            public int FragmentChargeStateCharge { get; set; }

            public double FragmentChargeStateIntensity { get; set; }

            public double FragmentChargeStateMonoMz { get; set; }

            /// <summary>
            /// Queried but not copied; fragment charge states leave AverageMz null.
            /// </summary>
            public double FragmentChargeStateAverageMz { get; set; }

            public double FragmentChargeStateMostAbundantMz { get; set; }

            public double FragmentChargeStateScore { get; set; }

            public double? FragmentChargeStateAppliedPpmShift { get; set; }

        }

        /// <summary>
        /// Target assembled from the grouped query results; every member is set once in the
        /// constructor and only exposed through getters.
        /// </summary>
        private class SQLitePufDbReaderThreadSafeTarget : ITargetWithSource
        {
            public SQLitePufDbReaderThreadSafeTarget(IList<IInferredNeutralMass> precursors, ICollection<int> precursorScanNumbers, ICollection<IFragmentSetWithSource> fragmentSets, double mz)
            {
                Precursors = precursors;
                PrecursorScanNumbers = precursorScanNumbers;
                FragmentSets = fragmentSets;
                Mz = mz;
            }

            public double Mz { get; }

            public ICollection<int> PrecursorScanNumbers { get; }

            public IList<IInferredNeutralMass> Precursors { get; }

            public ICollection<IFragmentSetWithSource> FragmentSets { get; }

            /// <summary>
            /// Builds a new list on each read, so adding to or removing from the returned
            /// collection does not change FragmentSets.
            /// </summary>
            ICollection<IFragmentSet> ITarget.FragmentSets => FragmentSets.Cast<IFragmentSet>().ToList();

            public bool HasPrecursor()
            {
                // A null Precursors makes the lifted comparison false, so null and empty both
                // report no precursor.
                return Precursors?.Count > 0;
            }
        }
        /// <summary>
        /// Holds one fragment set: its fragmentation method, the fragment masses grouped under it
        /// and its parsed scan numbers.
        /// </summary>
        private class ThreadSafeFragmentSet : IFragmentSetWithSource
        {
            public ThreadSafeFragmentSet(string fragmentationMethodId, ICollection<IInferredNeutralMass> fragments, ICollection<int> scanNumbers)
            {
                FragmentationMethodId = fragmentationMethodId;
                Fragments = fragments;
                ScanNumbers = scanNumbers;
            }

            public string FragmentationMethodId { get; }

            public ICollection<IInferredNeutralMass> Fragments { get; }

            public ICollection<int> ScanNumbers { get; }
        }

        /// <summary>
        /// Settable charge-state values shared by the precursor and fragment subclasses, which copy
        /// them from one query row.
        /// </summary>
        private class SQLitePufDbReaderChargeState : IInferredChargeState
        {
            public int Charge { get; set; }

            public double Intensity { get; set; }

            public double? MonoisotopicMz { get; set; }

            public double? MostAbundantMz { get; set; }

            public double? AverageMz { get; set; }

            public double Score { get; set; }

            public double ScalingFactor { get; set; }

            public double? AppliedPpmShift { get; set; }

            public SQLitePufDbReaderChargeState() { }
        }

        private class SQLitePufDbReaderPrecursorChargeState : SQLitePufDbReaderChargeState
        {
            public SQLitePufDbReaderPrecursorChargeState(PrecursorInfo precursorInfo)
            {
                Charge = precursorInfo.PrecursorChargeStateCharge;
                Intensity = precursorInfo.PrecursorChargeStateIntensity;
                MonoisotopicMz = precursorInfo.PrecursorChargeStateMonoMz;
                MostAbundantMz = precursorInfo.PrecursorChargeStateMostAbundantMz;
                AverageMz = precursorInfo.PrecursorChargeStateAverageMz;
                Score = precursorInfo.PrecursorChargeStateScore;
                ScalingFactor = precursorInfo.PrecursorChargeStateScalingFactor;
                AppliedPpmShift = precursorInfo.PrecursorChargeStateAppliedPpmShift;
            }
        }

        private class SQLitePufDbReaderFragmentChargeState : SQLitePufDbReaderChargeState
        {
            public SQLitePufDbReaderFragmentChargeState(FragmentInfo fragmentInfo)
            {
                Charge = fragmentInfo.FragmentChargeStateCharge;
                Intensity = fragmentInfo.FragmentChargeStateIntensity;
                MonoisotopicMz = fragmentInfo.FragmentChargeStateMonoMz;
                MostAbundantMz = fragmentInfo.FragmentChargeStateMostAbundantMz;
                // default for double? is null, so fragment charge states never carry an average
                // m/z.
                AverageMz = default;
                Score = fragmentInfo.FragmentChargeStateScore;
                ScalingFactor = fragmentInfo.FragmentChargeStateScalingFactor;
                AppliedPpmShift = fragmentInfo.FragmentChargeStateAppliedPpmShift;
            }
        }

        /// <summary>
        /// The charge-state collection is stored exactly as passed, without a copy, so callers must
        /// not reuse that list for the next mass.
        /// </summary>
        private abstract class SQLitePufDbReaderInferredMass : IInferredNeutralMass
        {
            protected SQLitePufDbReaderInferredMass(ICollection<IInferredChargeState> chargeStates)
            {
                ChargeStates = chargeStates;
            }

            public double Mass { get; set; }


            public MassType MassType { get; set; }


            public double Intensity { get; set; }


            public double SumIntensity { get; set; }


            public double Score { get; set; }


            public ICollection<IInferredChargeState> ChargeStates { get; set; }

            /// <summary>
            /// Explicit interface member that returns the same MassType property.
            /// </summary>
            MassType IInferredNeutralMass.MassType => MassType;
        }

        private class SQLitePufDbReaderPrecursorInferredMass : SQLitePufDbReaderInferredMass
        {
            public SQLitePufDbReaderPrecursorInferredMass(PrecursorInfo precursorInfo, ICollection<IInferredChargeState> chargeStates) : base(chargeStates)
            {
                Mass = precursorInfo.PrecursorMass;
                Intensity = precursorInfo.PrecursorIntensity;
                Score = precursorInfo.PrecursorScore;
                // Example: a stored MassType of 0 gives Monoisotopic, and 1 or 2 gives Average.
                MassType = precursorInfo.PrecursorMassType == 0 ? MassType.Monoisotopic : MassType.Average;
                SumIntensity = precursorInfo.PrecursorSumIntensity;
            }
        }

        private class SQLitePufDbReaderFragmentInferredMass : SQLitePufDbReaderInferredMass
        {
            public SQLitePufDbReaderFragmentInferredMass(FragmentInfo fragmentInfo, ICollection<IInferredChargeState> chargeStates) : base(chargeStates)
            {
                Mass = fragmentInfo.FragmentMass;
                Intensity = fragmentInfo.FragmentIntensity;
                Score = fragmentInfo.FragmentScore;
                MassType = MassType.Monoisotopic;
                SumIntensity = fragmentInfo.FragmentSumIntensity;
            }
        }

        /// <summary>
        /// Builds the full target list on a thread-pool task and returns it; every failure case
        /// below yields an empty collection.
        /// </summary>
        public async Task<IEnumerable<ITarget>> CreateTargets(CancellationToken cancellationToken = new CancellationToken(), IProgress<double> progress = null)
        {
            return await Task.Run(() =>
            {
                Collection<ITargetWithSource> targets = new Collection<ITargetWithSource>();

                // With no Target rows there is nothing to join, so the other queries are skipped.
                ICollection<TargetInfo> targetInfos = GetTargetInfos();
                if (targetInfos.Count == 0)
                {
                    return targets;
                }

                // GetTargetFragmentSetMappings returns null when no target has a fragment with a
                // charge state, and then no target is produced at all.
                Dictionary<int, ICollection<IFragmentSetWithSource>> targetFragmentSetMappings = GetTargetFragmentSetMappings();
                if (targetFragmentSetMappings is null)
                {
                    return targets;
                }

                // Null here likewise means no precursor charge state exists anywhere in the file.
                Dictionary<int, List<IInferredNeutralMass>> targetPrecursorInferredMassMappings = GetTargetPrecursorInferredMassedMappings();
                if (targetPrecursorInferredMassMappings is null)
                {
                    return targets;
                }

                foreach (TargetInfo targetInfo in targetInfos)
                {
                    // A target missing from either mapping is skipped silently, because the inner
                    // joins leave out targets without sets, fragments, precursors or charge
                    // states.
                    if (targetPrecursorInferredMassMappings.ContainsKey(targetInfo.Id) && targetFragmentSetMappings.ContainsKey(targetInfo.Id))
                    {
                        var target = GenerateTarget(targetInfo, targetPrecursorInferredMassMappings[targetInfo.Id], targetFragmentSetMappings[targetInfo.Id]);
                        targets.Add(target);    
                    }
                }

                return targets;
            } );
        }

        /// <summary>
        /// Returns one TargetInfo per row of the Target table, in the order SQLite returns them.
        /// </summary>
        private ICollection<TargetInfo> GetTargetInfos()
        {
            string sqlretrieval = @"
                select 
                t.Id as Id, 
                t.Mz as Mz,
                t.PrecursorScanNumbers as PrecursorScanNumbers
                from Target t";
            return _conn.Query<TargetInfo>(sqlretrieval);
        }

        /// <summary>
        /// Turns the flat fragment join into target id → fragment sets → fragment masses → charge
        /// states, or returns null when the join has no rows.
        /// </summary>
        private Dictionary<int, ICollection<IFragmentSetWithSource>> GetTargetFragmentSetMappings()
        {
            string sqlRetrieval = @"
                select 
                t.Id as TargetId, 
                t.DataFileId as DataFileId, 
                t.Mz as TargetMz, 
                t.PrecursorScanNumbers as PrecursorScans,
                fs.FragmentationMethodId as FragmentSetFragmentationMethodId,
                fs.Id as FragmentSetId,
                fs.ScanNumbers as FragmentScans,
                fs.TargetId as FragmentSetTargetId,
                f.Id as FragmentId,
                f.Intensity as FragmentIntensity,
                f.Mass as FragmentMass,
                f.MassType as FragmentMassType,
                f.SumIntensity as FragmentSumIntensity,
                f.Score as FragmentScore,
                fcs.Charge as FragmentChargeStateCharge,
                fcs.Intensity as FragmentChargeStateIntensity,
                fcs.MostAbundantMz as FragmentChargeStateMostAbundantMz,
                fcs.MonoisotopicMz as FragmentChargeStateMonoMz,
                fcs.AverageMz as FragmentChargeStateAverageMz,
                fcs.Score as FragmentChargeStateScore,
                fcs.ScalingFactor as FragmentChargeStateScalingFactor,
                fcs.AppliedPpmShift as FragmentChargeStateAppliedPpmShift
                from Target t
                inner join FragmentSet fs on fs.TargetId = t.Id
                inner join Fragment f on f.FragmentSetId = fs.Id
                inner join FragmentChargeState fcs on fcs.FragmentId = f.Id
                order by t.Id , fs.Id, f.Id";
            // The order by clause is what makes the grouping below work: each target, set and
            // fragment must appear as one unbroken run of rows.
            var fragmentInfos = _conn.Query<FragmentInfo>(sqlRetrieval);
            if (fragmentInfos.Count == 0)
            {
                return null;
            }

            Dictionary<int, ICollection<IFragmentSetWithSource>> targetIdFragmentSetMappings = new Dictionary<int, ICollection<IFragmentSetWithSource>>();

            // Seeding from row 0 makes the first iteration fall into the all-same branch, so every
            // later use of i - 1 points to a valid row.
            int currentTargetId = fragmentInfos[0].TargetId;
            int currentFragmentSetId = fragmentInfos[0].FragmentSetId;
            int currentFragmentId = fragmentInfos[0].FragmentId;
            string currentFragmentationMethodId = fragmentInfos[0].FragmentSetFragmentationMethodId;
            List<IFragmentSetWithSource> fragmentSets = new List<IFragmentSetWithSource>();
            List<IInferredNeutralMass> fragmentMasses = new List<IInferredNeutralMass>();
            List<IInferredChargeState> chargeStates = new List<IInferredChargeState>();
            // Example: rows (T1,S1,F1),(T1,S1,F1),(T1,S1,F2),(T1,S2,F3),(T2,S4,F5) give F1 two
            // charge states, S1 the masses F1 and F2, S2 the mass F3, T1 the sets S1 and S2, and,
            // after the loop, T2 the set S4.
            for (int i = 0; i < fragmentInfos.Count; i++)
            {
                // This holds the previous row's method id (row 0's on the first pass), so together
                // with the check after the loop every row's id is checked.
                if (currentFragmentationMethodId is null)
                {
                    throw new TopDownException("Fragmentation method can't be null for fragment scan.");
                }

                bool sameTarget = currentTargetId == fragmentInfos[i].TargetId;
                bool sameFragmentSet = currentFragmentSetId == fragmentInfos[i].FragmentSetId;
                bool sameFragment = currentFragmentId == fragmentInfos[i].FragmentId;
                // A row of the same fragment only adds one more charge state to the open list.
                if (sameTarget & sameFragmentSet & sameFragment)
                {
                    chargeStates.Add(new SQLitePufDbReaderFragmentChargeState(fragmentInfos[i]));
                }
                else if (sameTarget & sameFragmentSet)
                {
                    // A new fragment in the same set closes the previous one, whose mass fields
                    // come from row i - 1, the last row of that fragment.
                    fragmentMasses.Add(new SQLitePufDbReaderFragmentInferredMass(fragmentInfos[i - 1], chargeStates));
                    chargeStates = new List<IInferredChargeState>() { new SQLitePufDbReaderFragmentChargeState(fragmentInfos[i]) };
                }
                else if (sameTarget)
                {
                    // A new set closes the previous set, so the scans come from row i - 1, and the
                    // method id is still the one carried over from that row.
                    string currentScans = fragmentInfos[i - 1].FragmentScans;
                    if (currentScans is null)
                    {
                        throw new TopDownException("Must have fragment scans to create a new fragment set.");
                    }

                    // Closes the last open fragment before packing the fragment list into the
                    // finished set.
                    fragmentMasses.Add(new SQLitePufDbReaderFragmentInferredMass(fragmentInfos[i - 1], chargeStates));
                    // The scan list is stored as comma-separated text; "12,15" becomes [12, 15]
                    // and "" becomes []. A non-numeric entry makes int.Parse throw.
                    fragmentSets.Add(new ThreadSafeFragmentSet(currentFragmentationMethodId, fragmentMasses,  new List<int>(currentScans.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse))));
                    // New lists are allocated instead of cleared because the objects already built
                    // keep references to the old ones.
                    chargeStates = new List<IInferredChargeState>() { new SQLitePufDbReaderFragmentChargeState(fragmentInfos[i]) };
                    fragmentMasses = new List<IInferredNeutralMass>();
                }
                else
                {
                    // A new target closes its last fragment and set and records the whole set list
                    // under the previous target id.
                    AddTargetIdFragmentSetMapping(targetIdFragmentSetMappings, currentTargetId, fragmentSets, currentFragmentationMethodId, fragmentInfos[i - 1], fragmentMasses, chargeStates);
                    chargeStates = new List<IInferredChargeState>() { new SQLitePufDbReaderFragmentChargeState(fragmentInfos[i]) };
                    fragmentMasses = new List<IInferredNeutralMass>();
                    fragmentSets = new List<IFragmentSetWithSource>();
                }

                // Advances the tracked ids only after the branch, since every branch above
                // compares against the previous row.
                currentTargetId = fragmentInfos[i].TargetId;
                currentFragmentSetId = fragmentInfos[i].FragmentSetId;
                currentFragmentationMethodId = fragmentInfos[i].FragmentSetFragmentationMethodId;
                currentFragmentId = fragmentInfos[i].FragmentId;
            }

            // Covers the last row's method id, which the loop body never checks.
            if (currentFragmentationMethodId is null)
            {
                throw new TopDownException("Fragmentation method can't be null for fragment scan.");
            }

            // Always true here because an empty result has already returned null; it closes the
            // final fragment, set and target.
            if (fragmentInfos.Count >= 1)
            {
                AddTargetIdFragmentSetMapping(targetIdFragmentSetMappings, currentTargetId, fragmentSets, currentFragmentationMethodId, fragmentInfos[fragmentInfos.Count - 1], fragmentMasses, chargeStates);
            }

            return targetIdFragmentSetMappings;
        }

        /// <summary>
        /// Closes the open fragment from fragmentInfo, parses that row's scan list into the set's
        /// scan numbers, and stores the set list under currentTargetId.
        /// </summary>
        private void AddTargetIdFragmentSetMapping(Dictionary<int, ICollection<IFragmentSetWithSource>> targetIdFragmentSetMapping, int currentTargetId, ICollection<IFragmentSetWithSource> fragmentSets, 
            string currentFragmentationMethodId, FragmentInfo fragmentInfo, ICollection<IInferredNeutralMass> currentFragmentMasses, ICollection<IInferredChargeState> chargeStates)
        {
            currentFragmentMasses.Add(new SQLitePufDbReaderFragmentInferredMass(fragmentInfo, chargeStates));
            string currentScans = fragmentInfo.FragmentScans;
            if (currentScans is null)
            {
                throw new TopDownException("Must have fragment scans to create a new fragment set.");
            }
            fragmentSets.Add(new ThreadSafeFragmentSet(currentFragmentationMethodId, currentFragmentMasses, new List<int>(currentScans.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse))));
            // Dictionary.Add throws on a duplicate key; sorting by target id keeps each target in
            // one run of rows, so each target reaches this line once.
            targetIdFragmentSetMapping.Add(currentTargetId, fragmentSets);
        }

        /// <summary>
        /// Folds the flat precursor join into target id → precursor masses, each with its charge
        /// states, or returns null when the join has no rows.
        /// </summary>
        private Dictionary<int, List<IInferredNeutralMass>> GetTargetPrecursorInferredMassedMappings()
        {
            string sqlRetrieval = @"
                select 
                t.Id as TargetId, 
                t.DataFileId as DataFileId, 
                t.Mz as TargetMz, 
                t.PrecursorScanNumbers as PrecursorScans,
                p.Id as PrecursorId,
                p.Intensity as PrecursorIntensity,
                p.Mass as PrecursorMass,
                p.MassType as PrecursorMassType,
                p.SumIntensity as PrecursorSumIntensity,
                p.Score as PrecursorScore,
                pcs.AverageMz as PrecursorChargeStateAverageMz,
                pcs.Charge as PrecursorChargeStateCharge,
                pcs.Intensity as PrecursorChargeStateIntensity,
                pcs.ScalingFactor as PrecursorChargeStateScalingFactor,
                pcs.MonoisotopicMz as PrecursorChargeStateMonoMz,
                pcs.MostAbundantMz as PrecursorChargeStateMostAbundantMz,
                pcs.Score as PrecursorChargeStateScore,
                pcs.AppliedPpmShift as PrecursorChargeStateAppliedPpmShift
                from Target t
                inner join Precursor p on p.TargetId = t.Id
                inner join PrecursorChargeState pcs on pcs.PrecursorId = p.Id
                order by t.Id, p.Id, pcs.PrecursorId";
            // Rows come back grouped by target and then by precursor, which the pass below depends
            // on.
            var precursorInfos = _conn.Query<PrecursorInfo>(sqlRetrieval);
            if (precursorInfos.Count == 0)
            {
                return null;
            }

            Dictionary<int, List<IInferredNeutralMass>> targetIdPrecursorInferredMassMapping = new Dictionary<int, List<IInferredNeutralMass>>();

            // Seeding from row 0 makes the first row take the same-target, same-mass branch, so
            // the i - 1 reads below always point to a valid row.
            int currentTargetId = precursorInfos[0].TargetId;
            int currentPrecursorId = precursorInfos[0].PrecursorId;
            List<IInferredNeutralMass> currentPrecursorMasses = new List<IInferredNeutralMass>();
            var currentPrecursorMassChargeStates = new List<IInferredChargeState>();
            // Example: rows (T1,P1),(T1,P1),(T1,P2),(T2,P3) give P1 two charge states, T1 the
            // masses P1 and P2, and T2 the mass P3 once the loop has ended.
            for (int i = 0; i < precursorInfos.Count; i++)
            {
                bool sameTarget = currentTargetId == precursorInfos[i].TargetId;
                bool sameMass = currentPrecursorId == precursorInfos[i].PrecursorId;
                if (sameTarget & sameMass)
                {
                    // Update the most recent target-mass mapping.
                    currentPrecursorMassChargeStates.Add(new SQLitePufDbReaderPrecursorChargeState(precursorInfos[i]));
                    continue;
                }

                // Row i - 1 is the last row of the closed precursor, so its mass, intensity and
                // score fields describe that precursor.
                if (sameTarget & !sameMass)
                {
                    // Add the most recent target-mass mapping.
                    var precursorMass = new SQLitePufDbReaderPrecursorInferredMass(precursorInfos[i - 1], currentPrecursorMassChargeStates);
                    currentPrecursorMasses.Add(precursorMass);
                    currentPrecursorMassChargeStates = new List<IInferredChargeState>();
                    currentPrecursorMassChargeStates.Add(new SQLitePufDbReaderPrecursorChargeState(precursorInfos[i]));
                }

                // Runs whenever the target changes, whether or not the precursor id matches, and
                // closes both the open mass and the target's mass list.
                if (!sameTarget)
                {
                    // Add the most recent target-mass mapping.
                    var precursorMass = new SQLitePufDbReaderPrecursorInferredMass(precursorInfos[i - 1], currentPrecursorMassChargeStates);
                    currentPrecursorMasses.Add(precursorMass);

                    // Add all masses to target-masses mapping.
                    if (targetIdPrecursorInferredMassMapping.ContainsKey(precursorInfos[i - 1].TargetId))
                    {
                        targetIdPrecursorInferredMassMapping[precursorInfos[i - 1].TargetId].AddRange(currentPrecursorMasses);
                    }
                    else
                    {
                        targetIdPrecursorInferredMassMapping.Add(precursorInfos[i - 1].TargetId, currentPrecursorMasses);
                    }

                    // Create new target-mass mapping.
                    currentPrecursorMasses = new List<IInferredNeutralMass>();
                    currentPrecursorMassChargeStates = new List<IInferredChargeState>();
                    currentPrecursorMassChargeStates.Add(new SQLitePufDbReaderPrecursorChargeState(precursorInfos[i]));
                }
                // Updated only after a change; the all-same branch uses continue because these ids
                // would not change there.
                currentTargetId = precursorInfos[i].TargetId;
                currentPrecursorId = precursorInfos[i].PrecursorId;
            }

            // Always true once the empty case has returned; it closes the last precursor and the
            // last target, which the loop never reaches.
            if (precursorInfos.Count >= 1)
            {
                AddLastTargetPrecursorMapping(targetIdPrecursorInferredMassMapping, precursorInfos[precursorInfos.Count - 1], currentPrecursorMasses, currentPrecursorMassChargeStates);
            }

            return targetIdPrecursorInferredMassMapping;
        }

        /// <summary>
        /// Closes the final precursor from the last row and either appends all open masses to that
        /// target's entry or stores the open list as a new entry.
        /// </summary>
        private void AddLastTargetPrecursorMapping(Dictionary<int, List<IInferredNeutralMass>> targetIdPrecursorInferredMassMapping, PrecursorInfo precursorInfo, List<IInferredNeutralMass> currentPrecursorMasses, List<IInferredChargeState> currentPrecursorMassChargeStates)
        {
            var currentPrecursorMass = new SQLitePufDbReaderPrecursorInferredMass(precursorInfo, currentPrecursorMassChargeStates);
            currentPrecursorMasses.Add(currentPrecursorMass);
            // Adding one by one keeps the existing list object, so earlier references to it see
            // the merged masses.
            if (targetIdPrecursorInferredMassMapping.ContainsKey(precursorInfo.TargetId))
            {
                foreach (var precursorMass in currentPrecursorMasses)
                {
                    targetIdPrecursorInferredMassMapping[precursorInfo.TargetId].Add(precursorMass);
                }
                return;
            }

            targetIdPrecursorInferredMassMapping.Add(precursorInfo.TargetId, currentPrecursorMasses);
        }

        /// <summary>
        /// Disposes the connection even when it was supplied by the caller.
        /// </summary>
        public void Dispose()
        {
            _conn?.Dispose();
        }

        /// <summary>
        /// Combines one Target row with its grouped precursor masses and fragment sets;
        /// PrecursorScanNumbers must not be null.
        /// </summary>
        private SQLitePufDbReaderThreadSafeTarget GenerateTarget(TargetInfo targetInfo, IList<IInferredNeutralMass> precursorInferredMasses, ICollection<IFragmentSetWithSource> fragmentSets)
        {
            if (targetInfo.PrecursorScanNumbers is null)
            {
                throw new TopDownException("Must have precursor scans to create a new target.");
            }

            // Empty entries are not removed here, so a blank or trailing-comma scan list makes
            // int.Parse throw, whereas "3,7" gives [3, 7].
            return new SQLitePufDbReaderThreadSafeTarget(precursorInferredMasses, new List<int>(targetInfo.PrecursorScanNumbers.Split(',').Select(int.Parse)), fragmentSets, targetInfo.Mz);
        }
    }
}
