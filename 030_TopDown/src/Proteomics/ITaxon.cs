namespace TopDown.Proteomics
{
    /// <summary>
    /// A node of the taxonomy tree.
    /// </summary>
    public interface ITaxon
    {
        int Id { get; }

        string ScientificName { get; }

        string CommonName { get; }

        string Rank { get; }

        bool Annotated { get; }

        int ParentId { get; }
    }
}
