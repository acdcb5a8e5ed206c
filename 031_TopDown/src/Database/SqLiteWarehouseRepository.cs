/*
 * Keeps an in-memory list of candidate warehouses, seeded from the files in a Warehouses folder
 * beside the application, and exposes it read-only. Each file becomes one CandidateDatabase named
 * after the file without its extension. Saving only adds to the list, while removing also deletes
 * matching files.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using TopDown.Interfaces;
using TopDown.Search;

namespace TopDown.Database
{
    public class SqLiteWarehouseRepository : IWarehouseRepository
    {
        private ObservableCollection<CandidateDatabase> _candidateDatabases;
        private ReadOnlyObservableCollection<CandidateDatabase> _readOnlyCollection;
        private readonly string _relativePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Warehouses");

        public SqLiteWarehouseRepository(bool readOnly)
        {
            FillDatabases(readOnly);
        }

        private void FillDatabases(bool readOnly)
        {
            if (!Directory.Exists(_relativePath))
            {
                Directory.CreateDirectory(_relativePath);
            }
            var databases = Directory.EnumerateFiles(_relativePath).Select(s => GetCandidateDatabaseObject(readOnly, s));
            _candidateDatabases = new ObservableCollection<CandidateDatabase>(databases);
            // The read-only wrapper reflects later Add and Remove calls on _candidateDatabases, so
            // observers of CandidateWarehouses see those changes.
            _readOnlyCollection = new ReadOnlyObservableCollection<CandidateDatabase>(_candidateDatabases);
        }

        private CandidateDatabase GetCandidateDatabaseObject(bool readOnly, string file)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            return new CandidateDatabase(readOnly) { Description = name, InternalId = name, Name = name };
        }

        public ReadOnlyObservableCollection<CandidateDatabase> CandidateWarehouses
        {
            get { return _readOnlyCollection; }
        }

        public void SaveCandidateWarehouse(CandidateDatabase warehouse)
        {
            // Duplicates are detected by InternalId, so a second warehouse with the same id is
            // ignored, and nothing is written to disk here.
            var exists = _candidateDatabases.Any(d => d.InternalId == warehouse.InternalId);
            if (!exists)
            {
                _candidateDatabases.Add(warehouse);
            }
        }

        public void RemoveCandidateWarehouse(CandidateDatabase warehouse)
        {
            // Matches Name against the file name without extension, so both a.db and a.db-wal are
            // deleted for a warehouse named a. ToList fixes the list before any file is deleted.
            foreach (var file in Directory.EnumerateFiles(_relativePath).Where(f => Path.GetFileNameWithoutExtension(f) == warehouse.Name).ToList())
            {
                File.Delete(file);
            }
            _candidateDatabases.Remove(warehouse);
        }

        public CandidateDatabase GetCandidateDatabase(string id)
        {
            // Single throws if no warehouse or more than one warehouse has the id.
            return _candidateDatabases.Single(w => w.InternalId == id);
        }
    }
}
