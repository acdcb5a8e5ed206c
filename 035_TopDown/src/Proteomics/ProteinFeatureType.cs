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
        KnownIncongruent = 18,
        MonomerSubstitutionCustom = 19,
        ModifiedResidueMod = 20,
        SingleNucleotidePolymorphism = 21,
        Snp = 22,
        SNP = 23,
        Ptm = 24,
        PostTranslationalModification = 25,
        Modification = 26,
        LocalizedAminoAcidModification = 27,
        Propeptide = 28,
        PropeptidePart = 29,
        Disulfide = 30,
        Variant = 31,
        SequenceVariant = 32,
        InDel = 33,
        Truncation = 34,
        Extension = 35,
        Extended = 36,
        Region = 37,
        Processed = 38,
        FeaturedProtein = 39,
        TransitPeptide = 40,
        SignalPeptide = 41,
        MaturePeptide = 42,
        PeptideEndogenous = 43,
        ChainEndogenous = 44,
        ReplacementMass = 45,
        CustomMass = 46,
        CustomFormula = 47,
        CustomModificationMass = 48,
        CustomModificationFormula = 49,
        CustomModificationChemicalFormula = 50
    }
}
