/*
 * Backs a scoped database with a temporary file. It keeps one connection open and hands out new
 * connections to that file. Dispose closes the held connection and deletes the file.
 */
using SQLite;
using System;
using System.IO;

namespace TopDown
{
    public class SQLiteInMemoryDatabaseScope : IDisposable
    {
        private SQLiteConnection _conn;
        private string _connectionString;

        public SQLiteInMemoryDatabaseScope()
        {
            _connectionString = Path.GetTempFileName();
            _conn = new SQLiteConnection(_connectionString);
        }

        public SQLiteConnection GetConnection()
        {
            // Each call returns a new connection that the caller must dispose; Dispose closes only
            // the first one.
            return new SQLiteConnection(_connectionString);
        }
        public void Dispose()
        {
            if (_conn != null)
                _conn.Dispose();

            if (File.Exists(_connectionString))
                File.Delete(_connectionString);
        }
    }
}
