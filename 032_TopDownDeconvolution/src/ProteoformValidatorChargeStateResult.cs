/*
 * Holds one charge state's fit for a proteoform validator result, and derives its ppm error and
 * monoisotopic mass from the stored m/z, charge and isotopic validation result.
 */
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    public class ProteoformValidatorChargeStateResult
    {
        public ProteoformValidatorChargeStateResult(ProteoformValidatorResult result)
        {
            ProteoformValidatorResult = result;
        }

        public int Charge { get; set; }
        public double MonoisotopicMz { get; set; }
        public double ErrorPartsPerMillion
        {
            get
            {
                // Expresses the average m/z error in parts per million of the monoisotopic m/z: an
                // error of 0.002 at m/z 1000 gives 2 ppm.
                return 1E6 * IsotopicValidationResult.AverageMzError / MonoisotopicMz;
            }
        }
        public double MonoisotopicMass
        {
            get
            {
                return Utility.ConvertMzToMass(MonoisotopicMz, Charge, true);
            }
        }
        public ProteoformValidatorResult ProteoformValidatorResult { get; set; }
        public IsotopicValidationResult IsotopicValidationResult { get; set; }
    }
}
