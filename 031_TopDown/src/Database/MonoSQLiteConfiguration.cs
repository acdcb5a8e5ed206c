using FluentNHibernate.Cfg.Db;
using NHibernate.Dialect;

namespace TopDown.Database
{
    /// <summary>
    /// SQLite persistence configuration that reaches SQLite through Mono's own ADO.NET provider
    /// (<see cref="MonoSQLiteDriver"/>), for when the program runs under Mono
    /// </summary>
    public class MonoSQLiteConfiguration : PersistenceConfiguration<MonoSQLiteConfiguration>
    {
        public static MonoSQLiteConfiguration Standard
        {
            get { return new MonoSQLiteConfiguration(); }
        }

        public MonoSQLiteConfiguration()
        {
            Driver<MonoSQLiteDriver>();
            Dialect<SQLiteDialect>();
            Raw("query.substitutions", "true=1;false=0");
        }

        public MonoSQLiteConfiguration UsingFile(string fileName)
        {
            return ConnectionString(c => c.Is(string.Format("Data Source={0};Version=3;", fileName)));
        }
    }
}
