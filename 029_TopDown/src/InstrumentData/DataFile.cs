using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// An instrument data file of a project or report, with the headers of its scans
    /// </summary>
    public class DataFile
    {
        public DataFile()
        {
            ScanHeaders = new List<ScanHeader>();
            CategoryValues = new List<ProjectCategoryValue>();
            CreationDate = DateTime.Now;
        }

        public virtual int Id { get; set; }

        public virtual string Creator { get; set; }

        public virtual DateTime CreationDate { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual string FilePath { get; set; }

        public virtual DataFileStatus Status { get; set; }

        public virtual bool HasError { get; set; }

        public virtual string ErrorMessage { get; set; }

        public virtual CellType CellType { get; set; }

        public virtual IList<ScanHeader> ScanHeaders { get; set; }

        public virtual IList<ProjectCategoryValue> CategoryValues { get; set; }

        /// <summary>
        /// A data file that carries only its identifier (filled in by the caller)
        /// </summary>
        public static DataFile CreateDummyDataFile(int id)
        {
            return new DataFile { Id = id };
        }

        /// <summary>
        /// A new data file for the file at the path
        /// </summary>
        public static DataFile Create(string name, string filePath, string cellTypeName)
        {
            return new DataFile
            {
                Name = name ?? (filePath == null ? null : System.IO.Path.GetFileName(filePath)),
                FilePath = filePath,
                Creator = Environment.UserName,
                CellType = cellTypeName == null ? null : new CellType(cellTypeName),
            };
        }

        /// <summary>
        /// A new data file with a header for every scan the reader gives
        /// </summary>
        public static DataFile CreateFromFileReader(string name, string filePath, string cellTypeName, IInstrumentDataFileReader reader)
        {
            var dataFile = Create(name, filePath, cellTypeName);

            for (var scan = reader.FirstScanNumber; scan <= reader.LastScanNumber; scan++)
            {
                var info = reader.GetScanInfo(scan);
                var header = dataFile.CreateAndAddScanHeader(scan, info.RetentionTime);
                header.Level = info.Level;
                header.DetectionType = info.DetectionType;

                var precursor = info.Precursors?.FirstOrDefault();
                if (precursor != null)
                {
                    header.FragmentationMz = precursor.Mz;
                    header.FragmentationMethodId = precursor.FragmentationMethodId;
                    header.FragmentationEnergy = precursor.CollisionEnergy;
                    header.FragmentationMzLowerOffset = precursor.IsolationWindowLowerOffset;
                    header.FragmentationMzUpperOffset = precursor.IsolationWindowUpperOffset;
                    header.FragmentationReactionTime = precursor.ReactionTime;
                }
            }

            return dataFile;
        }

        /// <summary>
        /// Adds a header for a scan of this file
        /// </summary>
        public virtual ScanHeader CreateAndAddScanHeader(int scanIndex, double retentionTime)
        {
            var header = new ScanHeader(this, scanIndex, retentionTime);
            ScanHeaders.Add(header);
            return header;
        }

        /// <summary>
        /// The header of a scan, or null when the file has none for it
        /// </summary>
        public virtual ScanHeader GetScanHeader(int scanIndex)
        {
            return ScanHeaders.FirstOrDefault(x => x.ScanIndex == scanIndex);
        }

        /// <summary>
        /// Gives the file a value of a category, in place of any value it has of that category
        /// </summary>
        public virtual void AddOrReplaceCategoryValue(ProjectCategoryValue value)
        {
            var existing = CategoryValues.Where(x => x.Category != null && value.Category != null && x.Category.Id == value.Category.Id).ToList();
            foreach (var old in existing)
            {
                CategoryValues.Remove(old);
            }

            CategoryValues.Add(value);
        }
    }
}
