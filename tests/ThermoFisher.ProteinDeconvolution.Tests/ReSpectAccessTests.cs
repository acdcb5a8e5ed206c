/*
 * Runs ProteinDeconvolutionAccess with the ReSpect method on simulated profile spectra. Input must
 * be given and parameters set before Deconvolve, and results are read after it. The Run helper
 * takes those steps with an input window of 700 to 2000 m/z and reports through accepted whether
 * the spectrum was taken. The tests cover a 20000 Da protein found at charges 12 to 26, a score
 * threshold that removes everything, a protein seen at only two charges, and an empty spectrum.
 */
using System.Linq;
using ThermoFisher.ProteinDeconvolution.Access;
using ThermoFisher.ProteinDeconvolution.DataStructure;
using Xunit;

namespace ThermoFisher.ProteinDeconvolution.Tests
{
    public class ReSpectAccessTests
    {
        private static ProteinDeconvolutionAccess<MethodReSpect, CollectionGroupResultData<ItemResultDataReSpect>> Run(Spectrum spectrum, out bool accepted)
        {
            var access = new ProteinDeconvolutionAccess<MethodReSpect, CollectionGroupResultData<ItemResultDataReSpect>>();
            accepted = access.SetInputSpectrum(spectrum);
            // The window matches the 700 to 2000 m/z range that the simulated spectra are sampled
            // over.
            var method = new MethodReSpect { InputMzLow = 700, InputMzHigh = 2000 };
            Assert.True(access.SetParameters(method));
            // The result is not checked here; the empty-spectrum test expects an exception from
            // one of these steps.
            access.Deconvolve();
            return access;
        }

        [Fact]
        public void Deconvolve_ProfileSpectrumOfKnownMass_ReturnsThatMassWithItsChargeStates()
        {
            var access = Run(SimulatedSpectra.Profile(20000), out _);

            var results = access.GetDeconvolutionResults();

            // The method's defaults report neutral masses (IncludeAdductWithOutputMass off).
            var best = results.OrderByDescending(r => r.Intensity).First();
            // The mass is allowed 0.5 Da either side of 20000.
            Assert.InRange(best.MonoisotopicMass, 19999.5, 20000.5);
            Assert.Equal(15, best.ItemResultDataList.Count);
            // Enumerable.Range(12, 15) is 12 through 26, in the ascending order the charge states
            // must have.
            Assert.Equal(Enumerable.Range(12, 15), best.ItemResultDataList.Select(c => c.Charge));
        }

        [Fact]
        public void ApplyScoreThreshold_AboveEveryScore_LeavesNoComponent()
        {
            var access = Run(SimulatedSpectra.Profile(20000), out _);
            double top = access.GetDeconvolutionResults().Max(r => r.Score);

            // A threshold one above the top score is above every component's score.
            Assert.True(access.ApplyScoreThreshold(top + 1, true));

            Assert.Empty(access.GetDeconvolutionResults());
        }

        [Fact]
        public void Deconvolve_MassSeenAtTwoChargeStates_GetsAFiniteScore()
        {
            var access = new ProteinDeconvolutionAccess<MethodReSpect, CollectionGroupResultData<ItemResultDataReSpect>>();
            access.SetInputSpectrum(SimulatedSpectra.Profile(20000, zLow: 19, zHigh: 20));
            // LowNumberAdjacentCharges of 2 lets a component seen at only charges 19 and 20 count.
            access.SetParameters(new MethodReSpect { InputMzLow = 700, InputMzHigh = 2000, LowNumberAdjacentCharges = 2 });
            access.Deconvolve();

            var result = Assert.Single(access.GetDeconvolutionResults());
            Assert.Equal(2, result.ItemResultDataList.Count);
            Assert.True(double.IsFinite(result.Score));
        }

        [Fact]
        public void Deconvolve_EmptySpectrum_IsRefusedAndReportsTheMissingSpectrum()
        {
            var spectrum = new Spectrum { IsCentroid = false, Position = new(), Intensity = new() };

            // ThrowsAny also accepts types derived from Exception, so only the message is pinned
            // down.
            var ex = Assert.ThrowsAny<System.Exception>(() => Run(spectrum, out _));

            Assert.Contains("No profile spectrum was supplied for ReSpect", ex.Message);
        }
    }
}
