namespace TopDown.Tools
{
    /// <summary>
    /// Codes for a pair of two objects to reduce calculation overhead. For example a pair of peaks,
    /// a pair of m/z values, a pair of isotope patterns.
    /// </summary>
    public struct OrderedMatchReferencePair<TTheo, TObs>
    {
        /// <summary>
        /// Holds both objects as given. For reference types, copying the struct copies the
        /// references, not the referenced objects.
        /// </summary>
        public OrderedMatchReferencePair(
            TTheo theoretical,
            TObs observation )
        {
            Theoretical = theoretical;
            Observation = observation;
        }

        /// <summary>
        /// Get-only, so a pair's members cannot be reassigned after construction.
        /// </summary>
        public TTheo Theoretical
        {
            get;
        }

        public TObs Observation
        {
            get;
        }
    }
}
