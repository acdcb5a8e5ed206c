namespace TopDown.Results
{
    /// <summary>
    /// What a search found for one target.
    /// </summary>
    public class FragmentCoverage
    {
        public FragmentCoverage()
        {
        }

        public FragmentCoverage(Target target)
        {
            Target = target;
        }

        public Target Target { get; set; }
    }
}
