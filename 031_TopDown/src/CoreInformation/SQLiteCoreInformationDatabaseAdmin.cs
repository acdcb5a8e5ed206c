/*
 * Binds the core-information database to the base administration class. It supplies a fixed
 * version key and version 1.0, and hands schema creation to the base class's core-information
 * routine.
 */
using System;
using SQLite;

namespace TopDown.CoreInformation
{
    public class SQLiteCoreInformationDatabaseAdmin : DatabaseAdministrationBase
    {
        public SQLiteCoreInformationDatabaseAdmin(string databasePath) : base(databasePath)
        {
        }

        public override string VersionKey => "coreInfo_version";

        public override Version Version => new(1, 0);

        protected override void EnsureSchema(SQLiteConnection conn)
        {
            EnsureSchemaCoreInformation(conn);
        }
    }
}
