/*
 * Reads protein entries back from a SQLite database, and each call opens its own read-only
 * connection to the stored path. An entry is rebuilt by attaching its cross-references and
 * isoforms, with each isoform's features, through parent-key queries. The provider holds no open
 * connection between calls, so Dispose only sets a flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using SQLite;
using TopDown.Dto;
using TopDown.Proteomics;
using TopDown.Tools;

namespace TopDown.Search.Apc
{      
    public class SQLiteSlowApcProteinEntryProvider : IProteinEntryProvider
    {
        private string _databasePath;

        public SQLiteSlowApcProteinEntryProvider(string databasePath)
        {
            _databasePath = databasePath;
        }



        public event EventHandler<InvalidProteinEntryArgs>? InvalidEntry;

        /// <summary>
        /// Returns the first entry with the given accession. If none exists, it raises InvalidEntry
        /// with a null argument and then throws.
        /// </summary>
        public IProteinEntry GetProteinEntry(string accessionNumber)
        {
            using (var conn = GetConnection())
            {
                var entry = conn.Table<ProteinEntryCandidateDto>().FirstOrDefault(x => x.AccessionNumber == accessionNumber);

                if (entry != null)
                {
                    return PopulateProteinEntry(conn, entry);
                }
                InvalidEntry?.Invoke(this, new InvalidProteinEntryArgs(null));
                throw new TopDownException("Could not find protein entry with accession "+accessionNumber+".");
            }

        }
        /// <summary>
        /// The entry count is read first on a separate connection so that progress can be reported
        /// as a fraction. Rows are then streamed with Deferred, and the reading connection stays
        /// open until the caller finishes or abandons the enumeration.
        /// </summary>
        public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = default, IProgress<double>? progress = null)
        {
            var count = GetEntryCount();

            using (var conn = GetConnection())
            {
                var i = 0;
                foreach (var entry in conn.Table<ProteinEntryCandidateDto>().Deferred())
                {
                    if (entry != null)
                    {
                        yield return PopulateProteinEntry(conn, entry);
                        // Progress advances only once the consumer asks for the next entry after
                        // the one just yielded.
                        Utility.IncrementAndReportProgress(progress, count, ref i);
                    }
                }
            }



        }
        public int GetEntryCount(CancellationToken token = default)
        {
            using (var conn = GetConnection())
            {
                return conn.Table<ProteinEntryCandidateDto>().Count();
            }
        }


        /// <summary>
        /// The ReadOnly flag means a missing database file fails to open rather than being created.
        /// </summary>
        private SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(_databasePath, SQLiteOpenFlags.ReadOnly);
        }
        /// <summary>
        /// The Isoforms and CrossReferences lists are replaced, not appended to, and each child
        /// gets a back-reference to the entry. Features are fetched with one query per isoform.
        /// </summary>
        private IProteinEntry PopulateProteinEntry(SQLiteConnection conn, ProteinEntryCandidateDto entry)
        {
            entry.Isoforms = new List<IProteinIsoform>();
            entry.CrossReferences = new List<IProteinDatabaseCrossReference>();

            foreach (var xref in conn.Table<ProteinDatabaseCrossReferenceDto>().Where(x=>x.EntryId == entry.Id))
            {
                entry.CrossReferences.Add(xref);
                xref.ProteinEntry = entry;

            }

            foreach (var isoform in conn.Table<ProteinIsoformCandidateDto>().Where(x => x.EntryId == entry.Id))
            {
                entry.Isoforms.Add(isoform);
                isoform.ProteinEntry = entry;
                isoform.Features = new List<IProteinFeature>(conn.Table<ProteinIsoformFeatureDto>().Where(x => x.IsoformId == isoform.Id));
            }
            return entry;
        }

      
        #region IDisposable

        private bool disposedValue;

        /// <summary>
        /// Only the flag is set, because connections are opened and disposed inside each call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        #endregion
    }
}
