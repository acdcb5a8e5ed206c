namespace TopDown.IO.UniProt
{
    /// <summary>
    /// Feature types of UniProt entries (the FT keys of the flat-text format and the feature
    /// types of the XML format), with the feature kinds the annotator reports in their place.
    /// </summary>
    public enum UniprotFeatureType
    {
        Unknown,
        ActSite,
        Binding,
        CaBind,
        Carbohyd,
        Chain,
        Coiled,
        CompBias,
        Conflict,
        CrossLnk,
        DisulfId,
        DnaBind,
        Domain,
        Helix,
        InitMet,
        Intramem,
        Lipid,
        Metal,
        ModRes,
        Motif,
        Mutagen,
        NonCons,
        NonStd,
        NonTer,
        NpBind,
        Peptide,
        Propep,
        Region,
        Repeat,
        Signal,
        Site,
        Strand,
        TopoDom,
        Transit,
        Transmem,
        Turn,
        Unsure,
        Variant,
        VarSeq,
        ZnFing,
        ModifiedResidue,
        DisulfideBond,
        EndogenousCleavage,
        SequenceVariation,
        MonomerSubstitution,
        MinimumAndMaximum,
        Propeptide,
        region
    }
}
