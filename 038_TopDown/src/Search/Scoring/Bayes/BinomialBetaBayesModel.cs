/*
 * Keeps beta-prior counts and folds in binomial batches: successes add to the first count,
 * failures to the second.
 */
namespace TopDown.Search.Scoring.Bayes
{
    public class BinomialBetaBayesModel
    {
        private double _a;
        private double _b;

        public BinomialBetaBayesModel(double a,  double b)
        {
            _a = a;
            _b = b;
        }

        public void Update(int successes, int total)
        {
            _a += successes;
            _b += total - successes; // + failures
        }
    }
}
