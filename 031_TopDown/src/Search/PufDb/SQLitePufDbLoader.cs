/*
 * Writes search targets, searches and hits into a SQLite database inside one transaction that the
 * constructor opens. Each public load method first registers the instrument data file to get its
 * id. It then inserts each target with its precursors, fragment sets, fragments and charge states,
 * and records which row id each in-memory mass object received. Hit rows and matched-fragment rows
 * look up those ids to reference the precursor and fragment rows. Nothing is persisted until
 * Commit is called, and Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using TopDown.Dto;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.Search.PufDb
{
    public class SQLitePufDbLoader : IPufDbLoader, IDisposable
    {
        private SQLiteConnection _conn;

        public SQLitePufDbLoader(string databasePath)
        {
            // The second argument is sqlite-net's storeDateTimeAsTicks flag.
            _conn = new SQLiteConnection(databasePath, true);
            _conn.BeginTransaction();
        }

        public SQLitePufDbLoader(SQLiteConnection conn)
        {
            _conn = conn;
            // The caller's connection is left inside this transaction, and Dispose later disposes
            // that same connection.
            _conn.BeginTransaction();
        }

        public async Task LoadTargets(IEnumerable<ITarget> targets, IInstrumentDataFile file)
        {
            var loader = new SQLiteInstrumentDataFileLoader(_conn);
            // Only the file's row id is used here; it becomes the data-file reference of every
            // TargetDto.
            var fileLoadState = await loader.LoadInstrumentDataFile(file, () => Task.FromResult<IInstrumentDataFileReader>(null));
            foreach (ITarget target in targets)
            {
                // The returned mapping state is discarded, because no hits are written in this
                // path.
                LoadTarget(target, fileLoadState.InstrumentDataFileId);
            }
        }

        public async Task LoadSearchResults(IEnumerable<ITargetHitsPair> targetHitsPairs, IInstrumentDataFile file,
            ISearch search, bool loadDecoys = true)
        {
            var loader = new SQLiteInstrumentDataFileLoader(_conn);
            var fileLoadState = await loader.LoadInstrumentDataFile(file, () => Task.FromResult<IInstrumentDataFileReader>(null));
            var searchDto = SearchDto.Wrap(search);
            // The search row is inserted first so that sqlite-net fills searchDto.Id, which the
            // parameter and search-instance rows reference.
            _conn.Insert(searchDto);
            // When Parameters is null, the lifted comparison is false and the loop is skipped.
            if (search.Parameters?.Count > 0)
            {
                foreach (ISearchParameter parameter in search.Parameters)
                {
                    _conn.Insert(SearchParameterDto.Wrap(parameter, searchDto.Id));
                }
            }

            foreach (ITargetHitsPair targetHitsPair in targetHitsPairs)
            {
                // Each pair inserts a fresh copy of its target, even if the same target was
                // already written by LoadTargets.
                var targetLoadState = LoadTarget(targetHitsPair.Target, fileLoadState.InstrumentDataFileId);
                var searchInstance = SearchInstanceDto.Wrap(targetLoadState.TargetId, searchDto.Id);
                _conn.Insert(searchInstance);
                // Real hits and decoy hits share the search instance and are told apart only by
                // the isDecoy flag.
                LoadHits(targetHitsPair.Hits, targetLoadState, searchInstance.Id, false);
                if (loadDecoys)
                {
                    LoadHits(targetHitsPair.DecoyHits, targetLoadState, searchInstance.Id, true);
                }
            }
        }

        /// <summary>
        /// Maps the in-memory precursor and fragment objects of one inserted target to their
        /// generated row ids. Lookups use the objects' own equality.
        /// </summary>
        class TargetLoadState
        {
            public TargetLoadState(int targetId)
            {
                TargetId = targetId;
                PrecursorMapping = new Dictionary<IInferredNeutralMass, int>();
                FragmentMapping = new Dictionary<IInferredNeutralMass, int>();
            }

            public int TargetId { get; }
            public Dictionary<IInferredNeutralMass, int> PrecursorMapping { get; }
            public Dictionary<IInferredNeutralMass, int> FragmentMapping { get; }
        }

        private TargetLoadState LoadTarget(ITarget target, int dataFileId)
        {
            var targetDto = TargetDto.Wrap(target, dataFileId);
            _conn.Insert(targetDto);
            // targetDto.Id is read after Insert, relying on sqlite-net assigning the generated key
            // to the object.
            TargetLoadState targetLoadState = new TargetLoadState(targetDto.Id);

            foreach (IInferredNeutralMass precursor in target.Precursors)
            {
                var precursorDto = PrecursorDto.Wrap(precursor, targetDto.Id);
                _conn.Insert(precursorDto);

                if (precursor.ChargeStates != null)
                {
                    foreach (IInferredChargeState chargeState in precursor.ChargeStates)
                    {
                        _conn.Insert(PrecursorChargeStateDto.Wrap(chargeState, precursorDto.Id));
                    }
                }

                // Dictionary.Add throws if the same precursor appears twice in one target.
                targetLoadState.PrecursorMapping.Add(precursor, precursorDto.Id);
            }

            foreach (IFragmentSet fragmentSet in target.FragmentSets)
            {
                var fragmentSetDto = FragmentSetDto.Wrap(fragmentSet, targetDto.Id);
                _conn.Insert(fragmentSetDto);
                foreach (IInferredNeutralMass fragment in fragmentSet.Fragments)
                {
                    var fragmentDto = FragmentDto.Wrap(fragment, fragmentSetDto.Id);
                    _conn.Insert(fragmentDto);
                    if (fragment.ChargeStates != null)
                    {
                        foreach (var chargeState in fragment.ChargeStates)
                        {
                            _conn.Insert(FragmentChargeStateDto.Wrap(chargeState, fragmentDto.Id));
                        }
                    }
                    // One map covers every fragment set of the target, so a fragment repeated
                    // across sets makes Add throw.
                    targetLoadState.FragmentMapping.Add(fragment, fragmentDto.Id);
                }
            }

            return targetLoadState;
        }

        private void LoadHits(IEnumerable<IHit> hits, TargetLoadState targetLoadState, int searchInstanceId, bool isDecoy)
        {
            // A null hit list, such as absent decoys, writes nothing.
            if (hits == null)
            {
                return;
            }

            var proteoformLoader = new SQLiteProteoformLoader(_conn);
            foreach (IHit hit in hits)
            {
                int proteoformResultId = proteoformLoader.LoadChemicalProteoform(hit.Proteoform.Proteoform, true).ChemicalProteoformId;
                int? precursorId = null;
                // A hit whose precursor is null or not part of this target is stored with a null
                // precursor reference rather than failing.
                if (hit.MatchingPrecursor != null && targetLoadState.PrecursorMapping.ContainsKey(hit.MatchingPrecursor))
                {
                    precursorId = targetLoadState.PrecursorMapping[hit.MatchingPrecursor];
                }

                var hitDto = HitDto.Wrap(hit, searchInstanceId, proteoformResultId, precursorId, isDecoy);
                _conn.Insert(hitDto);

                if (hit.MatchedTheoreticalFragments != null)
                {
                    foreach (var theoretical in hit.MatchedTheoreticalFragments)
                    {
                        var dto = MatchedTheoreticalFragmentDto.Wrap(theoretical, hitDto.Id);
                        _conn.Insert(dto);
                        // Matches has no null check, unlike MatchedTheoreticalFragments.
                        foreach (var match in theoretical.Matches)
                        {
                            int? fragmentId = null;
                            // As with precursors, an unknown or null fragment becomes a null
                            // fragment reference.
                            if (match.MatchingFragment != null && targetLoadState.FragmentMapping.ContainsKey(match.MatchingFragment))
                            {
                                fragmentId = targetLoadState.FragmentMapping[match.MatchingFragment];
                            }
                            _conn.Insert(MatchedObservedFragmentDto.Wrap(match, dto.Id, fragmentId));
                        }
                    }
                }
            }
        }

        public void Commit()
        {
            // Commits every insert since the constructor began the transaction.
            _conn?.Commit();
        }

        public void Dispose()
        {
            // Disposes the connection even when the caller supplied it.
            _conn?.Dispose();
        }
    }
}
