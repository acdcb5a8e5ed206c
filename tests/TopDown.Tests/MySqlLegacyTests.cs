/*
 * Exercises the legacy MySQL layer against a live MariaDB server: creating and bulk-loading
 * DB_index through MySqlDataSource, reusing that source after a failed statement, creating a
 * BrilaTra warehouse database, listing and deleting warehouses through MySqlWarehouseRepository,
 * and running the external check, pack and reindex tools on a warehouse. Every test opens its own
 * short-lived connections through Open, which builds the connection string from the base class's
 * Server, User and Password. Tests that create a named database first drop it with IF EXISTS, so a
 * leftover from an earlier run cannot make the create fail. Load files go into the base class's
 * temporary folder through Write.
 */
using System;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using TopDown.Database;
using TopDown.Database.MySql;
using TopDown.Database.MySql.Legacy;
using Xunit;

namespace TopDown.Tests
{
    /// <summary>
    /// The legacy MySQL protein databases, against the MariaDB server on localhost that .ci/run starts
    /// (user and password from TOPDOWN_MYSQL_USER / TOPDOWN_MYSQL_PASSWORD, topdown/topdown by default).
    /// One class, so its tests never run at the same time (they share the DB_index database).
    /// </summary>
    [Collection("DB_index")]
    public class MySqlLegacyTests : MySqlIndexTestBase
    {
        /// <summary>
        /// The prefix names the temporary folder mysqlidx-&lt;guid&gt;. Dispose is not overridden
        /// here, so only that folder is removed and DB_index stays on the server after these tests.
        /// </summary>
        public MySqlLegacyTests() : base("mysqlidx-")
        {
        }

