/*
 * Lays out and draws a whole plot in its rectangle with GDI+. Draw measures a "W" and a line of
 * the font to size the y axis area, the x axis area and the gaps, and carves the plot rectangle
 * out of what remains. LayoutTraces then gives each trace its own rectangle. DrawTrace hands
 * shared state to each trace before the trace draws itself: the clash box, font, amplifier, region
 * and exponential scale. It also draws that trace's gridlines and axes and records a cursor region
 * for it. The x axis and the amplifier bars are drawn last. The range and scaling setters forward
 * their values to every trace, and a per-trace x range survives only until the next global
 * SetXRange.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The drawing engine of a plot: lays out the axes and the plot area in its rectangle, gives
    /// each trace its part of the plot area (all of it when overlaid, otherwise one slice per
    /// trace, stacked), sets the traces' x range and y scaling, draws gridlines, traces, axes and
    /// amplifier bars with GDI+, and records a cursor region per trace so that the control can
    /// turn mouse positions into data values.
    /// </summary>
    public class Graph : DrawnRectangle, IDisposable
    {
        public enum TraceGrouping { None, Grouped }

        /// <summary>
        /// Owned copy of the trace list. It is never null, because both the constructor and the
        /// setter put an empty list in place of null.
        /// </summary>
        private List<TraceBase> _traces;
        /// <summary>
        /// Keyed by the id given to SetAxisNames. DrawTrace looks names up by trace position and
        /// falls back to the name stored under 0.
        /// </summary>
        private readonly Dictionary<int, string> _yAxisNames = new Dictionary<int, string>();
        /// <summary>
        /// Per-trace x range overrides, keyed by list position. Only DrawTrace reads them, for the
        /// gridlines, while the axes, cursor regions and amplifier use _xStart and _xEnd.
        /// </summary>
        private readonly Dictionary<int, DoubleRange> _traceXRanges = new Dictionary<int, DoubleRange>();
        /// <summary>
        /// Category tick labels in the order they were added, duplicates included. Every x axis
        /// this graph draws gets all of them.
        /// </summary>
        private readonly List<string> _xTickLabels = new List<string>();
        private string _xAxisName = string.Empty;
        private double _xStart;
        /// <summary>
        /// With the defaults, the x range is 0 to 1 until SetXRange is called.
        /// </summary>
        private double _xEnd = 1;
        /// <summary>
        /// The alternate range is only passed on to the traces.
        /// </summary>
        private double _altStart;
        private double _altEnd;
        /// <summary>
        /// Counted in characters: the x offset is multiplied by the font height, and the y offset
        /// by half the width of "W".
        /// </summary>
        private double _xAxisOffsetChars;
        private double _yAxisOffsetChars;
        private double _topGapChars = 1;
        private double _rightGapChars = 1;
        private double _topGapPixels;
        /// <summary>
        /// Added to a base of 7 characters when the y axis area is sized in Draw.
        /// </summary>
        private double _yAxisWidth;
        private bool _overlay;
        /// <summary>
        /// Percentages of the plot height and width, split evenly over the traces in LayoutTraces.
        /// </summary>
        private double _elevation;
        private double _skew;
        private bool _showXAxis = true;
        private bool _showYAxis = true;
        private bool _extraXAxes;
        private bool _backdrop;
        private Color _backdropColor = Color.WhiteSmoke;
        private bool _exponentialYScale;
        private Font _font;
        /// <summary>
        /// Shared by every trace during a draw and cleared at the start of each draw, so nothing
        /// from the previous draw carries over.
        /// </summary>
        private readonly ClashBox _clashBox = new ClashBox();
        private bool _disposed;

        /// <summary>
        /// Copies only the list, so traces added to or removed from the caller's collection later
        /// are not seen. A null collection gives a graph with no traces.
        /// </summary>
        internal Graph(ReadOnlyCollection<TraceBase> traces, CursorInput cursor, Amplify amplifier)
        {
            _traces = traces == null ? new List<TraceBase>() : new List<TraceBase>(traces);
            Cursor = cursor;
            Amplifier = amplifier;
            AxisLineColor = Color.Black;
            AxisNameColor = Color.Black;
            AxisValueColor = Color.Black;
            AmplifyLineColor = Color.Black;
            AmplifyTextColor = Color.Black;
            UpdatePlotRectangle = true;
            ScreenPercentageAllowed = 100;
        }

        #region settings

        internal List<TraceBase> Traces
        {
            get { return _traces; }
            set { _traces = value ?? new List<TraceBase>(); }
        }

        public CursorInput Cursor { get; set; }

        public Amplify Amplifier { get; set; }

        public Color AmplifyLineColor { get; set; }

        public Color AmplifyTextColor { get; set; }

        public Color AxisLineColor { get; set; }

        public Color AxisNameColor { get; set; }

        public Color AxisValueColor { get; set; }

        public int AxisLineThickness { get; set; }

        public bool HorizontalGridLines { get; set; }

        public bool VerticalGridLines { get; set; }

        public bool GlobalYAxisLabel { get; set; }

        public bool LegendEnabled { get; set; }

        public bool LegendBorderEnabled { get; set; }

        public int TraceTopTitleLines { get; set; }

        public bool CenterTraceTopTitle { get; set; }

        public double TraceTopTitleGapFromTop { get; set; }

        public bool TracesMustJoin { get; set; }

        /// <summary>Overlaid traces share one y scale (the largest base of them).</summary>
        public bool TracesScaledSame { get; set; }

        /// <summary>Stacked traces run from the bottom up (the first trace lowest).</summary>
        public bool StackUp { get; set; }

        public int FirstCategory { get; set; }

        public double ScreenPercentageAllowed { get; set; }

        /// <summary>Whether the next draw recomputes PlotRectangle.</summary>
        public bool UpdatePlotRectangle { get; set; }

        /// <summary>The area the traces were drawn in last (all slices together).</summary>
        public Rectangle PlotRectangle { get; private set; }

        internal IndexToData IndexToData { get; private set; }

        internal SuperTraceBase SuperTrace { get; private set; }

        public int GetTraceCount()
        {
            return _traces.Count;
        }

        public void ClearCursorInput()
        {
            if (Cursor != null)
            {
                Cursor.Clear();
            }
        }

        /// <summary>
        /// A null font is ignored and the previous one kept; with no font set, Draw falls back to
        /// DrawFont and then to the system default font.
        /// </summary>
        public void SetFont(Font font)
        {
            if (font != null)
            {
                _font = font;
            }
        }

        /// <summary>
        /// A hidden y axis shrinks its area to one character width, and a hidden x axis shrinks its
        /// area to half a line.
        /// </summary>
        public void SetAxes(bool xAxis, bool yAxis)
        {
            _showXAxis = xAxis;
            _showYAxis = yAxis;
        }

        /// <summary>Stacked traces each get their own x axis.</summary>
        public void SetExtraXAxes(bool drawExtraAxis)
        {
            _extraXAxes = drawExtraAxis;
        }

        /// <summary>
        /// Overlaid traces share the plot area; elevation and skew (percent of the area) step each
        /// later trace up and right, for a three-dimensional look.
        /// </summary>
        public void SetOverlay(bool isOverlay, double elevation, double skew)
        {
            _overlay = isOverlay;
            _elevation = elevation;
            _skew = skew;
        }

        public void SetBackdrop(bool showBackdrop, Color color)
        {
            _backdrop = showBackdrop;
            _backdropColor = color;
        }

        /// <summary>Extra width of the y axis area, in characters.</summary>
        public void SetYAxisWidth(double yAxisWidth)
        {
            _yAxisWidth = yAxisWidth;
        }

        public void SetExponentialYScale(bool exponential)
        {
            _exponentialYScale = exponential;
        }

        /// <summary>
        /// Offsets of the axes from the plot (characters), the gaps above and to the right of it
        /// (characters) and an extra pixel gap above.
        /// </summary>
        public void SetSpacing(double xAxisOffset, double yAxisOffset, double topGap, double rightGap, double topGapPixels)
        {
            _xAxisOffsetChars = xAxisOffset;
            _yAxisOffsetChars = yAxisOffset;
            _topGapChars = topGap;
            _rightGapChars = rightGap;
            _topGapPixels = topGapPixels;
        }

        public void SetRightTitleSplit(string split, int numberOfLines)
        {
            RightTitleSplit = split;
            RightTitleLines = numberOfLines;
        }

        public string RightTitleSplit { get; private set; }

        public int RightTitleLines { get; private set; }

        internal void SetRightOfTrace(GraphEnums.RightOfTrace rightOfTrace, double width, double gapFromGraph, Axis axis,
            CursorRegion.CursorInputType cursorInputType, bool rightAxisToTop)
        {
            RightOfTrace = rightOfTrace;
            RightOfTraceWidth = width;
        }

        internal GraphEnums.RightOfTrace RightOfTrace { get; private set; }

        internal double RightOfTraceWidth { get; private set; }

        internal void SetSuperTrace(SuperTraceBase super, TraceGrouping grouping, int groupHeight)
        {
            SuperTrace = super;
        }

        internal void SetIndexToData(IndexToData indexToData)
        {
            IndexToData = indexToData;
        }

        /// <summary>Adds a text label for the next category tick (add false clears them).</summary>
        public void SetXTickLabel(bool add, string label)
        {
            if (add)
            {
                _xTickLabels.Add(label);
            }
            else
            {
                _xTickLabels.Clear();
            }
        }

        public void SetAxisNames(string xAxisName, string yAxisName, int traceId)
        {
            _xAxisName = xAxisName;
            // The x name is a single value that every call overwrites, while each y name is stored
            // per trace id, and a later call for the same id replaces it.
            _yAxisNames[traceId] = yAxisName;
        }

        public string GetXAxisName()
        {
            return _xAxisName;
        }

        public string GetYAxisName(int traceIndex)
        {
            string name;
            // Returns null for an id that was never named.
            return _yAxisNames.TryGetValue(traceIndex, out name) ? name : null;
        }

        #endregion

        #region ranges and scaling

        /// <summary>The x range of every trace (an alternate range sets what LargestAltRange measures).</summary>
        public void SetXRange(double start, double end, double alternateStart, double alternateEnd)
        {
            _xStart = start;
            _xEnd = end;
            _altStart = alternateStart;
            _altEnd = alternateEnd;
            // Dropping the per-trace overrides means this call resets every trace to the same
            // range, so per-trace ranges must be set after it.
            _traceXRanges.Clear();
            foreach (TraceBase trace in _traces)
            {
                trace.SetRange(start, end, alternateStart, alternateEnd);
            }
        }

        /// <summary>The x range of one trace (by position).</summary>
        public void SetXRange(int trace, double start, double end, double alternateStart, double alternateEnd)
        {
            // A position outside the list is silently ignored.
            if (trace >= 0 && trace < _traces.Count)
            {
                // Only the main range is kept for gridlines; the alternate range goes to the trace
                // alone.
                _traceXRanges[trace] = new DoubleRange(start, end);
                _traces[trace].SetRange(start, end, alternateStart, alternateEnd);
            }
        }

        public DoubleRange GetXRange()
        {
            // Always the global range; it never reflects the per-trace overrides.
            return new DoubleRange(_xStart, _xEnd);
        }

        /// <summary>
        /// Gives every trace the y scaling (percent of its base, or absolute values). Returns in
        /// scaleAllSame whether the traces are to share one scale.
        /// </summary>
        public void SetScalingMode(double minimum, double maximum, NormalMode normalMode, out bool scaleAllSame)
        {
            foreach (TraceBase trace in _traces)
            {
                trace.SetScalingMode(normalMode, minimum, maximum);
            }

            // True only when TracesScaledSame is set and the traces are overlaid; minimum and
            // maximum reach every trace unchanged.
            scaleAllSame = TracesScaledSame && _overlay;
        }

        public void SetBaseMode(BaseMode baseMode)
        {
            foreach (TraceBase trace in _traces)
            {
                // Only traces whose mode actually changes are invalidated, so setting the same
                // mode again does no extra work.
                if (trace.BaseModeForTrace != baseMode)
                {
                    trace.BaseModeForTrace = baseMode;
                    trace.InvalidateNormalization();
                }
            }
        }

        public void SetPercentYScale(bool percentYScale)
        {
            foreach (TraceBase trace in _traces)
            {
                trace.PercentYScale = percentYScale;
            }
        }

        /// <summary>The largest base of the traces (0 with none).</summary>
        public double GetBase()
        {
            // Starting at 0 makes an empty graph, or one whose bases are all negative, return 0.
            // For example, bases of 500 and 1200 give 1200.
            double largest = 0;
            foreach (TraceBase trace in _traces)
            {
                largest = Math.Max(largest, trace.TraceBaseValue());
            }

            return largest;
        }

        public double GetBaseForTrace(int traceIndex)
        {
            // A position out of range gives 0 instead of throwing.
            return traceIndex >= 0 && traceIndex < _traces.Count ? _traces[traceIndex].TraceBaseValue() : 0;
        }

        public double GetMaxForTrace(int traceIndex)
        {
            return traceIndex >= 0 && traceIndex < _traces.Count ? _traces[traceIndex].MaximumYdataValue() : 0;
        }

        #endregion

        #region drawing

        public override void Draw(Graphics graphics)
        {
            Rectangle area = RectangleRegion;
            // With no graphics or an empty area, nothing is drawn and PlotRectangle and the cursor
            // regions keep their previous state.
            if (graphics == null || area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            Font font = _font ?? DrawFont ?? SystemFonts.DefaultFont;
            // The width of "W" is the unit for horizontal spacing and the line height is the unit
            // for vertical spacing.
            SizeF character = graphics.MeasureString("W", font);
            int lineHeight = (int)Math.Ceiling(font.GetHeight(graphics));
            // This works out to true only when TracesScaledSame is set, the traces are overlaid
            // and there are at least two of them.
            bool shareScale = TracesScaledSame && (_overlay || _traces.Count <= 1) && _traces.Count > 1;
            if (shareScale)
            {
                // Every trace is locked to the largest base so that they all plot on one y scale;
                // the finally block unlocks them even after an early return or an exception.
                double common = GetBase();
                foreach (TraceBase trace in _traces)
                {
                    trace.LockBase(common);
                }
            }

            try
            {
                // Example: a character 8 px wide, a line height of 14 and _yAxisWidth 0 give 8*7 +
                // 2*14 = 84 px. A hidden axis gives 8 px.
                int yAxisWidth = _showYAxis ? (int)(character.Width * (7 + _yAxisWidth)) + 2 * lineHeight : (int)character.Width;
                // With a line height of 14 this is 28 + 7 = 35 px, plus 14 when the axis has a
                // name; a hidden axis gets 7 px.
                int xAxisHeight = _showXAxis ? 2 * lineHeight + lineHeight / 2 + (string.IsNullOrEmpty(_xAxisName) ? 0 : lineHeight) : lineHeight / 2;
                int topGap = (int)(_topGapChars * lineHeight + _topGapPixels);
                int rightGap = (int)(_rightGapChars * character.Width);
                Rectangle plot = Rectangle.FromLTRB(area.Left + yAxisWidth, area.Top + topGap, area.Right - rightGap, area.Bottom - xAxisHeight);
                // A plot narrower or shorter than 4 px is not drawn at all, and PlotRectangle
                // keeps its previous value.
                if (plot.Width < 4 || plot.Height < 4)
                {
                    return;
                }

                PlotRectangle = plot;
                _clashBox.Clear();
                List<Rectangle> slices = LayoutTraces(plot, lineHeight);
                // Cursor regions are rebuilt on each draw. While the cursor is locked, both the
                // clearing and AddCursorRegion are skipped, so the earlier regions stay in place.
                if (Cursor != null && !Cursor.IsLocked)
                {
                    Cursor.Clear();
                }

                // The backdrop is filled before the traces so that they are drawn over it.
                if (_backdrop)
                {
                    using (Brush brush = new SolidBrush(_backdropColor))
                    {
                        graphics.FillRectangle(brush, plot);
                    }
                }

                // LayoutTraces returns exactly one slice per trace, in list order, so the indexes
                // line up.
                for (int i = 0; i < _traces.Count; i++)
                {
                    DrawTrace(graphics, font, i, slices[i], plot, lineHeight);
                }

                // With no traces, a 0 to 100 y axis and a cursor region with trace id -1 are still
                // produced for the empty plot.
                if (_traces.Count == 0)
                {
                    DrawYAxis(graphics, font, plot, new DoubleRange(0, 100), GetYAxisName(0));
                    AddCursorRegion(plot, area, null, -1, new DoubleRange(0, 100));
                }

                // The main x axis runs under the whole plot and is drawn after all the traces.
                if (_showXAxis)
                {
                    DrawXAxis(graphics, font, plot, _xAxisName, true);
                }

                // The amplifier bars are drawn last, on top of everything else.
                DrawAmplifier(graphics, font, plot);
            }
            finally
            {
                if (shareScale)
                {
                    foreach (TraceBase trace in _traces)
                    {
                        trace.UnlockBase();
                    }
                }
            }
        }

        /// <summary>
        /// The area of each trace: the whole plot when overlaid (stepped by elevation and skew),
        /// else equal slices from the top (or from the bottom with StackUp), a small gap between.
        /// </summary>
        private List<Rectangle> LayoutTraces(Rectangle plot, int lineHeight)
        {
            // Returns an empty list when there are no traces.
            List<Rectangle> slices = new List<Rectangle>();
            int count = _traces.Count;
            if (count <= 1 || _overlay)
            {
                // dx and dy are the step from one overlaid trace to the next. Example: a plot 400
                // px wide, skew 10 and two traces give dx = 400*10/100/2 = 20, so trace 0 spans
                // Left to Right-20 and trace 1 spans Left+20 to Right. Trace 0 keeps the plot
                // bottom and the last trace keeps the plot top. With zero elevation and skew,
                // every trace gets the whole plot.
                int dx = (int)(plot.Width * _skew / 100.0 / Math.Max(1, count));
                int dy = (int)(plot.Height * _elevation / 100.0 / Math.Max(1, count));
                for (int i = 0; i < count; i++)
                {
                    slices.Add(Rectangle.FromLTRB(plot.Left + i * dx, plot.Top + (count - 1 - i) * dy, plot.Right - (count - 1 - i) * dx, plot.Bottom - i * dy));
                }

                return slices;
            }

            // Between stacked slices, the gap leaves room for an x axis when each trace has its
            // own, and is otherwise half a line.
            int gap = _extraXAxes ? 2 * lineHeight + lineHeight / 2 : lineHeight / 2;
            // Example: a plot 300 px high, three traces and a gap of 7 give (300 - 14)/3 = 95 px
            // each, with tops at +0, +102 and +204. The pixel lost to integer division stays at
            // the bottom.
            int height = (plot.Height - gap * (count - 1)) / count;
            for (int i = 0; i < count; i++)
            {
                // StackUp reverses the positions so that the first trace takes the lowest slice.
                int position = StackUp ? count - 1 - i : i;
                int top = plot.Top + position * (height + gap);
                // The height is at least one pixel, so even a very cramped plot gives non-empty
                // rectangles.
                slices.Add(new Rectangle(plot.Left, top, plot.Width, Math.Max(1, height)));
            }

            return slices;
        }

        private void DrawTrace(Graphics graphics, Font font, int index, Rectangle slice, Rectangle plot, int lineHeight)
        {
            // Uses the trace's own x range if one was set, and the global range otherwise.
            TraceBase trace = _traces[index];
            DoubleRange xRange;
            if (!_traceXRanges.TryGetValue(index, out xRange))
            {
                xRange = new DoubleRange(_xStart, _xEnd);
            }

            // TraceNumber is reset to the list position on every draw, so it follows the current
            // order.
            trace.TraceNumber = index;
            // A Collision is created only when the trace has none, and it is then kept across
            // draws.
            if (trace.Collision == null)
            {
                trace.Collision = new Collision();
            }

            trace.ClashBox = _clashBox;
            trace.DrawFont = font;
            trace.Amplifier = Amplifier;
            trace.RectangleRegion = slice;
            // Labels may use the gap above the trace's area (up to three lines, within the graph).
            trace.LabelRectangleRegion = Rectangle.FromLTRB(slice.Left, Math.Max(RectangleRegion.Top, slice.Top - 3 * lineHeight), slice.Right, slice.Bottom);
            trace.ExponentialYScale = _exponentialYScale;
            // The scaling is read after ExponentialYScale has been set, so it reflects this draw's
            // setting.
            TraceBase.ScalingInfo scaling = trace.GetScalingMode();
            DoubleRange yData = new DoubleRange(scaling.ScaleFrom, scaling.ScaleTo);
            // Among overlaid traces, only the first draws gridlines and a y axis, so the shared
            // area gets them once; each stacked trace draws its own.
            bool firstOfOverlay = !_overlay || index == 0 || _traces.Count <= 1;
            // The axis shows the percent range when the trace uses a percent scale normalised to
            // its base. The cursor region below still gets the data range, so mouse values come
            // out as data.
            DoubleRange yAxisRange = trace.PercentYScale && scaling.NormalMode == NormalMode.PercentBase
                ? new DoubleRange(scaling.MinPercent, scaling.MaxPercent)
                : yData;
            // Gridlines are drawn before the trace so that the trace sits on top of them.
            if (firstOfOverlay && (HorizontalGridLines || VerticalGridLines))
            {
                DrawGridLines(graphics, font, slice, xRange, yAxisRange);
            }

            trace.Draw(graphics);
            if (_showYAxis && firstOfOverlay)
            {
                // The y axis name is looked up by list position, falling back to the name stored
                // under 0.
                DrawYAxis(graphics, font, slice, yAxisRange, GetYAxisName(index) ?? GetYAxisName(0));
            }

            // Only stacked slices that end above the plot bottom get their own x axis, since Draw
            // puts the main x axis under the plot.
            if (_extraXAxes && !_overlay && _traces.Count > 1 && slice.Bottom < plot.Bottom)
            {
                DrawXAxis(graphics, font, slice, null, false);
            }

            // The outer region spans the full graph width at the slice's height, so positions over
            // the y axis area still map to this trace.
            Rectangle outer = Rectangle.FromLTRB(RectangleRegion.Left, slice.Top, RectangleRegion.Right, slice.Bottom);
            AddCursorRegion(slice, outer, trace, trace.TraceId, yData);
        }

        private void AddCursorRegion(Rectangle inner, Rectangle outer, TraceBase trace, int traceId, DoubleRange yData)
        {
            if (Cursor == null || Cursor.IsLocked)
            {
                return;
            }

            // The empty plot's region uses the mass x type.
            CursorRegion.CursorInputType xType = trace == null ? CursorRegion.CursorInputType.CursorMass : trace.TraceXValueType();
            // The x limits are always the global range; the y limits are the trace's data range,
            // not its percent axis range.
            CursorRegion region = new CursorRegion(xType, CursorRegion.CursorInputType.CursorIntensity, _xStart, _xEnd, yData.Low, yData.High,
                CursorRegion.TraceType.DefaultTrace, 1.0, string.Empty, traceId)
            {
                Inner = inner,
                Outer = outer
            };
            Cursor.Add(region);
        }

        private Axis NewAxis(Font font)
        {
            // Each call builds a fresh axis with the graph's colours, thickness and region;
            // callers dispose it through using.
            return new Axis
            {
                DrawFont = font,
                LineColor = AxisLineColor,
                NameColor = AxisNameColor,
                ValueColor = AxisValueColor,
                LineThickness = AxisLineThickness,
                RectangleRegion = RectangleRegion
            };
        }

        private void DrawXAxis(Graphics graphics, Font font, Rectangle plot, string name, bool withName)
        {
            // The x axis sits below the plot by the offset in font heights.
            int offset = (int)(_xAxisOffsetChars * font.GetHeight(graphics));
            using (Axis axis = NewAxis(font))
            {
                axis.SetAxisPlace(plot.Left, plot.Bottom + offset, plot.Right, plot.Bottom + offset);
                axis.SetDataRange(_xStart, _xEnd, false);
                axis.TickAbove = false;
                axis.FirstCategory = FirstCategory;
                foreach (string label in _xTickLabels)
                {
                    axis.SetTickLabel(true, label);
                }

                if (withName && !string.IsNullOrEmpty(name))
                {
                    axis.SetName(name, 0, 1);
                }

                axis.Draw(graphics);
            }
        }

        private void DrawYAxis(Graphics graphics, Font font, Rectangle slice, DoubleRange range, string name)
        {
            // Example: an offset of 2 characters with a "W" 8 px wide moves the axis 8 px left of
            // the slice.
            int offset = (int)(_yAxisOffsetChars * graphics.MeasureString("W", font).Width / 2);
            using (Axis axis = NewAxis(font))
            {
                // The axis runs from the slice bottom to its top, so its low value is at the
                // bottom.
                axis.SetAxisPlace(slice.Left - offset, slice.Bottom, slice.Left - offset, slice.Top);
                axis.SetDataRange(range.Low, range.High, false);
                axis.TickLeft = true;
                axis.ExponentialScale = _exponentialYScale;
                if (!string.IsNullOrEmpty(name))
                {
                    // The name stands clear of the tick labels: its shift is counted in character
                    // widths, the longest label plus one and a half.
                    int labelChars = Math.Max(range.High.ToString("0.###").Length, range.Low.ToString("0.###").Length);
                    axis.SetName(name, Math.Min(9, labelChars) + 1.5, Math.Max(1, _overlay ? 1 : _traces.Count));
                }

                axis.Draw(graphics);
            }
        }

        private void DrawGridLines(Graphics graphics, Font font, Rectangle slice, DoubleRange xRange, DoubleRange yRange)
        {
            using (Axis xAxis = NewAxis(font))
            using (Axis yAxis = NewAxis(font))
            using (Pen pen = new Pen(Color.LightGray))
            {
                // Two axes are placed on the slice's bottom and left edges and flagged SetupOnly.
                // They are run through Draw before AxisBase.DrawGridLines uses them with a dotted
                // light-gray pen.
                xAxis.SetAxisPlace(slice.Left, slice.Bottom, slice.Right, slice.Bottom);
                xAxis.SetDataRange(xRange.Low, xRange.High, false);
                yAxis.SetAxisPlace(slice.Left, slice.Bottom, slice.Left, slice.Top);
                yAxis.SetDataRange(yRange.Low, yRange.High, false);
                yAxis.TickLeft = true;
                xAxis.SetupOnly = true;
                yAxis.SetupOnly = true;
                xAxis.Draw(graphics);
                yAxis.Draw(graphics);
                pen.DashStyle = DashStyle.Dot;
                // One delegate serves both the horizontal and the vertical lines.
                AxisBase.DrawLine drawLine = delegate(int x1, int y1, int x2, int y2) { graphics.DrawLine(pen, x1, y1, x2, y2); };
                AxisBase.DrawGridLines(xAxis, yAxis, drawLine, drawLine, HorizontalGridLines, VerticalGridLines, false, false);
            }
        }

        private void DrawAmplifier(Graphics graphics, Font font, Rectangle plot)
        {
            // Nothing is drawn when there is no amplifier or it is not Filled.
            if (Amplifier == null || !Amplifier.Filled())
            {
                return;
            }

            using (Pen pen = new Pen(AmplifyLineColor))
            using (Brush brush = new SolidBrush(AmplifyTextColor))
            {
                Amplifier.LinePen = pen;
                Amplifier.TextBrush = brush;
                Amplifier.DrawFont = font;
                Amplifier.RectangleRegion = plot;
                // The amplifier always gets the global x range.
                Amplifier.SetRange(_xStart, _xEnd);
                Amplifier.Draw(graphics);
                // The pen and brush references are cleared before the using blocks dispose them,
                // so the amplifier keeps no reference to disposed GDI+ objects.
                Amplifier.LinePen = null;
                Amplifier.TextBrush = null;
            }
        }

        #endregion

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                // The trace list is swapped for an empty one without disposing the traces, so any
                // later Draw draws an empty plot.
                _traces = new List<TraceBase>();
            }

            GC.SuppressFinalize(this);
        }
    }
}
