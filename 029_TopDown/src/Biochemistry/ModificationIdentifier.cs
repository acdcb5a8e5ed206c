/*
 * Compares and hashes a modification identifier by its set id and numeric id alone, so two
 * instances naming the same pair act as the same key.
 */
namespace TopDown.Biochemistry
{
    /// <summary>
    /// Names a modification by its set and id only; it holds no modification to hand back.
    /// </summary>
    public class ModificationIdentifier : IModificationIdentifier
    {
        public ModificationIdentifier(string modificationSetId, int modificationId)
        {
            ModificationSetId = modificationSetId;
            ModificationId = modificationId;
        }

        public string ModificationSetId { get; }

        public int ModificationId { get; }

        /// <summary>
        /// This always fails with a null modification, so callers never get a modification object
        /// from this type.
        /// </summary>
        public bool TryGetModification(out IModification modification)
        {
            modification = null;
            return false;
        }

        /// <summary>
        /// Set ids are compared with ordinal string ==, so case matters; null or any object that
        /// does not implement IModificationIdentifier is unequal.
        /// </summary>
        public override bool Equals(object obj) => obj is IModificationIdentifier other && other.ModificationSetId == ModificationSetId && other.ModificationId == ModificationId;

        public override int GetHashCode() => System.HashCode.Combine(ModificationSetId, ModificationId);

        /// <summary>
        /// Set "PSI-MOD" and id 10 give "PSI-MOD:10".
        /// </summary>
        public override string ToString() => $"{ModificationSetId}:{ModificationId}";
    }
}
