/*
 * Creates and upgrades a SQLite database whose tables are supplied by subclasses, and records the
 * schema version in a metadata table. CreateDatabase and the connection constructor run one
 * transaction that creates the metadata table, inserts the version row and calls the subclass
 * EnsureSchema. UpdateIfNeeded reads the stored version. When it is missing or lower than Version,
 * it runs the BeforeSchemaUpdate, EnsureSchema and Update hooks in that order, writes the new
 * version and runs ANALYZE before committing. Static helpers create fixed groups of tables for
 * subclasses to call from EnsureSchema.
 */
using SQLite;
using System;
using System.IO;
using System.Linq;
using TopDown.Dto;

namespace TopDown
{
    public abstract class DatabaseAdministrationBase
    {
        /// <summary>
        /// This is the path to the file in which the sqlite database is stored;
        /// </summary>
        protected string _databasePath;

        /// <summary>
        /// Only stores the path; no file or connection is opened until CreateDatabase,
        /// UpdateIfNeeded, AnalyzeDatabase or the path overload of WriteMetadata is called.
        /// </summary>
        public DatabaseAdministrationBase(string databasePath)
        {
            _databasePath = databasePath;
        }
        
        /// <summary>
        /// This constructor is useful when creating an in-memory database scenario;
        /// </summary>
        /// <param name="conn">An active connection to a database</param>
        public DatabaseAdministrationBase(SQLiteConnection conn)
        {
            // The abstract VersionKey, Version and EnsureSchema members run here, before the
            // derived constructor body, so overrides must not depend on fields the derived
            // constructor sets. _databasePath stays null, which makes CreateDatabase return
            // without doing anything.
            PreformCreateTasks(conn);
        }

        public abstract string VersionKey { get; }
        public abstract Version Version { get; }
        protected void EnsureBaseTables(SQLiteConnection conn)
        {
            conn.CreateTable<DbMetadataDto>();
        }

        protected abstract void EnsureSchema(SQLiteConnection conn);

        internal static void EnsureSchemaCoreInformation(SQLiteConnection conn)
        {
            conn.CreateTable<CleavageInhibitorDto>();
            conn.CreateTable<CleavageRuleDto>();
            conn.CreateTable<CommonMassDto>();
            conn.CreateTable<ElementDto>();
            conn.CreateTable<EnzymeCutDto>();
            conn.CreateTable<FragmentationMethodDto>();
            conn.CreateTable<IonTypeDto>();
            conn.CreateTable<IonTypeFragmentationMethodPairDto>();
            conn.CreateTable<IsotopeDto>();
            conn.CreateTable<ModificationDto>();
            conn.CreateTable<ModificationGroupDto>();
            conn.CreateTable<ModificationGroupMapDto>();
            conn.CreateTable<ModificationSetDto>();
            conn.CreateTable<ModificationTypeDto>();
            conn.CreateTable<ResidueDto>();
        }

        internal static void EnsureSchemaProteoformResults(SQLiteConnection conn)
        {
            conn.CreateTable<ChemicalProteoformDto>();
            conn.CreateTable<BiologicalProteoformDto>();
            conn.CreateTable<AppliedSequenceFeatureDto>();
            conn.CreateTable<ProteinEntrySearchResultDto>();
            conn.CreateTable<ProteinDatabaseCrossReferenceDto>();
            conn.CreateTable<ProteinIsoformSearchResultDto>();
            conn.CreateTable<ProteinIsoformFeatureDto>();
        }

        internal static void EnsureSchemaInstrumentDataFile(SQLiteConnection conn)
        {
            conn.CreateTable<InstrumentDataFileDto>();
            conn.CreateTable<ScanHeaderDto>();
        }

        public void WriteMetadata(string key, string value, bool update = false)
        {
            using(var conn = new SQLiteConnection(_databasePath))
            {
                WriteMetadata(conn, key, value, update);
            }
        }

        /// <summary>
        /// Pass update as false for a key not yet stored and true for one already present;
        /// sqlite-net's Update writes to the row matched by the object's primary key.
        /// </summary>
        public void WriteMetadata(SQLiteConnection conn, string key, string value, bool update = false)
        {
            if (!update)
            {
                conn.Insert(new DbMetadataDto
                {
                    Key = key,
                    Value = value
                });
            }
            else
            {
                conn.Update(new DbMetadataDto
                {
                    Key = key,
                    Value = value
                });
            }
        }

