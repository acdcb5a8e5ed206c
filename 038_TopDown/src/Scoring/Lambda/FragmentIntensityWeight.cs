using Quadruple;
using TopDown.Search;

namespace TopDown.Scoring.Lambda
    {
    public partial class FragmentIntensityWeight : ILambdaWeight
        {
        /// <summary>
        /// A floor of 1e-300 that is tiny but not zero, so later products and logs stay finite.
        /// </summary>
        public Quad WorstWeight
            {
            get { return (Quad)1e-300; }
            }
        }
    }