        /// <summary>
        /// A null database gives a connection with no default schema, which is what the CREATE and
        /// DROP DATABASE steps need. The caller owns the returned connection and must dispose it.
        /// </summary>
        private static MySqlConnection Open(string database = null)
        {
            var connection = new MySqlConnection(MySqlLegacyUtility.GetMySqlConnectionString(Server, User, Password, database));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The table name is concatenated into the statement because identifiers cannot be bound as
        /// parameters. Each caller passes a literal name. Convert.ToInt64 accepts whatever boxed
        /// integer type ExecuteScalar returns for count(*).
        /// </summary>
        private static long Count(MySqlConnection connection, string table)
        {
            using var command = new MySqlCommand("select count(*) from " + table, connection);
            return Convert.ToInt64(command.ExecuteScalar());
        }

        [Fact]
        public void DBIndex_CreateDatabaseAndLoadData_FillTheIndexTablesFromFiles()
        {
            var source = new MySqlDataSource(User, Password, Server);
            source.DBIndex_CreateDatabase();

            // The six paths are taken in the order amino acids, fixed modifications, patches,
            // PTMs, PTM types and RESID/Swiss-Prot names, then the field separator and the
            // overwrite flag. Each row is one tab-separated record, so the expected counts below
            // are simply the row counts: 2, 1, 1, 2, 1, 1.
            source.DBIndex_LoadData(
                Write("aa.txt", "1\tGlycine\tGly\tG\t57.02146\t57.0519", "2\tAlanine\tAla\tA\t71.03711\t71.0788"),
                Write("fixed.txt", "1\tCarbamidomethyl\tC\t57.02146\t57.0513\tIAA"),
                Write("patch.txt", "patch1\tfirst patch\t1\t0"),
                Write("ptm.txt", "1\tAA0001\tPhospho\t79.9799\t79.96633\tS\t1\t2\t0", "2\tAA0002\tAcetyl\t42.0367\t42.01057\tK\t1\t3\t1"),
                Write("ptmtype.txt", "2\tphosphorylation\t79.9799\t79.96633\tMOD_RES\tphospho\tPhosphoprotein\tred"),
                Write("resid.txt", "1\t1\tPhosphoserine"),
                "\t",
                true);

            using var connection = Open("DB_index");
            Assert.Equal(2, Count(connection, "aa_mass"));
            Assert.Equal(1, Count(connection, "fixed_mod_info"));
            Assert.Equal(1, Count(connection, "patch_info"));
            Assert.Equal(2, Count(connection, "ptm_info"));
            Assert.Equal(1, Count(connection, "ptm_type"));
            Assert.Equal(1, Count(connection, "resid_swissprot"));
            using var command = new MySqlCommand("select monoMass from ptm_info where resid_code = 'AA0002'", connection);
            // The fourth tab field of the AA0002 row holds 42.01057, which lands in monoMass. The
            // comparison uses five decimal places.
            Assert.Equal(42.01057, Convert.ToDouble(command.ExecuteScalar()), 5);

            // loading again without overwriting leaves the tables as they are
            source.DBIndex_LoadData(Write("aa2.txt", "3\tSerine\tSer\tS\t87.03203\t87.0782"), Write("f2.txt"), Write("p2.txt"), Write("ptm2.txt"), Write("t2.txt"), Write("r2.txt"), "\t", false);
            // With overwrite false, the Serine row in aa2.txt is not added, so the count stays at
            // 2 rather than 3. Write with no rows only creates empty files for the other five
            // tables.
            Assert.Equal(2, Count(connection, "aa_mass"));
        }

        [Fact]
        public void MySqlDataSource_KeepsWorkingAfterAStatementFails()
        {
            var source = new MySqlDataSource(User, Password, Server);
            source.DBIndex_CreateDatabase();

            // The load file does not exist, so LOAD DATA fails on the open cached connection.
            Assert.ThrowsAny<MySqlException>(() => source.DBIndex_Load_PatchInfoTable(Path.Combine(_folder, "missing.txt"), "\t", true));
            // The same MySqlDataSource instance is used again right after the exception. The test
            // passes only if the source can still run a load after a failed one.
            source.DBIndex_Load_PatchInfoTable(Write("patch.txt", "patch1\tfirst patch\t1\t0"), "\t", true);

            using var connection = Open("DB_index");
            using var command = new MySqlCommand("select name from patch_info where id = 1", connection);
            Assert.Equal("patch1", (string)command.ExecuteScalar());
        }

        [Fact]
        public void CreateBrilaTraDatabase_MakesTheGeneAndProteinFormTables()
        {
            const string name = "td_brilatra_test";
            using (var connection = Open())
            {
                MySqlLegacyUtility.ExecuteNonQuery(connection, "DROP DATABASE IF EXISTS " + name);
                // The drop just above lets the create start from nothing even after an aborted
                // earlier run.
                MySqlLegacyUtility.CreateBrilaTraDatabase(connection, name);

                Assert.Equal("MyISAM", TableEngine(connection, name, "gene"));
                Assert.Equal("MyISAM", TableEngine(connection, name, "protein_form"));
                // The insert names gene without a schema, and the connection was opened with no
                // database. So this step also shows that CreateBrilaTraDatabase leaves the
                // connection using the new database.
                MySqlLegacyUtility.ExecuteNonQuery(connection, "insert into gene (Description) values ('test gene')");
                Assert.Equal(1, Count(connection, "gene"));
                // GetVariable reads a server variable by name. Here any non-empty version string
                // is enough.
                Assert.False(string.IsNullOrEmpty(MySqlLegacyUtility.GetVariable(connection, "version")));
            }

            using (var connection = Open())
            {
                MySqlLegacyUtility.ExecuteNonQuery(connection, "DROP DATABASE " + name);
            }
        }

        [Fact]
        public void MySqlWarehouseRepository_ListsGetsAndDeletesWarehouses()
        {
            const string name = "td_warehouse_test";
            // This creates DB_index, whose db_info table the repository reads to list warehouses.
            new MySqlDataSource(User, Password, Server).DBIndex_CreateDatabase();
            using (var connection = Open("DB_index"))
            {
                MySqlLegacyUtility.ExecuteNonQuery(connection, "DROP DATABASE IF EXISTS " + name);
                // Deleting any db_info row left by an earlier run keeps the Single call below from
                // failing on a duplicate.
                using (var delete = new MySqlCommand("delete from db_info where db_name = @name", connection))
                {
                    delete.Parameters.AddWithValue("@name", name);
                    delete.ExecuteNonQuery();
                }
                using (var insert = new MySqlCommand("insert into db_info (db_name, description, organism) values (@name, 'test warehouse', 'human')", connection))
                {
                    insert.Parameters.AddWithValue("@name", name);
                    insert.ExecuteNonQuery();
                }
                // The warehouse database gets the same name as the db_name registered in db_info,
                // so the repository can find both.
                MySqlLegacyUtility.CreateBrilaTraDatabase(connection, name);
            }

            // No server is passed to the repository, unlike MySqlDataSource.
            var repository = new MySqlWarehouseRepository(User, Password);
            var warehouse = repository.CandidateWarehouses.Single(x => x.InternalId == name);
            Assert.Equal("test warehouse", warehouse.Description);
            // Assert.Same requires the very object from CandidateWarehouses, not just an equal
            // one.
            Assert.Same(warehouse, repository.GetCandidateDatabase(name));
            Assert.Throws<NotSupportedException>(() => repository.SaveCandidateWarehouse(warehouse));

            // The checks below confirm that deleting removes both the db_info row and the database
            // schema.
            repository.DeleteCandidateWarehouse(name);

            using (var connection = Open("DB_index"))
            {
                using var count = new MySqlCommand("select count(*) from db_info where db_name = @name", connection);
                count.Parameters.AddWithValue("@name", name);
                Assert.Equal(0L, Convert.ToInt64(count.ExecuteScalar()));
                using var schema = new MySqlCommand("select count(*) from information_schema.schemata where schema_name = @name", connection);
                schema.Parameters.AddWithValue("@name", name);
                Assert.Equal(0L, Convert.ToInt64(schema.ExecuteScalar()));
            }
        }

        [Fact]
        public void MySqlWarehouseRepository_ListsAWarehouseWithoutDescription()
        {
            const string name = "td_warehouse_nodesc";
            new MySqlDataSource(User, Password, Server).DBIndex_CreateDatabase();
            using var connection = Open("DB_index");
            MySqlLegacyUtility.ExecuteNonQuery(connection, "delete from db_info where db_name = '" + name + "'");
            // Only db_name is given, so description is left NULL in the table. The assertion below
            // expects null rather than an empty string.
            MySqlLegacyUtility.ExecuteNonQuery(connection, "insert into db_info (db_name) values ('" + name + "')");
            // No database is created here, so the finally block only has to remove the db_info
            // row, even when the assertion fails.
            try
            {
                var warehouse = new MySqlWarehouseRepository(User, Password).CandidateWarehouses.Single(x => x.InternalId == name);
                Assert.Null(warehouse.Description);
            }
            finally
            {
                MySqlLegacyUtility.ExecuteNonQuery(connection, "delete from db_info where db_name = '" + name + "'");
            }
        }

        [Fact]
        public void MaintenanceTools_CheckPackAndReindexAWarehouse()
        {
            const string name = "td_maintenance_test";
            string dataDir;
            using (var connection = Open())
            {
                MySqlLegacyUtility.ExecuteNonQuery(connection, "DROP DATABASE IF EXISTS " + name);
                MySqlLegacyUtility.CreateBrilaTraDatabase(connection, name);
                MySqlLegacyUtility.ExecuteNonQuery(connection, "insert into gene (Description) values ('a'), ('b'), ('c')");
                // Two small rows with known masses. The mass query after packing must still find
                // the second one.
                MySqlLegacyUtility.ExecuteNonQuery(connection, "insert into protein_form (id, seq, monoMass, avMass, numBases) values (1, 'PEPTIDE', 799.36, 799.83, 7), (2, 'PEPTIDEK', 927.45, 928.0, 8)");
                // myisampack leaves tables it finds too small alone
                MySqlLegacyUtility.ExecuteNonQuery(connection, "insert into protein_form (id, seq, monoMass, avMass, numBases) values "
                    + string.Join(", ", Enumerable.Range(3, 500).Select(i => $"({i}, 'ACDEFGHIKLMNPQRSTVWY', {i}.5, {i}.7, 20)")));
                // Adds 500 more genes for the same reason as the protein_form rows above.
                // Generated protein_form masses run from 3.5 to 502.5, all below 900.
                MySqlLegacyUtility.ExecuteNonQuery(connection, "insert into gene (Description) values " + string.Join(", ", Enumerable.Range(0, 500).Select(i => $"('gene {i}')")));
                // Flushing writes and closes the MyISAM table files, so the external tools that
                // work on those files see all inserted rows.
                MySqlLegacyUtility.ExecuteNonQuery(connection, "FLUSH TABLES");
                // The data directory is needed by Pack and Reindex, which work on the table files;
                // CheckDatabase goes through the server with User and Password instead.
                dataDir = MySqlLegacyUtility.GetVariable(connection, "datadir");
            }

            // mysqlcheck, myisampack and myisamchk as the MariaDB packages install them
            MySqlLegacyUtility.CheckDatabase(name, "", User, Password);
            MySqlLegacyUtility.Pack(name, "", dataDir);
            // Reindexing comes after packing because myisampack leaves a table whose indexes
            // myisamchk has to rebuild.
            MySqlLegacyUtility.Reindex(name, "", dataDir);

            using (var connection = Open())
            {
                // Flushing again makes the server reopen the tables from disk, so
                // information_schema reports the packed format.
                MySqlLegacyUtility.ExecuteNonQuery(connection, "FLUSH TABLES");
                using var format = new MySqlCommand("select row_format from information_schema.tables where table_schema = @schema and table_name = 'protein_form'", connection);
                format.Parameters.AddWithValue("@schema", name);
                Assert.Equal("Compressed", (string)format.ExecuteScalar());
                MySqlLegacyUtility.ExecuteNonQuery(connection, "USE " + name);
                // Only PEPTIDEK (927.45) lies between 900 and 928: PEPTIDE is 799.36 and the
                // generated rows are at most 502.5. The query therefore checks that packed,
                // reindexed data still answers a range lookup.
                using var mass = new MySqlCommand("select seq from protein_form where monoMass > 900 and monoMass < 928", connection);
                Assert.Equal("PEPTIDEK", (string)mass.ExecuteScalar());
                MySqlLegacyUtility.ExecuteNonQuery(connection, "DROP DATABASE " + name);
            }
        }

        /// <summary>
        /// Reads the storage engine from information_schema. If the table does not exist,
        /// ExecuteScalar returns null and so does this method.
        /// </summary>
        private static string TableEngine(MySqlConnection connection, string database, string table)
        {
            using var command = new MySqlCommand("select engine from information_schema.tables where table_schema = @schema and table_name = @table", connection);
            command.Parameters.AddWithValue("@schema", database);
            command.Parameters.AddWithValue("@table", table);
            return (string)command.ExecuteScalar();
        }
    }
}
