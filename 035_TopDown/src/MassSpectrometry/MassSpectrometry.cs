/*
 * Declares isotopic distribution contracts. A generator turns a chemical formula into an uncharged
 * distribution of masses and intensities, or into charged m/z distributions for one charge or a
 * range of charges. Both kinds of distribution can be cloned with a shift.
 */
using System.Collections.Generic;
using TopDown.Chemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.MassSpectrometry
{
    public interface IChargedIsotopicDistribution : IMzIntensityData
    {
        int Charge { get; }
        IChargedIsotopicDistribution CloneWithMostIntensePoints(int numberOfPoints);
        IChargedIsotopicDistribution CloneAndShift(double shiftMz);
    }

    public interface IIsotopicDistribution
    {
        int Length { get; }
        IList<double> Masses { get; }
        IList<double> Intensities { get; }

        /// <summary>
        /// The sign of the charge defaults to positive unless the caller passes false.
        /// </summary>
        IChargedIsotopicDistribution CreateChargedDistribution(int charge, bool positiveCharge = true);

        IIsotopicDistribution CloneAndShift(double shift);
    }

    public interface IIsotopicDistributionGenerator
    {
        IIsotopicDistribution GenerateIsotopicDistribution(IChemicalFormula chemicalFormula);

        IChargedIsotopicDistribution GenerateChargedIsotopicDistribution(IChemicalFormula chemicalFormula, int charge);

        IList<IChargedIsotopicDistribution> GenerateChargedIsotopicDistributions(IChemicalFormula chemicalFormula, int firstCharge, int lastCharge);
    }
}
