using System;
using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Tools
{
    /// <summary>
    /// Flyweight object for constructing indexed modification
    /// to encode properties
    /// for enhanced graph building
    /// </summary>
    public class IndexedModification : IIndexedModification
    {
        /// <summary>
        /// Every descriptive member reads through this reference. Only Index is stored by the
        /// wrapper itself.
        /// </summary>
        private readonly IModification _modification;


        /// <summary>
        /// Constructor the for the indexed modification
        /// </summary>
        /// <param name="modification">A single modification</param>
        /// <param name="index">An index value with respect
        /// to a chain of nodes and edges for graph building operations meaning the location of the modification.
        /// </param>
        public IndexedModification(
            IModification modification,
            int index)
        {
            // No null check is made. A null modification is accepted here and only fails later,
            // when a forwarding member is first used.
            _modification = modification;
            Index = index;
        }

        /// <summary>
        /// An index value with respect
        /// to a chain of nodes and edges for graph building operations meaning the location of the modification.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Identifies the unique set of modifications
        /// </summary>
        public IModificationType ModificationType => _modification.ModificationType;

        /// <summary>
        /// Identifies the unique names of the modifications
        /// </summary>
        public string Name => _modification.Name;

        /// <summary>
        /// Identifies the unique set of modifications, for
        /// example, protein.
        /// </summary>
        public string ModificationSetId => _modification.ModificationSetId;

        /// <summary>
        /// Identifies a unique modification in the set. This can be used to
        /// represent reading frames for proteins
        /// </summary>
        public int ModificationId => _modification.ModificationId;

        /// <summary>
        /// The residue symbols associated with the modifications
        /// such as phosphorylated serine <code>S</code>
        /// </summary>
        public ICollection<char> AllowedResidueSymbols => _modification.AllowedResidueSymbols;

        /// <summary>
        ///  Designates whether a modification applies to the N- or C-termini of a protein
        /// </summary>
        public ModificationTerminalSpecificity AllowedTermini => _modification.AllowedTermini;

        /// <summary>
        /// Compares for indexed modification classes for ordering
        /// two objects in a list.
        /// </summary>
        /// <param name="other">
        /// An object to compare
        /// </param>
        /// <returns>
        /// == 0, equal
        /// </returns>
        public int CompareTo(IIndexedModificationIdentifier other)
        {
            // A null comparand always returns -1, so this instance sorts ahead of null. That
            // differs from the usual convention where null sorts first, so null entries in a
            // sorted list end up last.
            if ( other == null )
            {
                return -1;
            }

            // Orders by Index first, then by ModificationId, so two modifications at the same
            // position sort by identifier, and 0 is returned only when both match. For example,
            // index 3 with id 7 sorts before index 3 with id 9, and both sort before index 4 with
            // any id.
            return Index < other.Index ? - 1 : Index > other.Index ? 1 : ModificationId.CompareTo(other.ModificationId);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as IIndexedModificationIdentifier);
        }

        /// <inheritdoc />
        public ChemicalFormula GetChemicalFormula(
            IElementProvider elementProvider)
        {
            // The element provider is ignored. The formula always comes from the wrapped
            // modification's parameterless overload, so both overloads return the same result.
            return _modification.GetChemicalFormula();
        }

        public ChemicalFormula GetChemicalFormula()
        {
            return _modification.GetChemicalFormula();
        }

        /// <summary>
        /// Gets the Delta mass associated with the modification type, which
        /// simply means the mass of the modifications in the set relative
        /// to the ModificationId.
        /// </summary>
        /// <param name="massType">
        /// The mass type selected.
        /// See TopDownProteomics.Chemistry.MassType enum
        /// </param>
        /// <returns>
        /// The mass difference between the modifications in the chosen mass type.
        /// The absolute mass is the sum of the deltas.
        /// </returns>
        public double GetDeltaMass(MassType massType)
        {
            // Mass is delegated to the wrapped modification, so the position held in Index has no
            // effect on it.
            return _modification.GetDeltaMass(massType);
        }

        /// <summary>
        /// TryGetModification since inherits from IModification interface.
        /// </summary>
        /// <param name="modification">
        /// The IModification interface.
        /// </param>
        /// <returns>
        /// True for successful retrieval.
        /// </returns>
        public bool TryGetModification(out IModification modification)
        {
            // Forwards the out parameter from the wrapped modification, so success depends
            // entirely on that object rather than on this wrapper.
            return _modification
                .TryGetModification(out modification);
        }
    }
}
