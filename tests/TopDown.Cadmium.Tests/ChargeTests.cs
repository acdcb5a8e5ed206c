/*
 * Tests charge assignment from ion slopes against a calibration file. The file holds three ions
 * per charge from 1 to 30, with slopes spread ±2% around CadmiumSimulation.SlopePerCharge times
 * the charge. ProteoformIons simulates 75 ions of a 12 kDa proteoform. The charge finders, the
 * several charge assigners and the KDE and PPM mass spectrum creators must each recover the charge
 * or the mass within the first isotopes. Parallel steps run on one thread through Serial.
 */
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Cadmium.IO;
using TopDown.Cadmium.Kernel;
using TopDown.Cadmium.SpectrumCreation;
using Xunit;

namespace TopDown.Cadmium.Tests;

public class ChargeTests
{
    /// <summary>
    /// Limits the parallel loops of the assigners and spectrum creators to one thread.
    /// </summary>
    private static readonly ParallelOptions Serial = new() { MaxDegreeOfParallelism = 1 };

    /// <summary>
    /// A calibration file with three known ions per charge 1..30, slopes 2% either side of
    /// SlopePerCharge times the charge.
    /// </summary>
    private static string WriteCalibrationFile()
    {
        // Each call writes into a fresh temporary directory, so tests never share a calibration
        // file.
        var path = Path.Combine(Directory.CreateTempSubdirectory("cadmium").FullName, "calibration.csv");
        var lines = new List<string> { "m/z,Slope,Charge" };
        for (int z = 1; z <= 30; z++)
        {
            foreach (var factor in new[] { 0.98, 1.0, 1.02 })
                lines.Add(FormattableString.Invariant($"{1000.0 + z},{CadmiumSimulation.SlopePerCharge * z * factor},{z}"));
        }
        File.WriteAllLines(path, lines);
        return path;
    }

    /// <summary>
    /// Three scans of a 12 kDa proteoform seen at charges 10 to 15, each charge with its first five
    /// isotopes, with the slopes the STORI processor gives for them.
    /// </summary>
    private static IList<ISingleIon> ProteoformIons()
    {
        var ions = new List<ISingleIon>();
        int ionNumber = 1;
        for (int scan = 1; scan <= 3; scan++)
        {
            // Charge 14 is left out, so the ions cover five of the charges from 10 to 15.
            foreach (var z in new[] { 10, 11, 12, 13, 15 })
            {
                for (int isotope = 0; isotope < 5; isotope++)
                {
                    // Isotopes step by 1.00335 Da; for z = 10 the monoisotopic ion is at (12000 +
                    // 10·Proton)/10, just over 1201.
                    var mz = (12000 + isotope * 1.00335 + z * CadmiumSimulation.Proton) / z;
                    // The slope factor 1 + 0.005·(scan − 2) is 0.995, 1.0 and 1.005 for scans 1 to
                    // 3. Each ion gets the next ion number.
                    ions.Add(new SingleIon(1, scan, ionNumber++, mz, CadmiumSimulation.SlopePerCharge * z * (1 + 0.005 * (scan - 2)), 0.999, 0, 0.26));
                }
            }
        }
        return ions;
    }

    [Fact]
    public void CalibrationFileIsParsedIntoOneChargeStatePerCharge()
    {
        var states = new CalibrationFileParser().Parse(WriteCalibrationFile());

        // One state per charge 1 to 30, each from its three rows.
        Assert.Equal(30, states.Count);
        var twelve = Assert.Single(states, s => s.Charge == 12);
        Assert.Equal(CadmiumSimulation.SlopePerCharge * 12, twelve.MeanSlope, 1e-6);
        // The tolerance of 1.0 is absolute, so it only loosely checks the 2% spread.
        Assert.Equal(CadmiumSimulation.SlopePerCharge * 12 * 0.02, twelve.StandardDeviation, 1.0);
        Assert.Equal(3, twelve.Ions.Count);
    }

