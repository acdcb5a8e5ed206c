using System.Collections.Generic;

namespace TopDown.Proteomics
{
    /// <summary>
    /// A protein database entry with its isoforms and cross-references to other databases.
    /// </summary>
    public interface IProteinEntry : IProteinEntrySummary
    {
        string GeneName { get; }

        ICollection<IProteinIsoform> Isoforms { get; }

        ICollection<IProteinDatabaseCrossReference> CrossReferences { get; }
    }
}
