using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Base of the plots of x, y traces (XY plots and chromatograms): keeps the traces and how
    /// they are drawn (colours, thickness, dash, sticks or lines, overlaid or stacked), the
    /// amplifiers and the label settings, and hands them to the graph on each draw.
    /// </summary>
    public abstract class XYGraphBase : GraphPlotBase
    {
        /// <summary>Sticks from the baseline, or points joined by lines.</summary>
        public enum Style { Stick, PointToPoint }

        private static readonly Color[] DefaultColors =
        {
            Color.Black, Color.Red, Color.Blue, Color.Green, Color.Magenta, Color.DarkCyan, Color.Orange, Color.Brown
        };

        private List<TraceBase> _traceList = new List<TraceBase>();

        protected XYGraphBase()
        {
            Amplifier = new Amplify();
            TraceColors = new List<Color>();
            TraceDashStyle = new List<DashStyle>();
            TraceThickness = new List<int>();
            XYPlotStyle = Style.PointToPoint;
            ApexLabelColor = Color.Black;
            ApexLabelLineColor = Color.DarkOliveGreen;
            LabelDecimals = 2;
            SelectedTrace = -1;
            CreateGraph(new ReadOnlyCollection<TraceBase>(_traceList));
        }

        protected XYGraphBase(XYGraphBase plotToCopy)
            : base(plotToCopy)
        {
            if (plotToCopy == null)
            {
                return;
            }

            _traceList = new List<TraceBase>(plotToCopy._traceList);
            TraceColors = new List<Color>(plotToCopy.TraceColors);
            TraceDashStyle = new List<DashStyle>(plotToCopy.TraceDashStyle);
            TraceThickness = new List<int>(plotToCopy.TraceThickness);
            XYPlotStyle = plotToCopy.XYPlotStyle;
            Overlay = plotToCopy.Overlay;
            Elevation = plotToCopy.Elevation;
            Skew = plotToCopy.Skew;
            Rotate = plotToCopy.Rotate;
            Boxed = plotToCopy.Boxed;
            Backdrop = plotToCopy.Backdrop;
            FixScale = plotToCopy.FixScale;
            TraceScaleValue = plotToCopy.TraceScaleValue;
            SmoothConnectedLines = plotToCopy.SmoothConnectedLines;
            LabelThreshold = plotToCopy.LabelThreshold;
            LabelDecimals = plotToCopy.LabelDecimals;
            LabelOffset = plotToCopy.LabelOffset;
            LabelOffsetAmount = plotToCopy.LabelOffsetAmount;
            ApexLabelColor = plotToCopy.ApexLabelColor;
            ApexLabelLineColor = plotToCopy.ApexLabelLineColor;
            ApexLabelLineThickness = plotToCopy.ApexLabelLineThickness;
            ApexLabelSmoothJoiningLine = plotToCopy.ApexLabelSmoothJoiningLine;
            SelectedTrace = plotToCopy.SelectedTrace;
            SelectedTraceHighlightShade = plotToCopy.SelectedTraceHighlightShade;
        }

        #region trace appearance

        /// <summary>Colours of the traces, by position (repeating when there are more traces).</summary>
        public List<Color> TraceColors { get; set; }

        public List<DashStyle> TraceDashStyle { get; set; }

        public List<int> TraceThickness { get; set; }

        public Style XYPlotStyle { get; set; }

        public bool SmoothConnectedLines { get; set; }

        /// <summary>Traces share the plot area (else each gets its own slice).</summary>
        public bool Overlay { get; set; }

        /// <summary>For overlaid traces: percent of the height each later trace is raised.</summary>
        public double Elevation { get; set; }

        /// <summary>For overlaid traces: percent of the width each later trace is moved right.</summary>
        public double Skew { get; set; }

        public bool Backdrop { get; set; }

        /// <summary>Every trace is scaled absolutely from 0 to TraceScaleValue.</summary>
        public bool FixScale { get; set; }

        public double TraceScaleValue { get; set; }

        /// <summary>Position of the trace drawn highlighted (-1 for none).</summary>
        public int SelectedTrace { get; private set; }

        /// <summary>Percent by which the other traces are paled while one is selected.</summary>
        public int SelectedTraceHighlightShade { get; set; }

        #endregion

        #region label settings

        public bool Rotate { get; set; }

        public bool Boxed { get; set; }

        public double LabelThreshold { get; set; }

        public int LabelDecimals { get; set; }

        public bool LabelOffset { get; set; }

        public double LabelOffsetAmount { get; set; }

        public Color ApexLabelColor { get; set; }

        public Color ApexLabelLineColor { get; set; }

        public int ApexLabelLineThickness { get; set; }

        public bool ApexLabelSmoothJoiningLine { get; set; }

        #endregion

        #region traces

        internal ReadOnlyCollection<TraceBase> TraceList
        {
            get { return new ReadOnlyCollection<TraceBase>(_traceList); }
        }

        /// <summary>
        /// Adds a trace and widens the data limits of the x axis to take in its points. While
        /// the plot shows its full range, the range grows with the data.
        /// </summary>
        internal void AddXYTrace(XYTrace trace)
        {
            AddTraceWithData(trace, trace.XYData);
        }

        /// <summary>Adds a trace of data (see AddXYTrace).</summary>
        internal void AddTraceWithData(TraceBase trace, IXYData data)
        {
            _traceList.Add(trace);
            SetTraces(new ReadOnlyCollection<TraceBase>(_traceList));
            if (data != null && data.Length > 0)
            {
                bool first = _traceList.Count == 1 || XAxisDataMin > XAxisDataMax;
                XAxisDataMin = first ? data.X(0) : Math.Min(XAxisDataMin, data.X(0));
                XAxisDataMax = first ? data.X(data.Length - 1) : Math.Max(XAxisDataMax, data.X(data.Length - 1));
                if (PlotIsFullRange)
                {
                    XAxisDataStart = XAxisDataMin;
                    XAxisDataEnd = XAxisDataMax;
                }
            }
        }

        public void ClearTraceList()
        {
            _traceList.Clear();
            SetTraces(new ReadOnlyCollection<TraceBase>(_traceList));
            XAxisDataMin = 1e50;
            XAxisDataMax = 0;
            SelectedTrace = -1;
            RangeFull();
        }

        /// <summary>The position of the trace with the id, or -1.</summary>
        protected int TraceIndexOfId(int traceId)
        {
            for (int i = 0; i < _traceList.Count; i++)
            {
                if (_traceList[i].TraceId == traceId)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>Highlights the trace at the position (by id when no trace has that position).</summary>
        public void SelectTrace(int trace)
        {
            SelectedTrace = trace >= 0 && trace < _traceList.Count ? trace : TraceIndexOfId(trace);
        }

        protected IXYData TraceData(int index)
        {
            TraceBase trace = index >= 0 && index < _traceList.Count ? _traceList[index] : null;
            XYTrace xyTrace = trace as XYTrace;
            if (xyTrace != null)
            {
                return xyTrace.XYData;
            }

            XYTraceBase peakTrace = trace as XYTraceBase;
            return peakTrace == null ? null : peakTrace.XYData;
        }

        #endregion

        /// <summary>
        /// Gives a peak trace its colour, line, style and apex label settings. The label
        /// threshold is a percentage of the trace's base.
        /// </summary>
        private void PreparePeaksTrace(PeaksTrace trace, Color color, int index)
        {
            trace.TraceColor = color;
            trace.Thickness = TraceThickness.Count > 0 ? TraceThickness[index % TraceThickness.Count] : 1;
            trace.TraceDashStyle = TraceDashStyle.Count > 0 ? TraceDashStyle[index % TraceDashStyle.Count] : DashStyle.Solid;
            trace.SmoothConnectedLines = SmoothConnectedLines;
            trace.ApexLabelColor = ApexLabelColor;
            trace.ApexLabelLineColor = ApexLabelLineColor;
            trace.ApexLabelLineThickness = ApexLabelLineThickness;
            trace.ApexLabelSmoothJoiningLine = ApexLabelSmoothJoiningLine;
            trace.LabelDecimals = LabelDecimals;
            trace.LabelRotated = Rotate;
            trace.LabelThreshold = trace.TraceBaseValue() * LabelThreshold / 100.0;
            ChromatogramTrace chromatogramTrace = trace as ChromatogramTrace;
            if (chromatogramTrace != null)
            {
                chromatogramTrace.TraceStyle = XYPlotStyle == Style.Stick ? ChromatogramTrace.Style.Stick : ChromatogramTrace.Style.PointToPoint;
            }

            PreparePeakLabels(trace);
        }

        /// <summary>Sets which apex labels a peak trace writes (none here).</summary>
        internal virtual void PreparePeakLabels(PeaksTrace trace)
        {
        }

        /// <summary>The base mode of the plot for every trace (before the graph measures bases).</summary>
        private void SetBaseModeOfTraces()
        {
            foreach (TraceBase trace in _traceList)
            {
                if (trace.BaseModeForTrace != BaseMode)
                {
                    trace.BaseModeForTrace = BaseMode;
                    trace.InvalidateNormalization();
                }
            }
        }

        #region amplifiers and annotations

        public void AddAmplifier(double factor, double start, double end)
        {
            Amplifier.Add(factor, Math.Min(start, end), Math.Max(start, end));
        }

        public void ClearAmplifier(double start, double end)
        {
            Amplifier.Clear(Math.Min(start, end), Math.Max(start, end));
        }

        public void ClearAllAmplifiers()
        {
            Amplifier.ClearAll();
        }

        public void AddAnnotation(List<TextLabel> annotations)
        {
            if (annotations == null)
            {
                return;
            }

            foreach (TextLabel annotation in annotations)
            {
                AddAnnotation(annotation);
            }
        }

        #endregion

        /// <summary>
        /// Applies the trace appearance, the overlay and the annotations, then draws.
        /// </summary>
        public override void Draw(Graphics graphics)
        {
            UpdateRangePlotLimits();
            if (FixScale && TraceScaleValue > 0)
            {
                SetIntensityRange(0, TraceScaleValue);
            }

            for (int i = 0; i < _traceList.Count; i++)
            {
                TraceBase trace = _traceList[i];
                trace.ClearAnnotation();
                foreach (TextLabel annotation in AnnotationList)
                {
                    if (annotation.Trace == trace.TraceId || annotation.Trace < 0 || _traceList.Count == 1)
                    {
                        trace.AddAnnotation(annotation);
                    }
                }

                trace.TraceMarker = AnnotationMarkerList;
                Color color = TraceColors.Count > 0 ? TraceColors[i % TraceColors.Count] : DefaultColors[i % DefaultColors.Length];
                if (SelectedTrace >= 0 && i != SelectedTrace && SelectedTraceHighlightShade > 0 && _traceList.Count > 1)
                {
                    double pale = Math.Min(100, SelectedTraceHighlightShade) / 100.0;
                    color = Color.FromArgb(color.A, (int)(color.R + (255 - color.R) * pale), (int)(color.G + (255 - color.G) * pale), (int)(color.B + (255 - color.B) * pale));
                }

                PeaksTrace peaksTrace = trace as PeaksTrace;
                if (peaksTrace != null)
                {
                    PreparePeaksTrace(peaksTrace, color, i);
                    continue;
                }

                XYTrace xyTrace = trace as XYTrace;
                if (xyTrace == null || xyTrace is SymbolTrace)
                {
                    continue;
                }

                xyTrace.TraceColor = color;
                xyTrace.Thickness = TraceThickness.Count > 0 ? TraceThickness[i % TraceThickness.Count] : 1;
                xyTrace.TraceDashStyle = TraceDashStyle.Count > 0 ? TraceDashStyle[i % TraceDashStyle.Count] : DashStyle.Solid;
                xyTrace.PlotStyle = XYPlotStyle;
                xyTrace.SmoothConnectedLines = SmoothConnectedLines;
            }

            SetGraphOverlay(Overlay, Overlay ? Elevation : 0, Overlay ? Skew : 0);
            SetBaseModeOfTraces();
            SetBackdrop(Backdrop, Color.WhiteSmoke);
            base.Draw(graphics);
        }
    }
}
