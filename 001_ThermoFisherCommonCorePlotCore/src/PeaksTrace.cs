using System;
using System.Collections.Generic;
using System.Globalization;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A trace of peaks (a spectrum or a chromatogram), drawn as sticks or joined point to point,
    /// with its apexes labelled by position (plus an offset), an extra value and the base peak
    /// intensity as SetLabeling says, or by the peak label builder's custom labels.
    /// </summary>
    public class PeaksTrace : XyTraceBase
    {
        private bool _labelWithPosition;
        private bool _extraLabelMass;
        private bool _labelBasePeak;
        private bool _boxLabels;
        private int _basePeakDecimal = 2;
        private double _massLabelOffset;
        private int _labelExtraPosition;
        private double _labelExtraValue;

        /// <summary>
        /// The points drawn.
        /// </summary>
        protected IPeaksTraceData DataToPlot { get; private set; }

        /// <summary>
        /// The scan the trace shows.
        /// </summary>
        protected int ScanIndex { get; set; }

        /// <summary>
        /// The number of data segments (the trace itself and its extra segments).
        /// </summary>
        protected int NumberOfSegments { get; set; }

        /// <summary>
        /// Whether the trace may have peaks below zero.
        /// </summary>
        public virtual bool CanHaveNegativePeaks => false;

        private bool LabelPeaks => _labelWithPosition || _extraLabelMass || _labelBasePeak;

        public virtual void SetPeaks(IPeaksTraceData pointArray)
        {
            DataToPlot = pointArray;
            XyData = pointArray;
            InvalidateNormalization();
        }

        /// <summary>
        /// Sets what the apex labels show: the position (labelWithPosition) with decimalPlaces
        /// decimals, the extra value (extraLabelMass, see SetExtraLabeling), the intensity of
        /// the largest labelled peak (labelBasePeak, basePeakDecimal decimals); and how they are
        /// drawn: marker flags, a sideways shift of offset characters, turned, boxed, and only
        /// for peaks of at least minimumLabel.
        /// </summary>
        public virtual void SetLabeling(bool labelWithPosition, int decimalPlaces, bool extraLabelMass, bool labelMarkers, bool labelBasePeak, double offset, bool rotateLabels, bool boxLabels, double minimumLabel, int basePeakDecimal = 2)
        {
            _labelWithPosition = labelWithPosition;
            DecimalPlaces = decimalPlaces;
            _extraLabelMass = extraLabelMass;
            LabelMarkers = labelMarkers;
            _labelBasePeak = labelBasePeak;
            LabelOffset = offset;
            RotateLabels = rotateLabels;
            _boxLabels = boxLabels;
            MinimumLabelIntensity = minimumLabel;
            _basePeakDecimal = basePeakDecimal;
        }

        /// <summary>
        /// An offset added to the positions written in labels.
        /// </summary>
        public virtual void SetMassLabelOffset(double massLabelOffset)
        {
            _massLabelOffset = massLabelOffset;
        }

        /// <summary>
        /// The extra label line: the distance of the position from labelExtraValue, written with
        /// labelExtraPosition decimals.
        /// </summary>
        public virtual void SetExtraLabeling(int labelExtraPosition, double labelExtraValue)
        {
            _labelExtraPosition = labelExtraPosition;
            _labelExtraValue = labelExtraValue;
        }

        /// <summary>
        /// Draws the peaks as sticks in the trace colour.
        /// </summary>
        public override void Draw(IPlotRender context)
        {
            if (DataToPlot != null)
            {
                DrawLines(context, TraceColor, TraceColor, TraceColor, TraceColor);
            }
        }

        internal void DrawConnected(IPlotRender context, PlotColor traceColor)
        {
            PrepareDraw();
            DrawConnected(context, traceColor, LabelPeaks);
        }

        /// <summary>
        /// Draws the peaks as sticks. The peak points carry no flags, so every peak is drawn with
        /// the regular colour; the saturated, reference and exception colours are for flagged peaks.
        /// </summary>
        internal void DrawLines(IPlotRender context, PlotColor regular, PlotColor saturated, PlotColor reference, PlotColor exception)
        {
            PrepareDraw();
            var width = Thickness == 0 ? DrawnRectangle.GetPenWidth(context) : DrawnRectangle.GetPenWidth(context, Thickness);
            DrawAsLines(new PeakFlagger(regular, width, TraceDashStyle), context, LabelPeaks);
        }

        /// <summary>
        /// Called before a draw; a segment takes its plot settings from its master trace here.
        /// </summary>
        protected virtual void PrepareDraw()
        {
        }

        protected override void MakeApexLabelList(IPlotRender render, TextLabel list, ApexLabelCandidate[] table, int label, string s, PlotSize pixels,
            bool noFormulae, bool replaceCustomLabels, bool compact, bool specificDataCustomLabeled)
        {
            list.Clear();
            list.Boxed = _boxLabels;
            if (table == null)
            {
                return;
            }

            var count = Math.Min(label, table.Length);
            var basePeak = -1;
            for (var i = 0; i < count; i++)
            {
                if (basePeak < 0 || table[i].Priority > table[basePeak].Priority)
                {
                    basePeak = i;
                }
            }

            for (var i = 0; i < count; i++)
            {
                var candidate = table[i];
                if (specificDataCustomLabeled && !candidate.CustomLabel)
                {
                    continue;
                }

                var lines = new List<string>();
                if (!noFormulae && (replaceCustomLabels || specificDataCustomLabeled) && PeakLabelBuilderInterface != null)
                {
                    var custom = PeakLabelBuilderInterface.AddCustomLabels(TraceId, candidate.Position, false);
                    if (custom != null)
                    {
                        foreach (var data in custom)
                        {
                            lines.Add(data.LabelText);
                        }
                    }
                }

                if (lines.Count == 0)
                {
                    if (_labelWithPosition)
                    {
                        lines.Add((candidate.Position + _massLabelOffset).ToString(s, CultureInfo.CurrentCulture));
                    }

                    if (_extraLabelMass)
                    {
                        lines.Add((candidate.Position - _labelExtraValue).ToString("F" + Math.Max(0, _labelExtraPosition), CultureInfo.CurrentCulture));
                    }

                    if (_labelBasePeak && i == basePeak)
                    {
                        lines.Add(candidate.Priority.ToString("E" + Math.Max(0, _basePeakDecimal), CultureInfo.CurrentCulture));
                    }
                }

                if (lines.Count == 0)
                {
                    continue;
                }

                if (compact && lines.Count > 1)
                {
                    lines = new List<string> { string.Join(" ", lines) };
                }

                list.AddNewLabel(new PeakLabel
                {
                    Lines = lines.ToArray(),
                    Position = candidate.Position,
                    Intensity = candidate.Priority,
                    Priority = candidate.Priority,
                    X = candidate.X,
                    Y = candidate.Y
                });
            }
        }

        protected override IConnectedPlotAutoLabelSupport GetLabelSupport(PlotSize o, bool peaks, ApexLabelCandidate[] table, TextLabel markers)
        {
            return peaks && table != null ? new ApexLabelSupport(table) : null;
        }
    }
}
