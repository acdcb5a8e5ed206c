/*
 * Checks two analyses on hand-built data. Fisher groups charge-assigned ions into the charge
 * states of a given mass and scores each one. DegreeOfClonality counts the one-dalton bins in a
 * mass window that hold a peak above a cutoff. Ion and Mz build ions whose m/z matches the target
 * mass exactly.
 */
using TopDown.Cadmium.ChargeAssignment;
using TopDown.MassSpectrometry;
using Xunit;

namespace TopDown.Cadmium.Tests;

public class FisherAndClonalityTests
{
    private static IChargeAssignedIon Ion(double mz, int charge)
        => new WrappingChargeAssignedIon(new SingleIon(1, 1, 1, mz, 1000 * charge), charge);

    /// <summary>
    /// Protonated m/z: 12000 Da at charge 10 gives (12000 + 10.0728) / 10 ≈ 1201.0073.
    /// </summary>
    private static double Mz(double mass, int charge) => (mass + charge * CadmiumSimulation.Proton) / charge;

    [Fact]
    public void FisherScoresEachChargeStateByItsShareOfTargetedIons()
    {
        // Two ions each at charges 10 and 12, one at charge 11, and one stray ion beside charge
        // 11's m/z.
        var ions = new[]
        {
            Ion(Mz(12000, 10), 10), Ion(Mz(12000, 10), 10),
            Ion(Mz(12000, 11), 11),
            Ion(Mz(12000, 12), 12), Ion(Mz(12000, 12), 12),
            // Co-isolated with charge 11 of the target, but assigned charge 3 (a 3.3 kDa ion).
            Ion(Mz(12000, 11) + 0.1, 3),
        };

        var targets = new Fisher(new Fisher.Parameters()).Run(12000, ions);

        // Targets come back in descending charge order.
        Assert.Equal(new[] { 12, 11, 10 }, targets.Select(t => t.Charge).ToArray());
        var eleven = targets.Single(t => t.Charge == 11);
        Assert.Equal(1, eleven.NumTargetedIons);
        Assert.Equal(1, eleven.NumOtherIons);
        // The score is targeted ions over all ions at that m/z: 1 / (1 + 1) = 0.5. Charge 12 has
        // no stray ion, so it scores 2 / 2 = 1.0.
        Assert.Equal(0.5, eleven.Score, 1e-9);
        Assert.Equal(1.0, targets.Single(t => t.Charge == 12).Score, 1e-9);
        Assert.Equal(Mz(12000, 12), targets.Single(t => t.Charge == 12).Mz, 1e-6);
    }

    [Fact]
    public void FisherRefusesAMassWithoutIons()
    {
        // No charge state of 20000 Da matches the lone 12000 Da ion. Assert.Throws expects exactly
        // the base Exception type.
        Assert.Throws<Exception>(() => new Fisher(new Fisher.Parameters()).Run(20000, new[] { Ion(Mz(12000, 10), 10) }));
    }

    [Fact]
    public void DegreeOfClonalityIsTheShareOfOneDaltonBinsHoldingAPeakAboveTheCutoff()
    {
        // 24000..24500 Da with the standard at 24300 (1000 high) and sample peaks at 24100 (100)
        // and 24400 (100); a 30-high peak at 24450 is under 5% of the standard.
        var masses = Enumerable.Range(0, 5001).Select(i => 24000 + i * 0.1).ToArray();
        // Each term exp(-(m - c)²) falls to 1/e at ±1 Da, so each peak stays within about a dalton
        // of its center.
        var intensities = masses.Select(m => 1000 * Math.Exp(-Math.Pow(m - 24300, 2)) + 100 * Math.Exp(-Math.Pow(m - 24100, 2))
            + 100 * Math.Exp(-Math.Pow(m - 24400, 2)) + 30 * Math.Exp(-Math.Pow(m - 24450, 2))).ToArray();
        var profile = new ProfileSpectrum(masses, intensities, null);
        var centroids = new CentroidSpectrum(new[] { 24100.0, 24300.0, 24400.0, 24450.0 }, new[] { 100.0, 1000.0, 100.0, 30.0 }, new double[4]);

        var doc = new DegreeOfClonality().CalculateSimple(profile, centroids, 24000, 24500);

        // There are 501 bins from 24000 to 24500 inclusive. Three of them (24100, 24300, 24400)
        // reach 5% of 1000 = 50, so the result is 3 / 501 ≈ 0.00599.
        Assert.Equal(3.0 / 501, doc, 1e-9);
    }
}
