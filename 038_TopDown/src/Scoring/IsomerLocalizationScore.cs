
/*
 * Holds a nested Results type with a private two-dimensional score array.
 */
namespace TopDown.Scoring
{
    public class IsomerLocalizationScore
    {
        public class Results
        {
            public Results()
            { }
            double[,] Score { get; set; }
        }
    }
}
