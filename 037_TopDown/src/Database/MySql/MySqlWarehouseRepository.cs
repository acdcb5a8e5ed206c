/*
 * Lists the candidate warehouse databases recorded in the MySQL index database "DB_index" on
 * localhost and exposes them read-only. The list is loaded lazily on the first read of
 * CandidateWarehouses. GetCandidateDatabase copies that list into Warehouses once and looks up
 * entries by id. DeleteCandidateWarehouse removes a database's index rows and then drops the
 * database. Saving and removing through this class throw NotSupportedException.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TopDown.Interfaces;
using TopDown.Search;

using TopDown.Database.MySql.Legacy;
using MySql.Data.MySqlClient;

namespace TopDown.Database.MySql
{
      public class MySqlWarehouseRepository : IWarehouseRepository
    {
        /// <summary>
        /// Every connection uses these credentials; the host and the index database name are fixed
        /// in each call.
        /// </summary>
        string _userName;
        string _password;
        public MySqlWarehouseRepository(string userName, string password)
        {
            _userName = userName;
            _password = password;
        }

        #region Fields

        /// <summary>
        /// Doubles as the load marker: null means the list was never loaded or the last load
        /// failed.
        /// </summary>
        private ObservableCollection<CandidateDatabase> _candidateWarehouses;
        private ReadOnlyObservableCollection<CandidateDatabase> _readOnly;
        #endregion // Fields

        #region Properties

        public ObservableCollection<CandidateDatabase> Warehouses { get; set; }

        public ReadOnlyObservableCollection<CandidateDatabase> CandidateWarehouses 
        {
            get
            {
                // Because a failed load sets the field back to null, the next read of this
                // property tries the query again.
                if (_candidateWarehouses == null)
                {
                    PopulateCandidateWarehouses();
                }
                return _readOnly;
            }
        }

        #endregion // Properties
        /// <summary>
        /// Refreshes the list of warehouses from the database's db_index
        /// </summary>
        private void PopulateCandidateWarehouses()
        {
            // Both the list and its read-only wrapper are created before the query runs, so the
            // wrapper always views the same list that the loop fills.
            _candidateWarehouses = new ObservableCollection<CandidateDatabase>();
            _readOnly = new ReadOnlyObservableCollection<CandidateDatabase>(_candidateWarehouses);

            try
            {
            using(MySqlConnection connection = new MySqlConnection(MySqlLegacyUtility.GetMySqlConnectionString("localhost", _userName, _password, "DB_index")))
                {

                connection.Open();
                using(MySqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT db_name, Description FROM db_info";

                        using (MySqlDataReader row = command.ExecuteReader())
                        {
                            while (row.Read())
                            {
                                // db_name serves as both the id and the display name. A NULL
                                // Description is read as null.
                                _candidateWarehouses.Add( new CandidateDatabase(true) { InternalId = (string)row["db_name"], Name = (string)row["db_name"], Description = row["Description"] as string });
                            }
                        }
                    

                }
                
                    
                }
            }
            catch(Exception)
            {
                // Resetting the marker forces a retry on the next access, and the original
                // exception still reaches the caller.
                _candidateWarehouses = null;
                throw;
            }
        }

        /// <summary>
        /// Saving a candidate warehouse is not supported.
        /// </summary>
        /// <param name="warehouse">
        /// information on the desired database we
        /// want to use as a warehouse
        /// </param>
        public void SaveCandidateWarehouse(CandidateDatabase warehouse)
        {

            throw new NotSupportedException();

        }

        /// <summary>
        /// Removing a candidate warehouse is not supported.
        /// </summary>
        /// <param name="warehouse"></param>
        public void RemoveCandidateWarehouse(CandidateDatabase warehouse)
        {
            throw new NotSupportedException();
        }

        public void DeleteCandidateWarehouse(string databaseName)
        {

            using (var connection = new MySqlConnection(MySqlLegacyUtility.GetMySqlConnectionString("localhost", _userName, _password, "DB_index")))
            {

                connection.Open();

                //get the db_id from db_info
                var selectIdCommand = new MySqlCommand("SELECT id FROM db_info where db_name = @databaseName", connection);
                selectIdCommand.Parameters.AddWithValue("@databaseName", databaseName ?? string.Empty);
                // ExecuteScalar returns null when no row matches, and Convert.ToString turns that
                // null into an empty string.
                string db_id = Convert.ToString(selectIdCommand.ExecuteScalar());

                //  next execute the command
                new MySqlCommand("DELETE FROM db_by_ptm WHERE DB_ID = " + db_id, connection).ExecuteNonQuery();

                //exec the command
                new MySqlCommand("DELETE FROM db_info WHERE id = " + db_id, connection).ExecuteNonQuery();

                //drop the database
                new MySqlCommand("DROP DATABASE `" + (databaseName ?? string.Empty).Replace("`", "``") + "`", connection).ExecuteNonQuery();

                connection.Close();
            }
        }

        public CandidateDatabase GetCandidateDatabase(string id)
        {

            if (Warehouses == null)
            {
                // Copies the current candidates once, which triggers the lazy load if needed.
                // Candidates loaded after this are not added to Warehouses.
                Warehouses = new ObservableCollection<CandidateDatabase>(this.CandidateWarehouses);
            }

            // Single throws when no entry has this id, and also when two or more entries share it.
            return Warehouses.Single(w => w.InternalId == id);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
