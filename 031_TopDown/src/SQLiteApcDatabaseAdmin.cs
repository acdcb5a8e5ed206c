/*
 * Sets up the database schema under the "apc_version" key at version 2.0. It creates six
 * candidate, isoform, proteoform and cross-link tables and resets two flags when upgrading from a
 * 1.x version.
 */
using SQLite;
using System;
using TopDown.Dto;

namespace TopDown
{
    public class SQLiteApcDatabaseAdmin : DatabaseAdministrationBase
    {
        public SQLiteApcDatabaseAdmin(string databasePath) : base(databasePath)
        {

        }
        public SQLiteApcDatabaseAdmin(SQLiteConnection conn) : base(conn)
        {
        }

        public override string VersionKey => "apc_version";

        public override Version Version => new Version(2, 0);

        protected override void EnsureSchema(SQLiteConnection conn)
        {
            conn.CreateTable<ProteinEntryCandidateDto>();
            conn.CreateTable<ProteinDatabaseCrossReferenceDto>();
            conn.CreateTable<ProteinIsoformCandidateDto>();
            conn.CreateTable<ProteinIsoformFeatureDto>();
            conn.CreateTable<ProteoformDto>();
            conn.CreateTable<CrossLinkDto>();
        }

        protected override void Update(SQLiteConnection conn, Version currentVersion)
        {
            base.Update(conn, currentVersion);

            // Lifted comparison on a null version yields false, so the reset runs only for a
            // stored version such as 1.3 (Major 1). It does not run for a database that had no
            // version row.
            if(currentVersion?.Major < 2)
            {
                // reset
                conn.Execute("update IsoformFeature set IsAlwaysPresent = 0;");
                conn.Execute("update Isoform set HasCuratedProteoforms = 0;");
            }
        }
    }
}
