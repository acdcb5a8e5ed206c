using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A plot of chromatograms: traces of intensity over retention time, each point with its
    /// scan number.
    /// </summary>
    public class ChromatogramPlot : XYGraphBase
    {
        public ChromatogramPlot()
        {
            SetAxesLabels("Time (min)", "Intensity", "Relative Abundance", null, null);
        }

        public ChromatogramPlot(ChromatogramPlot plotToCopy)
            : base(plotToCopy)
        {
            if (plotToCopy != null)
            {
                LabelTime = plotToCopy.LabelTime;
                LabelScan = plotToCopy.LabelScan;
            }
        }

        /// <summary>Label peaks with their retention time.</summary>
        public bool LabelTime { get; set; }

        /// <summary>Label peaks with their scan number.</summary>
        public bool LabelScan { get; set; }

        /// <summary>
        /// Adds a chromatogram with the id (y in absolute units when absoluteScale). Chromatogram
        /// traces write no title, so title is not shown.
        /// </summary>
        public void AddTrace(PeaksPointArray peaks, int traceId, bool absoluteScale, string title)
        {
            ChromatogramTrace trace = new ChromatogramTrace
            {
                TraceId = traceId,
                PercentYScale = !absoluteScale,
                XYData = peaks
            };
            AddTraceWithData(trace, peaks);
        }

        /// <summary>The points of the trace at the position, or null.</summary>
        public PeaksPointArray GetPeaks(int index)
        {
            return TraceData(index) as PeaksPointArray;
        }

        /// <summary>The points of the trace with the id, or null.</summary>
        public PeaksPointArray GetPeaksForTraceId(int traceId)
        {
            return TraceData(TraceIndexOfId(traceId)) as PeaksPointArray;
        }

        internal override void PreparePeakLabels(PeaksTrace trace)
        {
            trace.LabelTime = LabelTime;
            trace.LabelScan = LabelScan;
        }

        public override object Clone()
        {
            return new ChromatogramPlot(this);
        }
    }
}
