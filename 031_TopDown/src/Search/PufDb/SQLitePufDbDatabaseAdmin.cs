/*
 * Identifies the PufDb SQLite schema by a version key and version number, and creates its tables.
 * Each DTO type gets one table through the sqlite-net CreateTable call, and the inherited helper
 * then adds the proteoform result tables.
 */
using System;
using SQLite;
using TopDown.Dto;

namespace TopDown.Search.PufDb
{
    public class SQLitePufDbDatabaseAdmin : DatabaseAdministrationBase
    {
        public SQLitePufDbDatabaseAdmin(string databasePath)
            : base(databasePath)
        {
        }

        public SQLitePufDbDatabaseAdmin(SQLiteConnection conn)
            : base(conn)
        {
        }

        /// <summary>
        /// Both static fields are public and writable, and the overriding properties read them on
        /// every access, so assigning either one changes what all instances report.
        /// </summary>
        public static string VersionKeyStatic = "pufdb_version";

        public static Version VersionStatic = new Version(1, 2);

        public override string VersionKey => VersionKeyStatic;

        public override Version Version => VersionStatic;

        protected override void EnsureSchema(SQLiteConnection conn)
        {
            // CreateTable creates a table only when it is missing, so running this against an
            // existing database keeps the stored rows.
            conn.CreateTable<InstrumentDataFileDto>();
            conn.CreateTable<SearchDto>();
            conn.CreateTable<SearchParameterDto>();
            conn.CreateTable<TargetDto>();
            conn.CreateTable<PrecursorDto>();
            conn.CreateTable<PrecursorChargeStateDto>();
            conn.CreateTable<FragmentSetDto>();
            conn.CreateTable<FragmentDto>();
            conn.CreateTable<FragmentChargeStateDto>();
            conn.CreateTable<SearchInstanceDto>();
            conn.CreateTable<HitDto>();
            conn.CreateTable<MatchedTheoreticalFragmentDto>();
            conn.CreateTable<MatchedObservedFragmentDto>();
            EnsureSchemaProteoformResults(conn);
        }
    }
}
