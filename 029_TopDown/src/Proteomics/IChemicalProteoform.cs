using System.Collections.Generic;
using TopDown.Biochemistry;

namespace TopDown.Proteomics
{
    /// <summary>
    /// A sequence with its terminal and indexed residue modifications.
    /// </summary>
    public interface IChemicalProteoform
    {
        string Sequence { get; }

        IModificationIdentifier NTerminalModification { get; }

        IModificationIdentifier CTerminalModification { get; }

        ICollection<IIndexedModificationIdentifier> Modifications { get; }
    }
}
