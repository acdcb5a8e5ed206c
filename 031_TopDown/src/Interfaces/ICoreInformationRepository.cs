namespace TopDown.Interfaces
{
    /// <summary>
    /// Writes the core information (residues, modifications, ion types, ...) of a project or report file
    /// </summary>
    public interface ICoreInformationRepository : IUnitOfWork
    {
    }
}
