using System;
using System.Collections.Generic;
using System.Drawing;
using ThermoFisher.CommonCore.MassSpecPlot;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// This class implements an Plot for XY trace plots
	/// </summary>
	public class CalibrationCurvePlot : GraphPlotBase
	{
		//----------------------------- private members
		/// <summary>
		/// font size
		/// </summary>
		private int _fontSize = 10;
		/// <summary>
		/// The X anchor position of the text.
		/// </summary>
		private readonly TextLabel.XAnchor _xTextAnchor;
		/// <summary>
		/// The Y anchor position of the text
		/// </summary>
		private readonly TextLabel.YAnchor _yTextAnchor;
		/// <summary>
		/// A flag on whether we have a text pointerLine or not.
		/// </summary>
		private bool _textPointerPresent;
		/// <summary>
		/// The position of the end of the text label.
		/// </summary>
		private double _textLabelEndPosition;
		/// <summary>
		/// The intensity of the end of the text label.
		/// </summary>
		private double _textLabelEndIntensity;
		/// <summary>
		/// The XY trace
		/// </summary>
		private readonly XYTrace _trace = new XYTrace();
		/// <summary>
		/// The peaks array
		/// </summary>
		private readonly XYTraceData _dataPeaks = new XYTraceData();
		/// <summary>
		/// Include symbol trace.
		/// </summary>
		private readonly SymbolTrace _includeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Box, true);
		/// <summary>
		/// Included data peaks.
		/// </summary>
		private readonly NamedPointArray _includeDataPeaks = new NamedPointArray();
		/// <summary>
		/// Exclude symbol trace.
		/// </summary>
		private readonly SymbolTrace _excludeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Box);
		/// <summary>
		/// Excluded data peaks.
		/// </summary>
		private readonly NamedPointArray _excludeDataPeaks = new NamedPointArray();
		/// <summary>
		/// Read-only include symbol trace.
		/// </summary>
		private readonly SymbolTrace _readOnlyIncludeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Circle, true);
		/// <summary>
		/// Read-only Included data peaks.
		/// </summary>
		private readonly NamedPointArray _readOnlyIncludeDataPeaks = new NamedPointArray();
		/// <summary>
		/// Read-only Exclude symbol trace.
		/// </summary>
		private readonly SymbolTrace _readOnlyExcludeSymbolTrace = new SymbolTrace(Symbol.SymbolType.Circle);
		/// <summary>
		/// Read-only Excluded data peaks.
		/// </summary>
		private readonly NamedPointArray _readOnlyExcludeDataPeaks = new NamedPointArray();
		/// <summary>
		/// Trace List.
		/// </summary>
		private List<TraceBase> _traceList;
		/// <summary>
		/// The maximum number of curve points that are allowable.
		/// </summary>
		private int _maxCurvePoints;
		/// <summary>
		/// curve points
		/// </summary>
		private XYPoint[] _curvePoints;
		/// <summary>
		/// color of marker lines
		/// </summary>
		private Color _markerColor;
		/// <summary>
		/// thickness of the marker
		/// </summary>
		private Int32 _markerThickness;

		/// <summary>
		/// Symbol size setters accept only values strictly between these bounds, in inches.
		/// Out-of-range values are ignored silently, without an exception.
		/// </summary>
		private const double MinSymbolMultiplier = 0.05;
		private const double MaxSymbolMultiplier = 10;

		//------------------------- public get / set members
		/// <summary>
		/// Determine whether the graph should rotate the markers and text.
		/// </summary>
		public bool IsRotated { get; set; }
		/// <summary>
		/// Determine whether the graph should bound the text by a border.
		/// </summary>
		public bool IsBoxed { get; set; }
		/// <summary>
		/// Specify whether or not to enable manual Zooming.
		/// </summary>
		public bool ManualZoomEnabled { get; set; }
		/// <summary>
		/// Reset the X axis.
		/// </summary>
		public bool ResetXAxis { get; set; }
		/// <summary>
		/// Reset the Y axis.
		/// </summary>
		public bool ResetYAxis { get; set; }
		/// <summary>
		/// Text above the graph or not.
		/// </summary>
		public bool TextAboveGraph { get; set; }
		/// <summary>
		/// Text alignment.
		/// </summary>
		public TextLabel.TextAlign TextAlign { get; set; }
		/// <summary>
		/// The text label priority.
		/// </summary>
		public double TextLabelPriority { get; set; }

		/// <summary>
		/// Gets or sets the size of the font.
		/// </summary>
		/// <value>
		/// The size of the font.
		/// </value>
		public int FontSize
		{
			get
			{
				return _fontSize;
			}
			set
			{
				_fontSize = value;
			}
		}

		/// <summary>
		/// Gets the fitted curve trace.
		/// </summary>
		internal XYTrace FittedCurveTrace
		{
			get
			{
				return _trace;
			}
		}

		/// <summary>
		/// Gets or sets the fitted curve trace color.
		/// </summary>
		internal Color FittedCurveTraceColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the marker.
		/// </summary>
		/// <value>
		/// The color of the marker.
		/// </value>
		public Color MarkerColor
		{
			get
			{
				return _markerColor;
			}
			set
			{
				_markerColor = value;
				// Color changes are pushed to markers that already exist. Only GraphicMarker
				// entries are updated; other marker types keep their color.
				if (AnnotationMarkerList != null)
				{
					IReadOnlyCollection<GraphicMarkerBase> markerList = AnnotationMarkerList.MarkerList;
					if (markerList != null)
					{
						ApplyLineColorToMarkers(value, markerList);
					}
				}
			}
		}

		/// <summary>
		/// Applies the line color to markers.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="markerList">The marker list.</param>
		private static void ApplyLineColorToMarkers(Color value, IEnumerable<GraphicMarkerBase> markerList)
		{
			foreach (GraphicMarkerBase m in markerList)
			{
				GraphicMarker marker = m as GraphicMarker;
				if (marker != null)
				{
					marker.LineColor = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the thickness of the marker.
		/// </summary>
		/// <value>
		/// The thickness of the marker.
		/// </value>
		public int MarkerThickness
		{
			get
			{
				return _markerThickness;
			}
			set
			{
				_markerThickness = value;
				IReadOnlyCollection<GraphicMarkerBase> markerList = AnnotationMarkerList?.MarkerList;
				if (markerList != null)
				{
					ApplyThicknessToMarkers(value, markerList);
				}
			}
		}

		/// <summary>
		/// Applies the thickness to markers.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="markerList">The marker list.</param>
		private static void ApplyThicknessToMarkers(int value, IEnumerable<GraphicMarkerBase> markerList)
		{
			foreach (GraphicMarkerBase m in markerList)
			{
				GraphicMarker marker = m as GraphicMarker;
				if (marker != null)
				{
					marker.Thickness = value;
				}
			}
		}

		/// <summary>
		/// This is a constructor for the CalibrationCurvePlot.
		/// </summary>
		public CalibrationCurvePlot()
		{
			// pass the peaks and annotations to the trace
			_trace.SetPeaks(_dataPeaks);
			// The fitted-curve trace shares this plot's annotation marker list, so markers added
			// to the plot appear with the trace.
			_trace.XYTraceMarker = AnnotationMarkerList;
			_trace.PercentYScale = false;

			// store the peaks array for future calibration point management
			_excludeSymbolTrace.SetPeaks(_excludeDataPeaks);
			// Excluded traces use TraceId 1 and included traces use TraceId 2, for both the
			// editable and the read-only sets.
			_excludeSymbolTrace.TraceId = 1;
			_excludeSymbolTrace.PercentYScale = false;
			// set colors for the excluded data
			ExcludedSymbolColor = Color.Red;
			ExcludedSymbolSize = 0.2;

			// Include symbol.
			_includeSymbolTrace.SetPeaks(_includeDataPeaks);
			_includeSymbolTrace.TraceId = 2;
			_includeSymbolTrace.PercentYScale = false;
			// set colors for the included data
			IncludedSymbolColor = Color.Green;
			IncludedSymbolSize = 0.2;

			// Exclude read-only symbol.
			_readOnlyExcludeSymbolTrace.SetPeaks(_readOnlyExcludeDataPeaks);
			_readOnlyExcludeSymbolTrace.TraceId = 1;
			_readOnlyExcludeSymbolTrace.PercentYScale = false;
			// set colors for the excluded data
			ReadOnlyExcludedSymbolColor = Color.Red;
			ReadOnlyExcludedSymbolSize = 0.2;

			// Include read-only symbol.
			_readOnlyIncludeSymbolTrace.SetPeaks(_readOnlyIncludeDataPeaks);
			_readOnlyIncludeSymbolTrace.TraceId = 2;
			_readOnlyIncludeSymbolTrace.PercentYScale = false;
			// set colors for the included data
			ReadOnlyIncludedSymbolColor = Color.Green;
			ReadOnlyIncludedSymbolSize = 0.2;

			// set up a graph
			CreateGraphFromTraceList();

			// and allow for some clearance
			SetGraphOverlay(true, 0, 0);
			ManualZoomEnabled = true;

			_xTextAnchor = TextLabel.XAnchor.LeftX;
			_yTextAnchor = TextLabel.YAnchor.TopY;
			TextAlign = TextLabel.TextAlign.AlignLeft;
			// This sets the font used for the headers; it is separate from FontSize.
			GraphFont = new Font("Arial", 12);

			SetYAxisWidth(1.1);

			// This runs through the property setter, so any markers already listed are recolored
			// too.
			MarkerColor = Color.Black;
		}

		/// <summary>
		/// This is a constructor for the plot that copies the plot.
		/// </summary>
		/// <param name="plotToCopy">The plot to copy.</param>
		public CalibrationCurvePlot(CalibrationCurvePlot plotToCopy) : base(plotToCopy)
		{
			// The base constructor has already used plotToCopy before this null check is reached.
			if (plotToCopy == null)
			{
				throw new ArgumentNullException("plotToCopy");
			}

			IsRotated = plotToCopy.IsRotated;
			IsBoxed = plotToCopy.IsBoxed;
			ResetXAxis = plotToCopy.ResetXAxis;
			ResetYAxis = plotToCopy.ResetYAxis;
			TextAboveGraph = plotToCopy.TextAboveGraph;
			TextAlign = plotToCopy.TextAlign;
			TextLabelPriority = plotToCopy.TextLabelPriority;
			FontSize = plotToCopy.FontSize;
			SymbolSize = plotToCopy.SymbolSize;
			ManualZoomEnabled = plotToCopy.ManualZoomEnabled;
			// These assignments share the copied plot's arrays and traces instead of duplicating
			// them. A change to the data in either plot is seen by both.
			_curvePoints = plotToCopy._curvePoints;
			_dataPeaks = plotToCopy._dataPeaks;
			_excludeDataPeaks = plotToCopy._excludeDataPeaks;
			_excludeSymbolTrace = plotToCopy._excludeSymbolTrace;
			_includeDataPeaks = plotToCopy._includeDataPeaks;
			_includeSymbolTrace = plotToCopy._includeSymbolTrace;
			_trace = plotToCopy._trace;
			_readOnlyIncludeDataPeaks = plotToCopy._readOnlyIncludeDataPeaks;
			_readOnlyIncludeSymbolTrace = plotToCopy._readOnlyIncludeSymbolTrace;
			_readOnlyExcludeDataPeaks = plotToCopy._readOnlyExcludeDataPeaks;
			_readOnlyExcludeSymbolTrace = plotToCopy._readOnlyExcludeSymbolTrace;
			_maxCurvePoints = plotToCopy._maxCurvePoints;
			_traceList = plotToCopy._traceList;
			MarkerColor = plotToCopy.MarkerColor;
			MarkerThickness = plotToCopy.MarkerThickness;
			FittedCurveTraceColor = plotToCopy.FittedCurveTraceColor;
		}
		/// <summary>
		/// This will set up a default peak area graph with five traces.
		/// </summary>
		private void CreateGraphFromTraceList()
		{
			// The order fixes which traces are passed to the graph, with the fitted curve first
			// and then the symbol traces.
			_traceList = new List<TraceBase>(5) { _trace, _includeSymbolTrace, _excludeSymbolTrace, _readOnlyIncludeSymbolTrace, _readOnlyExcludeSymbolTrace };
			CreateGraph(new System.Collections.ObjectModel.ReadOnlyCollection<TraceBase>(_traceList));
			SetTraces(new System.Collections.ObjectModel.ReadOnlyCollection<TraceBase>(_traceList));
		}
		/// <summary>
		/// Set up the number of full quality data points in the data.
		/// </summary>
		/// <param name="count">the number of full value points</param>
		public void InitializeCurveData(int count)
		{
			// points are points, symbols are separately drawn
			if (count > 0)
			{
				// _curvePoints is replaced only for a positive count. A count of zero or less
				// keeps the old array and sets _maxCurvePoints, so ReplaceCurveData then writes
				// nothing.
				_curvePoints = new XYPoint[count];
				for (Int32 ii = 0; ii < count; ii++)
				{
					_curvePoints[ii].X = 0.0;
					_curvePoints[ii].Y = 0.0;
				}
				_dataPeaks.PointsArray(_curvePoints);
			}
			_maxCurvePoints = count;
		}

		/// <summary>
		/// Replaces the data at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="amount">The amount.</param>
		/// <param name="response">The response.</param>
		public void ReplaceCurveData(int index, double amount, double response)
		{
			// Negative indexes are not rejected here.
			if (index < _maxCurvePoints)
			{
				_curvePoints[index].X = amount;
				_curvePoints[index].Y = response;
				// The peaks hold a copy of the points, so the edited points are handed on again.
				_dataPeaks.PointsArray(_curvePoints);
			}
		}

		/// <summary>
		/// Hit test a point.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>
		/// The hit test results.
		/// </returns>
		public CalibrationCurveHitTestResult HitTest(Point point)
		{
			double amount = 0.0;
			double response = 0.0;
			string key = string.Empty;
			string peakKey = string.Empty;

			// The order of tests sets priority where symbols overlap: included, excluded,
			// read-only included, read-only excluded. The first hit fills amount, response and the
			// keys.
			bool hit = _includeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
			if (!hit)
			{
				hit = _excludeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
			}
			if (!hit)
			{
				hit = _readOnlyIncludeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
			}
			if (!hit)
			{
				hit = _readOnlyExcludeSymbolTrace.HitTestSymbols(point, ref amount, ref response, ref key, ref peakKey);
			}
			return new CalibrationCurveHitTestResult() { Hit = hit, Amount = amount, Response = response, Key = key, PeakKey = peakKey };
		}

		/// <summary>
		/// Add one data set to the traceData; the data is only replaced when all three are given
		/// </summary>
		/// <param name="curveData">the curve data</param>
		/// <param name="includedData">The (include) symbol data</param>
		/// <param name="excludedData">the excluded data</param>
		public void AddData(XYPoint[] curveData, NamedPoint[] includedData, NamedPoint[] excludedData)
		{
			AddData(curveData, includedData, excludedData, null, null);
		}

		/// <summary>
		/// Adds the data.
		/// </summary>
		/// <param name="curveData">The curve data.</param>
		/// <param name="includedData">The included data.</param>
		/// <param name="excludedData">The excluded data.</param>
		/// <param name="readOnlyIncludedData">The read only included data.</param>
		/// <param name="readOnlyExcludedData">The read only excluded data.</param>
		public void AddData(XYPoint[] curveData, NamedPoint[] includedData, NamedPoint[] excludedData, NamedPoint[] readOnlyIncludedData, NamedPoint[] readOnlyExcludedData)
		{
			// The three main arrays are replaced only when all three are non-null. Otherwise the
			// previous data is kept, and only ranges and trace data are refreshed.
			if (curveData != null && includedData != null && excludedData != null)
			{
				// This sets _maxCurvePoints to the new curve length, which InitializeDataRange
				// uses to find the last point.
				InitializeCurveData(curveData.GetLength(0));
				_curvePoints = (XYPoint[])curveData.Clone();
				_dataPeaks.PointsArray(_curvePoints);
				_includeDataPeaks.PointsArray(includedData);
				_excludeDataPeaks.PointsArray(excludedData);
			}

			// These start values let the Min and Max calls below widen to the real data. If every
			// array is empty, Min stays 1e50 and Max stays 0.
			XAxisDataMin = 1e50;
			XAxisDataMax = 0;

			// Each call overwrites XAxisDataStart and XAxisDataEnd, so those end up holding the
			// last non-empty array's first and last X. Min and Max, by contrast, collect over all
			// arrays.
			AddPeakData(_dataPeaks);
			AddPeakData(_includeDataPeaks);
			AddPeakData(_excludeDataPeaks);

			if (readOnlyIncludedData != null)
			{
				_readOnlyIncludeDataPeaks.PointsArray(readOnlyIncludedData);
				AddPeakData(_readOnlyIncludeDataPeaks);
			}
			if (readOnlyExcludedData != null)
			{
				_readOnlyExcludeDataPeaks.PointsArray(readOnlyExcludedData);
				AddPeakData(_readOnlyExcludeDataPeaks);
			}

			SetTraceData(_trace, _dataPeaks);
			SetTraceData(_includeSymbolTrace, _includeDataPeaks);
			SetTraceData(_excludeSymbolTrace, _excludeDataPeaks);
			if (readOnlyIncludedData != null)
			{
				SetTraceData(_readOnlyIncludeSymbolTrace, _readOnlyIncludeDataPeaks);
			}
			if (readOnlyExcludedData != null)
			{
				SetTraceData(_readOnlyExcludeSymbolTrace, _readOnlyExcludeDataPeaks);
			}

			if (_dataPeaks != null && _dataPeaks.Length > 0)
			{
				// set up the scaling
				SetNormalization(NormalMode.Absolute, _dataPeaks[0].Y, _dataPeaks[_dataPeaks.Length - 1].Y);
			}
		}

		/// <summary>
		/// Sets the trace data.
		/// </summary>
		/// <param name="trace">The trace.</param>
		/// <param name="data">The data.</param>
		private static void SetTraceData(XYTrace trace, XYTraceData data)
		{
			trace.SetPeaks(data);
			if (data.Length > 0)
			{
				trace.SetScalingMode(NormalMode.Absolute, data[0].Y, data[data.Length - 1].Y);
			}
		}

		/// <summary>
		/// Sets the trace data.
		/// </summary>
		/// <param name="trace">The trace.</param>
		/// <param name="data">The data.</param>
		private static void SetTraceData(XYTrace trace, NamedPointArray data)
		{
			trace.SetPeaks(data);
			if (data.Length > 0)
			{
				trace.SetScalingMode(NormalMode.Absolute, data[0].Y, data[data.Length - 1].Y);
			}
		}

		/// <summary>
		/// Adds the peak data.
		/// </summary>
		/// <param name="dataPeaks">The data peaks.</param>
		private void AddPeakData(IXYData dataPeaks)
		{
			if (dataPeaks.Length > 0)
			{
				XAxisDataStart = dataPeaks.X(0);
				XAxisDataEnd = dataPeaks.X(dataPeaks.Length - 1);
				XAxisDataMin = Math.Min(XAxisDataMin, XAxisDataStart);
				XAxisDataMax = Math.Max(XAxisDataMax, XAxisDataEnd);
			}
		}

		/// <summary>
		/// Initializes the data range.
		/// </summary>
		public void InitializeDataRange()
		{
			// The range runs from 0 to the X of the last curve point. With no curve points, it
			// runs from 0 to 100.
			Range = new DoubleRange(0, _dataPeaks != null && _maxCurvePoints > 0 ? _dataPeaks[_maxCurvePoints - 1].X : 100);
			PercentYScale = false;
		}

		/// <summary>
		/// Set the ornamentation 
		/// </summary>
		/// <param name="componentName"> Name of the component.</param>
		/// <param name="subheading"> Sub heading.</param>
		/// <param name="xAxisLabel"> X axis label.</param>
		/// <param name="yAxisLabel"> Y axis label.</param>
		public void SetOrnamentation(string componentName, string subheading, string xAxisLabel, string yAxisLabel)
		{
			string xName = xAxisLabel;
			string yName = yAxisLabel;
			XAxisName = xName;
			ShowXAxis = true;
			XNameFrequency = Named.Always;

			SetYAxis(true, yName, Named.Always,
										NameIndex.RelativeNameIndex);
			// The subheading is split into lines of up to 60 characters. Rows 1 and on hold these
			// lines, and row 0 is kept for the component name.
			List<string> subhead = StringSplit.SplitString(subheading, 60);
			TextBlock topHeader;
			if (subhead != null && subhead.Count > 0)
			{
				// One row is added beyond the subheading lines for the component name.
				topHeader = new TextBlock(60, subhead.Count + 1, GraphFont);
				Int32 y = 1;
				foreach (string s in subhead)
				{
					topHeader.Add(s, TextBlock.Centred, y, Color.Black, true);
					++y;
				}
			}
			else
			{
				topHeader = new TextBlock(60, 1, GraphFont);
			}
			topHeader.Add(componentName, TextBlock.Centred, 0, Color.Red, true);

			SetTopHeader(topHeader);
		}

		/// <summary>
		/// Clone method
		/// </summary>
		/// <returns>A clone of this object</returns>
		public override object Clone()
		{
			return new CalibrationCurvePlot(this);
		}

		/// <summary>
		/// draw the plot to the graphics
		/// </summary>
		/// <param name="graphics">the graphics to use</param>
		public override void Draw(Graphics graphics)
		{
			// Axes, trace joining and annotation are set again before each draw, so values set
			// earlier through the base class are overridden here.
			UpdateRangePlotLimits();
			SetAxes(true, true);
			SetTracesMustJoin(false);
			SetExtraXAxes(false);
			SetAnnotation();
			if (CursorTranslator != null)
			{
				CursorTranslator.Clear();
			}

			// The fitted curve is hidden for internal standards, otherwise drawn in its own color.
			_trace.TraceColor = IsInternalStandard ? Color.Transparent : FittedCurveTraceColor;

			base.Draw(graphics);
		}

		/// <summary>
		/// Add calculated amount components to the marker list.
		/// </summary>
		/// <param name="addMarker">Indicates whether we should add the marker.</param>
		/// <param name="x">The x value where the marker should go for the concentration axis.</param>
		/// <param name="y">The y value where the marker should go for the response axis.</param>
		public void AddCalculatedAmountMarker(bool addMarker, double x, double y)
		{
			// Marker lines are added only for a strictly positive point. Any other call, including
			// addMarker false, clears all markers rather than only these two.
			if (addMarker && x > 0 && y > 0)
			{
				// These are a vertical drop from the point to the X axis and a horizontal line
				// from the point to the Y axis.
				AddLineMarker(x, 0, x, y);
				AddLineMarker(0, y, x, y);
			}
			else
			{
				ClearMarkers();
			}
		}

		/// <summary>
		/// Add a line marker.
		/// </summary>
		/// <param name="xStart">The start X.</param>
		/// <param name="yStart">The start Y.</param>
		/// <param name="xEnd">The end X.</param>
		/// <param name="yEnd">The end Y.</param>
		private void AddLineMarker(double xStart, double yStart, double xEnd, double yEnd)
		{
			GraphicMarker marker = new GraphicMarker
			{
				MarkerStyle = GraphicMarker.Style.Line,
				IntensityScale = GraphicMarker.ScaleType.Absolute,
				StartIntensity = yStart,
				EndIntensity = yEnd,
				StartPosition = xStart,
				EndPosition = xEnd,
				Outline = true,
				Fill = false,
				LineColor = MarkerColor,
				FillColor = Color.Empty,
				SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
				FillDirection = GraphicMarker.FillDirectionType.FillUp,
				GroupName = string.Empty
			};
			AddMarker(marker);
		}

		/// <summary>
		/// Add text label.
		/// </summary>
		/// <param name="lineText">The line text.</param>
		/// <param name="position">The x position of the annotation.</param>
		/// <param name="intensity">The y intensity of the annotation.</param>
		public void AddTextLabel(string lineText, double position, double intensity)
		{
			// All labels are gathered in the first annotation. A new TextLabel is made only when
			// the list is empty.
			TextLabel textLabel = AnnotationList.Count == 0 ? new TextLabel() : AnnotationList[0];
			// The pointer settings in effect when this is called are copied in, so SetTextPointer
			// must be called before the label is added.
			textLabel.AddNewLabel(new PeakLabel()
			{
				LineList = new string[] { lineText },
				Lines = 1,
				Priority = TextLabelPriority,
				XAnchor = _xTextAnchor,
				YAnchor = _yTextAnchor,
				TextAlign = TextAlign,
				AboveGraph = TextAboveGraph,
				Boxed = IsBoxed,
				Rotated = IsRotated,
				Position = position,
				Intensity = intensity,
				HasPointerLine = _textPointerPresent,
				EndPosition = _textLabelEndPosition,
				EndIntensity = _textLabelEndIntensity,
			});
			// add this annotation to the plot
			AddAnnotation(textLabel);
			// add to the trace as well
			_trace.AddAnnotation(textLabel);
		}

		/// <summary>
		/// Sets the text pointer.
		/// </summary>
		/// <param name="isPointer">if set to <c>true</c> [is pointer].</param>
		/// <param name="endPosition">The end position.</param>
		/// <param name="endIntensity">The end intensity.</param>
		public void SetTextPointer(bool isPointer, double endPosition, double endIntensity)
		{
			_textPointerPresent = isPointer;
			_textLabelEndPosition = endPosition;
			_textLabelEndIntensity = endIntensity;
		}

		/// <summary>
		/// Sets the size of the symbol.
		/// </summary>
		/// <value>
		/// The size of the symbol.
		/// </value>
		public double SymbolSize
		{
			get
			{
				return IncludedSymbolSize;
			}
			// Each setter below checks the range on its own, so an out-of-range value changes none
			// of the four sizes.
			set
			{
				IncludedSymbolSize = value;
				ExcludedSymbolSize = value;

				ReadOnlyIncludedSymbolSize = value;
				ReadOnlyExcludedSymbolSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the size of the included symbol.
		/// </summary>
		/// <value>
		/// The size of the included symbol.
		/// </value>
		public double IncludedSymbolSize
		{
			get
			{
				return IncludeSymbolTrace.SizeInInches;
			}
			set
			{
				if (value > MinSymbolMultiplier && value < MaxSymbolMultiplier)
				{
					IncludeSymbolTrace.SizeInInches = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of the excluded symbol.
		/// </summary>
		/// <value>
		/// The size of the excluded symbol.
		/// </value>
		public double ExcludedSymbolSize
		{
			get
			{
				return ExcludeSymbolTrace.SizeInInches;
			}
			set
			{
				if (value > MinSymbolMultiplier && value < MaxSymbolMultiplier)
				{
					ExcludeSymbolTrace.SizeInInches = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of the readonly included symbol.
		/// </summary>
		/// <value>
		/// The size of the readonly included symbol.
		/// </value>
		public double ReadOnlyIncludedSymbolSize
		{
			get
			{
				return ReadOnlyIncludeSymbolTrace.SizeInInches;
			}
			set
			{
				if (value > MinSymbolMultiplier && value < MaxSymbolMultiplier)
				{
					ReadOnlyIncludeSymbolTrace.SizeInInches = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of the readonly excluded symbol.
		/// </summary>
		/// <value>
		/// The size of the readonly excluded symbol.
		/// </value>
		public double ReadOnlyExcludedSymbolSize
		{
			get
			{
				return ReadOnlyExcludeSymbolTrace.SizeInInches;
			}
			set
			{
				if (value > MinSymbolMultiplier && value < MaxSymbolMultiplier)
				{
					ReadOnlyExcludeSymbolTrace.SizeInInches = value;
				}
			}
		}

		/// <summary>
		/// Sets the type of the symbol.
		/// </summary>
		/// <param name="symbolType">Type of the symbol.</param>
		public void SetSymbolType(Symbol.SymbolType symbolType)
		{
			Symbol includedSymbol = new Symbol(symbolType);
			Symbol excludedSymbol = new Symbol(symbolType);
			// Included symbols are filled and excluded ones are outlines, which keeps the two
			// visually distinct.
			includedSymbol.FillSymbol = true;

			Symbol readonlyIncludedSymbol = new Symbol(symbolType);
			Symbol readonlyExcludedSymbol = new Symbol(symbolType);
			readonlyIncludedSymbol.FillSymbol = true;

			IncludeSymbolTrace.SymbolToDraw = includedSymbol;
			ExcludeSymbolTrace.SymbolToDraw = excludedSymbol;

			ReadOnlyIncludeSymbolTrace.SymbolToDraw = readonlyIncludedSymbol;
			ReadOnlyExcludeSymbolTrace.SymbolToDraw = readonlyExcludedSymbol;
		}

		/// <summary>
		/// Gets or sets the included symbol.
		/// </summary>
		/// <value>
		/// The included symbol.
		/// </value>
		public ISymbol IncludedSymbol
		{
			get
			{
				return IncludeSymbolTrace.SymbolToDraw;
			}
			set
			{
				IncludeSymbolTrace.SymbolToDraw = value;
			}
		}

		/// <summary>
		/// Gets or sets the excluded symbol.
		/// </summary>
		/// <value>
		/// The excluded symbol.
		/// </value>
		public ISymbol ExcludedSymbol
		{
			get
			{
				return ExcludeSymbolTrace.SymbolToDraw;
			}
			set
			{
				ExcludeSymbolTrace.SymbolToDraw = value;
			}
		}

		/// <summary>
		/// Gets or sets the readonly included symbol.
		/// </summary>
		/// <value>
		/// The readonly included symbol.
		/// </value>
		public ISymbol ReadOnlyIncludedSymbol
		{
			get
			{
				return ReadOnlyIncludeSymbolTrace.SymbolToDraw;
			}
			set
			{
				ReadOnlyIncludeSymbolTrace.SymbolToDraw = value;
			}
		}

		/// <summary>
		/// Gets or sets the readonly excluded symbol.
		/// </summary>
		/// <value>
		/// The readonly excluded symbol.
		/// </value>
		public ISymbol ReadOnlyExcludedSymbol
		{
			get
			{
				return ReadOnlyExcludeSymbolTrace.SymbolToDraw;
			}
			set
			{
				ReadOnlyExcludeSymbolTrace.SymbolToDraw = value;
			}
		}

		/// <summary>
		/// Sets the color of the symbol.
		/// </summary>
		/// <param name="color">The color.</param>
		public void SetSymbolColor(Color color)
		{
			IncludedSymbolColor = color;
			ExcludedSymbolColor = color;
			ReadOnlyIncludedSymbolColor = color;
			ReadOnlyExcludedSymbolColor = color;
		}

		/// <summary>
		/// Gets or sets the color of the included symbol.
		/// </summary>
		/// <value>
		/// The color of the included symbol.
		/// </value>
		public Color IncludedSymbolColor
		{
			get
			{
				return IncludeSymbolTrace.SymbolColor;
			}
			set
			{
				// For included symbols, the fill color follows the outline color. Excluded symbols
				// keep whatever fill color they already have.
				IncludeSymbolTrace.SymbolColor = value;
				IncludeSymbolTrace.FillColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the excluded symbol.
		/// </summary>
		/// <value>
		/// The color of the excluded symbol.
		/// </value>
		public Color ExcludedSymbolColor
		{
			get
			{
				return ExcludeSymbolTrace.SymbolColor;
			}
			set
			{
				ExcludeSymbolTrace.SymbolColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the readonly included symbol.
		/// </summary>
		/// <value>
		/// The color of the readonly included symbol.
		/// </value>
		public Color ReadOnlyIncludedSymbolColor
		{
			get
			{
				return ReadOnlyIncludeSymbolTrace.SymbolColor;
			}
			set
			{
				ReadOnlyIncludeSymbolTrace.SymbolColor = value;
				ReadOnlyIncludeSymbolTrace.FillColor= value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the readonly excluded symbol.
		/// </summary>
		/// <value>
		/// The color of the readonly excluded symbol.
		/// </value>
		public Color ReadOnlyExcludedSymbolColor
		{
			get
			{
				return ReadOnlyExcludeSymbolTrace.SymbolColor;
			}
			set
			{
				ReadOnlyExcludeSymbolTrace.SymbolColor = value;
			}
		}

		/// <summary>
		/// Gets the trace of the included symbols.
		/// </summary>
		public ISymbolTrace IncludeSymbolTrace
		{ get { return _includeSymbolTrace; } }

		/// <summary>
		/// Gets the trace of the excluded symbols.
		/// </summary>
		public ISymbolTrace ExcludeSymbolTrace
		{ get { return _excludeSymbolTrace; } }

		/// <summary>
		/// Gets the trace of the read-only included symbols.
		/// </summary>
		public ISymbolTrace ReadOnlyIncludeSymbolTrace
		{ get { return _readOnlyIncludeSymbolTrace; } }

		/// <summary>
		/// Gets the trace of the read-only excluded symbols.
		/// </summary>
		public ISymbolTrace ReadOnlyExcludeSymbolTrace
		{ get { return _readOnlyExcludeSymbolTrace; } }

		/// <summary>
		/// Return true if this is used for internal standards.
		/// </summary>
		public bool IsInternalStandard { get; set; }

		/// <summary>
		/// This method will update the annotation for the plot.
		/// </summary>
		public void SetAnnotation()
		{
			if (_traceList != null)
			{
				foreach (TraceBase trace in _traceList)
				{
					// Annotations on each trace are rebuilt from the plot's list, so labels
					// removed from the plot also disappear from the traces.
					trace.ClearAnnotation();
					foreach (TextLabel textLabel in AnnotationList)
					{
						trace.AddAnnotation(textLabel);
					}
				}
			}
		}

		/// <summary>
		/// Sets the label settings.
		/// </summary>
		/// <param name="rotated">if set to <c>true</c> [rotated].</param>
		/// <param name="box">if set to <c>true</c> [box].</param>
		public void SetLabelSettings(bool rotated, bool box)
		{
			IsBoxed = box;
			IsRotated = rotated;
		}

	}
}
