/*
 * Declares an inferred neutral mass with its score, mass type and summed intensity, plus the
 * charge states that support it. Each charge state has a charge, an intensity, a score, a scaling
 * factor and optional m/z values and ppm shift.
 */
using System.Collections.Generic;
using TopDown.MassSpectrometry;
using TopDownProteomics.Chemistry;

namespace TopDown.SpectralProcessing
{
    public interface IInferredChargeState
    {
        int Charge { get; }
        double Intensity { get; }
        /// <summary>
        /// The m/z values and the applied ppm shift are nullable, so a charge state may lack any of
        /// them.
        /// </summary>
        double? MonoisotopicMz { get; }
        double? MostAbundantMz { get; }
        double? AverageMz { get; }
        double Score { get; }
        double ScalingFactor { get; }
        double? AppliedPpmShift { get; }
    }

    public interface IInferredNeutralMass : IMassIntensityPair
    {
        double Score { get; }
        MassType MassType { get; }
        ICollection<IInferredChargeState> ChargeStates { get; }
        double SumIntensity { get; }
    }
}
