using System.Collections.Generic;
using TopDown.InstrumentData;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Reads and writes how a project (.pds) file is organized: data files, categories, processing runs, parameter sets
    /// </summary>
    public interface IOrganizationRepository : IUnitOfWork
    {
        int SaveDataFile(DataFile dataFile);

        DataFile GetDataFile(int dataFileId);

        IEnumerable<DataFile> GetDataFiles();

        void SaveProcessingRun(ProcessingRun processingRun);

        void SaveParameterSet(ParameterSet parameterSet);

        IEnumerable<ParameterSet> GetParameterSets();

        void LoadEnum<T>();

        string GetMetadata(string key);

        void SaveMetadata(string key, string value, string table = "", int externalId = 0);
    }
}
