namespace TopDown.Search
{
    /// <summary>
    /// A candidate warehouse as the warehouse repositories list it: its id in the store, the name
    /// shown and a description. A read-only one may be searched but not saved or removed.
    /// </summary>
    public class CandidateDatabase
    {
        public CandidateDatabase(bool readOnly)
        {
            ReadOnly = readOnly;
        }

        public string InternalId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool ReadOnly { get; private set; }
    }
}
