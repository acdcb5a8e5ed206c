/*
 * Runs ProteinDeconvolutionAccess with the Xtract method on a centroid spectrum of a 5000 Da
 * molecule at charges 5, 6 and 7. With default settings, one component must come back within 0.02
 * Da of 5000, with those three charge states, and each must have isotope peaks. With
 * IncludeAdductWithOutputMass on, the reported mass must be one proton higher.
 */
using System.Linq;
using ThermoFisher.ProteinDeconvolution.Access;
using ThermoFisher.ProteinDeconvolution.DataStructure;
using Xunit;

namespace ThermoFisher.ProteinDeconvolution.Tests
{
    public class XtractAccessTests
    {
        [Fact]
        public void Deconvolve_CentroidSpectrum_GivesTheMonoisotopicMassWithEachChargeState()
        {
            var access = new ProteinDeconvolutionAccess<MethodXtract, CollectionGroupResultData<ItemResultDataXtract>>();
            Assert.True(access.SetInputSpectrum(SimulatedSpectra.Centroid(5000, 5, 6, 7)));
            // Default settings are enough to find the molecule.
            Assert.True(access.SetParameters(new MethodXtract()));

            access.Deconvolve();
            var results = access.GetDeconvolutionResults();

            var component = Assert.Single(results);
            Assert.InRange(component.MonoisotopicMass, 4999.98, 5000.02);
            // The charge states must come back in ascending order, one per charge in the input.
            Assert.Equal(new[] { 5, 6, 7 }, component.ItemResultDataList.Select(c => c.ChargeState));
            Assert.All(component.ItemResultDataList, c => Assert.NotEmpty(c.IsostopicDistribution.Position));
        }

        [Fact]
        public void Deconvolve_WithCarrierIncluded_AddsTheProtonToTheMass()
        {
            var access = new ProteinDeconvolutionAccess<MethodXtract, CollectionGroupResultData<ItemResultDataXtract>>();
            access.SetInputSpectrum(SimulatedSpectra.Centroid(5000, 5, 6, 7));
            access.SetParameters(new MethodXtract { IncludeAdductWithOutputMass = true });

            access.Deconvolve();

            var component = Assert.Single(access.GetDeconvolutionResults());
            // The window is 5000 plus one proton mass (about 5001.007), give or take 0.02.
            Assert.InRange(component.MonoisotopicMass, 5000 + SimulatedSpectra.Proton - 0.02, 5000 + SimulatedSpectra.Proton + 0.02);
        }
    }
}
