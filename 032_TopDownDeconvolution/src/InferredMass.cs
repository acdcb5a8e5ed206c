using System;
using System.Collections.Generic;
using TopDown.SpectralProcessing;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// A neutral mass inferred from a spectrum, with the charge states it was seen at. Serializable,
    /// because the helper programs send lists of these back over their output stream.
    /// </summary>
    [Serializable]
    public class InferredMass : IMassIntensityPair
    {
        public InferredMass()
        {
            ChargeStates = new List<ChargeState>();
        }

        public double Mass { get; set; }

        public double Intensity { get; set; }

        public double Score { get; set; }

        /// <summary>
        /// Summed intensity over all charge states of this mass.
        /// </summary>
        public double SumIntensity { get; set; }

        public ICollection<ChargeState> ChargeStates { get; private set; }
    }
}
