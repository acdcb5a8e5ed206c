using System;
using System.Collections.Generic;
using System.IO;
using TopDown.Interfaces;
using TopDown.Proteomics;

namespace TopDown.Database
{
    /// <summary>
    /// Keeps each protein entry collection in its own SQLite file in FolderPath. The file is named
    /// from a free name, or from a taxon id and the reviewed flag.
    /// </summary>
    public class SqLiteDirectoryIsoformServer : IEntryServer
    {
        /// <summary>
        /// Creates the folder if it is absent, so later listings of it don't throw.
        /// </summary>
        public SqLiteDirectoryIsoformServer(string folderPath, ICoreInformationProvider informationProvider)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            FolderPath = folderPath;
            InformationProvider = informationProvider;
        }

        public string FolderPath { get; private set; }

        public ICoreInformationProvider InformationProvider { get; private set; }

        public void SaveEntries(string name, IEnumerable<ProteinEntry> entries)
        {
            SaveAux(CreateFileName(name), entries);
        }

        public void SaveEntries(int taxonId, bool reviewedOnly, IEnumerable<ProteinEntry> entries)
        {
            SaveAux(CreateFileName(taxonId, reviewedOnly), entries);
        }

        public void SaveEntries(int taxonId, bool reviewedOnly, IEntryProvider provider)
        {
            SaveAux(CreateFileName(taxonId, reviewedOnly), provider);
        }

        private void SaveAux(string taxonFileName, IEnumerable<ProteinEntry> entries)
        {
            var database = NHibernateCandidateWarehouseRepository.CreateSQLite(Path.Combine(FolderPath, taxonFileName));
            database.LoadProteinEntries(entries);
        }

        private void SaveAux(string taxonFileName, IEntryProvider provider)
        {
            var database = NHibernateCandidateWarehouseRepository.CreateSQLite(Path.Combine(FolderPath, taxonFileName));
            database.LoadProteinEntries(provider.GetProteinEntries());
        }

        private string CreateFileName(int taxonId, bool reviewedOnly)
        {
            // Taxon 9606 with reviewedOnly true gives "taxon9606_reviewed.db". With false it gives
            // "taxon9606_all.db".
            return string.Format("taxon{0}_{1}.db", taxonId, reviewedOnly ? "reviewed" : "all");
        }

        private string CreateFileName(string name)
        {
            // The name is used as given with ".db" appended, so "sample" becomes "sample.db".
            return string.Format("{0}.db", name);
        }

        public bool HasEntries(string name)
        {
            return HasFile(CreateFileName(name));
        }

        public bool HasEntries(int taxonId, bool reviewedOnly)
        {
            return HasFile(CreateFileName(taxonId, reviewedOnly));
        }

        /// <summary>
        /// Lookups by accession are not supported: this always reports false, and the matching
        /// GetEntries throws.
        /// </summary>
        public bool HasEntries(int taxonId, string accession)
        {
            return false;
        }

        /// <summary>
        /// The argument is a bare file name. It must equal a top-level file's name exactly,
        /// compared ordinally and case-sensitively.
        /// </summary>
        private bool HasFile(string path)
        {
            var directory = new DirectoryInfo(FolderPath);
            FileInfo[] files = directory.GetFiles();
            foreach (var file in files)
            {
                if (file.Name == path)
                {
                    return true;
                }
            }

            return false;
        }

        public IEntryProvider GetEntries(string name)
        {
            return GetIsoformsAux(CreateFileName(name));
        }

        public IEntryProvider GetEntries(int taxonId, bool reviewedOnly)
        {
            return GetIsoformsAux(CreateFileName(taxonId, reviewedOnly));
        }

        public IEntryProvider GetEntries(int taxonId, string accession)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null when no file in the folder has that exact name, so callers must check for
        /// null.
        /// </summary>
        private IEntryProvider GetIsoformsAux(string path)
        {
            var directory = new DirectoryInfo(FolderPath);
            FileInfo[] files = directory.GetFiles();
            foreach (var file in files)
            {
                if (file.Name == path)
                {
                    return NHibernateCandidateWarehouseRepository.OpenRepository(file.FullName);
                }
            }

            return null;
        }

        /// <summary>
        /// Nothing is held here. Opened repositories belong to the caller.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
