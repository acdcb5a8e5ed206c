namespace TopDown.Results
{
    /// <summary>
    /// Level at which hits are grouped for false discovery rates. The stored values are the ones the
    /// report queries name: 0 the individual hit (chemical proteoform), 1 the proteoform, 2 the
    /// isoform, 3 the protein entry.
    /// </summary>
    public enum AggregationLevel
    {
        IndividualHit = 0,
        Hit = IndividualHit,
        ChemicalProteoform = IndividualHit,
        Proteoform = 1,
        Isoform = 2,
        Protein = Isoform,
        Accession = 3,
        Entry = Accession,
        ProteinEntry = Accession,
        Proteoform2 = 4,
        BiologicalProteoform = 5,
        IndistinguishableProteoform = 6
    }
}
