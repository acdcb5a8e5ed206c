using System;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// One charge state of an <see cref="InferredMass"/>: the charge and the m/z and intensity seen
    /// at it.
    /// </summary>
    [Serializable]
    public class ChargeState
    {
        public int Charge { get; set; }

        public double Mz { get; set; }

        public double Intensity { get; set; }

        public double Score { get; set; }
    }
}
