using System;
using System.Linq;
using MathNet.Numerics.Distributions;
using TopDown.Tools;
using Xunit;

namespace TopDown.Viewer.Tests
{
    /// <summary>
    /// The Statistics pane draws the gamma distribution fitted to the decoy scores
    /// (StatsViewModel.FitGamma -> MathUtility.FitGammaDistributionMaximumLikelihood).
    /// </summary>
    public class GammaFitTests
    {
        [Fact]
        public void MaximumLikelihoodFitRecoversShapeAndRate()
        {
            var values = new Gamma(3.0, 2.0, new Random(7)).Samples().Take(5000).ToArray();

            var fit = MathUtility.FitGammaDistributionMaximumLikelihood(values.Sum(), values.Sum(Math.Log), values.Length, 1e-10);

            Assert.InRange(fit.Shape, 2.8, 3.2);
            Assert.InRange(fit.Rate, 1.85, 2.15);
            // The fitted mean is the sample mean.
            Assert.Equal(values.Average(), fit.Mean, 6);
        }
    }
}
