/*
 * Builds and fills the DB_index schema on a MySQL server. Each DBIndex_Create_* method runs a
 * CREATE ... IF NOT EXISTS statement, so repeating it does nothing. Each DBIndex_Load_* method
 * first counts the table's rows and runs LOAD DATA INFILE ... REPLACE only if the table is empty
 * or overwrite is set. Every statement goes through ExecuteNonQuery or ExecuteScalar, which take a
 * connection cached per database name, open it, run one command and close it in a finally block.
 * The database must exist before its tables, and a table before its load, because the load's row
 * count fails on a missing table.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace TopDown.Database
{
    /// <summary>
    /// Implements the index database on a MySQL server. Every DBIndex table lives in the "DB_index"
    /// schema, one spelling throughout (database names are case-sensitive on Linux servers).
    /// </summary>
    public class MySqlDataSource:TopDownDataSource
    {
        string _user;
        string _pwd;
        /// <summary>
        /// Created on first use and keyed by database name, holding one connection object per name
        /// that is reused across commands.
        /// </summary>
        Dictionary<string, MySqlConnection> _connections;

        /// <summary>
        /// Connection database for table commands; the SQL also qualifies each table as DB_index.
        /// </summary>
        string _DBIndexDatabaseName = "DB_index";
        /// <summary>
        /// The server's system schema, used as the connection database when creating DB_index,
        /// since DB_index may not exist yet.
        /// </summary>
        string _MasterDBName = "mysql";
        /// <summary>
        /// Replaced by the three-argument constructor; the two-argument one keeps localhost.
        /// </summary>
        string _DefaultServerName = "localhost";


        /// <summary>
        /// Create a MySQL data source with the credentials 
        /// </summary>
        /// <param name="userName">User's name</param>
        /// <param name="password">User's password</param>
        public MySqlDataSource(string userName, string password)
        {
            _user = userName;
            _pwd = password;
        }

        /// <summary>
        /// Create a MySQL data source with the credentials 
        /// </summary>
        /// <param name="userName">User's name</param>
        /// <param name="password">User's password</param>
        /// <param name="serverName">The name of the server (for SQL)</param>
        public MySqlDataSource(string userName, 
            string password, 
            string serverName)
        {
            _user = userName;
            _pwd = password;
            _DefaultServerName = serverName;
        }



        /// <summary>
        /// Connects to the master database rather than DB_index.
        /// </summary>
        private string GetConnectionString()
        {
            return GetMySqlConnectionString(_DefaultServerName, _user,
                _pwd, _MasterDBName);
        }

        private string GetConnectionString(string dbName)
        {
            return GetMySqlConnectionString(_DefaultServerName, _user,
                _pwd, dbName);
        }

        /// <summary>
        /// With pooling on, Close returns the physical connection to the pool, so opening and
        /// closing around each command avoids a new server login each time.
        /// </summary>
        private string GetMySqlConnectionString(string server, string userId, string password, string database)
        {
            return string.Format("server={0};user id={1}; password={2}; database={3}; pooling=true",
                server, userId, password, database);
        }

        /// <summary>
        /// Gets the connection to a specific database
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        private MySqlConnection GetConnection(string dbName)
        {
            // Built lazily on the first request.
            if (_connections == null)
            {
                _connections = new Dictionary<string, MySqlConnection>();
            }

            // Example: the first call for "DB_index" creates and stores a connection; later calls
            // return that same object, built with the server and credentials that were current at
            // that first call.
            if (!_connections.ContainsKey(dbName))
            {
                _connections.Add(dbName, new MySqlConnection(GetConnectionString(dbName)));
            }

            return _connections[dbName];
        }


        /// <summary>
        /// The command has no connection yet; the overload below attaches the cached one.
        /// </summary>
        private void ExecuteNonQuery(string dbName, string query)
        {
            MySqlCommand cmd = new MySqlCommand(query);
            ExecuteNonQuery(dbName, cmd);
        }

        /// <summary>
        /// Opens and closes the cached connection around a single command. If the command throws,
        /// the connection is still closed, so the next Open on it works.
        /// </summary>
        private void ExecuteNonQuery(string dbName, MySqlCommand cmd)
        {
            cmd.Connection = GetConnection(dbName);
            // Open runs before the try, so if opening fails nothing is closed and the exception
            // passes to the caller.
            cmd.Connection.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// A null result (no row) and DBNull (SQL NULL) both become 0. Otherwise Convert.ToInt32
        /// converts the value; COUNT(*) arrives as a 64-bit number, and a value above int.MaxValue
        /// would throw OverflowException.
        /// </summary>
        private int ExecuteScalarInt(string dbName, MySqlCommand cmd)
        {
            var ret = ExecuteScalar(dbName, cmd);
            if (ret == null)
            {
                return 0;
            }

            if (ret is System.DBNull)
            {
                return 0;
            }

            return System.Convert.ToInt32(ret);
        }

        private int ExecuteScalarInt(string dbName, string query)
        {
            MySqlCommand cmd = new MySqlCommand(query);
            return ExecuteScalarInt(dbName, cmd);
        }

        /// <summary>
        /// The scalar is read before the finally block closes the connection, so the returned value
        /// does not depend on the open connection.
        /// </summary>
        private object ExecuteScalar(string dbName, MySqlCommand cmd)
        {
            cmd.Connection = GetConnection(dbName);
            cmd.Connection.Open();
            try
            {
                return cmd.ExecuteScalar();
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Null passes through as null, which the concatenation in GetBulkTableQuery renders as
        /// empty text. MySqlHelper.EscapeString escapes quote and backslash characters so the value
        /// can sit inside a single-quoted SQL literal.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Example: ("/tmp/aa.txt", "DB_index.aa_mass", "|") gives "LOAD DATA INFILE '/tmp/aa.txt'
        /// REPLACE INTO TABLE DB_index.aa_mass  fields terminated by '|';". The path is read on the
        /// MySQL server host. REPLACE makes a file row whose primary key already exists overwrite
        /// the stored row, and tableName is inserted without escaping.
        /// </summary>
        protected string GetBulkTableQuery(string fileLocation, string tableName, 
            string fieldsTerminatedBy)
        {
            return "LOAD DATA INFILE '" + EscapeLiteral(fileLocation)
                + "' REPLACE INTO TABLE " + tableName
                + "  fields terminated by '" + EscapeLiteral(fieldsTerminatedBy) + "';";
        }

        public override void DBIndex_CreateDBIndexDatabase()
        {
            // Runs on the master connection; IF NOT EXISTS makes a second call a no-op.
            string query = "CREATE DATABASE IF NOT EXISTS DB_index; ";
            this.ExecuteNonQuery(_MasterDBName, query);
        }

        public override void DBIndex_Create_AminoAcidTable()
        {
            // LOAD DATA without a column list maps file fields to these columns in order, so the
            // load file's field order must match this one.
            string query = @"CREATE TABLE
                                IF NOT EXISTS DB_index.aa_mass
                                (id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
                                               name TEXT,
                                               three_letter VARCHAR(3),
                                               amino_acid CHAR(3),
                                               monoMass DOUBLE,
                                                avgMass DOUBLE);";

            WriteLine("Creating Amino Acid Table");
            this.ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Load_AminoAcidTable(
            string fromFileName,
            string fieldsTerminatedBy,
            bool overwrite)
        {
            // The count query fails if the table has not been created. With rows present and
            // overwrite false, the load is skipped and only a message is written.
            if (ExecuteScalarInt(_DBIndexDatabaseName, "select count(*) from DB_index.aa_mass") != 0 && !overwrite)
            {
                WriteLine("There are already records in DB_index.aa_mass.  Aborting load");
                return;
            }

            var query=GetBulkTableQuery(fromFileName, "DB_index.aa_mass", fieldsTerminatedBy);
            
            // Even with overwrite, existing rows whose keys are not in the file stay, because
            // REPLACE only replaces matching keys and nothing is deleted first.
            this.ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Create_DBbyPtmTable()
        {
            // No load method exists for this table here; it is only created.
            string query = @"CREATE TABLE IF NOT EXISTS DB_index.db_by_ptm (DB_ID INT,
                                        ptm_type INT,
                                         count BIGINT,
                                         id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY); ";
            WriteLine("Creating DBbyPtm");
            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Create_DBInfoTable()
        {
            // Created but never loaded by this class.
            string query = @"CREATE TABLE IF NOT EXISTS DB_index.db_info (organism TEXT,
                                       strain VARCHAR(15),
                                       annotated_by VARCHAR(30),
                                       basic_seq INT UNSIGNED,
                                       protein_forms INT UNSIGNED,
                                       size DOUBLE,
                                       highly_annotated TINYINT,
                                       start_id INT UNSIGNED,
                                       last_update DATE,
                                       db_name TEXT,
                                       id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
                                       description TEXT)";
            WriteLine("Creating DBInfo");
            ExecuteNonQuery(_DBIndexDatabaseName, query);

        }

        public override void DBIndex_Create_FixedModTable()
        {
            // The auto-increment id lets REPLACE match rows only when the file supplies the id
            // field.
            string query = @"CREATE TABLE IF NOT EXISTS DB_index.fixed_mod_info (id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
                                             pretty_name TEXT,
                                              amino_acid CHAR(1),
                                              monoMass DOUBLE,
                                              avgMass DOUBLE,
                                              simple_desc VARCHAR(30))";
            WriteLine("Creating FixedMod Table");
            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Load_FixedModTable(string fromFileName,
            string fieldsTerminatedBy,
            bool overwrite)
        {
            if (ExecuteScalarInt(_DBIndexDatabaseName, "select count(*) from DB_index.fixed_mod_info") != 0 && !overwrite)
            {
                WriteLine("There are already records in DB_index.fixed_mod_info.  Aborting load");
                return;
            }

            string query = GetBulkTableQuery(fromFileName, "DB_index.fixed_mod_info", fieldsTerminatedBy);

            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Create_PatchInfoTable()
        {
            // This id has no AUTO_INCREMENT, so every row in the load file must carry its own id.
            string query = @"CREATE TABLE IF NOT EXISTS DB_index.patch_info (name VARCHAR(60),
                                          description VARCHAR(255),
                                         id INT UNSIGNED NOT NULL PRIMARY KEY,
                                          critical TINYINT)";
            WriteLine("Creating PatchInfo Table");
            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Load_PatchInfoTable(string fromFileName,
            string fieldsTerminatedBy,
            bool overwrite)
        {
            if (ExecuteScalarInt(_DBIndexDatabaseName, "select count(*) from DB_index.patch_info") != 0 && !overwrite)
            {
                WriteLine("There are already records in DB_index.patch_info.  Aborting load");
                return;
            }

            string query = GetBulkTableQuery(fromFileName, "DB_index.patch_info", fieldsTerminatedBy);

            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Create_PtmTable()
        {
            // ptm_info has no AUTO_INCREMENT id either, so the file supplies each key; rows with a
            // repeated id replace earlier ones.
            string query = @"CREATE TABLE IF NOT EXISTS DB_index.ptm_info (id INT UNSIGNED NOT NULL PRIMARY KEY,
                                        resid_code VARCHAR(10),
                                        name TEXT,
                                        avMass DOUBLE,
                                        monoMass DOUBLE,
                                        amino_acid CHAR(3),
										tier TINYINT,
                                        ptm_type INT,
                                        n_terminal TINYINT)";
            WriteLine("Creating Ptm Table");
            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Load_PtmTable(string fromFileName,
            string fieldsTerminatedBy,
            bool overwrite)
        {
            if (ExecuteScalarInt(_DBIndexDatabaseName, "select count(*) from DB_index.ptm_info") != 0 && !overwrite)
            {
                WriteLine("There are already records in DB_index.ptm_info.  Aborting load");
                return;
            }

            string query = GetBulkTableQuery(fromFileName, "DB_index.ptm_info", fieldsTerminatedBy);

            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Create_PtmTypeTable()
        {
            // Its ptm_type id is supplied by the file, like the ptm_info table's.
            string query = @"CREATE TABLE IF NOT EXISTS DB_index.ptm_type (id INT NOT NULL PRIMARY KEY,
								description TEXT,
								avMass DOUBLE,
								monoMass DOUBLE,
								FT_type VARCHAR(15),
								simple_desc VARCHAR(30),
								swissprot_keyword TEXT,
								color VARCHAR(3))";

            WriteLine("Creating PtmType Table");
            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Load_PtmTypeTable(string fromFileName,
            string fieldsTerminatedBy,
            bool overwrite)
        {
            // Same pattern as the other loads: a non-empty table without overwrite aborts with a
            // message.
            if (ExecuteScalarInt(_DBIndexDatabaseName, "select count(*) from DB_index.ptm_type") != 0 && !overwrite)
            {
                WriteLine("There are already records in DB_index.ptm_type.  Aborting load");
                return;
            }

            string query = GetBulkTableQuery(fromFileName, "DB_index.ptm_type", fieldsTerminatedBy);

            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Create_ResidSwissProtTable()
        {
            // Keyed by a file-supplied id, so repeated loads with overwrite replace rows by that
            // id.
            string query = @"CREATE TABLE IF NOT EXISTS DB_index.resid_swissprot (id INT NOT NULL PRIMARY KEY,
									   resid INT,
									   swissprot TEXT)";

            WriteLine("Creating ResidSwissProt Table");
            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }

        public override void DBIndex_Load_ResidSwissProtTable(string fromFileName,
            string fieldsTerminatedBy,
            bool overwrite)
        {
            if (ExecuteScalarInt(_DBIndexDatabaseName, "select count(*) from DB_index.resid_swissprot") != 0 && !overwrite)
            {
                WriteLine("There are already records in DB_index.resid_swissprot.  Aborting load");
                return;
            }

            // The file, separator and table here follow the same LOAD DATA format shown in
            // GetBulkTableQuery.
            string query = GetBulkTableQuery(fromFileName, "DB_index.resid_swissprot", fieldsTerminatedBy);
            ExecuteNonQuery(_DBIndexDatabaseName, query);
        }
    }
}
