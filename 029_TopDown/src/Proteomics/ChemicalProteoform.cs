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
        public ChemicalProteoform()
        {
        }

        public ChemicalProteoform(string sequence)
        {
            Sequence = sequence;
        }

        /// <summary>
        /// The stored row id (0 until stored)
        /// </summary>
        public int Id { get; set; }

        public string Sequence { get; set; }

        public double MonoisotopicMass { get; set; }

        public double AverageMass { get; set; }

        public string HashCode { get; set; }

        public double PriorWeight { get; set; }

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
