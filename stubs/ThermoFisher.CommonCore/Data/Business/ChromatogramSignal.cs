// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>One chromatogram trace as times, scans and intensities.</summary>
    public class ChromatogramSignal
    {
        public double[] Times { get; set; }
        public int[] Scans { get; set; }
        public double[] Intensities { get; set; }
        public int Length { get { return Times == null ? 0 : Times.Length; } }

        /// <summary>One signal per trace of the data.</summary>
        public static ChromatogramSignal[] FromChromatogramData(IChromatogramData data)
        {
            var signals = new ChromatogramSignal[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                signals[i] = new ChromatogramSignal
                {
                    Times = data.PositionsArray[i],
                    Scans = data.ScanNumbersArray[i],
                    Intensities = data.IntensitiesArray[i]
                };
            }
            return signals;
        }
    }
}
