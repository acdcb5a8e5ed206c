/*
 * Static helpers for a MySQL database of genes and protein forms stored as MyISAM tables. Reader
 * extensions turn DBNull into null or a default value, and CreateBrilaTraDatabase creates the
 * database and its two tables. Pack, Reindex and CheckDatabase run the myisampack, myisamchk and
 * mysqlcheck tools as child processes, waiting for each to exit. QuoteIdentifier and QuoteArgument
 * quote the SQL names and process arguments that the other methods splice into text. Pack acts on
 * the gene and protein_form table files under dataDir/dbName directly.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using TopDown.Interfaces;
using TopDown.Database;
using TopDown.Database.MySql;
using System.IO;
using System.Data.Common;

namespace TopDown.Database.MySql.Legacy
{
    public static class MySqlLegacyUtility
    {
        /// <summary>
        /// Values are spliced in unescaped; a null database formats as empty, giving "database=;".
        /// </summary>
        public static string GetMySqlConnectionString(string server, string userId, string password, string database = null)
        {
            return string.Format("server={0};user id={1}; password={2}; database={3}; pooling=true", server, userId, password, database);
        }

        /// <summary>
        /// Returns null for null or DBNull; any other value must already be a string or the cast
        /// throws InvalidCastException.
        /// </summary>
        public static string GetStringSafe(this DbDataReader reader, string columnName)
        {
            var obj = reader[columnName];
            if (obj == null || obj is DBNull)
                return null;
            return (string)obj;
        }

        /// <summary>
        /// Convert.ToInt32 accepts numeric or string values, rounds a double such as 2.5 to 2 and
        /// throws OverflowException outside Int32 range.
        /// </summary>
        public static int? GetInt32Safe(this MySqlDataReader reader, string columnName)
        {
            var obj = reader[columnName];
            if (obj == null || obj is DBNull)
                return null;
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// DBNull maps to default(T), e.g. 0 for int; other values go through Convert.ChangeType,
        /// so they must be convertible to T.
        /// </summary>
        public static T GetValueOrDefault<T>(this MySqlDataReader reader, string columnName) where T: new()
        {
            var obj = reader[columnName];
            if (obj == null || obj is DBNull)
                return default(T);
            return (T)Convert.ChangeType(obj, typeof(T));
        }

        /// <summary>
        /// Doubles any embedded backtick so it cannot close the identifier early: a`b becomes
        /// `a``b`, and null becomes ``.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }

        /// <summary>
        /// Quotes one process argument by Windows command-line rules: backslashes stay literal
        /// unless followed by a quote. Trace for a\"b: a is copied, the backslash is held, then the
        /// quote emits 1*2+1 = 3 backslashes and itself, giving "a\\\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (var ch in value ?? string.Empty)
            {
                if (ch == '\\') { backslashes++; continue; }
                sb.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(ch);
            }
            // Held trailing backslashes are doubled so the closing quote still ends the argument:
            // C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }

        /// <summary>
        /// Prints one INSERT per table row to the console, columns in reader order; string columns
        /// are escaped with MySqlHelper.EscapeString and single-quoted, other values use their
        /// default ToString output unquoted.
        /// </summary>
        public static void PrintInsertStatements(MySqlConnection connection, string tableName)
        {
            MySqlCommand comm = new MySqlCommand()
            {
                CommandText = "select * from " + QuoteIdentifier(tableName),
                Connection = connection
            };
            using (MySqlDataReader reader = comm.ExecuteReader())
            {
                while (reader.Read())
                {
                    string insertStatement = "INSERT INTO " + tableName + " (";
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string colname = reader.GetName(i);
                        insertStatement += string.Format("`{0}`, ", colname);
                    }
                    // Removes the ", " left after the last column, as is done again after the
                    // values.
                    insertStatement = insertStatement.Remove(insertStatement.Length - 2);
                    insertStatement += ") VALUES (";
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (reader.GetFieldType(i) == typeof(string))
                            insertStatement += string.Format("'{0}', ", MySqlHelper.EscapeString(Convert.ToString(reader[i])));
                        else
                            insertStatement += string.Format("{0}, ", reader[i]);
                    }
                    insertStatement = insertStatement.Remove(insertStatement.Length - 2);
                    insertStatement += ");";
                    Console.WriteLine(insertStatement);
                }
                reader.Close();
            }
        }

        public static void Pack(string dbName, string baseDir, string dataDir)
        {
            // Compresses only the gene and protein_form MyISAM tables, one after the other; the
            // server should not be writing them while this runs.
            // Off Windows the tool the MariaDB/MySQL packages install is run by name from the PATH.
            var mypackFile = OperatingSystem.IsWindows() ? Path.Combine(baseDir, @"bin\myisampack.exe") : "myisampack";
            var mypackExe = OperatingSystem.IsWindows() ? string.Format("\"{0}\"", mypackFile) : mypackFile;

            {
                // The table path has no extension and is quoted so spaces survive; WaitForExit
                // makes gene finish before protein_form starts.
                var mypackCommand = string.Format("-v \"{0}\"", Path.Combine(dataDir, dbName, "gene"));

                var myPack = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = mypackExe,
                        Arguments = mypackCommand,
                        UseShellExecute = false,
                    }
                };

                // The exit code is not read, so a failed run returns normally and the next table
                // is still attempted.
                myPack.Start();
                myPack.WaitForExit();
            }

            {
                var mypackCommand = string.Format("-v \"{0}\"", Path.Combine(dataDir, dbName, "protein_form"));

                var myPack = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = mypackExe,
                        Arguments = mypackCommand,
                        UseShellExecute = false,
                    }
                };

                myPack.Start();
                myPack.WaitForExit();
            }
        }

        /// <summary>
        /// Runs myisamchk once with -raqS over the database's .MYI index files and blocks until it
        /// exits.
        /// </summary>
        public static void Reindex(string dbName, string baseDir, string dataDir)
        {
            var mychkFile = OperatingSystem.IsWindows() ? Path.Combine(baseDir, @"bin\myisamchk.exe") : "myisamchk";
            var mychkExe = OperatingSystem.IsWindows() ? string.Format("\"{0}\"", mychkFile) : mychkFile;

            {
                // On Windows the pattern dataDir\dbName\*.MYI goes to myisamchk as a single quoted
                // argument.
                var mychkCommand = string.Format("-raqS \"{0}\"", Path.Combine(dataDir, dbName) + "\\*.MYI");
                // Without a shell nothing expands the wildcard off Windows, so the index files are named one by one.
                if (!OperatingSystem.IsWindows())
                    mychkCommand = "-raqS " + string.Join(" ", Directory.GetFiles(Path.Combine(dataDir, dbName), "*.MYI").Select(QuoteArgument));

                var myChk = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = mychkExe,
                        Arguments = mychkCommand,
                        UseShellExecute = false,
                    }
                };

                myChk.Start();
                myChk.WaitForExit();
            }
        }

        /// <summary>
        /// -u and -p are joined to their quoted values with no space between; unlike Pack and
        /// Reindex, no console window is created.
        /// </summary>
        public static void CheckDatabase(string dbName, string baseDir, string user, string pwd)
        {
            var mycheckFile = OperatingSystem.IsWindows() ? Path.Combine(baseDir, @"bin\mysqlcheck.exe") : "mysqlcheck";
            var mycheckExe = OperatingSystem.IsWindows() ? string.Format("\"{0}\"", mycheckFile) : mycheckFile;

            {
                var mycheckCommand = string.Format("-u{0} -p{1} {2}", QuoteArgument(user), QuoteArgument(pwd), QuoteArgument(dbName));

                var myCheck = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = mycheckExe,
                        Arguments = mycheckCommand,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };

                myCheck.Start();
                myCheck.WaitForExit();
            }
        }

        /// <summary>
        /// Returns the value of the first SHOW VARIABLES row whose name equals name by exact,
        /// case-sensitive comparison, or null if none does. Returning inside the using block still
        /// disposes the reader.
        /// </summary>
        public static string GetVariable(MySqlConnection connection, string name)
        {
            MySqlCommand comm = new MySqlCommand()
            {
                CommandText = "show variables",
                Connection = connection
            };
            using (MySqlDataReader reader = comm.ExecuteReader())
            {
                while (reader.Read())
                {
                    var variable = reader.GetStringSafe("variable_name");
                    var value = reader.GetStringSafe("value");
                    if (variable == name) return value;
                }
                reader.Close();
            }
            return null;
        }

        /// <summary>
        /// Runs the text as given, so callers quote names themselves, as CreateBrilaTraDatabase
        /// does with QuoteIdentifier.
        /// </summary>
        public static void ExecuteNonQuery(MySqlConnection connection, string query)
        {
            MySqlCommand comm = new MySqlCommand()
            {
                CommandText = query,
                Connection = connection
            };
            comm.ExecuteNonQuery();
        }

        /// <summary>
        /// USE must come before the CREATE TABLE statements because it makes the new database the
        /// connection's default, where those unqualified tables are created. IF NOT EXISTS lets a
        /// rerun pass, but an existing table keeps its old columns.
        /// </summary>
        public static void CreateBrilaTraDatabase(MySqlConnection connection, string databaseName)
        {
            ExecuteNonQuery(connection, "CREATE DATABASE IF NOT EXISTS " + QuoteIdentifier(databaseName) + ";");

            var useQuery = "USE " + QuoteIdentifier(databaseName);
            ExecuteNonQuery(connection, useQuery);

            var geneTableQuery = @"CREATE TABLE IF NOT EXISTS gene (id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
                                 Description TEXT,
						       	 INDEX gene_id_index (id))
                                 ENGINE = MYISAM;";
            ExecuteNonQuery(connection, geneTableQuery);

            // id is only indexed, so several rows can share one id, while fid is the
            // auto-increment key. Each single-letter column is SMALLINT UNSIGNED, holding 0 to
            // 65535. Both tables use MyISAM, the format myisampack and myisamchk work on.
            var formTableQuery = @"CREATE TABLE IF NOT EXISTS protein_form (id INT UNSIGNED NOT NULL,
										   seq TEXT,
										   monoMass DOUBLE,
										   avMass DOUBLE,
										   numBases INT UNSIGNED,
										   known BOOL,
										   basicSeq INT,
										   met BOOL,
                                         A SMALLINT UNSIGNED,
                                         R SMALLINT UNSIGNED,
                                         N SMALLINT UNSIGNED,
                                         D SMALLINT UNSIGNED,
                                         C SMALLINT UNSIGNED,
                                         E SMALLINT UNSIGNED,
                                         Q SMALLINT UNSIGNED,
                                         G SMALLINT UNSIGNED,
                                         H SMALLINT UNSIGNED,
                                         I SMALLINT UNSIGNED,
                                         L SMALLINT UNSIGNED,
                                         K SMALLINT UNSIGNED,
                                         M SMALLINT UNSIGNED,
                                         F SMALLINT UNSIGNED,
                                         P SMALLINT UNSIGNED,
                                         S SMALLINT UNSIGNED,
                                         T SMALLINT UNSIGNED,
                                         W SMALLINT UNSIGNED,
                                         Y SMALLINT UNSIGNED,
                                         V SMALLINT UNSIGNED,
                                         fid INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
                                         INDEX id_index (id),
										   INDEX avMass_index (avMass),
										   INDEX monoMass_index (monoMass))
                                                           ENGINE = MYISAM;";
            ExecuteNonQuery(connection, formTableQuery);
        }
    }
}
