namespace TopDown.Tools
{
    /// <summary>
    /// Codes for a pair of two integer indexes to reduce calculation overhead
    /// </summary>
    public struct OrderedMatchIndexPair
    {
        /// <summary>
        /// Constructs the struct for an ordered
        /// indexed set of theoretical matches for peptides and proteins
        /// </summary>
        /// <param name="theoreticalIndex">
        /// The actual m/z theoretical index integer value
        /// </param>
        /// <param name="observationIndex">
        /// The actual m/z observation index value from selection of the closest actual
        /// observed mass.
        /// </param>
        public OrderedMatchIndexPair(
            int theoreticalIndex,
            int observationIndex )
        {
            // The two indexes are stored as given, with no range check. They are only meaningful
            // against the theoretical and observed lists they were taken from.
            TheoreticalIndex = theoreticalIndex;
            ObservationIndex = observationIndex;
        }

        /// <summary>
        /// Also called the abc index
        /// </summary>
        public int TheoreticalIndex
        {
            // Get-only, so a pair cannot be altered after construction. A changed match needs a
            // new pair.
            get;
        }

        /// <summary>
        /// The observed m/z value index.
        /// </summary>
        public int ObservationIndex
        {
            get;
        }
    }
}
