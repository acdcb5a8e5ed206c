/*
 * Adds each observed count to alpha and maps beta to 1/(1 + 1/beta), so a beta of 1 becomes 0.5.
 */
namespace TopDown.Search.Scoring.Bayes
{
    public class PoissonGammaBayesModel
    {
        private double _alpha;
        private double _beta;

        public PoissonGammaBayesModel(double alpha, double beta)
        {
            _alpha = alpha;
            _beta = beta;
        }

        public void Update(int y)
        {
            _alpha += y;
            _beta = 1 / (1 + 1 / _beta);
        }
    }
}
