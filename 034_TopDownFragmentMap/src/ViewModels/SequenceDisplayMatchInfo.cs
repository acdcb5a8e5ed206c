namespace TopDown.FragmentMap.ViewModels
{
    using System.Windows.Media;
    using TopDown.Results;
    using IIonType = TopDown.MassSpectrometry.IIonType;

    /// <summary>
    /// A matched fragment ion drawn at its cleavage site.
    /// </summary>
    public class SequenceDisplayMatchInfo
    {
        public SequenceDisplayMatchInfo(IMatchedTheoreticalFragment matchingTheoreticalFragment)
        {
            MatchingTheoreticalFragment = matchingTheoreticalFragment;
        }

        public IMatchedTheoreticalFragment MatchingTheoreticalFragment { get; }

        public TopDown.MassSpectrometry.IIonType IonType => MatchingTheoreticalFragment.IonType;

        public int CleavageSiteIndex => MatchingTheoreticalFragment.CleavageSiteIndex;

        /// <summary>
        /// Fill of the fragment's marker; null keeps the template's colour.
        /// </summary>
        public Brush Fill { get; set; }
    }
}
