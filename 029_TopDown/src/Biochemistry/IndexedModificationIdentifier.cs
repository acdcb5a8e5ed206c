namespace TopDown.Biochemistry
{
    /// <summary>
    /// Places a modification identifier at a residue index, with the prior weight of finding it
    /// there. Set, id and the modification itself are read through the wrapped identifier.
    /// </summary>
    public class IndexedModificationIdentifier : IIndexedModificationIdentifier
    {
        private readonly IModificationIdentifier _modificationIdentifier;

        public IndexedModificationIdentifier(IModificationIdentifier modificationIdentifier, int index, double priorWeight = 1.0)
        {
            _modificationIdentifier = modificationIdentifier;
            Index = index;
            PriorWeight = priorWeight;
        }

        public int Index { get; }

        public double PriorWeight { get; }

        public string ModificationSetId => _modificationIdentifier.ModificationSetId;

        public int ModificationId => _modificationIdentifier.ModificationId;

        public bool TryGetModification(out IModification modification) => _modificationIdentifier.TryGetModification(out modification);

        /// <summary>
        /// Orders by index, then by set and id, so equal sets of modifications sort the same way.
        /// </summary>
        public int CompareTo(IIndexedModificationIdentifier other)
        {
            var result = Index.CompareTo(other.Index);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(ModificationSetId, other.ModificationSetId);

            return result != 0 ? result : ModificationId.CompareTo(other.ModificationId);
        }

        /// <summary>
        /// Only indexed modification identifiers can be compared.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((IIndexedModificationIdentifier)obj);

        public override string ToString() => $"{ModificationSetId}:{ModificationId}@{Index}";
    }
}
