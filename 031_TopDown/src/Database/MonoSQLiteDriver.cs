/*
 * Configures NHibernate to load the Mono SQLite ADO.NET provider by reflection, write "@" before
 * parameter names in both SQL text and parameters, and keep only one data reader open at a time.
 */
using NHibernate.Driver;

namespace TopDown.Database
{
    public class MonoSQLiteDriver : ReflectionBasedDriver
    {
        public MonoSQLiteDriver() : base("Mono.Data.Sqlite", "Mono.Data.Sqlite", "Mono.Data.Sqlite.SqliteConnection", "Mono.Data.Sqlite.SqliteCommand")
        {
        }

        public override bool UseNamedPrefixInParameter
        {
            get { return true; }
        }

        public override bool UseNamedPrefixInSql
        {
            get { return true; }
        }

        public override string NamedPrefix
        {
            get { return "@"; }
        }

        public override bool SupportsMultipleOpenReaders
        {
            get
            {
                return false;
            }
        }
    }
}
