/*
 * Matches every theoretical fragment against a centroid spectrum at charges 1 through 14 and keeps
 * the charges whose isotopic fit scores above zero. For each fragment, Mercury7 produces an
 * isotopic distribution from its chemical formula. For c/z ions, a copy shifted by one hydrogen
 * mass is also built. At each charge, both distributions are charged and passed to
 * IsotopicDistributionQualityValidator, and the better fit is kept. Each fragment gets one
 * JalmenexValidatorResult, even when no charge state passes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TopDown.Chemistry;
using TopDown.Interfaces;
using TopDown.MassSpectrometry;

namespace TopDown.Deconvolution
{
    public class JalmenexValidator
    {
        public List<JalmenexValidatorResult> Process(ICentroidSpectrumFullData spectrum, TheoreticalFragmentation fragmentation, IsotopicValidationParameters parameters, ICoreInformationProvider coreInfoProvider)
        {
            var isoCalc = new Mercury7(1e-10);
            var validator = new IsotopicDistributionQualityValidator();
            var bigResult = new List<JalmenexValidatorResult>();
            var hydroMass = coreInfoProvider.GetHydrogenMass(MassType.Monoisotopic);
            foreach (var fragment in fragmentation.TheoreticalChemicalFragments)
            {
                var distribution = isoCalc.GenerateIsotopicDistribution(fragment.ChemicalFormula);
                var result = new JalmenexValidatorResult
                {
                    TheoreticalIon = fragment
                };
                // Single() throws if a fragment carries zero named fragments or more than one.
                var ionType = fragment.NamedFragments.Single().IonType;
                IIsotopicDistribution radicalDistribution = null;
                // For CZ ion pairs a hydrogen-shifted distribution is also tried: minus one
                // hydrogen mass for the N terminus, plus one for the C terminus.
                if (ionType.IonPair == IonPair.CZ)
                {
                    // If the terminus is neither N nor C, radicalDistribution stays null and only
                    // the unshifted distribution is scored.
                    if (ionType.Terminus == Terminus.N)
                    {
                        radicalDistribution = distribution.CloneAndShift(-hydroMass);
                    }
                    if (ionType.Terminus == Terminus.C)
                    {
                        radicalDistribution = distribution.CloneAndShift(hydroMass);
                    }
                }

                // Charges 1 to 14 inclusive are each scored on their own. A fragment can therefore
                // keep several charge states.
                for (var charge = 1; charge <= 14; charge++)
                {
                    var chargedDistribution = distribution.CreateChargedDistribution(charge, true);
                    var validation = validator.Validate(spectrum, chargedDistribution, parameters, 0);
                    if (radicalDistribution != null)
                    {
                        var radicalChargedDistribution = radicalDistribution.CreateChargedDistribution(charge, true);
                        var radicalValidation = validator.Validate(spectrum, radicalChargedDistribution, parameters, 0);
                        // Strictly greater, so on a tie the unshifted validation is kept.
                        if (radicalValidation.FitScore > validation.FitScore)
                        {
                            validation = radicalValidation;
                        }
                    }
                    // Fits of zero or below are dropped, so the per-charge collection holds only
                    // positive-scoring charges.
                    if (validation.FitScore > 0)
                    {
                        result.IsotopicValidationResults.Add(new JalmenexValidatorChargeStateResult { Charge = charge, IsotopicValidationResult = validation });
                    }
                }
                // The fragment is added even when its collection is empty, so the output has one
                // entry per theoretical fragment.
                bigResult.Add(result);
            }
            return bigResult;
        }

        /// <summary>
        /// Case-sensitive exact match: only "ECD" or "ETD" returns true.
        /// </summary>
        private bool IsRadicalDissociation(string fragmentationMethodId)
        {
            return fragmentationMethodId == "ECD" || fragmentationMethodId == "ETD";
        }
    }
    public class JalmenexValidatorResult
    {
        /// <summary>
        /// The collection is created here so that Process can call Add without a null check.
        /// </summary>
        public JalmenexValidatorResult()
        {
            IsotopicValidationResults = new Collection<JalmenexValidatorChargeStateResult>();
        }
        public TheoreticalChemicalFragment TheoreticalIon { get; set; }
        public ICollection<JalmenexValidatorChargeStateResult> IsotopicValidationResults { get; set; }
    }
    public class JalmenexValidatorChargeStateResult
    {
        public int Charge { get; set; }
        public IsotopicValidationResult IsotopicValidationResult { get; set; }
    }
}
