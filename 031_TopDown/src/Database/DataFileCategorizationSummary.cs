using System.Collections.Generic;
using TopDown.InstrumentData;

namespace TopDown.Database
{
    /// <summary>
    /// A data file of a project with the ids of the project category values it is mapped to
    /// </summary>
    public class DataFileCategorizationSummary
    {
        public DataFileCategorizationSummary(int dataFileId, string name, string filePath, DataFileStatus status, bool hasError, string errorMessage)
        {
            DataFileId = dataFileId;
            Name = name;
            FilePath = filePath;
            Status = status;
            HasError = hasError;
            ErrorMessage = errorMessage;
        }

        public int DataFileId { get; }

        public string Name { get; }

        public string FilePath { get; }

        public DataFileStatus Status { get; }

        public bool HasError { get; }

        public string ErrorMessage { get; }

        public ICollection<int> ProjectCategoryValueIds { get; } = new List<int>();
    }
}
