namespace TopDown
{
    /// <summary>
    /// Thrown when a modification's delta mass is asked for a mass type the modification has no
    /// value for.
    /// </summary>
    public class UnknownDeltaMassException : TopDownException
    {
        public UnknownDeltaMassException(string modificationSetId, int modificationId)
            : base($"Modification {modificationSetId}:{modificationId} has no delta mass of this mass type.")
        {
            ModificationSetId = modificationSetId;
            ModificationId = modificationId;
        }

        public string ModificationSetId { get; }

        public int ModificationId { get; }
    }
}
