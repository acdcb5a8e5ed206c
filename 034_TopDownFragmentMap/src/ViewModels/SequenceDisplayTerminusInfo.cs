namespace TopDown.FragmentMap.ViewModels
{
    /// <summary>
    /// One end of the displayed sequence.
    /// </summary>
    public class SequenceDisplayTerminusInfo : SequenceDisplayItemInfoBase
    {
        public SequenceDisplayTerminusInfo(Terminus terminus)
        {
            Terminus = terminus;
        }

        public Terminus Terminus { get; }

        public override string ToString() => $"{Terminus}-Terminus";
    }
}
