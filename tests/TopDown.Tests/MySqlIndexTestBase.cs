using System;
using System.IO;
using MySql.Data.MySqlClient;
using TopDown.Database.MySql.Legacy;

namespace TopDown.Tests
{
    /// <summary>
    /// What the tests on the legacy DB_index share: the MariaDB server on localhost that .ci/run starts, its user
    /// and password (TOPDOWN_MYSQL_USER / TOPDOWN_MYSQL_PASSWORD, topdown/topdown by default) and a temporary
    /// folder for the load files, removed on Dispose.
    /// </summary>
    public abstract class MySqlIndexTestBase : IDisposable
    {
        protected const string Server = "localhost";
        protected static readonly string User = Environment.GetEnvironmentVariable("TOPDOWN_MYSQL_USER") ?? "topdown";
        protected static readonly string Password = Environment.GetEnvironmentVariable("TOPDOWN_MYSQL_PASSWORD") ?? "topdown";

        protected readonly string _folder;

        protected MySqlIndexTestBase(string folderPrefix)
        {
            _folder = Path.Combine(Path.GetTempPath(), folderPrefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        public virtual void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        protected static void DropIndex()
        {
            using var connection = new MySqlConnection(MySqlLegacyUtility.GetMySqlConnectionString(Server, User, Password, null));
            connection.Open();
            MySqlLegacyUtility.ExecuteNonQuery(connection, "DROP DATABASE IF EXISTS DB_index");
        }

        protected string Write(string name, params string[] rows)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllLines(path, rows);
            return path;
        }
    }
}
