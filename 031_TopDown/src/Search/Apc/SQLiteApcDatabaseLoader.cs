/*
 * Writes protein entries, curated and standalone proteoforms, and cross-links into a SQLite
 * database through one connection that holds one transaction from construction onwards. Each Load
 * method inserts rows in parent-before-child order, so a child row can carry the key of the parent
 * row just stored. Nothing written is committed until Commit is called, and Dispose closes the
 * connection without committing.
 */
using SQLite;
using TopDown.Dto;
using TopDown.Proteomics;

namespace TopDown.Search.Apc
{
    /// <summary>
    /// Rows inserted by any Load call stay pending in the transaction opened by the constructor
    /// until Commit runs.
    /// </summary>
    public class SQLiteApcDatabaseLoader: IApcDatabaseLoader
    {
        private SQLiteConnection _conn;

        public SQLiteApcDatabaseLoader(string databasePath)
        {
            this._conn = new SQLiteConnection(databasePath);
            // Opening the transaction here puts every later insert and update in one transaction
            // rather than one per statement.
            this._conn.BeginTransaction();
        }
        public SQLiteApcDatabaseLoader(SQLiteConnection conn)
        {
            this._conn = conn;
            // An injected connection gets a transaction too, so the caller must not already have
            // one open on it.
            this._conn.BeginTransaction();
        }

        
        /// <summary>
        /// For each entry, the entry row is inserted first and its Id is read afterwards.
        /// Cross-reference and isoform rows then take that Id as their parent key, and feature rows
        /// take the isoform's Id in the same way.
        /// </summary>
        public void LoadProteinEntries(IEnumerable<IProteinEntry> proteinEntries)
        {
            foreach (var proteinEntry in proteinEntries)
            {
                var dto = ProteinEntryCandidateDto.Wrap(proteinEntry);

                _conn.Insert(dto);

                foreach(var xref in proteinEntry.CrossReferences)
                {
                    var xrefDto = ProteinDatabaseCrossReferenceDto.Wrap(xref, dto.Id);
                    _conn.Insert(xrefDto);
                }
                foreach(var isoform in proteinEntry.Isoforms)
                {
                    var isoDto = ProteinIsoformCandidateDto.Wrap(isoform, dto.Id);
                    _conn.Insert(isoDto);

                    // An isoform whose Features is null gets no feature rows, and its children are
                    // skipped without error.
                    if (isoform.Features != null)
                    {
                        foreach (var f in isoform.Features)
                        {
                            var fDto = ProteinIsoformFeatureDto.Wrap(f, isoDto.Id);
                            _conn.Insert(fDto);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// An accession containing a hyphen, such as "P12345-2", is looked up directly as an
        /// isoform. One without a hyphen, such as "P12345", is looked up as an entry, and that
        /// entry's canonical isoform is used. Single throws unless exactly one row matches each
        /// lookup.
        /// </summary>
        public void LoadCuratedProteoforms(string isoformAccessionNumber, IEnumerable<IChemicalProteoform> proteoforms, ICoreInformationProvider informationProvider)
        {
            ProteinIsoformCandidateDto? isoform;
            if(isoformAccessionNumber.Contains("-"))
            {
                isoform = _conn.Table<ProteinIsoformCandidateDto>().Single(x => x.AccessionNumber == isoformAccessionNumber);
            }
            else
            {
                var entry = _conn.Table<ProteinEntryCandidateDto>().Single(x => x.AccessionNumber == isoformAccessionNumber);

                isoform = _conn.Table<ProteinIsoformCandidateDto>().Single(x => x.EntryId == entry.Id && x.IsCanonical);
            }


            if (isoform != null)
            {
                // The isoform is flagged and updated before its proteoforms are inserted, and each
                // proteoform row is tied to the isoform through isoform.Id.
                isoform.HasCuratedProteoforms = true;
                _conn.Update(isoform);

                // add in the curated proteoforms
                foreach (var p in proteoforms)
                {
                    var dto = ProteoformDto.Wrap(p, isoform.Id, informationProvider);
                    _conn.Insert(dto);
                }
            }
        }
        /// <summary>
        /// This matches the IChemicalProteoform overload, except that each ProForma proteoform is
        /// wrapped without the information provider.
        /// </summary>
        public void LoadCuratedProteoforms(string isoformAccessionNumber, IEnumerable<IProformaChemicalProteoform> proteoforms, ICoreInformationProvider informationProvider)
        {
            ProteinIsoformCandidateDto? isoform;
            if (isoformAccessionNumber.Contains("-"))
            {
                isoform = _conn.Table<ProteinIsoformCandidateDto>().Single(x => x.AccessionNumber == isoformAccessionNumber);
            }
            else
            {
                var entry = _conn.Table<ProteinEntryCandidateDto>().Single(x => x.AccessionNumber == isoformAccessionNumber);

                isoform = _conn.Table<ProteinIsoformCandidateDto>().Single(x => x.EntryId == entry.Id && x.IsCanonical);
            }


            if (isoform != null)
            {
                isoform.HasCuratedProteoforms = true;
                _conn.Update(isoform);

                // add in the curated proteoforms
                foreach (var p in proteoforms)
                {
                    var dto = ProteoformDto.Wrap(p, isoform.Id);
                    _conn.Insert(dto);
                }
            }
        }
        /// <summary>
        /// Proteoforms are stored with a null isoform key, so they are linked to no isoform row.
        /// </summary>
        public void LoadProteoforms(IEnumerable<IChemicalProteoform> proteoforms,ICoreInformationProvider informationProvider)
        {
            foreach(var p in proteoforms)
            {
                var dto = ProteoformDto.Wrap(p, null, informationProvider);
                _conn.Insert(dto);
            }
        }
        /// <summary>
        /// The information provider is not passed to Wrap here, and the isoform key is null as in
        /// the other overload.
        /// </summary>
        public void LoadProteoforms(IEnumerable<IProformaChemicalProteoform> proteoforms, ICoreInformationProvider informationProvider)
        {
            foreach (var p in proteoforms)
            {
                var dto = ProteoformDto.Wrap(p, null);
                _conn.Insert(dto);
            }
        }
        public void LoadCrossLinks(IEnumerable<ICrossLink> crosslinks)
        {
            foreach(var c in crosslinks)
            {
                var dto = CrossLinkDto.Wrap(c);
                _conn.Insert(dto);
            }
        }
        public void Commit()
        {
            // Commit makes every insert and update since the constructor permanent in one step.
            this._conn?.Commit();
        }

        public void Dispose()
        {
            this._conn?.Dispose();
        }
    }
}
