// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.Chemistry
{
    /// <summary>An entity (an element, a residue ...) together with how many times it occurs.</summary>
    public readonly struct EntityCardinality<T>
    {
        public EntityCardinality(T entity, int count)
        {
            Entity = entity;
            Count = count;
        }

        public T Entity { get; }
        public int Count { get; }

        public override string ToString() => $"{Entity}{Count}";
    }
}
