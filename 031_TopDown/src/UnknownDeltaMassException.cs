namespace TopDown
{
    /// <summary>
    /// Thrown when a modification's delta mass of the asked mass type was never stored.
    /// </summary>
    public class UnknownDeltaMassException : TopDownException
    {
        public UnknownDeltaMassException(string modificationSetId, int modificationId)
            : base($"Modification {modificationId} of set {modificationSetId} has no delta mass of that type.")
        {
            ModificationSetId = modificationSetId;
            ModificationId = modificationId;
        }

        public string ModificationSetId { get; }

        public int ModificationId { get; }
    }
}
