// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Computes the sampled half-peak table for the simulated peak shape. The valley point (where
    /// two peaks one peak width apart just meet) lies StepsToValley steps from the apex. A Gaussian
    /// falls as exp(ln(valley) x (step / StepsToValley)^2) and is cut where it drops below
    /// PeakShapeCutoff; a trapezoidal peak falls linearly through the valley height to 0.
    /// </summary>
    public class PeakEnvelope
    {
        public const int StepsToValley = 100;

        public double PeakShapeCutoff { get; set; } = 1e-8;

        public PeakShape SimulatedPeakShape { get; set; }

        /// <summary>
        /// intensityAtValley is the height (0..1, exclusive) at the valley point.
        /// </summary>
        public ProfilePeakEnvelope ComputeProfileTablesForPeakShape(double intensityAtValley)
        {
            if (intensityAtValley <= 0 || intensityAtValley >= 1)
            {
                throw new ArgumentOutOfRangeException(nameof(intensityAtValley));
            }
            double cutoff = Math.Max(PeakShapeCutoff, 1e-300);
            int cutoffIndex;
            Func<int, double> height;
            if (SimulatedPeakShape == PeakShape.Trapezoidal)
            {
                double slope = (1.0 - intensityAtValley) / StepsToValley;
                cutoffIndex = (int)Math.Ceiling((1.0 - cutoff) / slope);
                height = step => Math.Max(0.0, 1.0 - slope * step);
            }
            else
            {
                double logValley = Math.Log(intensityAtValley);
                cutoffIndex = (int)Math.Ceiling(StepsToValley * Math.Sqrt(Math.Log(cutoff) / logValley));
                height = step =>
                {
                    double x = (double)step / StepsToValley;
                    return Math.Exp(logValley * x * x);
                };
            }
            cutoffIndex = Math.Max(cutoffIndex, StepsToValley + 1);

            // Two entries past the cutoff, so that reading index and index + 1 below the cutoff
            // stays inside the table.
            var envelope = new double[cutoffIndex + 2];
            var deltas = new double[cutoffIndex + 2];
            for (int i = 0; i < envelope.Length; i++)
            {
                envelope[i] = i < cutoffIndex ? height(i) : 0.0;
            }
            for (int i = 0; i < envelope.Length - 1; i++)
            {
                deltas[i] = envelope[i + 1] - envelope[i];
            }
            return new ProfilePeakEnvelope
            {
                Envelope = envelope,
                EnvelopeDeltas = deltas,
                ValleyIndex = StepsToValley,
                CutoffIndex = cutoffIndex
            };
        }
    }
}
