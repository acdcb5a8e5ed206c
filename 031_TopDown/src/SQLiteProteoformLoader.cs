/*
 * Stores a chemical proteoform together with its protein entry, isoform and the biological
 * proteoform that links them, reusing rows that already exist. LoadChemicalProteoform upserts
 * these in dependency order and returns all four Ids. Each upsert first checks a per-instance
 * dictionary keyed by a string built from the identifying fields. It then queries the database
 * unless checkDatabase is false, and otherwise inserts a new row and caches its Id. The caches
 * live as long as the loader, so reusing one loader avoids repeated queries for the same items.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Dto;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;

namespace TopDown
{
    public class SQLiteProteoformLoader
    {
        private readonly SQLiteConnection _conn;

        /// <summary>
        /// Keys come from the Get*HashCode methods, except _entries, which is keyed by accession
        /// number; all values are row Ids.
        /// </summary>
        private readonly Dictionary<string, int> _proteoforms = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _entries = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _isoforms = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _pairs = new Dictionary<string, int>();

        public SQLiteProteoformLoader(SQLiteConnection conn)
        {
            _conn = conn;
        }

        /// <summary>
        /// With checkDatabase false, only rows already cached by this loader are reused, and
        /// everything else is inserted.
        /// </summary>
        public ProteoformLoadState LoadChemicalProteoform(IResultChemicalProteoform proteoform, bool checkDatabase = true)
        {
            var chemicalProteoformId = UpsertProteoform(proteoform, checkDatabase);
            var bioProteoform = proteoform.BiologicalProteoform;
            var isoform = bioProteoform.Isoform;
            var entry = isoform.ProteinEntry;

            // The entry is upserted before the isoform, which needs entryId. The pair comes last
            // because it needs both the proteoform Id and the isoform Id.
            var entryId = UpsertEntry(entry, checkDatabase);
            var isoformId = UpsertIsoform(isoform, entryId, checkDatabase);
            var bioProteoformId = UpsertProteoformIsoformPair(bioProteoform, chemicalProteoformId, isoformId, checkDatabase);

            return new ProteoformLoadState(chemicalProteoformId, bioProteoformId, isoformId, entryId);
        }

        private int UpsertProteoform(IResultChemicalProteoform proteoform, bool checkDatabase)
        {
            // This text is stored in the ModificationsText column and is also part of the cache
            // key and the query.
            var hashCode = ProteomicsUtility.CreateHashFromModifications(proteoform.Modifications);

            var hash = GetProteoformHashCode(proteoform, hashCode);

            if (_proteoforms.ContainsKey(hash))
                return _proteoforms[hash];

            if (checkDatabase)
            {
                var query = _conn.Table<ChemicalProteoformDto>()
                        .Where(p => p.Sequence == proteoform.Sequence)
                        .Where(p => p.ModificationsText == hashCode);

                // A missing terminal modification is matched against rows whose modification set
                // Id is null.
                if(proteoform.NTerminalModification != null)
                {
                    query = query
                        .Where(p => p.NTerminalModificationSetId == proteoform.NTerminalModification.ModificationSetId)
                        .Where(p => p.NTerminalModificationId == proteoform.NTerminalModification.ModificationId);
                }
                else
                {
                    query = query
                        .Where(p => p.NTerminalModificationSetId == null);
                }

                if (proteoform.CTerminalModification != null)
                {
                    query = query
                        .Where(p => p.CTerminalModificationSetId == proteoform.CTerminalModification.ModificationSetId)
                        .Where(p => p.CTerminalModificationId == proteoform.CTerminalModification.ModificationId);
                }
                else
                {
                    query = query
                        .Where(p => p.CTerminalModificationSetId == null);
                }

                // SingleOrDefault throws if more than one row matches.
                var entry = query.SingleOrDefault();

                if (entry != null)
                {
                    _proteoforms.Add(hash, entry.Id);
                    return entry.Id;
                }
            }

            // Reached when neither the cache nor the database query found a row.
            var dto = ChemicalProteoformDto.Wrap(proteoform, hashCode);

            _conn.Insert(dto);
            _proteoforms.Add(hash, dto.Id);

            return dto.Id;
        }

        private int UpsertEntry(IProteinEntrySummary entry, bool checkDatabase)
        {
            if (_entries.ContainsKey(entry.AccessionNumber))
                return _entries[entry.AccessionNumber];

            if(checkDatabase)
            {
                var accessionNumber = entry.AccessionNumber;

                // SingleOrDefault throws if the accession number appears in more than one row.
                var match = _conn.Table<ProteinEntrySearchResultDto>()
                    .Where(e => e.AccessionNumber == accessionNumber)
                    .SingleOrDefault();

                if(match != null)
                {
                    _entries.Add(entry.AccessionNumber, match.Id);
                    return match.Id;
                }
            }

            var dto = ProteinEntrySearchResultDto.Wrap(entry);

            _conn.Insert(dto);
            _entries.Add(entry.AccessionNumber, dto.Id);
            return dto.Id;
        }

        private int UpsertIsoform(IProteinIsoformSummary isoform, int entryId, bool checkDatabase)
        {
            string hash = GetIsoformHashCode(isoform, entryId);

            if (_isoforms.ContainsKey(hash))
                return _isoforms[hash];

            if(checkDatabase)
            {
                var isoformUnmodifiedSequence = isoform.Sequence;
                // A match requires the same entry, accession number and sequence, which are the
                // fields in GetIsoformHashCode.
                var match = _conn.Table<ProteinIsoformSearchResultDto>()
                    .Where(p => p.EntryId == entryId)
                    .Where(p => p.AccessionNumber == isoform.AccessionNumber)
                    .Where(p => p.Sequence == isoformUnmodifiedSequence)
                    .SingleOrDefault();

                if(match!=null)
                {
                    _isoforms.Add(hash, match.Id);
                    return match.Id;
                }
            }

            var dto = ProteinIsoformSearchResultDto.Wrap(isoform, entryId);

            _conn.Insert(dto);
            _isoforms.Add(hash, dto.Id);

            return dto.Id;
        }

        private int UpsertProteoformIsoformPair(IBiologicalProteoform biologicalProteoform, int chemicalProteoformId, int isoformId, bool checkDatabase)
        {
            string hash = GetProteoformIsoformPairHashCode(chemicalProteoformId, isoformId);

            if (_pairs.ContainsKey(hash))
                return _pairs[hash];

            // Unlike the other upserts, a row found in the database is returned without being
            // cached, so the same pair is queried again on later calls.
            BiologicalProteoformDto match = null;

            if(checkDatabase)
            {
                match = _conn.Table<BiologicalProteoformDto>()
                    .Where(p => p.IsoformId == isoformId)
                    .Where(p => p.ChemicalProteoformId == chemicalProteoformId)
                    .SingleOrDefault();
            }

            if (match == null)
            {
                var dto = BiologicalProteoformDto.Wrap(biologicalProteoform, chemicalProteoformId, isoformId);
                _conn.Insert(dto);
                // Applied sequence features are inserted only when a new pair row is created, and
                // each is linked to that row's Id.
                if (biologicalProteoform.AppliedSequenceFeatures != null)
                {
                    foreach(var feature in biologicalProteoform.AppliedSequenceFeatures)
                    {
                        _conn.Insert(AppliedSequenceFeatureDto.Wrap(feature, dto.Id));
                    }
                }

                _pairs.Add(hash, dto.Id);
                return dto.Id;
            }
            else
            {
                return match.Id;
            }
        }

        private string GetProteoformIsoformPairHashCode(int chemicalProteoformId, int isoformId)
        {
            // For example, chemical proteoform 12 and isoform 7 give "12-7".
            return $"{chemicalProteoformId}-{isoformId}";
        }

        private string GetIsoformHashCode(IProteinIsoformSummary isoform, int proteinEntryId)
        {
            // For example, entry 3, accession "P1" and sequence "MK" give "3-P1-MK".
            return $"{proteinEntryId}-{isoform.AccessionNumber}-{isoform.Sequence}";
        }

        private string GetProteoformHashCode(IResultChemicalProteoform proteoform, string hashCode)
        {
            // Terminal modifications are formatted with their ToString, and a null one leaves its
            // segment empty.
            return $"{proteoform.Sequence}-{hashCode}-{proteoform.NTerminalModification}-{proteoform.CTerminalModification}";
        }
        
    }
    
    /// <summary>
    /// Holds the row Ids of the four records that one LoadChemicalProteoform call found or
    /// inserted.
    /// </summary>
    public class ProteoformLoadState
    {
        public ProteoformLoadState(int chemicalProteoformId, int biologicalProteoformId, int isoformId, int entryId)
        {
            ChemicalProteoformId = chemicalProteoformId;
            BiologicalProteoformId = biologicalProteoformId;
            IsoformId = isoformId;
            EntryId = entryId;
        }

        public int ChemicalProteoformId { get; }
        public int BiologicalProteoformId { get; }
        public int IsoformId { get; }
        public int EntryId { get; }
    }
}
