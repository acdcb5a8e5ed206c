/*
 * Holds the axis, scaling, x-range, marker and label settings of a mass-spectrum style plot and
 * pushes them into a Graph object when the plot is drawn. Most setters only store values in
 * fields. GraphPlotBaseDraw copies them onto _graph and _graphSplit and then calls DrawTiledGraph.
 * The Graph is built by CreateGraph; copies made through CopyFrom share that Graph and a one-slot
 * reference count, and Dispose releases the Graph only when the last sharer is disposed. Intensity
 * scaling lives in YAxisMinimum and _yAxisMaximum, read as percent of a base under PercentBase and
 * as raw intensity under Absolute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using ThermoFisher.CommonCore.PlotCore.Interfaces;
using System.Text;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Abstract plot layered on TiledGraph. Derived plots create the Graph through CreateGraph,
    /// feed it traces through SetTraces, and draw through Draw or GraphPlotBaseDraw. Most
    /// graph-facing methods do nothing while _graph is null, so their settings only reach the graph
    /// once one exists.
    /// </summary>
    public abstract class GraphPlotBase : TiledGraph, IDisposable, ICloneable
    {
        #region private fields

        /// <summary>
        /// Space kept right of the plot, in character widths, for labels that run past the last x
        /// value; GraphPlotBaseDraw passes it to Graph.SetSpacing.
        /// </summary>
        private double _rightGapChars;
        /// <summary>
        /// Space kept above the plot, measured in character heights; CalculateLabelGaps derives it
        /// from the height of a measured test label.
        /// </summary>
        private double _topGapChars;
        /// <summary>
        /// Extra pixels added to the top gap; CalculateLabelGaps sets it to the test label's margin
        /// plus 2.
        /// </summary>
        private double _topGapPixelAdjustment;
        /// <summary>
        /// Null until CreateGraph runs or CopyFrom takes the source's Graph, so every direct use of
        /// it needs a graph to exist first.
        /// </summary>
        private Graph _graph; // pointer to graph used by graph_report classes for messages, etc
        /// <summary>
        /// Built while _graph is still null; GraphPlotBaseDraw assigns the current graph to it at
        /// every draw, so it never keeps a stale reference.
        /// </summary>
        private GraphSplit _graphSplit;
        /// <summary>
        /// A single-element array, so that every copy increments and decrements the same slot
        /// instead of a private counter; null when no Graph has been created.
        /// </summary>
        private int[] _graphRefs; // count of plots sharing _graph, shared between copies

        /// <summary>
        /// Both box edges are set only by ProcessBoxRequired and read only by DrawProcessBox.
        /// </summary>
        private double _startBox; // process box left edge in Mass
        private double _endBox; // process box right edge in Mass

        /// <summary>
        /// Once true, a second Dispose call skips the release steps, so the shared reference count
        /// is not decremented twice.
        /// </summary>
        private bool _disposed; // Finalizer call tracker

        #endregion private fields

        #region overridden methods

        /// <summary>
        /// Derived plots implement the copy; the protected copy constructor gives them all base
        /// settings plus a shared Graph to build on.
        /// </summary>
        public abstract Object Clone();

        #endregion overridden methods

        #region gpb ctors/dtor

        /// <summary>
        /// Read by AxisNameIfShown: Never hides an axis name, OnPrint shows it only while
        /// IsPrinting is true, and Always shows it.
        /// </summary>
        public enum Named { Never, OnPrint, Always };

        /// <summary>
        /// Sets up a plot with no Graph yet: percent scaling from 0 to 100, full x range, all axes
        /// and names shown, and no process box.
        /// </summary>
        protected GraphPlotBase()
        {
            TraceTopTitleLines = 0;
            // Whatever font GraphFont holds when Dispose(true) runs is disposed, so this font is
            // owned by the plot.
            GraphFont = new Font("Arial", 12);
            // _graph is null at this point; the real graph is assigned to the split on each draw.
            _graphSplit = new GraphSplit(_graph, 1, false, true);
            SetContained(_graphSplit);
            XNameFrequency = Named.Always;
            YNameFrequency = Named.Always;
            ZAxisNameType = Named.Always;
            ShowXAxis = true;
            ShowYAxis = true;
            ShowZAxis = true;
            // These character offsets take effect only once SetAxisOffsets or SetAxisOffsetsFlags
            // turns on _offsetXaxis or _offsetYaxis; otherwise GraphPlotBaseDraw sends 0.
            _xaxisOffsetInCharacters = 0.2;
            _yaxisOffsetInCharacters = 1.0;
            _xEnd = 1;
            _isPlotFromStart = true;
            _isPlotToEnd = true;
            // Used only while _isXaxisSplit is true and the graph does not report shared scaling.
            NumberOfXAxisSplits = 2; // default
            _topGapChars = 1.0; // default
            _rightGapChars = 1; // default is just one character for overflowing labels in x, but y is one line high by default
            _baseMode = BaseMode.LargestAltRange; // default is base over range of traces
            // Passed to the graph as TracesScaledSame on every draw.
            _scaleAllSame = true;
            // Sets PercentBase with a 0 to 100 window, the same values the field initializers
            // already give.
            ResetNormalization(); // set percent base as default
            _noProcessBox = true;
            _percentYScale = true; // percent is default
            _globalYLabel = true;
        }

        /// <summary>
        /// Runs none of the default constructor's setup; every setting comes from CopyFrom, and a
        /// null source leaves only the field initializers.
        /// </summary>
        protected GraphPlotBase(GraphPlotBase graphReportToCopy)
        {
            CopyFrom(graphReportToCopy);
        }

        ~GraphPlotBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Copies the source's settings into this plot; a null source is ignored. The marker lists,
        /// amplifier and split are rebuilt, while the Graph, cursor input and peak label builder
        /// are the source's own objects.
        /// </summary>
        protected void CopyFrom(GraphPlotBase graphReportToCopy)
        {
            if (graphReportToCopy == null)
            {
                return;
            }

            // New list objects, so adding or removing markers on the copy leaves the source's
            // lists unchanged.
            _annotationMarkerList = new GraphicMarkerList(graphReportToCopy._annotationMarkerList);
            _pPDEnvelopeMarkerList = new GraphicMarkerList(graphReportToCopy._pPDEnvelopeMarkerList);
            // The list is new, but it holds the same IonMarker references as the source.
            _ionMarkerList = new List<IonMarker>(graphReportToCopy._ionMarkerList);
            _ionMarkers = new IonMarker(graphReportToCopy._ionMarkers);

            _amplifier = new Amplify(graphReportToCopy._amplifier);

            _xAxisName = graphReportToCopy._xAxisName;

            // graph report
            _graphSplit = new GraphSplit(_graph, 1, false, true);
            // A fresh split is built for the copy, rather than sharing the source's split, and is
            // passed with the source to the other CopyFrom overload.
            CopyFrom(graphReportToCopy, _graphSplit);

            XNameFrequency = graphReportToCopy.XNameFrequency;
            YNameFrequency = graphReportToCopy.YNameFrequency;
            ZAxisNameType = graphReportToCopy.ZAxisNameType;

            ShowXAxis = graphReportToCopy.ShowXAxis;
            ShowYAxis = graphReportToCopy.ShowYAxis;
            ShowZAxis = graphReportToCopy.ShowZAxis;
            _offsetXaxis = graphReportToCopy._offsetXaxis;
            _offsetYaxis = graphReportToCopy._offsetYaxis;
            _xaxisOffsetInCharacters = graphReportToCopy._xaxisOffsetInCharacters;
            _yaxisOffsetInCharacters = graphReportToCopy._yaxisOffsetInCharacters;
            _xStart = graphReportToCopy._xStart;
            _xEnd = graphReportToCopy._xEnd;
            _isXaxisSplit = graphReportToCopy._isXaxisSplit;
            NumberOfXAxisSplits = graphReportToCopy.NumberOfXAxisSplits; // 0 = unset
            _baseMode = graphReportToCopy._baseMode;
            _normalMode = graphReportToCopy._normalMode;
            _sharedNormalMode = graphReportToCopy._sharedNormalMode;
            _sharedPercentYScale = graphReportToCopy._sharedPercentYScale;
            _scaleAllSame = graphReportToCopy._scaleAllSame;
            YAxisMinimum = graphReportToCopy.YAxisMinimum;
            _yAxisMaximum = graphReportToCopy._yAxisMaximum;
            _rightGapChars = graphReportToCopy._rightGapChars;
            _topGapChars = graphReportToCopy._topGapChars;
            _topGapPixelAdjustment = graphReportToCopy._topGapPixelAdjustment;

            _isPlotFromStart = graphReportToCopy._isPlotFromStart;
            _isPlotToEnd = graphReportToCopy._isPlotToEnd;
            _amplifier.DrawFont = GraphFont; // new font
            // The name arrays are readonly and belong to each plot, so their elements are copied
            // one by one.
            _yAxisName[0] = graphReportToCopy._yAxisName[0]; // the names as passed in from the user
            _yAxisName[1] = graphReportToCopy._yAxisName[1];
            _zAxisName[0] = graphReportToCopy._zAxisName[0];
            _zAxisName[1] = graphReportToCopy._zAxisName[1];

            // The process box is not carried over, and neither are its edges; a copy shows one
            // only after its own ProcessBoxRequired call.
            _noProcessBox = true;

            _percentYScale = graphReportToCopy._percentYScale;

            _globalYLabel = graphReportToCopy._globalYLabel;
            // The Graph reference is shared with the source, not recreated. Both plots then draw
            // through the same Graph object, which is disposed when the last plot sharing it is disposed.
            _graph = graphReportToCopy._graph;
            // Shares the counter array itself. A graph created with count 1 reaches 2 after one
            // copy, so it is disposed only after both plots are disposed.
            _graphRefs = graphReportToCopy._graphRefs;
            // A source that never created a Graph has no counter, so nothing is counted.
            if (_graphRefs != null)
            {
                _graphRefs[0]++;
            }
            _xMin = graphReportToCopy._xMin;
            _xMax = graphReportToCopy._xMax;
            // The same CursorInput object now serves both plots.
            CursorTranslator = graphReportToCopy.CursorTranslator;
            _peakLabelBuilderInterface = graphReportToCopy._peakLabelBuilderInterface;
            TraceTopTitleLines = graphReportToCopy.TraceTopTitleLines;
            _axisValueColor = graphReportToCopy._axisValueColor;
            _axisLineThickness = graphReportToCopy._axisLineThickness;
            _axisLineColor = graphReportToCopy._axisLineColor;
            _axisNameColor = graphReportToCopy._axisNameColor;
            _horizontalGridlines = graphReportToCopy._horizontalGridlines;
            _verticalGridlines = graphReportToCopy._verticalGridlines;
        }

        #endregion gpb ctors/dtor

        #region scaling methods and properties

        /// <summary>
        /// Sets percent scaling on one trace of the graph. An index at or past the trace count is
        /// ignored; a graph must exist, because _graph is read directly.
        /// </summary>
        public void SetPercentYScale(bool hasPercentYScale, int trace)
        {
            List<TraceBase> traces = _graph.Traces;
            int count = traces.Count;
            if (trace < count)
            {
                traces[trace].PercentYScale = hasPercentYScale;
            }
        }

        /// <summary>
        /// Once a trace is marked with custom units, GraphPlotBaseDraw uses this name as its y axis
        /// name in place of the configured names, whatever YNameFrequency says.
        /// </summary>
        public void SetCustomAxisName(int trace, string name)
        {
            List<TraceBase> traces = _graph.Traces;
            int count = traces.Count;
            if (trace < count)
            {
                traces[trace].HasCustomUnits = true;
                traces[trace].CustomUnits = name;
            }
        }

        /// <summary>
        /// Returns an empty string when the trace index is out of range or the trace has no custom
        /// units.
        /// </summary>
        public string GetCustomAxisName(int trace)
        {
            return CustomAxisName(trace);
        }

        #endregion scaling methods and properties

        #region annotation methods and properties

        /// <summary>
        /// Annotations added here follow later font changes through AssignFont.
        /// </summary>
        public void AddAnnotation(TextLabel annotationItem)
        {
            _annotationList.Add(annotationItem);
        }

        public virtual void ClearAnnotation()
        {
            _annotationList.Clear();
        }

        #endregion annotation methods and properties

        #region axis methods and properties

        /// <summary>
        /// Each character offset is applied at draw time only when its flag is true; otherwise that
        /// axis gets an offset of 0.
        /// </summary>
        public void SetAxisOffsets(bool xAxisOffset, double x, bool yAxisOffset, double y)
        {
            _offsetXaxis = xAxisOffset;
            _xaxisOffsetInCharacters = x;
            _offsetYaxis = yAxisOffset;
            _yaxisOffsetInCharacters = y;
        }

        /// <summary>
        /// Changes only the flags and keeps the character counts set earlier or by the constructor.
        /// </summary>
        public void SetAxisOffsetsFlags(bool xAxisOffset, bool yAxisOffset)
        {
            _offsetXaxis = xAxisOffset;
            _offsetYaxis = yAxisOffset;
        }

        public bool IsXAxisOffset()
        {
            return _offsetXaxis;
        }

        public bool IsYAxisOffset()
        {
            return _offsetYaxis;
        }

        /// <summary>
        /// Leaves the pixel adjustment as it was.
        /// </summary>
        public void SetLabelGaps(double rightGap, double topGap)
        {
            _rightGapChars = rightGap;
            _topGapChars = topGap;
        }

        public void SetLabelGaps(double rightGap, double topGap, int marginPixels)
        {
            _rightGapChars = rightGap;
            _topGapChars = topGap;
            _topGapPixelAdjustment = marginPixels;
        }

        #endregion axis methods and properties

        #region normalization methods and properties

        /// <summary>
        /// Converts the y window to raw intensity for one trace. Under PercentBase it scales the
        /// percent limits by the trace's base: a window of 0 to 50 with base 2e6 gives 0 to 1e6. If
        /// there is no graph or the base is 0, it returns 0..0. Under Absolute the limits are
        /// returned as stored. Any other mode gives 0..0.
        /// </summary>
        public DoubleRange TraceAbsoluteIntensityRange(int traceId)
        {
            var range = new DoubleRange(0, 0);

            // if we are not normalized on one trace, setup a range for just the one trace and calculate the
            // base for the set of traces to put the range in terms equal to the rest of the traces
            if (NormalMode == NormalMode.PercentBase)
            {
                if (_graph != null)
                {
                    double baseValue = _graph.GetBaseForTrace(traceId);
                    if (baseValue != 0)
                    {
                        range.Low = (YAxisMinimum / 100) * baseValue;
                        range.High = (_yAxisMaximum / 100) * baseValue;
                    }
                }
            }
            else if (NormalMode == NormalMode.Absolute)
            {
                range.Low = YAxisMinimum;
                range.High = YAxisMaximum;
            }
            return range;
        }

        /// <summary>
        /// Replaces the mode and the y window but keeps the base mode and the scale-all-same
        /// setting.
        /// </summary>
        public void SetNormalization(NormalMode inNormalMode, double baseMinY, double baseMaxY)
        {
            _normalMode = inNormalMode;
            YAxisMinimum = baseMinY;
            _yAxisMaximum = baseMaxY;
        }

        public void SetNormalization(NormalMode inNormalMode, BaseMode inBaseMode, bool inScaleAllSame, double inBaseMinY, double inBaseMaxY)
        {
            _normalMode = inNormalMode;
            _baseMode = inBaseMode; // should become obselete
            _scaleAllSame = inScaleAllSame;
            YAxisMinimum = inBaseMinY;
            _yAxisMaximum = inBaseMaxY;
        }

        /// <summary>
        /// Returns the stored window as it stands, in percent or in raw units depending on
        /// NormalMode.
        /// </summary>
        public DoubleRange NormalizationRange()
        {
            return new DoubleRange { Low = YAxisMinimum, High = _yAxisMaximum };
        }

        /// <summary>
        /// Resets both axes: the x range returns to full data (flags only), and the y window
        /// returns to percent 0 to 100.
        /// </summary>
        public virtual void ResetScaling()
        {
            RangeFull(); // reset to full screen
            ResetNormalization();
        }

        public void ResetNormalization()
        {
            _normalMode = NormalMode.PercentBase;
            YAxisMinimum = 0;
            _yAxisMaximum = 100;
        }

        /// <summary>
        /// Maps the base mode onto the split: only LargestDisplayed normalizes each split on its
        /// own; LargestAltRange and LargestData normalize all splits the same. Other values leave
        /// NormalizeSame unchanged. The percent flag reaches the graph only while
        /// SharedPercentYScale is true; the base mode and exponential scaling are always sent when
        /// a graph exists.
        /// </summary>
        public virtual void SetTraceBaseModes()
        {
            switch (_baseMode)
            {
                case BaseMode.LargestDisplayed:
                    _graphSplit.NormalizeSame = false;
                    break;

                case BaseMode.LargestAltRange:
                    _graphSplit.NormalizeSame = true;
                    break;

                case BaseMode.LargestData:
                    _graphSplit.NormalizeSame = true;
                    break;
            }
            if (_graph != null)
            {
                if (_sharedPercentYScale)
                {
                    _graph.SetPercentYScale(_percentYScale);
                }
                _graph.SetBaseMode(_baseMode);
                _graph.SetExponentialYScale(ExponentialYScale);
            }
        }

        /// <summary>
        /// Turns an absolute y window into percent of the graph's current base. With base 4e5 and a
        /// window of 0 to 2e5, the factor is 100/4e5, so the window becomes 0 to 50. A base of 0
        /// leaves the absolute window in place. It needs a graph, because _graph is read directly.
        /// </summary>
        public virtual void ConvertGraphAbsScaling()
        {
            if (NormalMode == NormalMode.Absolute)
            {
                double newBase = _graph.GetBase();
                if (newBase != 0)
                {
                    double conversion = 100 / newBase;
                    NormalMode = NormalMode.PercentBase;
                    YAxisMinimum = YAxisMinimum * conversion;
                    _yAxisMaximum = _yAxisMaximum * conversion;
                }
            }
        }

        #endregion normalization methods and properties

        #region splits methods and properties

        /// <summary>
        /// When split is false, the stored count is kept but ignored by GraphPlotBaseDraw, which
        /// then uses a single split.
        /// </summary>
        public void SetSplits(bool split, int splits)
        {
            _isXaxisSplit = split;
            NumberOfXAxisSplits = splits;
        }

        #endregion splits methods and properties

        #region plotrange methods and properties

        /// <summary>
        /// True only when both ends of the x range are pinned to the data limits.
        /// </summary>
        public bool PlotIsFullRange
        {
            get { return (_isPlotToEnd && _isPlotFromStart); }
        }

        /// <summary>
        /// Returns true only if a flag changed. It moves no x value itself; UpdateRangePlotLimits
        /// later snaps _xStart and _xEnd to _xMin and _xMax based on these flags.
        /// </summary>
        public virtual bool RangeFull()
        {
            if (!_isPlotFromStart || !_isPlotToEnd)
            {
                _isPlotFromStart = true;
                _isPlotToEnd = true;
                return true;
            }
            return false;
        }

        #endregion plotrange methods and properties

        #region ftfont and TraceView methods and properties

        /// <summary>
        /// After the limits change, the current GraphFont is reapplied so the graph, amplifier and
        /// annotations all use it.
        /// </summary>
        public void SetFontAttributes(string faceName, double minFontSize, double maxFontSize)
        {
            SetFontLimits(faceName, minFontSize, maxFontSize);
            AssignFont(GraphFont);
        }

        /// <summary>
        /// Replaces GraphFont and spreads it to the graph, the amplifier and every annotation
        /// label. Dispose(true) later disposes whichever font was assigned last.
        /// </summary>
        public virtual void AssignFont(Font font)
        {
            GraphFont = font;
            if (_graph != null)
            {
                _graph.SetFont(font);
            }

            if (_amplifier != null)
            {
                _amplifier.DrawFont = font;
            }

            foreach (TextLabel annotation in _annotationList)
            {
                annotation.DrawFont = font;
            }
        }

        #endregion ftfont and TraceView methods and properties

        #region drawing

        public virtual void Draw(Graphics graphics)
        {
            GraphPlotBaseDraw(graphics);
        }

        /// <summary>
        /// Rebuilds the red process box in the annotation markers. The box is built with a None end
        /// symbol, and removing markers of that symbol type first keeps a single box across
        /// repeated draws. A missing marker list makes the call a no-op.
        /// </summary>
        public void DrawProcessBox()
        {
            if (_graph != null)
            {
                double currentBase = _graph.GetBase();
                if (_annotationMarkerList == null)
                {
                    return;
                }

                // remove old process box
                _annotationMarkerList.Remove(Symbol.SymbolType.None);

                // Spans x from _startBox to _endBox and intensity from 0 to the graph's current
                // base on an absolute scale, so the box rises to the base intensity.
                var markerBox = new GraphicMarker // annotations
                {
                    MarkerStyle = GraphicMarker.Style.Rectangle,
                    IntensityScale = GraphicMarker.ScaleType.Absolute,
                    Behind = false,
                    StartIntensity = 0,
                    EndIntensity = currentBase,
                    StartPosition = _startBox,
                    EndPosition = _endBox,
                    TraceMarkerDrawnOn = 0,
                    Outline = true,
                    Fill = false,
                    LineColor = Color.Red,
                    FillColor = Color.Red,
                    SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
                    IdValue = 0,
                    FillDirection = GraphicMarker.FillDirectionType.FillUp,
                    GroupName = string.Empty
                };

                _annotationMarkerList.Add(markerBox);
            }
        }

        /// <summary>
        /// Turns the process box on; it is drawn from then on during every unsuppressed
        /// GraphPlotBaseDraw.
        /// </summary>
        public void ProcessBoxRequired(double xStartPoint, double xEndPoint)
        {
            _noProcessBox = false;
            _startBox = xStartPoint;
            _endBox = xEndPoint;
        }

        #endregion drawing

        #region panning

        /// <summary>
        /// Stores the new window, sends it to the graph with a 0..0 alternate range, and recomputes
        /// the full-range flags by exact comparison. For example, Low equal to _xMin makes
        /// IsPlotFromStart true.
        /// </summary>
        public void UpdateXRange(DoubleRange range)
        {
            _xStart = range.Low;
            _xEnd = range.High;
            SetXRange(XAxisDataStart, XAxisDataEnd, 0, 0);

            IsPlotFromStart = (_xStart == _xMin);
            IsPlotToEnd = (_xEnd == _xMax);
        }

        /// <summary>
        /// Pans within the full data limits _xMin to _xMax.
        /// </summary>
        public void PanXRange(double percentage, bool toLowerRange)
        {
            PanXRange(percentage, toLowerRange, new DoubleRange(_xMin, _xMax));
        }

        public void PanXRange(double percentage, bool toLowerRange, DoubleRange limits)
        {
            // Range returns a new DoubleRange, so panning it changes nothing until UpdateXRange
            // stores the result.
            DoubleRange n = Range;
            n.Pan(percentage, toLowerRange, limits);
            UpdateXRange(n);
        }

        /// <summary>
        /// Keeps the current width and shifts the window so that it starts at start: a range of
        /// 100..200 with start 150 shifts by 50, which gives 150..250 within the limits handed to
        /// Pan.
        /// </summary>
        public void PanXRange(double start, double end, DoubleRange limits)
        {
            DoubleRange d = Range;
            d.Pan(start - d.Low, limits);
            UpdateXRange(d);
        }

        public void PanXRange(double start, double end)
        {
            PanXRange(start, end, new DoubleRange(_xMin, _xMax));
        }

        #endregion panning

        #region annotations

        #region markers

        #endregion markers

        #region cursors

        /// <summary>
        /// The cursor input is stored even without a graph, so a Graph created later by CreateGraph
        /// receives it.
        /// </summary>
        public void AssignCursorInput(CursorInput cursorInput)
        {
            if (_graph != null)
            {
                _graph.Cursor = cursorInput;
            }
            CursorTranslator = cursorInput;
        }

        /// <summary>
        /// Clears the cursor's contents but keeps CursorTranslator assigned.
        /// </summary>
        public void ClearCursorInput()
        {
            if (_graph != null)
            {
                _graph.ClearCursorInput();
            }
            if (CursorTranslator != null)
            {
                CursorTranslator.Clear();
            }
        }

        #endregion cursors

        #endregion annotations

        #region zoom

        public bool ExpandVertical()
        {
            return ExpandVertical(2.0);
        }

        /// <summary>
        /// Zooms the y window in by lowering its top in percent units. A non-percent mode is first
        /// reset to 0 to 100. A span already at 0.1 (within 0.001) returns false; otherwise 0..100
        /// with factor 2 becomes 0..50, and a span of 0.15 halved to 0.075 is raised to the 0.1
        /// floor. YAxisMinimum stays fixed.
        /// </summary>
        public bool ExpandVertical(Double factor)
        {
            if (NormalMode != NormalMode.PercentBase)
            {
                ResetNormalization();
            }
            double range = _yAxisMaximum - YAxisMinimum;
            const double tolerance = 0.001;
            if ((range <= (0.1 + tolerance)) && (range >= (0.1 - tolerance)))
            {
                return false;
            }

            range = range / factor;
            if (range < 0.1)
            {
                range = 0.1;
            }
            _yAxisMaximum = YAxisMinimum + range;

            return true;
        }

        public bool ContractVertical()
        {
            return ContractVertical(2.0);
        }

        /// <summary>
        /// Zooms the y window out by raising its top. A non-percent mode is reset to 0 to 100 and
        /// reports true at once. A top already at 100 (within 0.01) returns false. Otherwise 0..25
        /// with factor 2 becomes 0..50, and 0..60 would reach 120, so it is clamped to 100.
        /// </summary>
        public bool ContractVertical(double factor)
        {
            if (_normalMode != NormalMode.PercentBase)
            {
                ResetNormalization();
                return true;
            }

            double range = _yAxisMaximum - YAxisMinimum;
            if (Math.Abs(_yAxisMaximum - 100) < 0.01)
            {
                return false;
            }

            _yAxisMaximum = YAxisMinimum + (range * factor);
            if (_yAxisMaximum > 100)
            {
                _yAxisMaximum = 100;
            }

            return true;
        }

        public bool ExpandHorizontal()
        {
            return ExpandHorizontal(2.0);
        }
        /// <summary>
        /// range is half the new width: 100..500 with factor 2 gives 400/4 = 100 around center 300,
        /// so the window becomes 200..400. Both ends are clamped to the data limits, the flags are
        /// recomputed, and the result is always true.
        /// </summary>
        public bool ExpandHorizontal(double factor)
        {
            double range = (_xEnd - _xStart) / (2.0 * factor);
            double center = (_xEnd + _xStart) / 2;

            _xStart = Math.Max(_xMin, center - range);
            _xEnd = Math.Min(_xMax, center + range);
            IsPlotFromStart = (_xStart == _xMin);
            IsPlotToEnd = (_xEnd == _xMax);

            return true;
        }

        /// <summary>
        /// Doubles the window around its center: 200..400 has center 300 and half-width 200, so it
        /// becomes 100..500, clamped to _xMin and _xMax. Always returns true.
        /// </summary>
        public bool ContractHorizontal()
        {
            double range = _xEnd - _xStart;
            double center = _xStart + (_xEnd - _xStart) / 2;
            _xStart = Math.Max(_xMin, center - range);
            _xEnd = Math.Min(_xMax, center + range);

            IsPlotFromStart = (_xStart == _xMin);
            IsPlotToEnd = (_xEnd == _xMax);

            return true;
        }

        #endregion zoom

        #region markers

        /// <summary>
        /// All the marker edit methods below return false whatever they change.
        /// </summary>
        public bool ClearMarkers()
        {
            _annotationMarkerList.Clear();
            return false;
        }

        public bool RemoveMarker(String markerName)
        {
            _annotationMarkerList.Remove(markerName);
            return false;
        }

        public bool RemoveMarker(String markerName, int traceId)
        {
            _annotationMarkerList.Remove(markerName, traceId);
            return false;
        }

        public bool AddMarker(GraphicMarkerBase marker)
        {
            _annotationMarkerList.Add(marker);
            return false;
        }

        public bool AddEnvelopeMarker(GraphicMarkerBase marker)
        {
            _pPDEnvelopeMarkerList.Add(marker);
            return false;
        }

        /// <summary>
        /// Passes the amplifier so the hit test matches the amplified drawing of the markers.
        /// </summary>
        public GraphicMarkerBase HitTest(Graphics graphics, Point point, CursorRegion region, int traceId)
        {
            return _annotationMarkerList.HitTest(graphics, point.X, point.Y, Amplifier, region, traceId);
        }

        protected bool NormalModeChanged
        {
            get { return _normalModeUpdated; }
        }

        /// <summary>
        /// A one-shot value: after SetIntensityRange(DoubleRange, NormalMode) it returns the saved
        /// previous mode once and clears the flag; otherwise it returns active unchanged.
        /// </summary>
        protected NormalMode NormalModeReset(NormalMode active)
        {
            if (_normalModeUpdated)
            {
                _normalModeUpdated = false;
                return _previousNormalMode;
            }
            return active;
        }

        /// <summary>
        /// Records the mode to restore through NormalModeReset, then switches to an absolute
        /// window.
        /// </summary>
        public void SetIntensityRange(DoubleRange absRange, NormalMode previousNormalMode)
        {
            _normalModeUpdated = true;
            _previousNormalMode = previousNormalMode;
            SetIntensityRange(absRange.Low, absRange.High);
        }

        /// <summary>
        /// Switches to an absolute intensity window. It returns true when the minimum, maximum or
        /// mode differed; the doubles are compared exactly.
        /// </summary>
        public bool SetIntensityRange(double startIntensity, double endIntensity)
        {
            bool changed = false;
            if ((YAxisMinimum != startIntensity) || (_yAxisMaximum != endIntensity) || (_normalMode != NormalMode.Absolute))
            {
                // set default intensity scaling to full absolute scale for marker
                YAxisMinimum = startIntensity;
                _yAxisMaximum = endIntensity;
                _normalMode = NormalMode.Absolute;
                changed = true;
            }
            return changed;
        }

        #endregion markers

        #region GraphReport delegations
        #region delegation to graph

        public void SetScreenPercentageAllowed(double labelWidthPercentage)
        {
            if (_graph != null)
            {
                _graph.ScreenPercentageAllowed = labelWidthPercentage;
            }
        }

        /// <summary>
        /// Returns 0 when there is no graph, the same value a zero base gives.
        /// </summary>
        public double BaseForTrace(int traceIndex)
        {
            if (_graph != null)
            {
                return _graph.GetBaseForTrace(traceIndex);
            }
            return 0.0;
        }

        public void SetRightTitleSplit(string split, int numberOfLines)
        {
            if (_graph != null)
            {
                _graph.SetRightTitleSplit(split, numberOfLines);
            }
        }

        public void SetBackdrop(bool showBackdrop, Color color)
        {
            if (_graph != null)
            {
                _graph.SetBackdrop(showBackdrop, color);
            }
        }

        public void SetYAxisWidth(double yAxisWidth)
        {
            if (_graph != null)
            {
                _graph.SetYAxisWidth(yAxisWidth);
            }
        }

        public void SetStackUp(bool stackUp)
        {
            if (_graph != null)
            {
                _graph.StackUp = stackUp;
            }
        }

        /// <summary>
        /// Clears any category labels first, so a null labels array leaves the axis disabled before
        /// the exception. Null entries are skipped, and the rest go to the graph in array order. A
        /// graph must exist.
        /// </summary>
        public void EnableCategoryAxis(int firstCategory, string[] labels)
        {
            DisableCategoryAxis();
            if (labels == null)
            {
                throw new ArgumentNullException("labels");
            }

            foreach (string label in labels)
            {
                if (label != null)
                {
                    _graph.SetXTickLabel(true, label);
                }
            }
            _graph.FirstCategory = firstCategory;
        }

        public void DisableCategoryAxis()
        {
            _graph.SetXTickLabel(false, string.Empty);
        }
        #endregion delegation to graph

        /// <summary>
        /// When the cursor finds a region at the new x value, this turns off the plot rectangle
        /// update and returns only the part that needs redrawing: from the old x position to the
        /// inner right edge, one pixel wider and taller. For example, old x at pixel 300 with inner
        /// right at 500 gives width 201. Otherwise it returns the whole plot rectangle.
        /// </summary>
        public Rectangle AxisUpdateNeeded(double lastXValueOld, double lastXValueNew)
        {
            // only handles case where cursor exists
            if (CursorTranslator != null)
            {
                CursorRegion foundRegion = CursorTranslator.Find(lastXValueNew, CursorPick.Style.WideVertical, CursorRegion.TraceType.DefaultTrace);
                if (foundRegion != null)
                {
                    UpdatePlotRectangle = false;
                    Rectangle rectangleRegion = new Rectangle
                    {
                        X = foundRegion.XCoordinateAtValue(lastXValueOld),
                        Y = foundRegion.Inner.Top
                    };
                    Rectangle inner = foundRegion.Inner;
                    rectangleRegion.Width = (inner.Right - rectangleRegion.X) + 1;
                    rectangleRegion.Height = (inner.Height) + 1;  // +1 makes it work
                    return rectangleRegion;
                }
            }
            return _graph.PlotRectangle;
        }

        public void CopyToClipboard()
        {
            // Copies at the plot's current on-screen size.
            Rectangle region = RectangleRegion;
            CopyToClipboard(region.Width, region.Height);
        }

        /// <summary>
        /// Draws the plot into a white bitmap of the given size and puts it on the clipboard.
        /// Nothing is rendered without a CursorTranslator. The cursor is locked while
        /// RectangleRegion is swapped to the bitmap bounds and back, so on-screen cursor positions
        /// stay where they were. The WinForms Clipboard calls need an STA thread.
        /// </summary>
        public void CopyToClipboard(int width, int height)
        {
            Clipboard.Clear(); // this was not being called, but is required as seen by some clients
            if (CursorTranslator != null)
            {
                CursorTranslator.Lock(); // so there is no difference in screen location
                Rectangle saveRegion = RectangleRegion;
                using (var image = new Bitmap(width, height))
                {
                    using (Graphics bitmapGraphics = Graphics.FromImage(image))
                    {
                        RectangleRegion = new Rectangle(0, 0, width, height);
                        bitmapGraphics.Clear(Color.White);
                        Draw(bitmapGraphics);
                        Clipboard.SetImage(image);
                        RectangleRegion = saveRegion;
                    }
                }
                CursorTranslator.Unlock();
            }
        }


        #endregion GraphReport delegations

        #region IDisposable
        /// <summary>
        /// Standard dispose pattern: the shared Graph and the font are released here, and the
        /// finalizer is skipped.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable

        #region axis names

        // start/end of y axis label text
        public void SetYAxis(bool show, String name, Named named, NameIndex index)
        {
            // index chooses the relative (0) or absolute (1) slot; the frequency applies to both y
            // names.
            ShowYAxis = show;
            _yAxisName[(int)index] = name;
            YNameFrequency = named;
        }

        /// <summary>
        /// Same slot rule as SetYAxis, for the z axis names.
        /// </summary>
        public void SetZAxis(bool show, String name, Named named, NameIndex index)
        {
            ShowZAxis = show;
            _zAxisName[(int)index] = name;
            ZAxisNameType = named;
        }

        public void SetXAxisLabels(String xAxisLabel)
        {
            _xAxisName = xAxisLabel;
        }

        public void SetYAxisAbsoluteLabels(String yAxisAbsoluteLabel)
        {
            // Slot 1 holds the absolute name and slot 0 the relative one, matching NameIndex.
            _yAxisName[1] = yAxisAbsoluteLabel;
        }

        public void SetYAxisRelativeLabels(String yAxisRelativeLabel)
        {
            _yAxisName[0] = yAxisRelativeLabel;
        }

        public void SetZAxisAbsoluteLabels(String zaxisAbsoluteLabel)
        {
            _zAxisName[1] = zaxisAbsoluteLabel;
        }

        public void SetZAxisRelativeLabels(String zAxisRelativeLabel)
        {
            _zAxisName[0] = zAxisRelativeLabel;
        }

        /// <summary>
        /// Passing null for a name keeps its current value, so one call can change any subset of
        /// the labels.
        /// </summary>
        public void SetAxesLabels(String xName, String yNameAbsolute, String yNameRelative, String zNameAbsolute, String zNameRelative)
        {
            if (xName != null)
            {
                _xAxisName = xName;
            }
            if (yNameAbsolute != null)
            {
                _yAxisName[1] = yNameAbsolute; // pass null when not changing any label
            }
            if (yNameRelative != null)
            {
                _yAxisName[0] = yNameRelative;
            }
            if (zNameAbsolute != null)
            {
                _zAxisName[1] = zNameAbsolute;
            }
            if (zNameRelative != null)
            {
                _zAxisName[0] = zNameRelative;
            }
        }
        #endregion axis names

        #region internal
        /// <summary>
        /// Pushes every stored setting into the graph and draws it. Missing graphics or a missing
        /// graph returns at once. The appearance settings are copied even while IsSuppressed is
        /// true; scaling, names, spacing, range, process box and drawing happen only when it is
        /// false.
        /// </summary>
        internal void GraphPlotBaseDraw(Graphics graphics)
        {
            if (graphics == null)
            {
                return;
            }

            if (_graph == null)
            {
                return;
            }
            int traceCount = _graph.GetTraceCount();

            // all of these have no affect on nor do they need to be stored
            _graph.TraceTopTitleLines = TraceTopTitleLines;
            _graph.CenterTraceTopTitle = CenterTraceTopTitle;
            // Gives the split the current graph, which may have been null when the split was
            // built.
            _graphSplit.Graph = _graph;
            _graph.AxisNameColor = _axisNameColor;
            _graph.AxisLineColor = _axisLineColor;
            _graph.AxisValueColor = _axisValueColor;
            _graph.AxisLineThickness = _axisLineThickness;
            _graph.AmplifyLineColor = _amplifyLineColor;
            _graph.AmplifyTextColor = _amplifyTextColor;
            _graph.HorizontalGridLines = _horizontalGridlines;
            _graph.VerticalGridLines = _verticalGridlines;
            _graph.GlobalYAxisLabel = _globalYAxisLabel;

            if (!IsSuppressed)
            {
                bool scaleAllSame;
                if (SharedNormalMode)
                {
                    // With shared normal mode the graph receives the y window and mode and reports
                    // through the out value whether all traces scale the same. Without it the
                    // value is false, so splits stay possible.
                    _graph.SetScalingMode(YAxisMinimum, _yAxisMaximum, _normalMode, out scaleAllSame);
                }
                else
                {
                    scaleAllSame = false;
                }
                // The field, not the local reported by the graph, sets TracesScaledSame; the local
                // only decides the split count below.
                _graph.TracesScaledSame = _scaleAllSame;
                _graph.SetFont(GraphFont);
                // if alternate acting individually, use scalesAllSame == true & set traces to base over alternate range.
                _graph.Amplifier = _amplifier;
                if (scaleAllSame)
                {
                    _graphSplit.NumberOfSplits = 1;
                }
                else
                {
                    // For example, split on with NumberOfXAxisSplits 2 gives two splits; split off
                    // gives one.
                    _graphSplit.NumberOfSplits = _isXaxisSplit ? NumberOfXAxisSplits : 1;
                }

                // Axis names are set for at most the first 20 traces; later traces get none from
                // this loop.
                for (int traceId = 0, j = Math.Min(20, traceCount); traceId < j; traceId++)
                {
                    string customAxisName;
                    if (HasCustomAxisName(traceId))
                    {
                        customAxisName = CustomAxisName(traceId);
                    }
                    else
                    {
                        bool percentYScale = TraceHasPercentYScale(traceId);
                        // A percent-scaled trace uses the relative name in slot 0, any other trace
                        // the absolute name in slot 1.
                        string yNameToUse = _yAxisName[percentYScale ? (int)NameIndex.RelativeNameIndex : (int)NameIndex.AbsoluteNameIndex];
                        customAxisName = AxisNameIfShown(yNameToUse, YNameFrequency);
                    }
                    string xAxisNameUsed = AxisNameIfShown(_xAxisName, XNameFrequency);
                    _graph.SetAxisNames(xAxisNameUsed, customAxisName, traceId);
                }
                // An offset whose flag is off is sent as 0 characters.
                _graph.SetSpacing(_offsetXaxis ? _xaxisOffsetInCharacters : 0, _offsetYaxis ? _yaxisOffsetInCharacters : 0, _topGapChars, _rightGapChars, _topGapPixelAdjustment);
                // The alternate range comes from AlternateRangeStart and AlternateRangeEnd, which
                // default to 0.
                _graph.SetXRange(_xStart, _xEnd, _alternateStart, _alternateEnd);
                if (!_noProcessBox)
                {
                    // The box is rebuilt before DrawTiledGraph so it is part of the marker list
                    // that this draw paints.
                    DrawProcessBox();
                }
                DrawTiledGraph(graphics);
            }
        }

        /// <summary>
        /// False when the index is at or past the trace count.
        /// </summary>
        private bool TraceHasPercentYScale(int trace)
        {
            List<TraceBase> traces = _graph.Traces;
            int count = traces.Count;
            return trace < count && traces[trace].PercentYScale;
        }

        private bool HasCustomAxisName(int trace)
        {
            List<TraceBase> traces = _graph.Traces;
            int count = traces.Count;
            return trace < count && traces[trace].HasCustomUnits;
        }

        private string CustomAxisName(int trace)
        {
            if (!HasCustomAxisName(trace))
            {
                return string.Empty;
            }
            return _graph.Traces[trace].CustomUnits;
        }

        /// <summary>
        /// Returns the name or an empty string according to the frequency; OnPrint depends on
        /// IsPrinting at call time. A value outside the enum throws ArgumentOutOfRangeException.
        /// </summary>
        private string AxisNameIfShown(string configuredName, Named nameFrequency)
        {
            string axisName;
            switch (nameFrequency)
            {
                case Named.Never: // don't show
                    axisName = String.Empty;
                    break;
                case Named.OnPrint: // show during print
                    if (IsPrinting)
                    {
                        axisName = configuredName;
                    }
                    else
                    {
                        axisName = String.Empty;
                    }
                    break;
                case Named.Always: // show when drawing
                    axisName = configuredName;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return axisName;
        }

        internal void CreateGraph(ReadOnlyCollection<TraceBase> traces)
        {
            // The graph is built with the current cursor input and amplifier, so those should be
            // set before this call.
            _graph = new Graph(traces, CursorTranslator, _amplifier);
            // This plot is the sole owner at first; each later CopyFrom adds one.
            _graphRefs = new int[] { 1 };
        }

        internal void SetTraces(ReadOnlyCollection<TraceBase> traces)
        {
            if (_graph != null)
            {
                // The graph gets its own list of the trace references rather than the caller's
                // collection.
                _graph.Traces = new List<TraceBase>(traces);
            }
        }

        internal void SetIndexToData(IndexToData indexToData)
        {
            if (_graph != null)
            {
                _graph.SetIndexToData(indexToData);
            }
        }

        internal void SetSuperTrace(SuperTraceBase super, Graph.TraceGrouping grouping, int groupHeight)
        {
            if (_graph != null)
            {
                _graph.SetSuperTrace(super, grouping, groupHeight);
            }
        }

        #endregion internal

        #region protected
        /// <summary>
        /// Snaps each end of the x window to its data limit when that end is flagged as pinned; an
        /// unpinned end keeps its zoomed value.
        /// </summary>
        protected virtual void UpdateRangePlotLimits()
        {
            if (IsPlotFromStart)
            {
                _xStart = _xMin;
            }
            if (IsPlotToEnd)
            {
                _xEnd = _xMax;
            }
        }

        /// <summary>
        /// Measures a test label made of linesPerLabel lines of charsPerLabel test characters, then
        /// stores the gaps. The top gap is the label height in character heights plus 0.15: 48
        /// pixels over a 16-pixel character gives 3.15. It is at least 0.5, and each title line
        /// adds one more plus 0.08. With linesPerLabel 0, only the 0.5 minimum, the title lines and
        /// a pixel adjustment of 0 remain. The right gap is stored as passed.
        /// </summary>
        protected void CalculateLabelGaps(Graphics graphics, int linesPerLabel, int charsPerLabel, bool labelAboveGraph, double initialRightLabelGap, bool boxed, bool rotated, bool labelHasSubscript)
        {
            double topLabelGap = 0;
            double rightLabelGap = initialRightLabelGap;
            int pixelAdjustment = 0;

            // if you simply use PeakLabels, the lines and chars options below are
            // ignored and left up to the internals of PeakLabels
            if (linesPerLabel != 0)
            {
                var lines = new string[linesPerLabel];
                var lableContainsSubscript = new bool[linesPerLabel];
                string testCharacter = Resource1.TestCharacter; // widest ASCII (in 99% of the fonts)

                // now, lay in a string with the specified width and height
                var sb = new StringBuilder();
                for (int x = 0; x < charsPerLabel; x++)
                {
                    sb.Append(testCharacter);
                }
                for (int x = 0; x < linesPerLabel; x++)
                {
                    lines[x] = sb.ToString();
                    // Only the first line is flagged as holding a subscript, and only when
                    // labelHasSubscript is true.
                    if (x == 0 & labelHasSubscript)
                    {
                        lableContainsSubscript[x] = true;
                    }
                    else
                    {
                        lableContainsSubscript[x] = false;
                    }
                }

                var testLabel = new TextLabel();

                SizeF characterSize = EnhancedStringDisplay.MeasureStringExact(graphics, testCharacter, GraphFont);
                // Converts the offset from characters to pixels: 0.5 with a 10-pixel wide
                // character gives 5.
                testLabel.MaxShift = (int)(_labelOffsetAmount * characterSize.Width);
                testLabel.DrawFont = GraphFont;
                testLabel.AddNewLabel(new PeakLabel
                {
                    LineList = lines,
                    Lines = linesPerLabel,
                    XAnchor = TextLabel.XAnchor.CentreX,
                    YAnchor = TextLabel.YAnchor.BottomY,
                    TextAlign = TextLabel.TextAlign.AlignCentre,
                    AboveGraph = labelAboveGraph,
                    Boxed = boxed,
                    Rotated = rotated
                });

                SizeF boundingBoxSize = testLabel.CalculateExactBoundingBox(graphics);
                pixelAdjustment = testLabel.MarginInPixels(graphics);
                // Adds 2 pixels to the measured margin.
                pixelAdjustment += 2;
                topLabelGap = ((boundingBoxSize.Height / characterSize.Height)) + .15;
            }
            topLabelGap = Math.Max(topLabelGap, .5);
            if (TraceTopTitleLines > 0)
            {
                if (_graph != null)
                {
                    // A trace title is placed half a line from the top.
                    _graph.TraceTopTitleGapFromTop = .5; //Trace title needs more space
                }
                topLabelGap += TraceTopTitleLines + .08;
            }
            SetLabelGaps(rightLabelGap, topLabelGap, pixelAdjustment);
        }

        protected void SetGraphOverlay(bool isOverlay, double elevation, double skew)
        {
            if (_graph != null)
            {
                _graph.SetOverlay(isOverlay, elevation, skew);
            }
        }

        protected void SetAxes(bool xAxis, bool yAxis)
        {
            if (_graph != null)
            {
                _graph.SetAxes(xAxis, yAxis);
            }
        }

        protected void SetExtraXAxes(bool drawExtraAxis)
        {
            if (_graph != null)
            {
                _graph.SetExtraXAxes(drawExtraAxis);
            }
        }

        protected void SetTracesMustJoin(bool joinTraces)
        {
            if (_graph != null)
            {
                _graph.TracesMustJoin = joinTraces;
            }
        }

        protected void SetXRange(double xAxisDataStart, double xAxisDataEnd, double alternateDataStart, double alternateDataEnd)
        {
            if (_graph != null)
            {
                _graph.SetXRange(xAxisDataStart, xAxisDataEnd, alternateDataStart, alternateDataEnd);
            }
        }

        protected void SetXRange(int trace, double xAxisDataStart, double xAxisDataEnd, double alternateDataStart, double alternateDataEnd)
        {
            if (_graph != null)
            {
                _graph.SetXRange(trace, xAxisDataStart, xAxisDataEnd, alternateDataStart, alternateDataEnd);
            }
        }

        /// <summary>
        /// Without an index this returns the graph's overall base, or 0 when there is no graph.
        /// </summary>
        public double BaseForTrace()
        {
            if (_graph != null)
            {
                return _graph.GetBase();
            }
            return 0.0;
        }

        protected double GetMaxForTrace(int traceIndex)
        {
            if (_graph != null)
            {
                return _graph.GetMaxForTrace(traceIndex);
            }
            return 0.0;
        }

        protected void SetRightOfTrace(GraphEnums.RightOfTrace rightOfTrace, double width, double gapFromGraph, Axis axis,
            CursorRegion.CursorInputType cursorInputType, bool rightAxisToTop)
        {
            if (_graph != null)
            {
                _graph.SetRightOfTrace(rightOfTrace, width, gapFromGraph, axis, cursorInputType, rightAxisToTop);
            }
        }
        /// <summary>
        /// The finalizer path, where disposing is false, touches no managed objects. An explicit
        /// dispose frees the font and releases the Graph once no sharer is left; the flag is set on
        /// either path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (GraphFont != null)
                    {
                        GraphFont.Dispose();
                    }
                    // With a count of 2, the first dispose drops it to 1 and keeps the Graph, and
                    // the second drops it to 0 and disposes it. A Graph with no counter is
                    // disposed at once.
                    if (_graph != null && (_graphRefs == null || --_graphRefs[0] <= 0))
                    {
                        _graph.Dispose();
                    }
                }
            }
            _disposed = true;
        }
        #endregion protected

        #region private fields

        private readonly List<TextLabel> _annotationList = new List<TextLabel>();
        private List<IonMarker> _ionMarkerList = new List<IonMarker>();
        private double _xaxisOffsetInCharacters;
        /// <summary>
        /// Stays true until ProcessBoxRequired; CopyFrom sets it back to true.
        /// </summary>
        private bool _noProcessBox = true;
        private bool _isPlotFromStart = true;  // start of x-axis
        private bool _isPlotToEnd = true;     // end of x-axis
        private Amplify _amplifier;
        private IonMarkerList _traceIonMarkerList = new IonMarkerList();
        private GraphicMarkerList _pPDEnvelopeMarkerList = new GraphicMarkerList();
        private GraphicMarkerList _annotationMarkerList = new GraphicMarkerList();
        private IonMarker _ionMarkers;
        private bool _globalYLabel;
        /// <summary>
        /// Alternate x range sent with the main range on each draw.
        /// </summary>
        private double _alternateStart;
        private double _alternateEnd;
        private bool _percentYScale;
        /// <summary>
        /// Peak label offset in character widths; CalculateLabelGaps converts it to pixels for
        /// MaxShift.
        /// </summary>
        private double _labelOffsetAmount;
        private BaseMode _baseMode;
        private NormalMode _normalMode;
        private bool _scaleAllSame;
        private string _xAxisName;

        #endregion private fields

        #region protected gpb properties
        /// <summary>
        /// Each get wraps the live list, so the wrapper shows later additions but cannot change
        /// them.
        /// </summary>
        protected ReadOnlyCollection<TextLabel> AnnotationList
        {
            get
            {
                return new ReadOnlyCollection<TextLabel>(_annotationList);
            }
        }
        protected Amplify Amplifier
        {
            get { return _amplifier; }
            set { _amplifier = value; }
        }

        /// <summary>
        /// Same live read-only wrapper as AnnotationList.
        /// </summary>
        protected ReadOnlyCollection<IonMarker> IonMarkerList
        {
            get
            {
                return new ReadOnlyCollection<IonMarker>(_ionMarkerList);
            }
        }
        protected IonMarker IonMarkers
        {
            get { return _ionMarkers; }
            set { _ionMarkers = value; }
        }
        protected bool GlobalYLabel
        {
            get { return _globalYLabel; }
            set { _globalYLabel = value; }
        }

        protected bool IsPlotFromStart
        {
            get { return _isPlotFromStart; }
            set { _isPlotFromStart = value; }
        }

        protected bool IsPlotToEnd
        {
            get { return _isPlotToEnd; }
            set { _isPlotToEnd = value; }
        }

        protected double AlternateRangeStart
        {
            get { return _alternateStart; }
            set { _alternateStart = value; }
        }

        protected double AlternateRangeEnd
        {
            get { return _alternateEnd; }
            set { _alternateEnd = value; }
        }

        #endregion protected gpb properties

        #region overloaded handlers

        #endregion overloaded handlers

        #region public properties

        #region enumerations

        /// <summary>
        /// The values match the slots of _yAxisName and _zAxisName: relative in 0, absolute in 1.
        /// </summary>
        public enum NameIndex
        {
            RelativeNameIndex,
            AbsoluteNameIndex
        }

        public enum YAnchor
        {// vertical positioned anchors for labels
            JustAboveGraph, // above graph
            AboveMarkedPoint, // above current point's intesity
            BelowMarkedPoint, // below current point's intesity
        }
        #endregion enumerations

        #region int labels

        private IPeakLabelBuilder _peakLabelBuilderInterface;

        protected IPeakLabelBuilder GraphPeakLabelBuilderInterface
        {
            get
            {
                return _peakLabelBuilderInterface;
            }
            set
            {
                _peakLabelBuilderInterface = value;
            }
        }

        #endregion int labels

        #region panning

        /// <summary>
        /// Forwards to the graph, so a graph must exist before this is read or set.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UpdatePlotRectangle
        {
            get
            {
                return _graph.UpdatePlotRectangle;
            }
            set
            {
                _graph.UpdatePlotRectangle = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Rectangle PlotRectangle
        {
            get
            {
                return _graph.PlotRectangle;
            }
        }

        #endregion panning

        #region annotations

        #region ion markers
        #endregion ion markers

        #region Trace IonMarker
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IonMarkerList TraceIonMarkerList
        {
            get { return _traceIonMarkerList; }
            set { _traceIonMarkerList = value; }
        }
        #endregion Trace IonMarker

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GraphicMarkerList PPDEnvelopeMarkerList
        {
            get { return _pPDEnvelopeMarkerList; }
            set { _pPDEnvelopeMarkerList = value; }
        }

        #region markers

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GraphicMarkerList AnnotationMarkerList
        {
            get { return _annotationMarkerList; }
            set { _annotationMarkerList = value; }
        }

        #endregion markers

        #region cursors

        #endregion cursors

        #endregion annotations

        #region label
        /// <summary>
        /// Reads false and ignores writes while there is no graph.
        /// </summary>
        public bool LegendEnabled
        {
            get { return _graph != null && _graph.LegendEnabled; }
            set
            {
                if (_graph != null)
                {
                    _graph.LegendEnabled = value;
                }
            }
        }
        public bool LegendBorderEnabled
        {
            get { return _graph != null && _graph.LegendBorderEnabled; }
            set
            {
                if (_graph != null)
                {
                    _graph.LegendBorderEnabled = value;
                }
            }
        }

        #endregion label

        #region scaling

        /// <summary>
        /// Reaches the graph only through SetTraceBaseModes, and only while SharedPercentYScale is
        /// true.
        /// </summary>
        public bool PercentYScale
        {
            get { return _percentYScale; }
            set { _percentYScale = value; }
        }

        /// <summary>
        /// Sent to the graph in SetTraceBaseModes.
        /// </summary>
        public bool ExponentialYScale { get; set; }

        public double GraphLabelOffsetAmount
        {
            get { return _labelOffsetAmount; }
            set { _labelOffsetAmount = value; }
        }

        public BaseMode BaseMode
        {
            get { return _baseMode; }
            set { _baseMode = value; }
        }

        public NormalMode NormalMode
        {
            get { return _normalMode; }
            set { _normalMode = value; }
        }

        /// <summary>
        /// While true, every draw sends the y window and mode to the graph; while false the graph
        /// keeps its own scaling and x splits become possible.
        /// </summary>
        public bool SharedNormalMode
        {
            get { return _sharedNormalMode; }
            set { _sharedNormalMode = value; }
        }

        public bool SharedPercentYScale
        {
            get { return _sharedPercentYScale; }
            set { _sharedPercentYScale = value; }
        }

        public bool ScaleAllSame
        {
            get { return _scaleAllSame; }
            set { _scaleAllSame = value; }
        }

        /// <summary>
        /// Read as percent of the base under PercentBase and as raw intensity under Absolute,
        /// matching YAxisMaximum.
        /// </summary>
        public double YAxisMinimum { get; set; }

        public double YAxisMaximum
        {
            get { return _yAxisMaximum; }
            set { _yAxisMaximum = value; }
        }

        public CursorInput CursorTranslator { get; set; }

        #endregion scaling

        #region visibility

        /// <summary>
        /// While true, draws update only the graph's appearance settings and paint nothing.
        /// </summary>
        public bool IsSuppressed { get; set; }

        /// <summary>
        /// Decides whether names set to OnPrint appear.
        /// </summary>
        internal bool IsPrinting { get; set; }

        #endregion visibility

        #region x,y axis methods and properties

        /// <summary>
        /// Setting Range goes through UpdateXRange, so the graph and the full-range flags follow;
        /// the XAxisDataStart and XAxisDataEnd setters store values only.
        /// </summary>
        public virtual DoubleRange Range
        {
            get { return new DoubleRange(_xStart, _xEnd); }
            set { UpdateXRange(value); }
        }

        public DoubleRange IntensityRange
        {
            get
            {
                return new DoubleRange(YAxisMinimum, YAxisMaximum);
            }
        }

        public String XAxisName
        {
            get { return _xAxisName; }
            set { _xAxisName = value; }
        }

        /// <summary>
        /// A new wrapper on each get over the two-slot name array: relative name at 0, absolute
        /// name at 1.
        /// </summary>
        public ReadOnlyCollection<String> YAxisName
        {
            get
            {
                return new ReadOnlyCollection<string>(_yAxisName);
            }
        }

        public ReadOnlyCollection<String> ZAxisName
        {
            get
            {
                return new ReadOnlyCollection<string>(_zAxisName);
            }
        }

        public Named XNameFrequency { get; set; }

        public Named YNameFrequency { get; set; }

        public Named ZAxisNameType { get; set; }

        public bool ShowXAxis { get; set; }

        public bool ShowYAxis { get; set; }

        public bool ShowZAxis { get; set; }

        #region axis drawing details

        // colors of the axis line on X, Y and Z
        // values are the Labels next to the ticks on the axis
        // units are the open/closed/dotted ad infinitum lines across the report
        public Color AxisNameColor
        {
            get { return _axisNameColor; }
            set { _axisNameColor = value; }
        }

        public Color AxisLineColor
        {
            get { return _axisLineColor; }
            set { _axisLineColor = value; }
        }

        public bool HorizontalGridlines
        {
            get { return _horizontalGridlines; }
            set
            {
                _horizontalGridlines = value;
            }
        }
        public bool VerticalGridlines
        {
            get { return _verticalGridlines; }
            set
            {
                _verticalGridlines = value;
            }
        }
        public bool SparseGridlines
        {
            get
            {
                return _sparseGridlines;
            }

            set
            {
                _sparseGridlines = value;
            }
        }

        public bool GlobalYAxisLabel
        {
            get { return _globalYAxisLabel; }
            set { _globalYAxisLabel = value; }
        }

        public Color AxisValueColor
        {
            get { return _axisValueColor; }
            set { _axisValueColor = value; }
        }

        public int AxisLineThickness
        {
            get { return _axisLineThickness; }
            set { _axisLineThickness = value; } // min 1, max 5
        }
        #endregion axis drawing details

        #region axis data values
        public double XAxisDataStart
        {
            get { return _xStart; }
            set { _xStart = value; }
        }

        /// <summary>
        /// Data limits used to clamp zooming and panning and to decide whether the x range is at
        /// full extent.
        /// </summary>
        public double XAxisDataMin
        {
            get { return _xMin; }
            set { _xMin = value; }
        }

        public double XAxisDataEnd
        {
            get { return _xEnd; }
            set { _xEnd = value; }
        }

        public double XAxisDataMax
        {
            get { return _xMax; }
            set { _xMax = value; }
        }
        #endregion axis data values

        #region axis splits
        public bool IsXAxisSplit
        {
            get
            {
                return _isXaxisSplit;
            }
            set
            {
                _isXaxisSplit = value;
            }
        }

        /// <summary>
        /// 0 means unset, per the copy in CopyFrom.
        /// </summary>
        public int NumberOfXAxisSplits { get; set; }

        #endregion axis splits

        public Color AmplifierLineColor
        {
            get { return _amplifyLineColor; }
            set { _amplifyLineColor = value; }
        }

        public Color AmplifierTextColor
        {
            get { return _amplifyTextColor; }
            set { _amplifyTextColor = value; }
        }

        protected bool OffsetYAxis
        {
            get { return _offsetYaxis; }
            set { _offsetYaxis = value; }
        }

        /// <summary>
        /// Each title line adds one character height, plus 0.08, to the top gap computed by
        /// CalculateLabelGaps.
        /// </summary>
        public int TraceTopTitleLines { get; set; }

        public bool CenterTraceTopTitle { get; set; }

        protected double YAxisOffsetInCharacters
        {
            get { return _yaxisOffsetInCharacters; }
            set { _yaxisOffsetInCharacters = value; }
        }

        #endregion x,y axis methods and properties

        #endregion public properties

        #region private methods and properties

        private bool _offsetXaxis;
        private bool _horizontalGridlines;
        private bool _verticalGridlines;
        private bool _sparseGridlines;
        private int _axisLineThickness;
        private double _xStart;
        private double _xEnd;
        private double _xMax;
        private bool _isXaxisSplit;
        private bool _offsetYaxis;
        private double _yaxisOffsetInCharacters;
        /// <summary>
        /// Set by SetIntensityRange(DoubleRange, NormalMode) and cleared by the first
        /// NormalModeReset call afterward.
        /// </summary>
        private bool _normalModeUpdated;
        private NormalMode _previousNormalMode;

        /// <summary>
        /// Both shared flags start true, so by default the plot's y window and percent setting
        /// apply to the whole graph.
        /// </summary>
        private bool _sharedNormalMode = true;
        private bool _sharedPercentYScale = true;

        /// <summary>
        /// Matches the 0 to 100 percent window set by ResetNormalization.
        /// </summary>
        private double _yAxisMaximum = 100.0;

        private readonly string[] _yAxisName = new string[2]; // like [ %, mass/Charge ]
        private readonly string[] _zAxisName = new string[2]; // Z axis label like [ rt, gradient ]

        // axes colors - derived classes provide above color parameter
        private Color _axisNameColor = Color.Black;
        private Color _axisLineColor = Color.Black;

        private bool _globalYAxisLabel = true;

        private Color _axisValueColor = Color.Black;

        // axis data value range bars
        private double _xMin = 1e50; // start of x-axis

        // amplifier line types
        private Color _amplifyLineColor = Color.Black;
        private Color _amplifyTextColor = Color.Black;

        #endregion private methods and properties
    }
}
