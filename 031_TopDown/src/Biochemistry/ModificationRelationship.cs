/*
 * Pairs two modifications in a fixed order with a relationship type. Equality and hashing depend
 * only on the two modifications, so two relationships with the same pair but different types count
 * as equal.
 */
namespace TopDown.Biochemistry
{
    /// <summary>
    /// A directed relationship between two modifications (keyed by both)
    /// </summary>
    public class ModificationRelationship
    {
        public ModificationRelationship()
        {
        }

        public ModificationRelationship(Modification firstModification, Modification secondModification, ModificationRelationshipType relationshipType)
        {
            FirstModification = firstModification;
            SecondModification = secondModification;
            RelationshipType = relationshipType;
        }

        public virtual Modification FirstModification { get; set; }

        public virtual Modification SecondModification { get; set; }

        public virtual ModificationRelationshipType RelationshipType { get; set; }

        public override bool Equals(object obj)
        {
            // Static object.Equals handles null modifications. Order matters here, so (A, B) does
            // not equal (B, A).
            return obj is ModificationRelationship other
                && Equals(other.FirstModification, FirstModification)
                && Equals(other.SecondModification, SecondModification);
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so (A, B) and (B, A) share a hash code without being equal. Both
            // null, or the same modification twice, gives 0. Changing either modification changes
            // the hash.
            return (FirstModification?.GetHashCode() ?? 0) ^ (SecondModification?.GetHashCode() ?? 0);
        }
    }
}
