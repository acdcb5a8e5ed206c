/*
 * Records an amino acid change at one sequence index, from original to new.
 */
namespace TopDown.Annotator.Shared
{
    public class SingleNucleotidePolymorphism
    {
        #region Public Properties
        public int Index { get; set; }
        public string OriginalAminoAcid { get; set; }
        public string NewAminoAcid { get; set; }
        #endregion
    }
}
