/*
 * Holds one accepted proteoform match. It combines the masses taken from its source with read-only
 * views over the stored IsotopicMassValidationResult. Score, OriginalScore, Scalar, Distribution,
 * SignalToNoise, SumIntensity and Error read through to that result on each access.
 */
using System.Linq;
using TopDown.Interfaces;
using TopDown.MassSpectrometry;
using TopDownProteomics;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.TopDownSearch;

namespace TopDown.Cadmium
{
    public class I2MSProteoformValidatorResult
    {
        private TheoreticalChemicalFragment ion;
        private IsotopicMassValidationResult result;

        public I2MSProteoformValidatorResult(TheoreticalChemicalFragment ion, IsotopicMassValidationResult result)
        {
            this.ion = ion;
            this.result = result;
            // Both masses are computed once from the fragment at construction.
            MonoMass = ion.GetMass(TopDownProteomics.Chemistry.MassType.Monoisotopic);
            AverageMass = ion.GetMass(TopDownProteomics.Chemistry.MassType.Average);
        }

        public I2MSProteoformValidatorResult(IIsotopicDistribution isotopicDistribution, IsotopicMassValidationResult result)
        {
            this.result = result;
            // The monoisotopic mass is taken as the distribution's first mass. AverageMass is 0
            // because no average mass is available from a bare distribution.
            MonoMass = isotopicDistribution.Masses[0];
            AverageMass = 0;
        }

        public double MonoMass { get; }
        public double AverageMass { get; }
        public double Score
        {
            get
            {
                return result.FitScore;
            }
        }
        public double OriginalScore
        {
            get
            {
                return result.BestScore;
            }
        }
        public double Scalar
        {
            get { return result.FitScalar; }
        }
        public TopDownProteomics.MassSpectrometry.IIsotopicDistribution Distribution
        {
            get { return result.IsotopicDistribution; }
        }
        public double SignalToNoise
        {
            get { return result.SignaltoNoise; }
        }
        public double SumIntensity
        {
            get { return result.SumIntensity; }
        }
        public double PpmError
        {
            get
            {
                // The average m/z error is scaled by the monoisotopic mass. For example, an error
                // of 0.01 at MonoMass 10000 gives 1E6 * 0.01 / 10000 = 1 ppm.
                return 1E6 * (result.AverageMzError / MonoMass);
            }
        }
        public double Error
        {
            get
            {
                return result.AverageMzError;
            }
        }
    }
}
