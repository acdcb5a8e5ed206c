using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// A candidate formula during spectral-distance ranking: its simulated isotope pattern (each
    /// packet with the measured peak matched to it) and the factors that put theoretical and
    /// measured intensities on one scale.
    /// </summary>
    [Serializable]
    public class SpectralDistanceIntermediateResult : CompositionResult
    {
        public SpectralDistanceIntermediateResult()
        {
            IsotopePattern = new List<SpecialPacket>();
            StrippedComposition = string.Empty;
        }

        public List<SpecialPacket> IsotopePattern { get; set; }

        /// <summary>
        /// The formula with isotope labels folded into their elements.
        /// </summary>
        public string StrippedComposition { get; set; }

        /// <summary>
        /// Resolving power the pattern was simulated at.
        /// </summary>
        public int Resolution { get; set; }

        public int MeasuredNonZeroIntensityPackets { get; set; }

        public int MatchedPeaks { get; set; }

        /// <summary>
        /// Multiplies a theoretical intensity into percent of the theoretical base peak.
        /// </summary>
        public double NormalizationFactorTheoryAbsToTheoryPercent { get; set; }

        /// <summary>
        /// Multiplies a theoretical intensity into the measured intensity scale.
        /// </summary>
        public double NormalizationFactorTheoryAbsToMeasuredAbs { get; set; }

        /// <summary>
        /// Sets NormalizationFactorTheoryAbsToMeasuredAbs from the packets with a measured partner.
        /// Simulated: the measured over the theoretical intensity of the largest theoretical packet
        /// that was matched. Measured: the least-squares factor over all matched packets. With no
        /// match the factor is 1. Also sets NormalizationFactorTheoryAbsToTheoryPercent when it is
        /// still unset.
        /// </summary>
        public void CalculateNormalizationFactor(PatternNormalizationMode mode)
        {
            double basePeak = 0;
            foreach (SpecialPacket packet in IsotopePattern)
            {
                basePeak = Math.Max(basePeak, packet.IntensityTheory);
            }
            if (NormalizationFactorTheoryAbsToTheoryPercent <= 0 && basePeak > 0)
            {
                NormalizationFactorTheoryAbsToTheoryPercent = 100.0 / basePeak;
            }

            double factor = 0;
            if (mode == PatternNormalizationMode.Simulated)
            {
                double largestMatched = 0;
                foreach (SpecialPacket packet in IsotopePattern)
                {
                    if (packet.IntensityMeasured > 0 && packet.IntensityTheory > largestMatched)
                    {
                        largestMatched = packet.IntensityTheory;
                        factor = packet.IntensityMeasured / packet.IntensityTheory;
                    }
                }
            }
            else
            {
                double crossSum = 0;
                double theorySquares = 0;
                foreach (SpecialPacket packet in IsotopePattern)
                {
                    if (packet.IntensityMeasured > 0)
                    {
                        crossSum += packet.IntensityMeasured * packet.IntensityTheory;
                        theorySquares += packet.IntensityTheory * packet.IntensityTheory;
                    }
                }
                if (theorySquares > 0)
                {
                    factor = crossSum / theorySquares;
                }
            }
            NormalizationFactorTheoryAbsToMeasuredAbs = factor > 0 ? factor : 1.0;
        }
    }
}