        /// <summary>
        /// The version is stored as text, for example Version(2, 0) becomes "2.0", which GetVersion
        /// parses back with the Version string constructor.
        /// </summary>
        protected void WriteVersion(SQLiteConnection conn, string key, Version version, bool update)
        {
            if (!update)
            {
                conn.Insert(new DbMetadataDto
                {
                    Key = key,
                    Value = version.ToString()
                });
            }
            else
            {
                conn.Update(new DbMetadataDto
                {
                    Key = key,
                    Value = version.ToString()
                });
            }
        }

        public void CreateDatabase(bool overwrite=false)
        {
            // Returns silently when no path was given, as with the connection constructor.
            if(_databasePath == null) 
                return;

            if (File.Exists(_databasePath)) 
            {
                // An existing file is deleted only when overwrite is true; otherwise a
                // TopDownException is thrown and the file is left untouched.
                if (overwrite)
                {
                    File.Delete(_databasePath);
                }
                else
                {
                    throw new TopDownException("Database already exists");
                }
            }

            using (var conn = new SQLiteConnection(_databasePath))
            {
                PreformCreateTasks(conn);
            }
        }

        private void PreformCreateTasks(SQLiteConnection conn)
        {
            conn.BeginTransaction();
            // The metadata table must exist before the version row is inserted into it. Commit is
            // reached only if every step succeeds.
            EnsureBaseTables(conn);
            WriteVersion(conn, VersionKey, Version, false);
            EnsureSchema(conn);
            conn.Commit();
        }

        public void UpdateIfNeeded()
        {
            UpdateIfNeeded(null);
        }

        public void UpdateIfNeeded(Action runBeforeUpdate)
        {
            using (var conn = new SQLiteConnection(_databasePath))
            {
                // Creating the metadata table first lets GetVersion query it even on a file that
                // never had one.
                EnsureBaseTables(conn);
                var currentVersion = GetVersion(conn, VersionKey);

                // A null version means no version row exists. For example, a stored "1.5" against
                // Version 2.0 triggers the upgrade, while an equal or higher version does nothing.
                if (currentVersion == null ||
                    currentVersion < Version)
                {
                    // The callback runs only when an upgrade is needed, and it runs before the
                    // transaction begins.
                    if (runBeforeUpdate != null)
                        runBeforeUpdate();

                    conn.BeginTransaction();
                    BeforeSchemaUpdate(conn, currentVersion);
                    EnsureSchema(conn);
                    Update(conn, currentVersion);
                    // The version row is updated when it existed and inserted when currentVersion
                    // was null.
                    WriteVersion(conn, VersionKey, Version, (currentVersion != null));
                    AnalyzeDatabase(conn);
                    conn.Commit();
                }
            }
        }

        private Version GetVersion(SQLiteConnection conn, String versionKey)
        {
            var version = conn.Table<DbMetadataDto>()
                .FirstOrDefault(x => x.Key == versionKey);

            if (version == null)
            {
                return null;
            }
            else
            {
                // Throws if the stored text is not a valid version string.
                return new Version(version.Value);
            }
        }

        /// <summary>
        /// Hook that runs before EnsureSchema, so tables can be dropped or renamed before missing
        /// ones are created. currentVersion is null when no version was stored.
        /// </summary>
        protected virtual void BeforeSchemaUpdate(SQLiteConnection conn, Version currentVersion)
        {

        }

        /// <summary>
        /// Hook that runs after EnsureSchema, so new tables already exist and data in them can be
        /// adjusted.
        /// </summary>
        protected virtual void Update(SQLiteConnection conn, Version currentVersion)
        {

        }

        protected void RemoveTable(SQLiteConnection conn, string name)
        {
            conn.Execute($"drop table if exists {QuoteIdentifier(name)}");
        }

        protected void RenameTable(SQLiteConnection conn, string oldName, string newName)
        {
            conn.Execute($"alter table {QuoteIdentifier(oldName)} rename to {QuoteIdentifier(newName)}");
        }

        private static string QuoteIdentifier(string name)
        {
            // Wraps the name in double quotes and doubles any embedded quote, so my"tab becomes
            // "my""tab".
            return "\"" + name?.Replace("\"", "\"\"") + "\"";
        }

        protected void AnalyzeDatabase(SQLiteConnection conn)
        {
            // SQLite's ANALYZE collects table and index statistics for the query planner.
            conn.Execute("analyze;");
        }

        public void AnalyzeDatabase()
        {
            // Opens its own connection on the stored path, for callers without a connection.
            using(var conn = new SQLiteConnection(_databasePath))
            {
                AnalyzeDatabase(conn);
            }
        }
    }
}
