namespace TopDown.Interfaces
{
    /// <summary>
    /// Maps a Swiss-Prot modification name (as in UniProt feature lines) to its RESID id.
    /// </summary>
    public interface IResidSwissprotMapper
    {
        int GetResidFromSwissprotIdentifier(string identifier);
    }
}
