/*
 * Holds the column values shared by precursor and fragment charge-state rows. Each subclass
 * constructor calls SetChargeStateValues to copy all eight values from an inferred charge state
 * and then adds its own owner id.
 */
using TopDown.SpectralProcessing;

namespace TopDown.Dto;

internal class ChargeStateDto : IInferredChargeState {
    /// <summary>
    /// Nullable m/z values and the ppm shift are copied as they are, so a null on the source stays
    /// null in the row.
    /// </summary>
    protected void SetChargeStateValues(IInferredChargeState chargeState) {
        Charge = chargeState.Charge;
        Intensity = chargeState.Intensity;
        MonoisotopicMz = chargeState.MonoisotopicMz;
        MostAbundantMz = chargeState.MostAbundantMz;
        AverageMz = chargeState.AverageMz;
        Score = chargeState.Score;
        ScalingFactor = chargeState.ScalingFactor;
        AppliedPpmShift = chargeState.AppliedPpmShift;
    }

    public int Charge { get; set; }
    public double Intensity { get; set; }
    public double? MonoisotopicMz { get; set; }
    public double? MostAbundantMz { get; set; }
    public double? AverageMz { get; set; }
    public double Score { get; set; }
    public double ScalingFactor { get; set; }
    public double? AppliedPpmShift { get; set; }
}
