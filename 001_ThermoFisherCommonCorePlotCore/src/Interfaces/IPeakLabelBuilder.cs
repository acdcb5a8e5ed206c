using System.Collections.ObjectModel;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.MassSpecPlot;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Makes the text labels of a trace's peaks from centroid data given per trace.
    /// </summary>
    public interface IPeakLabelBuilder
    {
        void ClearLabels();

        void SetLabelData(int traceId, ICentroidStreamAccess labels);

        void SetLabelData(int traceId, IExtendedCentroids labels);

        /// <summary>
        /// The label block size in characters (lines high, characters wide) added to size.
        /// </summary>
        PlotSize GetLabelSizeInChars(PlotSize size);

        bool HasCustomLabels(int traceId);

        /// <summary>
        /// The label lines for the peak at mass; testDraw only measures.
        /// </summary>
        ReadOnlyCollection<TextLabelData> AddCustomLabels(int traceId, double mass, bool testDraw);

        /// <summary>
        /// The labelled peaks of the trace between the two x values, as (mass, intensity) pairs.
        /// </summary>
        DoubleRange[] GetReplacementLabelPoints(int traceId, double startXRange, double endXRange);

        bool LabelAboveGraph();

        bool ContainsSubscript();
    }
}
