using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A trace of peaks (a chromatogram): drawn joined point to point or as sticks, with its
    /// apexes labelled by retention time and/or scan number when those labels are turned on.
    /// </summary>
    internal abstract class PeaksTrace : XYTraceBase
    {
        protected PeaksTrace()
        {
            TraceColor = Color.Black;
        }

        public Color TraceColor { get; set; }

        /// <summary>The points drawn.</summary>
        protected IXYData DataToPlot
        {
            get { return XYData ?? new PeaksPointArray(); }
        }

        /// <summary>Label apexes with their x value (the retention time).</summary>
        internal bool LabelTime { get; set; }

        /// <summary>Label apexes with their scan number.</summary>
        internal bool LabelScan { get; set; }

        /// <summary>The smallest intensity an apex needs to be labelled.</summary>
        internal double LabelThreshold
        {
            get { return MinimumLabelIntensity; }
            set { MinimumLabelIntensity = value; }
        }

        /// <summary>Decimals of the x labels.</summary>
        internal int LabelDecimals
        {
            get { return DecimalPlaces; }
            set { DecimalPlaces = value; }
        }

        internal bool LabelRotated
        {
            get { return RotateLabels; }
            set { RotateLabels = value; }
        }

        /// <summary>How far labels may move sideways, in character widths.</summary>
        internal double LabelShift
        {
            get { return LabelOffset; }
            set { LabelOffset = value; }
        }

        private bool LabelPeaks
        {
            get { return LabelTime || LabelScan; }
        }

        protected void DrawConnected(Graphics graphics, Color traceColor)
        {
            DrawConnected(graphics, traceColor, LabelPeaks);
        }

        /// <summary>Draws sticks with the pens of the four colours (regular, flagged, reference, exception).</summary>
        protected void DrawLines(Graphics graphics, Color regular, Color flagged, Color reference, Color exception)
        {
            float width = Thickness == 0 ? DrawnRectangle.GetPenWidth(graphics) : DrawnRectangle.GetPenWidth(graphics, Thickness);
            using (PeakFlagger flagger = new PeakFlagger(regular, flagged, reference, exception, width, TraceDashStyle))
            {
                DrawAsLines(flagger, graphics, LabelPeaks);
            }
        }

        /// <summary>
        /// Makes a label for each of the first count candidates: its x in format (the time) and/or
        /// its scan number, centred above the apex, the more intense first.
        /// </summary>
        protected override void MakeApexLabelList(Graphics graphics, TextLabel list, ApexLabelCandidate[] table, int count, string format, Size pixels,
            bool noFormulae, bool replaceCustomLabels, bool compact)
        {
            if (table == null)
            {
                return;
            }

            PeaksPointArray peaks = XYData as PeaksPointArray;
            for (int i = 0; i < count && i < table.Length; i++)
            {
                ApexLabelCandidate candidate = table[i];
                string[] lines = new string[2];
                int lineCount = 0;
                if (LabelTime)
                {
                    lines[lineCount++] = candidate.Position.ToString(format);
                }

                if (LabelScan && peaks != null && candidate.Index >= 0 && candidate.Index < peaks.Length)
                {
                    lines[lineCount++] = "S#" + peaks[candidate.Index].ScanPosition;
                }

                if (lineCount == 0)
                {
                    continue;
                }

                Array.Resize(ref lines, lineCount);
                list.AddNewLabel(new PeakLabel
                {
                    LineList = lines,
                    Lines = lineCount,
                    X = candidate.X,
                    Y = candidate.Y,
                    Position = candidate.Position,
                    Intensity = candidate.BasePeak,
                    Priority = candidate.Priority,
                    Trace = TraceId,
                    XAnchor = TextLabel.XAnchor.CentreX,
                    YAnchor = TextLabel.YAnchor.BottomY,
                    TextAlign = TextLabel.TextAlign.AlignCentre
                });
            }
        }

        protected override IConnectedPlotAutoLabelSupport GetLabelSupport(SizeF o, bool peaks, ApexLabelCandidate[] table, TextLabel markers)
        {
            return peaks && table != null ? new ApexLabelTable(table, DataToPlot) : null;
        }
    }
}
