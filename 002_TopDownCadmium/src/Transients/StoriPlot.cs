/*
 * Holds a complex data series and its apex for plotting, with optional m/z limits; the low limit
 * alone marks frequency correction.
 */
using System.Numerics;

namespace TopDown.Cadmium.Transients
{
    public class StoriPlot
    {
        public Complex[] Data { get; set; }
        public double Apex { get; set; }
        public double? FrequencyCorrectLowMz { get; set; }
        public double? FrequencyCorrectHighMz { get; set; }
        public bool WasFrequencyCorrectionPerformed => FrequencyCorrectLowMz.HasValue;
    }
}
