/*
 * Mutable record of one predicted cut site: its index, a probability with lower and upper values,
 * and an error, all set by the constructor and writable afterward.
 */
namespace TopDown.Digestion.Neuro
{
    public class CutSite
    {
        public int Index { get; set; }
        public double Probability { get; set; }
        public double LowerProbability { get; set; }
        public double UpperProbability { get; set; }
        public double Error { get; set; }

        public CutSite(
            int index, double probability, double lowerProbability, double upperProbability, double error)
        {
            Index = index;
            Probability = probability;
            LowerProbability = lowerProbability;
            UpperProbability = upperProbability;
            Error = error;
        }
    }
}
