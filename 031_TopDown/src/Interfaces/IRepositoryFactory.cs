namespace TopDown.Interfaces
{
    /// <summary>
    /// Opens the repositories of one project (.pds) file
    /// </summary>
    public interface IRepositoryFactory
    {
        IProteomicsDataSetRepository GetDataRepository(bool autoCreateTransaction = true);

        IOrganizationRepository GetOrganizationRepository(bool autoCreateTransaction = true);
    }
}
