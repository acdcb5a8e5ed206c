namespace TopDown.Proteomics
{
    /// <summary>
    /// Identifier of an entry in another database, e.g. abbreviation "PDB" and its identifier.
    /// </summary>
    public interface IProteinDatabaseCrossReference
    {
        IProteinEntry ProteinEntry { get; }

        string Abbreviation { get; }

        string Identifier { get; }
    }
}
