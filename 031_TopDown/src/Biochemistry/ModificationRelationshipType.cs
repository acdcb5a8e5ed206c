namespace TopDown.Biochemistry
{
    /// <summary>
    /// How two modifications (of two modification sets) relate
    /// </summary>
    public enum ModificationRelationshipType
    {
        /// <summary>
        /// The two are the same modification
        /// </summary>
        EquivalentModification = 0,
        Equivalent = EquivalentModification
    }
}
