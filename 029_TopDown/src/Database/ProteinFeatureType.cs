namespace TopDown.Database
{
    /// <summary>
    /// Type of protein feature
    /// </summary>
    public enum ProteinFeatureType
    {
        /// <summary>
        /// Gene has an initial methionine that is cleaved.
        /// </summary>
        InitialMethionineCleavage,
        /// <summary>
        /// Gene product is cleaved in between amino acids
        /// </summary>
        EndogenousCleavage,
        /// <summary>
        /// Gene product has isofrom resulting from gene sequence variation
        /// </summary>
        SequenceVariation,
        /// <summary>
        /// Amino acid is substituted with another amino acid in a random-like way
        /// </summary>
        MonomerSubstitution,
        /// <summary>
        /// Gene product has an isoform that differs by the masses of one or more amino acids
        /// </summary>
        MonomerMassChange,
    }
}
