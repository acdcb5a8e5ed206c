using System.Collections.Generic;
using TopDown;
using TopDown.Biochemistry;

namespace TopDown.Proteomics
{
    /// <summary>
    /// The modification list starts null until the first one is added or it is set.
    /// </summary>
    public class ChemicalProteoform : IChemicalProteoform
    {
        public ChemicalProteoform(string sequence)
        {
            Sequence = sequence;
        }

        public string Sequence { get; }

        public IModificationIdentifier? NTerminalModification { get; set; }
        public IModificationIdentifier? CTerminalModification { get; set; }

        public ICollection<IIndexedModificationIdentifier> Modifications { get; set; }

        /// <summary>
        /// Index is stored as given without bounds checks against the sequence; duplicates are
        /// kept.
        /// </summary>
        public void AddModification(int index, IModificationIdentifier modificationIdentifier)
        {
            Modifications ??= [];
            Modifications.Add(new IndexedModificationIdentifier(modificationIdentifier, index));
        }
    }
}
