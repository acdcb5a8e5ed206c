namespace TopDown.Interfaces
{
    /// <summary>
    /// Opens the repository of one result (.tdReport) file
    /// </summary>
    public interface IResultRepositoryFactory
    {
        IResultRepository GetResultRepository(bool autoCreateTransaction = false);

        IExtendedInformationProvider GetCoreInformationProvider();
    }
}
