/*
 * Collects the per-charge-state validation results for one theoretical ion; the constructor starts
 * the collection empty so callers can add to it directly.
 */
using System.Collections.ObjectModel;
using TopDown.MassSpectrometry;

namespace TopDown.Deconvolution
{
    public class ProteoformValidatorResult
    {
        public ProteoformValidatorResult()
        {
            IsotopicValidationResults = new Collection<ProteoformValidatorChargeStateResult>();
        }
        public TheoreticalChemicalFragment TheoreticalIon { get; set; }
        public System.Collections.Generic.ICollection<ProteoformValidatorChargeStateResult> IsotopicValidationResults { get; set; }
    }
}
