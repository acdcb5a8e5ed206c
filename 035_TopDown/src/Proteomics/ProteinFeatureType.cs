namespace TopDown.Proteomics
{
    /// <summary>
    /// Numbering starts at 1, so default(ProteinFeatureType) is 0 and matches no member.
    /// </summary>
    public enum ProteinFeatureType
    {
        EndogenousCleavage = 1,
        SequenceVariation = 2,
        MonomerSubstitution = 3,
        ModifiedResidue = 4,
        InsertionOrDeletion = 5,
        DisulfideBond = 6,
        Signal = 7,
        Propep = 8,
        Transit = 9,
        Chain = 10,
        Peptide = 11,
        ModifiedResidueCustomMass = 12,
        ModifiedResidueCustomFormula = 13,
        /// <summary>
        /// A folding region: kept in protein coordinates when a digest cuts a piece out.
        /// </summary>
        FoldingRegion = 14,
        /// <summary>
        /// A residue cross-linked to another (other than a disulfide bond).
        /// </summary>
        CrosslinkedResidue = 15,
        /// <summary>
        /// A residue that differs between reports of the sequence.
        /// </summary>
        ConflictingResidue = 16,
        /// <summary>
        /// A sub-sequence predicted by a digest, not read from the database.
        /// </summary>
        SubSequence = 17,
        /// <summary>
        /// A feature known not to agree with the observed data.
        /// </summary>
        KnownIncongruent = 18
    }
}