    [Fact]
    public void CalibrationFileWithoutChargeColumnIsRefused()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("cadmium").FullName, "bad.csv");
        File.WriteAllLines(path, new[] { "m/z,Slope", "1000,5000" });

        // Assert.Throws needs the exact type System.Exception, not a subclass.
        Assert.Throws<Exception>(() => new CalibrationFileParser().Parse(path));
    }

    [Theory]
    [InlineData(10)]
    [InlineData(23)]
    public void ChargeFindersGiveTheCalibratedChargeOfASlope(int charge)
    {
        var chargeData = EmpiricalChargeData.CreateFromCalibrationFile(WriteCalibrationFile());
        // 1% above the calibrated mean, inside the ±2% spread of that charge's rows.
        var slope = CadmiumSimulation.SlopePerCharge * charge * 1.01;

        Assert.Equal(charge, new BayesianChargeFinder(chargeData).FindCharge(slope).BestResult.Charge);
        Assert.Equal(charge, new BayesianChargeFinder(chargeData).FindCharge(new[] { slope, slope * 0.99 }).BestResult.Charge);
        Assert.Equal(charge, new MultiSampleChargeFinder(chargeData).FindCharge(new List<double> { slope, slope * 0.98 }).BestResult.Charge);
        Assert.Equal(charge, new MultiSampleChargeFinderByDifference(chargeData).FindCharge(new List<double> { slope }).BestResult.Charge);
    }

    [Fact]
    public void AssignedIonsGiveBackTheProteoformMassInTheKdeMassSpectrum()
    {
        var chargeData = EmpiricalChargeData.CreateFromCalibrationFile(WriteCalibrationFile());
        var ions = ProteoformIons();

        var single = new SingleIonChargeAssigner(new BayesianChargeFinder(chargeData)).Assign(ions).ToArray();
        var voting = new PingsVotingChargeAssigner(chargeData, new PingsVotingChargeAssigner.Parameters(), po: Serial).Assign(ions).ToArray();
        var votingV3 = new PingsVotingChargeAssignerV3(chargeData, new PingsVotingChargeAssignerV3.Parameters(), po: Serial).Assign(ions).ToArray();

        var kde = new KdeChargeAssigner(new KdeChargeAssigner.Parameters(), chargeData, new TopDown.SpectralProcessing.Centroider(), Serial).Assign(ions).ToArray();
        var sliding = new SlidingChargeAssigner(new MultiSampleChargeFinder(chargeData), 2.0).Assign(ions).ToArray();

        foreach (var assigned in new[] { single, voting, votingV3, kde, sliding })
        {
            Assert.NotEmpty(assigned);
            // 11999.9 to 12004.1 admits the monoisotopic mass and isotopes up to +4 × 1.00335 ≈
            // +4.013 Da.
            Assert.All(assigned, a => Assert.InRange(ChargeAssignmentUtility.GetMass(a), 11999.9, 12004.1));
        }

        // Kernel bandwidth 0.5 and bins every 0.05 on a range taken from the data.
        var creator = new KdeMassSpectrumCreator(new KdeMassSpectrumCreator.Parameters(), new NormalDistFactory(0.5),
            new BinnerFactory((min, max, sigma) => new FixedSampleRateBinner(0.05, min, max, sigma)), Serial);
        var spectrum = creator.Create(single);
        var intensities = spectrum.GetIntensity();
        // The index of the highest bin locates the apex on the matching m/z axis.
        var apex = Array.IndexOf(intensities, intensities.Max());

        Assert.InRange(spectrum.GetMz()[apex], 11999.9, 12004.1);
    }

    [Fact]
    public void KdeChargeAssignerWorksOnAFixedMzGridThatRunsOnPastTheIons()
    {
        var chargeData = EmpiricalChargeData.CreateFromCalibrationFile(WriteCalibrationFile());
        var ions = ProteoformIons();
        // An m/z grid of 400 to 2000 ends in zero intensity from past the highest ion to its end.
        var creator = new KdeMassSpectrumCreator(new KdeMassSpectrumCreator.Parameters(), new NormalDistFactory(new ResolutionBandwidthCalculator(140000, 200, 10)),
            new BinnerFactory((min, max, sigma) => new FixedSampleRateBinner(0.025, 400, 2000, sigma)), Serial);

        // This overload takes the spectrum creator, so the assigner works on the fixed 400 to 2000
        // grid.
        var kde = new KdeChargeAssigner(new KdeChargeAssigner.Parameters(), chargeData, new TopDown.SpectralProcessing.Centroider(), creator, Serial).Assign(ions).ToArray();

        // The ions of the highest m/z peak, past the last minimum, are charged too.
        Assert.Equal(ions.Count, kde.Length);
        Assert.All(kde, a => Assert.InRange(ChargeAssignmentUtility.GetMass(a), 11999.9, 12004.1));
    }

    [Fact]
    public void RollingCentralLimitChargeAssignerTakesAFirstBatch()
    {
        var parameters = new RollingCentralLimitChargeAssigner.Parameters();
        // Five ions are averaged per batch before the first assignment.
        parameters.SetParameter(RollingCentralLimitChargeAssigner.Parameters.NumberOfAveragedIons, 5);
        var assigner = new RollingCentralLimitChargeAssigner(parameters,
            new MultiSampleChargeFinder(EmpiricalChargeData.CreateFromCalibrationFile(WriteCalibrationFile())));

        // Record.Exception returns null when the call throws nothing.
        Assert.Null(Record.Exception(() => assigner.AppendAndAssign(ProteoformIons().ToArray())));
    }

    [Fact]
    public void PpmCentroidSpectrumLeavesOutAFragmentBelowItsLowestMass()
    {
        // A 500 Da fragment at charge 1 next to the 12 kDa proteoform at charge 10.
        var ions = new[] { (500.0, 1), (12000.0, 10) }.Select(m => (ISpectralIon)new WrappingChargeAssignedIon(
            new SingleIon(1, 1, m.Item2, (m.Item1 + m.Item2 * CadmiumSimulation.Proton) / m.Item2, CadmiumSimulation.SlopePerCharge * m.Item2), m.Item2));

        // Built with Serial and null as the second argument.
        var spectrum = new PPMMassSpectrumCreator(Serial, null).CreateCentroidSpec(ions);

        // Only the proteoform's mass is left, within 0.1 of 12000.
        Assert.Equal(12000, Assert.Single(spectrum.GetMz()), 0.1);
    }

    [Fact]
    public void OriginalChargeAssignerChargesTheLastBatchToo()
    {
        var chargeData = EmpiricalChargeData.CreateFromCalibrationFile(WriteCalibrationFile());
        var ions = ProteoformIons();
        var parameters = new OriginalChargeAssigner.Parameters();
        // Batches of five averaged ions.
        parameters.SetParameter(OriginalChargeAssigner.Parameters.NumberOfAveragedIons, 5);

        var assigned = new OriginalChargeAssigner(parameters, new MultiSampleChargeFinder(chargeData)).Assign(ions).ToArray();

        // 15 ions per charge make three full batches each, the last one of charge 10 included.
        Assert.Equal(ions.Count, assigned.Length);
        Assert.All(assigned, a => Assert.InRange(ChargeAssignmentUtility.GetMass(a), 11999.9, 12004.1));
    }
}
