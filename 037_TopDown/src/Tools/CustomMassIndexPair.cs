namespace TopDown.Tools
{
    /// <summary>
    /// A custom mass on the residue at one index of a sequence.
    /// </summary>
    public class CustomMassIndexPair
    {
        public CustomMassIndexPair(int index, double mass)
        {
            Index = index;
            Mass = mass;
        }

        public int Index { get; }

        public double Mass { get; }
    }
}
