namespace TopDown.FragmentMap.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// What the fragment map draws: the residues, both termini and the matched fragments.
    /// </summary>
    public class SequenceDisplayInfo
    {
        public IList<SequenceDisplayAminoAcidInfo> Sequence { get; set; }

        public SequenceDisplayTerminusInfo NTerminus { get; set; } = new SequenceDisplayTerminusInfo(Terminus.N);

        public SequenceDisplayTerminusInfo CTerminus { get; set; } = new SequenceDisplayTerminusInfo(Terminus.C);

        public ObservableCollection<SequenceDisplayMatchInfo> Matches { get; set; }
    }
}
