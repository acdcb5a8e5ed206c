/*
 * Tests NeuroPredMethod.PredictFragments with a hand-built logistic model whose only motif feature
 * is "P1K", with intercept -1 and weight 3. The tests check which site indexes are returned, their
 * probabilities, and how the covariance matrix widens the lower bound.
 */
using TopDown.Digestion.Neuro;
using Xunit;

namespace TopDown.Tests;

public class NeuroPredTests
{
    [Fact]
    public void PredictFragments_ScoresBasicSitesWithTheLogisticModel()
    {
        // one motif feature: K at the site itself; intercept -1, motif weight +3, no covariance
        var method = new NeuroPredMethod(1, "Basic Sites", 4, 2, new[] { new[] { "P1K" } },
            new[] { -1.0, 3.0 }, new double[2, 2]);

        var sites = method.PredictFragments(new NeuroPred(), "GGGKGGGRRGGG").ToList();

        // Index 3 is the K. Index 8 is the second R of the RR pair.
        Assert.Equal(new[] { 3, 8 }, sites.Select(s => s.Index));
        // At the K the predictor is -1 + 3 = 2, so p = 1/(1+e^-2) ≈ 0.881. At index 8 the feature
        // is absent, giving -1 and p ≈ 0.269.
        Assert.Equal(1 / (1 + Math.Exp(-2)), sites[0].Probability, 9);
        Assert.Equal(1 / (1 + Math.Exp(1)), sites[1].Probability, 9);
        // With an all-zero covariance the standard error is 0, so the lower bound equals the
        // probability.
        Assert.Equal(sites[0].Probability, sites[0].LowerProbability, 9);
    }

    [Fact]
    public void PredictFragments_BoundsUseTheStandardErrorOfThePredictor()
    {
        // variance of the site's predictor x'Σx = 0.25 + 0 = 0.25, so its standard error is 0.5
        var method = new NeuroPredMethod(1, "Basic Sites", 4, 2, new[] { new[] { "P1K" } },
            new[] { -1.0, 3.0 }, new double[,] { { 0.25, 0 }, { 0, 0 } });

        var site = method.PredictFragments(new NeuroPred(), "GGGKGGG").Single();

        // 1.959964 is the two-sided 95% normal quantile, so the bound is the logistic of 2 − 0.98
        // = 1.02.
        Assert.Equal(1 / (1 + Math.Exp(-(2 - 1.959964 * 0.5))), site.LowerProbability, 6);
    }

    [Fact]
    public void PredictFragments_BasicResidueAfterWithNoneBeforeRejectsTheSiteUnlessRulesAreIgnored()
    {
        var method = new NeuroPredMethod(1, "Basic Sites", 4, 2, new[] { new[] { "P1K" } },
            new[] { -1.0, 3.0 }, new double[2, 2]);

        var withRules = method.PredictFragments(new NeuroPred(), "GGGKGGGRRGGG").Select(s => s.Index);
        var withoutRules = method.PredictFragments(new NeuroPred { IgnoreRules = true }, "GGGKGGGRRGGG").Select(s => s.Index);

        Assert.DoesNotContain(7, withRules);
        Assert.Contains(7, withoutRules);
    }
}
