namespace TopDown.FragmentMap.ViewModels
{
    using TopDownProteomics.Biochemistry;

    /// <summary>
    /// One residue of the displayed sequence with its 1-based position.
    /// </summary>
    public class SequenceDisplayAminoAcidInfo : SequenceDisplayItemInfoBase
    {
        private int _ionNumber;

        public SequenceDisplayAminoAcidInfo(IResidue residue, int ionNumber)
        {
            Residue = residue;
            _ionNumber = ionNumber;
        }

        public IResidue Residue { get; }

        /// <summary>
        /// The 1-based position of the residue in the sequence.
        /// </summary>
        public int IonNumber
        {
            get => _ionNumber;
            set { _ionNumber = value; OnPropertyChanged(); }
        }

        public override string ToString() => $"{Residue?.Symbol}{IonNumber}";
    }
}
