namespace TopDown.Annotator.Shared
{
    public class DatabaseSummary
    {
        /// <summary>
        /// All values are set once here and are read-only afterwards through the private setters.
        /// </summary>
        public DatabaseSummary(string name,
            string description,
            int basicSeq, 
            int isoforms,
            int proteoforms,
            double size,
            DateTime lastUpdate)
        {
            Name = name;
            Description = description;
            BasicSeq = basicSeq;
            Isoforms = isoforms;
            Proteoforms = proteoforms;
            // Size is a double, so it can hold fractional amounts; the unit is not fixed here.
            Size = size;
            LastUpdate = lastUpdate;
        }

        /// <summary>
        /// The name of the database
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The description of the database
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// The number of amino acid sequences in the database
        /// </summary>
        public int BasicSeq { get; private set; }

        /// <summary>
        /// The number of different isoforms of each entry 
        /// </summary>
        public int Isoforms { get; private set; }

        /// <summary>
        /// The number of forms of each protein, as specified by proteoform types (such as phosphorylation, oxidation, or
        /// none)
        /// </summary>
        public int Proteoforms { get; private set; }

        /// <summary>
        /// The size of the database
        /// </summary>
        public double Size { get; private set; }

        /// <summary>
        /// The time the database was last updated
        /// </summary>
        public DateTime LastUpdate { get; private set; }
    }
}
