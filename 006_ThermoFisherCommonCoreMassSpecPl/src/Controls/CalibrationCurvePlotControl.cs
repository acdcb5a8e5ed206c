using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Provides a complete Plot Control for displaying and interacting with Calibration Curves.
    /// </summary>
    public class CalibrationCurvePlotControl : UserControl, IZoomable, ISelectable, IPanable, IUndoRedo
    {
        #region Local Vars

        private readonly PlotScrollBarSupport _plotScrollBarSupport;
        private readonly CursorInput _cursorInput = new CursorInput();
        private readonly CursorCrosshair _cursorCrossHair = new CursorCrosshair();
        private readonly UndoManager<CalibrationCurvePlot> _undoManager;
        private AnnotationManager _annotationManager = new AnnotationManager();
        private CalibrationCurvePlot _calibrationCurve = new CalibrationCurvePlot();
        private double _cursorPanLockValue;
        private Point _cursorPickStartPoint;
        private bool _disposed = false;
        private bool _enableAutoRangeSelectionHandling = true;
        private bool _enableAutoScrolling;

        private string _fontFamilyName;
        private HeadingManager _headerManager = new HeadingManager();
        private double _maximumFontSize;
        private double _maxPlotIntensity = 1.0;
        private double _maxPlotTime = 1.0;
        private double _minimumFontSize;
        private double _minPlotIntensity = 100000;
        private double _minPlotTime = 100000;
        private CursorPick _pick = new CursorPick();
        private Color _selectedBorderColor = SystemColors.ActiveCaption;
        private Color _unselectedBorderColor = SystemColors.InactiveBorder;
        private bool _updateIntensityScale;
        private bool _updateRangeScale;

        private ContextMenuStrip CalibrationCurveContextMenuStrip;
        private IContainer components;
        private ToolStripMenuItem resetScalingToolStripMenuItem;
        private ToolStripMenuItem copyToClipboardToolStripMenuItem;
        private ToolStripMenuItem undoZoomToolStripMenuItem;
        private ToolStripMenuItem redoZoomToolStripMenuItem;
        private HScrollBar plotScrollBar;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationCurvePlotControl"/> class.
        /// </summary>
        public CalibrationCurvePlotControl()
        {
            MinimumFontSize = 0.13;
            MaximumFontSize = 0.16;
            FontFamilyName = "Arial";
            Id = new ControlIdentification("CalibrationCurvePlotControl", -1, -1);

            // The font properties above are set before the plot is assigned its cursor input. Each
            // of their setters pushes the font settings to the plot.
            InitializeComponent();

            // enable double buffering
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            // The Y axis shows absolute values, not percentages.
            _calibrationCurve.PercentYScale = false;
            _calibrationCurve.AssignCursorInput(_cursorInput);
            // CursorTranslator is the same object as _cursorInput, so overlapping cursor regions
            // are permitted on the input assigned just above.
            CursorTranslator.PermitOverlaps = true;

            GraphRegionSelected += RangeSelectionHandler;

            // The undo manager is seeded with the initial plot instance.
            _undoManager = new UndoManager<CalibrationCurvePlot>(_calibrationCurve);
            // This must follow InitializeComponent, which creates plotScrollBar.
            _plotScrollBarSupport = new PlotScrollBarSupport(plotScrollBar);

            InitializeScrollBar();
        }

        #endregion

        #region Events

        /// <summary>
        /// Indicate that user has selected this control
        /// </summary>
        [Category("Control-Events")]
        public event EventHandler<ControlSelectedEventArgs> ControlSelected;

        /// <summary>
        /// Annotate by the user.
        /// </summary>
        public event EventHandler<GraphAnnotationChangedEventArgs> GraphAnnotationChanged;

        /// <summary>
        /// Zooms on the mouse range selection
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphRegionSelectedEventArgs> GraphRegionSelected;

        /// <summary>
        /// Raised when reset scaling was run
        /// </summary>
        public event EventHandler<EventArgs> GraphResetScaling;

        /// <summary>
        /// Notification from the control that the mouse is over the graph
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphPointEventArgs> MovedOverGraph;

        /// <summary>
        /// Informs whether a symbol was selected matching one of the ranges established by AddNamedRangesAndAction
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<SymbolSelectEventArgs> SymbolClick;

        #endregion

        #region Public Properties

        /// <summary>
        /// It indicates if this control has the selected attribute set up to true or false
        /// </summary>
        public bool ActiveSelection { get; private set; }

        /// <summary>
        /// Gets or sets the axis line color.
        /// </summary>
        /// <value>The color of the axis line.</value>
        [Category("Graph-Properties")]
        [Description("Color of the Axis line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisLineColor
        {
            get { return _calibrationCurve.AxisLineColor; }
            set
            {
                _calibrationCurve.AxisLineColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the axis line thickness.
        /// </summary>
        /// <value>The axis line thickness.</value>
        [Category("Graph-Properties")]
        [Description("Thickness of the Axis line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(0)]
        public int AxisLineThickness
        {
            get { return _calibrationCurve.AxisLineThickness; }
            set
            {
                _calibrationCurve.AxisLineThickness = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of the axis name.
        /// </summary>
        /// <value>The color of the axis name.</value>
        [Category("Graph-Properties")]
        [Description("Color of the Axis name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisNameColor
        {
            get { return _calibrationCurve.AxisNameColor; }
            set
            {
                _calibrationCurve.AxisNameColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of the axis value, the numeric values or category labels shown on either the X or Y axis.
        /// </summary>
        /// <value>The color of the axis value.</value>
        [Category("Graph-Properties")]
        [Description("Color of the Axis numeric values or category labels")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisValueColor
        {
            get { return _calibrationCurve.AxisValueColor; }
            set
            {
                _calibrationCurve.AxisValueColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the plot background gradient color.
        /// </summary>
        /// <value>The color of the background gradient.</value>
        [Category("Graph-Properties")]
        [Description("The color for gradient fill of the background")]
        public Color BackgroundGradientColor
        {
            get { return _calibrationCurve.PlotBackgroundGradientColor; }
            set
            {
                _calibrationCurve.PlotBackgroundGradientColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [background gradient fill].
        /// </summary>
        /// <value>
        /// <c>true</c> if [background gradient fill]; otherwise, <c>false</c>.
        /// </value>
        [Category("Graph-Properties")]
        [Description("If set: gradient fill the background")]
        [DefaultValue(false)]
        public bool BackgroundGradientFill
        {
            get { return _calibrationCurve.PlotBackgroundGradientFill; }
            set
            {
                _calibrationCurve.PlotBackgroundGradientFill = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the direction of the background gradient mode.  (Windows.Forms uses the prefix "Forward" to indicate Diagonal).
        /// </summary>
        /// <value>The background gradient mode.</value>
        [Category("Graph-Properties")]
        [Description("Direction of gradient fill for the background")]
        public System.Drawing.Drawing2D.LinearGradientMode BackgroundGradientMode
        {
            get { return _calibrationCurve.PlotBackgroundGradientMode; }
            set
            {
                _calibrationCurve.PlotBackgroundGradientMode = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The data plotted 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CalibrationCurvePlot CalibrationCurve
        {
            get
            {
                return _calibrationCurve;
            }
        }

        /// <summary>
        /// The cursor input.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CursorInput CursorTranslator
        {
            get { return _cursorInput; }
        }

        /// <summary>
        /// Select Auto Zoom if desired to be enabled.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Enable/Disable the Auto Zoom feature")]
        [DefaultValue(true)]
        public bool EnableAutoRangeSelectionHandling
        {
            get { return _enableAutoRangeSelectionHandling; }
            set
            {
                // The handler is attached or detached only when the value changes, so repeated
                // assignments never subscribe it twice.
                if (_enableAutoRangeSelectionHandling != value)
                {
                    if (!value)
                    {
                        GraphRegionSelected -= RangeSelectionHandler;
                    }
                    else
                    {
                        GraphRegionSelected += RangeSelectionHandler;
                    }
                    _enableAutoRangeSelectionHandling = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable auto scrolling].
        /// </summary>
        /// <value><c>true</c> if [enable auto scrolling]; otherwise, <c>false</c>.</value>
        [Category("ScrollBar Properties")]
        [Description("Enable Panning Scrollbar")]
        public bool EnableAutoScrolling
        {
            get
            {
                return _enableAutoScrolling;
            }
            set
            {
                _enableAutoScrolling = value;
                // The scrollbar is enabled and shown together, and is then synchronised with the
                // current range.
                plotScrollBar.Enabled = value;
                plotScrollBar.Visible = value;
                UpdatePlotScrollBar(CalibrationCurve.Range);

                Invalidate();
            }
        }

        /// <summary>
        /// Enable the Context menu.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Enable/disable the Controls own Context menu")]
        public bool EnableContextMenu { get; set; }

        /// <summary>
        /// Select Undo/Redo if desired to be enabled.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Enable/Disable the Undo/Redo feature")]
        [DefaultValue(false)]
        public bool EnableUndoRedo
        {
            get { return _undoManager.Enable; }
            set { _undoManager.Enable = value; }
        }

        /// <summary>
        /// Gets a value indicating if the Y scale being displayed should be in E format
        /// For example: 1.0E6
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Show values on Y axis in E format, such as 1.0E6")]
        [DefaultValue(false)]
        public bool ExponentialYScale
        {
            get { return _calibrationCurve.ExponentialYScale; }
            set
            {
                _calibrationCurve.ExponentialYScale = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the fitted curve color.  Default is DarkGreen.
        /// </summary>
        /// <value>The color of the fitted curve.</value>
        [Category("Graph-Properties")]
        [Description("Color of fitted curve trace")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color FittedCurveColor
        {
            get { return _calibrationCurve.FittedCurveTraceColor; }
            set
            {
                _calibrationCurve.FittedCurveTraceColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the fitted curve thickness.  Case 0 results in a thin line, same as 1.
        /// </summary>
        /// <value>The fitted curve thickness.</value>
        [Category("Graph-Properties")]
        [Description("Thickness of fitted curve trace. The default (0) gives a thin line.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int FittedCurveThickness
        {
            get { return _calibrationCurve.FittedCurveTrace.Thickness; }
            set
            {
                _calibrationCurve.FittedCurveTrace.Thickness = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the name of the font family.
        /// </summary>
        /// <value>The name of the font family.</value>
        [Category("Graph-Properties")]
        [Description("Font Family Name")]
        [DefaultValue("Arial")]
        public string FontFamilyName
        {
            get { return _fontFamilyName; }
            set
            {
                _fontFamilyName = value;
                // notifies the plot
                _calibrationCurve.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>
        /// The Id.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ControlIdentification Id { get; set; }

        /// <summary>
        /// Gets or sets the color of the calculated amount marker line (from the left side of the graph to the plotted calculated amount).
        /// The default is ControlDark.
        /// </summary>
        /// <value>The calculated amount marker line color.</value>
        [Category("Graph-Properties")]
        [Description("Color of calcualted amount marker line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color MarkerColor
        {
            get { return _calibrationCurve.MarkerColor; }
            set
            {
                _calibrationCurve.MarkerColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the thickness of the calculated amount marker line (from the left side of the graph to the plotted calculated amount).
        /// Case 0 results in a thin line, same as 1.
        /// </summary>
        /// <value>The calculated amount marker thickness.</value>
        [Category("Graph-Properties")]
        [Description("Thickness of calcualted amount marker line. The default (0) gives a thin line.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(0)]
        public int MarkerThickness
        {
            get { return _calibrationCurve.MarkerThickness; }
            set
            {
                _calibrationCurve.MarkerThickness = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the maximum size of the font.
        /// </summary>
        /// <value>The maximum size of the font.</value>
        [Category("Graph-Properties")]
        [Description("Maximum font size (inch)")]
        [DefaultValue(0.16)]
        public double MaximumFontSize
        {
            get { return _maximumFontSize; }
            set
            {
                _maximumFontSize = value;
                // notifies the plot
                _calibrationCurve.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the minimum size of the font.
        /// </summary>
        /// <value>The minimum size of the font.</value>
        [Category("Graph-Properties")]
        [Description("Minimum font size (inch)")]
        [DefaultValue(0.13)]
        public double MinimumFontSize
        {
            get { return _minimumFontSize; }
            set
            {
                _minimumFontSize = value;
                // notifies the plot
                _calibrationCurve.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether pan is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if pan is enabled; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PanEnabled { get; set; }

        /// <summary>
        /// Indicates if an annotation is Pending to be applied.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PendingAnnotation { get; set; }

        /// <summary>
        /// Gets or sets the color of the border when the control is selected.
        /// </summary>
        /// <value>
        /// The color of the selected border.
        /// </value>
        [Category("Border-Properties")]
        [Description("Color of the Border, when the Plot is selected")]
        public Color SelectedBorderColor
        {
            get
            {
                return _selectedBorderColor;
            }
            set
            {
                _selectedBorderColor = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CalibrationCurvePlotControl"/> has border.
        /// </summary>
        /// <value>
        ///   <c>true</c> if border; otherwise, <c>false</c>.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Border-Properties")]
        [Description("Whether or not to draw the Border of the Plot Control")]
        public bool ShowBorder
        {
            get { return CalibrationCurve.PaintBorder; }
            set
            {
                // The border is always set with the unselected color. The selected color is
                // applied only through ToggleControlSelection.
                CalibrationCurve.SetBorderAttributes(value, UnselectedBorderColor, true);
            }
        }

        /// <summary>
        /// Gets or sets the size of the symbol.
        /// If different sizes are needed, for example to override the IncludedSymbolSize, this may be customized at run time.
        /// In that case, the SymbolSize set here would be used for symbols not having a custom size.
        /// </summary>
        /// <value>The size of the symbol.</value>
        [Category("Graph-Properties")]
        [Description("Size of symbols. If needed, separate sizes for each symbol type may be customized at run time, for example by IncludedSymbolSize")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double SymbolSize
        {
            get { return _calibrationCurve.SymbolSize; }
            set
            {
                _calibrationCurve.SymbolSize = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of the border when the control is not selected.
        /// </summary>
        /// <value>
        /// The color of the unselected border.
        /// </value>
        [Category("Border-Properties")]
        [Description("Color of the Border, when the Plot is unselected")]
        public Color UnselectedBorderColor { get { return _unselectedBorderColor; } set { _unselectedBorderColor = value; } }

        /// <summary>
        /// Holds the current picked position.
        /// </summary>
        protected CursorPick Pick { get { return _pick; } set { _pick = value; } }

        /// <summary>
        /// Gets or sets the plot annotation manager.
        /// </summary>
        /// <value>
        /// The plot annotation manager.
        /// </value>
        protected AnnotationManager PlotAnnotationManager { get { return _annotationManager; } set { _annotationManager = value; } }

        /// <summary>
        /// Gets or sets the plot header manager.
        /// </summary>
        /// <value>
        /// The plot header manager.
        /// </value>
        protected HeadingManager PlotHeaderManager { get { return _headerManager; } set { _headerManager = value; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Annotates a range.
        /// </summary>
        /// <param name="annotationAttribute">The annotation attribute.</param>
        /// <param name="rangeX">The range X.</param>
        /// <param name="rangeY">The range Y.</param>
        /// <param name="traceId">The trace id.</param>
        public void AddAnnotation(AnnotationAttribute annotationAttribute, DoubleRange rangeX, DoubleRange rangeY, int traceId)
        {
            PlotAnnotationManager.AnnotationUpdate(annotationAttribute);
            PlotAnnotationManager.AnnotationHandler(rangeX, rangeY, traceId);
            // The annotation event is raised only if a cursor region exists at rangeX.Low. Without
            // one, the annotation is still stored but no notification is sent.
            if (_cursorInput != null)
            {
                var cursorRegion = _cursorInput.Find(
                    rangeX.Low, CursorPick.Style.WideHorizontal, CursorRegion.TraceType.DefaultTrace);

                if (cursorRegion != null)
                {
                    var start = new Point(
                        cursorRegion.XCoordinateAtValue(rangeX.Low), cursorRegion.YCoordinateAtValue(rangeY.Low));
                    var end = new Point(
                        cursorRegion.XCoordinateAtValue(rangeX.High), cursorRegion.YCoordinateAtValue(rangeY.High));

                    var e = new GraphAnnotationChangedEventArgs(start, end, rangeX, rangeY, traceId, Id);
                    OnGraphAnnotationChanged(e);
                }
            }
        }

        /// <summary>
        /// Clears the headers.
        /// </summary>
        public void ClearHeaders()
        {
            if (_headerManager != null)
            {
                // A fresh manager bound to the plot replaces the old one. Its header set without
                // arguments leaves no text blocks, which clears all headings. Nothing happens if
                // the manager is null.
                _headerManager = new HeadingManager(CalibrationCurve);
                // the HeadingManager would not generate any Header, but clear all TextBlocks.
                _headerManager.SetHeader();
                this.Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// Clears the UnDoRedo stack.
        /// </summary>
        public void ClearUnDoRedo()
        {
            _undoManager.ClearUnDoRedo();
        }

        /// <summary>
        /// Copies the current Plot to the clipboard as a bitmap.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void CopyToClipboard(int width, int height)
        {
            _calibrationCurve.CopyToClipboard(width, height);
        }

        /// <summary>
        /// Copies the current Plot to the clipboard as a bitmap.
        /// </summary>
        public void CopyToClipboard()
        {
            Rectangle clientRect = _calibrationCurve.RectangleRegion;
            CopyToClipboard(clientRect.Width, clientRect.Height);
        }

        /// <summary>
        /// Push the new settings
        /// </summary>
        public void Do()
        {
            _undoManager.Do();
        }

        /// <summary>
        /// Draws the plot into the given rectangle.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="graphics">The graphics.</param>
        public void Draw(Rectangle rect, Graphics graphics)
        {
            if (_calibrationCurve != null)
            {
                // Headings and annotations are rebuilt against the current plot on every draw,
                // because undo/redo can replace the plot instance.
                _headerManager.GraphPlot = _calibrationCurve;
                _headerManager.SetHeader();

                _annotationManager.GraphPlot = _calibrationCurve;
                SetAnnotation();

                // The target rectangle is assigned before any pending ranges are applied, so the
                // new ranges are laid out against the size being drawn.
                _calibrationCurve.RectangleRegion = rect;

                // Pending zoom ranges are applied once and then cleared. Later paints keep
                // whatever range the plot holds, including pans made in between.
                if (_updateRangeScale)
                {
                    _calibrationCurve.Range = new DoubleRange(_minPlotTime, _maxPlotTime);
                    _updateRangeScale = false;
                }
                if (_updateIntensityScale)
                {
                    _calibrationCurve.SetIntensityRange(_minPlotIntensity, _maxPlotIntensity);
                    _updateIntensityScale = false;
                }

                // Now Paint
                _calibrationCurve.Draw(graphics);
            }
        }

        /// <summary>
        /// Hits the test.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>The result</returns>
        public CalibrationCurveHitTestResult HitTest(Point point)
        {
            return _calibrationCurve.HitTest(point);
        }

        /// <summary>
        /// Pan along the x range
        /// </summary>
        /// <param name="percentage">percentage of the pan</param>
        /// <param name="forward">forward or backwards</param>
        public void Pan(double percentage, bool forward)
        {
            // A percentage of exactly -1 is a signal to toggle pan mode. It pans nothing, does not
            // use the direction and does not repaint.
            if (percentage == -1.0F)
            {
                PanEnabled = !PanEnabled;
                return;
            }
            if (_calibrationCurve != null)
            {
                _calibrationCurve.PanXRange(percentage, forward);
            }

            Invalidate();
        }

        /// <summary>
        /// Pan along the x range
        /// </summary>
        /// <param name="startRange">The start range.</param>
        /// <param name="endRange">The end range.</param>
        public void Pan(double startRange, double endRange)
        {
            if (_calibrationCurve != null)
            {
                _calibrationCurve.PanXRange(startRange, endRange);
            }

            Invalidate();
        }

        /// <summary>
        /// Draws a print bitmap
        /// </summary>
        /// <param name="marginBounds">The margin bounds.</param>
        /// <param name="graphics">The graphics.</param>
        public void PrintPage(Rectangle marginBounds, Graphics graphics)
        {
            Draw(marginBounds, graphics);
        }

        /// <summary>
        /// Draw print bitmap
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="graphics">The graphics.</param>
        public virtual void PrintPageHandler(Rectangle rect, Graphics graphics)
        {
            // Cursor input is locked while drawing to the print surface and unlocked afterwards.
            _cursorInput.Lock();
            PrintPage(rect, graphics);
            _cursorInput.Unlock();
        }

        /// <summary>
        /// Remove the last UnDo and pull in the next ReDo
        /// </summary>
        public void ReDo()
        {
            ApplyUndoRedo(_undoManager.ReDo());
        }

        /// <summary>
        /// Removes the calculated amount marker.
        /// </summary>
        public void RemoveCalculatedAmountMarker()
        {
            // A false flag removes the marker. The zero coordinates are passed only to fill the
            // call.
            _calibrationCurve.AddCalculatedAmountMarker(false, 0, 0);
            Invalidate();
        }

        /// <summary>
        /// Resets the scaling.
        /// </summary>
        public void ResetScaling()
        {
            _calibrationCurve.ResetScaling();

            // Setting LargeChange to the full span makes the thumb fill the whole track, which
            // matches an unzoomed plot.
            plotScrollBar.LargeChange = plotScrollBar.Maximum - plotScrollBar.Minimum;
            plotScrollBar.Visible = false;

            // Zoom history is discarded on reset, so undo cannot return to a range from before the
            // reset.
            ClearUnDoRedo();

            Invalidate();

            OnResetScaling(EventArgs.Empty);
        }

        /// <summary>
        /// Sets the calculated amount marker.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public void SetCalculatedAmountMarker(double x, double y)
        {
            // The existing marker is removed first, so only the new calculated amount marker
            // remains.
            _calibrationCurve.AddCalculatedAmountMarker(false, 0, 0);
            _calibrationCurve.AddCalculatedAmountMarker(true, x, y);
            Invalidate();
        }

        /// <summary>
        /// Adds the heading.
        /// </summary>
        /// <param name="headerPosition">The header position.</param>
        /// <param name="textBlock">The text block.</param>
        /// <param name="toTop">if set to <c>true</c> [to top].</param>
        /// <param name="toBottom">if set to <c>true</c> [to bottom].</param>
        public virtual void SetHeading(
            HeadingManager.HeaderPosition headerPosition, TextBlock textBlock, bool toTop, bool toBottom)
        {
            if (_headerManager != null)
            {
                _headerManager.SetHeader(headerPosition, textBlock, toTop, toBottom);
                this.Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// Toggles the control selection.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ControlSelectedEventArgs"/> instance containing the event data.</param>
        public void ToggleControlSelection(object sender, ControlSelectedEventArgs e)
        {
            if (e != null)
            {
                // Only the sender's own control takes the requested selection state. Every other
                // control receiving this notification is deselected.
                if (sender == this)
                {
                    ActiveSelection = e.Selected;
                    Select();
                }
                else
                {
                    ActiveSelection = false;
                }

                // The border color follows the selection state after every notification with
                // non-null arguments.
                _calibrationCurve.BorderColor = ActiveSelection ? _selectedBorderColor : _unselectedBorderColor;
            }
        }

        /// <summary>
        /// Enable or disable Pan mode
        /// </summary>
        public void TogglePan()
        {
            PanEnabled = !PanEnabled;
            Cursor = PanEnabled ? Cursors.Hand : Cursors.Arrow;
        }

        /// <summary>
        /// Remove the last Do and push in the last UnDo
        /// </summary>
        public void UnDo()
        {
            ApplyUndoRedo(_undoManager.UnDo());
        }

        /// <summary>
        /// Updates the annotation.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public void UpdateAnnotation(AnnotationAttribute attribute)
        {
            if (attribute != null)
            {
                // Setting an attribute that clears all annotations does not leave an annotation
                // pending.
                PendingAnnotation = !attribute.ClearAllAnnotations;
                _annotationManager.AnnotationUpdate(attribute);
                Invalidate();
            }
        }

        /// <summary>
        /// Zooms the in on the X DataRange.
        /// </summary>
        /// <returns><c>true</c> Range changed, <c>false</c> no change</returns>
        public bool ZoomInX()
        {
            var result = _calibrationCurve.ExpandHorizontal();
            if (result)
            {
                Invalidate();
            }

            return result;
        }

        /// <summary>
        /// Zooms the in on the Y DataRange.
        /// </summary>
        /// <returns><c>true</c> Range changed, <c>false</c> no change</returns>
        public bool ZoomInY()
        {
            var result = _calibrationCurve.ExpandVertical();
            if (result)
            {
                Invalidate();
            }

            return result;
        }

        /// <summary>
        /// Zooms the out on the X DataRange.
        /// </summary>
        /// <returns><c>true</c> Range changed, <c>false</c> no change</returns>
        public bool ZoomOutX()
        {
            var result = _calibrationCurve.ContractHorizontal();
            if (result)
            {
                Invalidate();
            }

            return result;
        }

        /// <summary>
        /// Zooms the out on the Y DataRange.
        /// </summary>
        /// <returns><c>true</c> Range changed, <c>false</c> no change</returns>
        public bool ZoomOutY()
        {
            var result = _calibrationCurve.ContractVertical();
            if (result)
            {
                Invalidate();
            }

            return result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the designer data.
        /// </summary>
        protected virtual void CreateDesignerData()
        {
            //
            // Create Data
            //

            _cursorInput.Clear();

            //
            // Generate Headings
            //
            if (_headerManager != null)
            {
                _headerManager.GraphPlot = _calibrationCurve;
            }

            //
            // Generate Annotation
            //
            if (_annotationManager != null)
            {
                _annotationManager.GraphPlot = _calibrationCurve;
            }

            //
            // Create some data to display
            //
            var xyPair = new XYPoint[100];
            for (int i = 0; i < 100; i++)
            {
                xyPair[i].X = i;
                xyPair[i].Y = i;
            }
            // These sample ranges are applied through the pending-scale flags set at the end of
            // this method, on the first Draw.
            _minPlotIntensity = 0;
            _minPlotTime = 0;
            _maxPlotIntensity = 100;
            _maxPlotTime = 110;

            //
            // Generate named collection 1
            //
            var namedCollection1 = new NamedPoint[15];
            for (int i = 0; i < 15; i++)
            {
                namedCollection1[i].X = i * 3;
                namedCollection1[i].Y = i * 2;
            }

            //
            // Generate named collection 2
            //
            var namedCollection2 = new NamedPoint[5];
            for (int i = 0; i < 5; i++)
            {
                namedCollection2[i].X = i + 10;
                namedCollection2[i].Y = i + 10;
            }

            //
            // Send it to the Plot
            //
            _calibrationCurve.SetAxesLabels("ng", "Area Ratio", "Area Ratio", "Area Ratio", "Area Ratio");
            _calibrationCurve.AssignCursorInput(_cursorInput);
            CursorTranslator.PermitOverlaps = true;

            _calibrationCurve.AddData(xyPair, namedCollection1, namedCollection2);

            //
            //  Add a little formatting
            //
            _calibrationCurve.SetBorderAttributes(true, UnselectedBorderColor, true);
            _calibrationCurve.AddCalculatedAmountMarker(true, 50, 50);
            _calibrationCurve.AddTextLabel("Test PeakLabel ", 50, 50);
            _calibrationCurve.InitializeDataRange();
            _calibrationCurve.SetOrnamentation(string.Empty, string.Empty, "XLabel", "YLabel");
            _calibrationCurve.SetSymbolType(Symbol.SymbolType.Box);
            _updateIntensityScale = true;
            _updateRangeScale = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_calibrationCurve != null)
                    {
                        _calibrationCurve.Dispose();
                        // The designer components, including the context menu, are disposed only
                        // when a plot exists.
                        components.Dispose();
                    }
                }
                base.Dispose(disposing);
            }
            _disposed = true;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.UserControl.KeyUp"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.KeyEventArgs"/> that contains the event data.</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Call the base class
            base.OnKeyUp(e);
            // Keyboard zoom and pan are handled by KeyUpHandler after the base event has been
            // raised.
            KeyUpHandler.HandleKeyUp(this, e.KeyData, _calibrationCurve);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseDown"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Call the base class
            base.OnMouseDown(e);

            // Every mouse-down raises ControlSelected, even outside the plot regions.
            OnControlSelected(new ControlSelectedEventArgs(true, Id));

            // Clear the last crossHair
            _cursorCrossHair.Clear(this);
            _cursorCrossHair.Enabled = false;

            // Clicks outside every cursor region start no pick, so the following mouse-up selects
            // nothing.
            var region = _cursorInput.Find(e.X, e.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            if (region != null)
            {
                //
                // Start the pick
                //
                if (PendingAnnotation)
                {
                    // With an annotation pending, a diagonal pick without a symbol is started, so
                    // the user can outline an area.
                    _pick.Start(region, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                }
                else
                {
                    _pick.Start(region, this, new Point(e.X, e.Y), CursorPick.Style.Automatic, Symbol.SymbolType.Cross);
                }

                _cursorPickStartPoint = new Point(e.X, e.Y);
                var startRegion = _cursorInput.Find(
                    _cursorPickStartPoint.X, _cursorPickStartPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);

                if (startRegion != null)
                {
                    // Store the X data value under the mouse-down point as the pan anchor. Every
                    // later mouse move during a pan is measured against this value, not against
                    // the previous move.
                    _cursorPanLockValue = startRegion.XdataValue(
                        _cursorPickStartPoint.X, _cursorPickStartPoint.Y);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.UserControl.MouseMove"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Call Base
            base.OnMouseMove(e);

            var inPick = false;

            if (_pick.PickStarted)
            {
                if (PanEnabled)
                {
                    // A plot already showing its full range has nothing to pan to, so dragging
                    // then has no effect.
                    if (!_calibrationCurve.PlotIsFullRange)
                    {
                        // Look up the region at the drag start point, not at the current mouse
                        // position, so the whole pan uses one pixel-to-data mapping even if the
                        // mouse leaves the region.
                        var startRegion = _cursorInput.Find(
                            _cursorPickStartPoint.X,
                            _cursorPickStartPoint.Y,
                            CursorRegion.CursorRegionProperties.CursorRegionMatchAll);

                        if (startRegion != null)
                        {
                            // This is the X data value at the current mouse pixel, read through
                            // the start region's mapping.
                            var value = startRegion.XdataValue(e.X, e.Y);

                            // Pan along the plot over the new value
                            var difference = _cursorPanLockValue - value;
                            // Shift the visible range by how far the data value under the cursor
                            // has moved from the anchor, so the grabbed point stays under the
                            // mouse. For example, with an anchor of 20, a cursor now over 22 and a
                            // range of 10..30, the difference is -2 and the new range is 8..28.
                            var panRangeLow = _calibrationCurve.Range.Low + difference;
                            var panRangeHigh = _calibrationCurve.Range.High + difference;

                            Pan(panRangeLow, panRangeHigh);
                            // The scrollbar is given the new range directly, so the thumb follows
                            // the drag.
                            UpdatePlotScrollBar(new DoubleRange(panRangeLow, panRangeHigh));

                            Invalidate();
                        }
                    }
                }
                else
                {
                    _pick.Move(this, e);
                }
                // While a pick or pan is in progress, the crosshair and MovedOverGraph
                // notifications are suppressed.
                inPick = true;
            }

            if (!inPick)
            {
                var pt = new Point(e.X, e.Y);
                var region = _cursorInput.Find(pt.X, pt.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                if (region != null)
                {
                    // Tell the user what the Y value is at this point.
                    var yValue = region.YdataValue(pt.Y);
                    var xValue = region.XdataValue(pt.X, pt.Y);
                    OnMovedOverGraph(new GraphPointEventArgs(yValue, xValue));
                }

                //  Calculate a new location for the cursorCrossHair
                _cursorCrossHair.Enabled = true;
                _cursorCrossHair.UpdateMarkerStyle(this, CursorCrosshair.CrosshairStyle.Crosshair);
                _cursorCrossHair.Update(this, region, pt);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.UserControl.MouseUp"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Call base
            base.OnMouseUp(e);

            var point = _pick.EndPick(this);
            // A null result means no pick was in progress, for example when the mouse went down
            // outside every cursor region. Nothing is selected or redrawn in that case.
            if (point == null)
            {
                return;
            }

            var startPoint = point.Low;
            var endPoint = point.High;

            // The right button is left to the context menu
            if (e.Button != MouseButtons.Right)
            {
                // graph the new area
                if (!PendingAnnotation)
                {
                    // Normalize cursor point so that [0] is the upper left corner
                    if (endPoint.X < startPoint.X)
                    {
                        var temp = startPoint;
                        startPoint = endPoint;
                        endPoint = temp;
                    }

                    // This swaps the points a second time when end lies lower on screen (larger
                    // pixel Y), so start ends up with the larger Y. This swap can undo the X
                    // ordering made just above.
                    if (endPoint.Y > startPoint.Y)
                    {
                        var temp = startPoint;
                        startPoint = endPoint;
                        endPoint = temp;
                    }

                    // Giving both points the same X makes RangeSelectionHandler treat the
                    // selection as having no X movement, which routes it to the ordinate (Y) zoom
                    // branch.
                    if (_pick.StyleUsed == CursorPick.Style.Diagonal)
                    {
                        endPoint.X = startPoint.X;
                    }
                }

                _cursorCrossHair.Reset();
                _cursorCrossHair.Enabled = false;

                RaiseGraphRegionSelectedEvent(startPoint, endPoint);
            }

            // Redraw the plot
            Invalidate(ClientRectangle);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The crosshair is cleared before painting. The next mouse move enables and redraws
            // it.
            _cursorCrossHair.Reset();
            _cursorCrossHair.Enabled = false;
            var rect = ClientRectangle;
            if (plotScrollBar.Visible)
            {
                // When the scrollbar is shown, the plot area is shortened by the scrollbar's
                // height plus 2 pixels, so the curve is not drawn under it.
                rect.Height = ClientRectangle.Height - plotScrollBar.Height - 2;
            }

            Draw(rect, e.Graphics);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Resize"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            // Keeping the scrollbar at the full control width makes its thumb scale with the plot
            // width.
            plotScrollBar.Width = Size.Width;
            // The scrollbar is placed 15 pixels above the bottom edge at the full control width.
            var pt = new Point(0, Size.Height - 15);
            plotScrollBar.Location = pt;

            Invalidate();
        }

        private void ApplyUndoRedo(CalibrationCurvePlot plot)
        {
            if (plot != null)
            {
                // Undo/redo hands back a whole plot object, and the control from then on draws and
                // routes all input to that instance.
                _calibrationCurve = plot;
                ReadaptControlSettings();
                Invalidate();
            }
        }

        private void CalibrationCurveContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Items are looked up by name, so renaming a menu item in InitializeComponent silently
            // drops its visibility handling.
            if (CalibrationCurveContextMenuStrip.Items["resetScalingToolStripMenuItem"] != null)
            {
                CalibrationCurveContextMenuStrip.Items["resetScalingToolStripMenuItem"].
                    Visible = EnableAutoRangeSelectionHandling;
            }
            if (CalibrationCurveContextMenuStrip.Items["undoZoomToolStripMenuItem"] != null)
            {
                CalibrationCurveContextMenuStrip.Items["undoZoomToolStripMenuItem"].Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                {
                    // Undo and redo entries are enabled only when their stack holds something.
                    CalibrationCurveContextMenuStrip.Items["undoZoomToolStripMenuItem"].Enabled = _undoManager.UndoCount > 0;
                }
            }
            if (CalibrationCurveContextMenuStrip.Items["redoZoomToolStripMenuItem"] != null)
            {
                CalibrationCurveContextMenuStrip.Items["redoZoomToolStripMenuItem"].Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                {
                    CalibrationCurveContextMenuStrip.Items["redoZoomToolStripMenuItem"].Enabled = _undoManager.RedoCount > 0;
                }
            }
        }

        private void CalibrationCurvePlotControl_Load(object sender, EventArgs e)
        {
            // Sample data is generated only at design time, so the control shows a curve in the
            // designer.
            if (this.DesignMode)
            {
                CreateDesignerData();
            }
        }

        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CopyToClipboard();
        }

        /// <summary>
        /// Handles the annotation.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        private void HandleAnnotation(Point start, Point end)
        {
            // Unordered ranges keep the drag direction, so the annotation follows the way the user
            // drew it.
            var annRange = _cursorInput.UnorderedXdataRange(
                start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var ordRange = _cursorInput.UnorderedYdataRange(
                start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);

            _annotationManager.AnnotationHandler(annRange, ordRange, 0);
            // Annotations drawn by the mouse always report trace 0 and a default identification,
            // not this control's Id.
            var e = new GraphAnnotationChangedEventArgs(start, end, annRange, ordRange, 0, new ControlIdentification());
            OnGraphAnnotationChanged(e);
            PendingAnnotation = false;
        }

        /// <summary>
        /// Handles the X axis zoom.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns><c>true</c>if zoomed, <c>false</c>otherwise</returns>
        private bool HandleXaxisZoom(DoubleRange range)
        {
            // A range that is not significant is ignored and leaves the current X scale in place.
            if (!range.IsSignificant)
            {
                return false;
            }

            // there has to be range!
            if (_minPlotTime != range.Low || _maxPlotTime != range.High)
            {
                _minPlotTime = range.Low;
                _maxPlotTime = range.High;
                // The new range is not applied here. Draw applies it on the next paint and then
                // clears the flag.
                _updateRangeScale = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles the Y axis zoom.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns><c>true</c>if zoomed, <c>false</c>otherwise</returns>
        private bool HandleYaxisZoom(DoubleRange range)
        {
            if (!range.IsSignificant)
            {
                return false;
            }

            // there has to be range!
            if (_minPlotIntensity != range.Low || _maxPlotIntensity != range.High)
            {
                _minPlotIntensity = range.Low;
                _maxPlotIntensity = range.High;
                // As with the X axis, the intensity range takes effect at the next Draw.
                _updateIntensityScale = true;
                return true;
            }
            return false;
        }

        private void InitializeScrollBar()
        {
            _plotScrollBarSupport.InitializeScrollBar(EnableAutoScrolling, _calibrationCurve);
        }

        /// <summary>
        /// Raises the <see cref="E:ControlSelected"/> event.
        /// </summary>
        /// <param name="e">The <see cref="ControlSelectedEventArgs"/> instance containing the event data.</param>
        private void OnControlSelected(ControlSelectedEventArgs e)
        {
            if (ControlSelected != null)
            {
                ControlSelected(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:GraphAnnotationChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="GraphAnnotationChangedEventArgs"/> instance containing the event data.</param>
        private void OnGraphAnnotationChanged(
            GraphAnnotationChangedEventArgs e)
        {
            if (GraphAnnotationChanged != null)
            {
                GraphAnnotationChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:GraphRegionSelected"/> event.
        /// </summary>
        /// <param name="e">The <see cref="GraphRegionSelectedEventArgs"/> instance containing the event data.</param>
        private void OnGraphRegionSelected(
            GraphRegionSelectedEventArgs e)
        {
            if (GraphRegionSelected != null)
            {
                GraphRegionSelected(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:MovedOverGraph"/> event.
        /// </summary>
        /// <param name="e">The <see cref="GraphPointEventArgs"/> instance containing the event data.</param>
        private void OnMovedOverGraph(GraphPointEventArgs e)
        {
            if (MovedOverGraph != null)
            {
                MovedOverGraph(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:GraphResetScaling"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnResetScaling(EventArgs e)
        {
            if (GraphResetScaling != null)
            {
                GraphResetScaling(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:SymbolClick"/> event.
        /// </summary>
        /// <param name="e">The <see cref="SymbolSelectEventArgs"/> instance containing the event data.</param>
        private void OnSymbolClick(SymbolSelectEventArgs e)
        {
            if (SymbolClick != null)
            {
                SymbolClick(this, e);
            }
        }

        private void plotScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            _plotScrollBarSupport.Scroll(this, _calibrationCurve, e);

            Invalidate();
        }

        /// <summary>
        /// Raises the graph region selected event.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        private void RaiseGraphRegionSelectedEvent(Point start, Point end)
        {
            if (_cursorInput == null)
            {
                return;
            }

            // A point at pixel (0,0) counts as empty, so a selection starting or ending exactly at
            // the control origin raises no event.
            if (!start.IsEmpty && !end.IsEmpty)
            {
                // Ordered ranges give low ≤ high whatever the drag direction, which the zoom
                // handlers rely on.
                var xDataRange = _cursorInput.OrderedXdataRange(
                    start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                var yDataRange = _cursorInput.OrderedYdataRange(
                    start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);

                var e =
                    new GraphRegionSelectedEventArgs(new GenericRange<Point>(start, end), xDataRange, yDataRange, Id);
                OnGraphRegionSelected(e);
            }
        }

        /// <summary>
        /// Ranges the selection handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GraphRegionSelectedEventArgs"/> instance containing the event data. May not be null.</param>
        private void RangeSelectionHandler(object sender, GraphRegionSelectedEventArgs e)
        {
            if (_cursorInput == null)
            {
                return;
            }

            var start = e.PixelRange.Low;
            var end = e.PixelRange.High;

            //
            // Only update on new scale, Zoom (i.e. mouse down vs mouse up):
            // 
            if (start.X == end.X && start.Y == end.Y)
            {
                // zero movement: a click
                if (PendingAnnotation)
                {
                    HandleAnnotation(start, end);
                }
                else
                {
                    TestForSymbolHit(start);
                }
            }
            else if (start.X == end.X)
            {
                // No x movement: This is a press for testing the ordinate
                if (PendingAnnotation)
                {
                    HandleAnnotation(start, end);
                }
                else if (HandleYaxisZoom(e.DataRangeY))
                {
                    Do();
                }
            }
            else if (start.Y == end.Y)
            {
                // no y movement: Also a netPressForX
                if (PendingAnnotation)
                {
                    HandleAnnotation(start, end);
                }
                else if (HandleXaxisZoom(e.DataRangeX))
                {
                    UpdatePlotScrollBar(e.DataRangeX);
                    Do();
                }
            }
            else if (PendingAnnotation)
            {
                HandleAnnotation(start, end);
            }
            else
            {
                // Both axis handlers run before their results are combined, so a diagonal drag
                // sets both pending scale flags. One undo entry is pushed if either axis changed.
                var changed1 = HandleYaxisZoom(e.DataRangeY);
                var changed2 = HandleXaxisZoom(e.DataRangeX);
                if (changed2)
                {
                    UpdatePlotScrollBar(e.DataRangeX);
                }
                if (changed2 | changed1)
                {
                    Do();
                }
            }

            // Any completed selection, whether a click, a zoom or an annotation, ends the pending
            // annotation state.
            PendingAnnotation = false;

            Invalidate();
        }

        /// <summary>
        /// Readapts the control settings.
        /// </summary>
        private void ReadaptControlSettings()
        {
            // If the restored plot's data start or end differs from its full data extent, the plot
            // was zoomed, so its visible range is set to that zoomed span.
            if (_calibrationCurve.XAxisDataStart != _calibrationCurve.XAxisDataMin ||
                _calibrationCurve.XAxisDataEnd != _calibrationCurve.XAxisDataMax)
            {
                _calibrationCurve.Range = new DoubleRange(
                    _calibrationCurve.XAxisDataStart, _calibrationCurve.XAxisDataEnd);
            }
            // The scrollbar is updated in every case, so it matches the restored range even when
            // the range is the full extent.
            UpdatePlotScrollBar(_calibrationCurve.Range);
        }

        private void redoZoomToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ReDo();
            Invalidate();
        }

        private void resetScalingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResetScaling();
        }

        /// <summary>
        /// Sets the annotation.
        /// </summary>
        private void SetAnnotation()
        {
            _annotationManager.GraphPlot = CalibrationCurve;
            _annotationManager.AnnotationSet();
        }

        /// <summary>
        /// Tests for symbol hit.
        /// </summary>
        /// <param name="start">The start.</param>
        private void TestForSymbolHit(Point start)
        {
            var hitTestResult = _calibrationCurve.HitTest(start);

            if (hitTestResult.Hit)
            {
                OnSymbolClick(
                    new SymbolSelectEventArgs(hitTestResult.Amount, hitTestResult.Response, hitTestResult.Key,
                    hitTestResult.PeakKey));
            }
        }

        private void undoZoomToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UnDo();
            Invalidate();
        }

        /// <summary>
        /// Updates the plot scroll bar.
        /// </summary>
        /// <param name="range">The range.</param>
        private void UpdatePlotScrollBar(DoubleRange range)
        {
            _plotScrollBarSupport.UpdatePlotScrollBar(range, EnableAutoScrolling, _calibrationCurve);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            CalibrationCurveContextMenuStrip = new ContextMenuStrip(components);
            resetScalingToolStripMenuItem = new ToolStripMenuItem();
            copyToClipboardToolStripMenuItem = new ToolStripMenuItem();
            undoZoomToolStripMenuItem = new ToolStripMenuItem();
            redoZoomToolStripMenuItem = new ToolStripMenuItem();
            plotScrollBar = new HScrollBar();
            CalibrationCurveContextMenuStrip.SuspendLayout();
            SuspendLayout();
            //
            // CalibrationCurveContextMenuStrip
            //
            CalibrationCurveContextMenuStrip.Items.AddRange(new ToolStripItem[]
            {
                resetScalingToolStripMenuItem,
                copyToClipboardToolStripMenuItem,
                undoZoomToolStripMenuItem,
                redoZoomToolStripMenuItem
            });
            CalibrationCurveContextMenuStrip.Name = "CalibrationCurveContextMenuStrip";
            CalibrationCurveContextMenuStrip.Size = new Size(175, 92);
            CalibrationCurveContextMenuStrip.Opening += CalibrationCurveContextMenuStrip_Opening;
            //
            // resetScalingToolStripMenuItem
            //
            resetScalingToolStripMenuItem.Image = Resource1.resetScale16;
            resetScalingToolStripMenuItem.Name = "resetScalingToolStripMenuItem";
            resetScalingToolStripMenuItem.Size = new Size(174, 22);
            resetScalingToolStripMenuItem.Text = "Reset Scaling";
            resetScalingToolStripMenuItem.Click += resetScalingToolStripMenuItem_Click;
            //
            // copyToClipboardToolStripMenuItem
            //
            copyToClipboardToolStripMenuItem.Image = Resource1.clipboardAdd16;
            copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            copyToClipboardToolStripMenuItem.Size = new Size(174, 22);
            copyToClipboardToolStripMenuItem.Text = "Copy To Clipboard";
            copyToClipboardToolStripMenuItem.Click += copyToClipboardToolStripMenuItem_Click;
            //
            // undoZoomToolStripMenuItem
            //
            undoZoomToolStripMenuItem.Image = Resource1.undo16;
            undoZoomToolStripMenuItem.Name = "undoZoomToolStripMenuItem";
            undoZoomToolStripMenuItem.Size = new Size(174, 22);
            undoZoomToolStripMenuItem.Text = "Undo Zoom";
            undoZoomToolStripMenuItem.Click += undoZoomToolStripMenuItem_Click;
            //
            // redoZoomToolStripMenuItem
            //
            redoZoomToolStripMenuItem.Image = Resource1.redo16;
            redoZoomToolStripMenuItem.Name = "redoZoomToolStripMenuItem";
            redoZoomToolStripMenuItem.Size = new Size(174, 22);
            redoZoomToolStripMenuItem.Text = "Redo Zoom";
            redoZoomToolStripMenuItem.Click += redoZoomToolStripMenuItem_Click;
            //
            // plotScrollBar
            //
            plotScrollBar.Dock = DockStyle.Bottom;
            plotScrollBar.Enabled = false;
            plotScrollBar.Location = new Point(0, 139);
            plotScrollBar.Name = "plotScrollBar";
            plotScrollBar.Size = new Size(150, 11);
            plotScrollBar.TabIndex = 1;
            plotScrollBar.Visible = false;
            plotScrollBar.Scroll += plotScrollBar_Scroll;
            //
            // CalibrationCurvePlotControl
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ContextMenuStrip = CalibrationCurveContextMenuStrip;
            Controls.Add(plotScrollBar);
            Name = "CalibrationCurvePlotControl";
            Load += CalibrationCurvePlotControl_Load;
            CalibrationCurveContextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
