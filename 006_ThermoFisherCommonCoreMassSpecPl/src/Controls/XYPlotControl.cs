/*
 * Hosts an XYGraphPlot in a WinForms UserControl and turns mouse, key, context menu and scroll bar
 * input into zoom, pan, amplifier, annotation, graphic marker, X position and manual baseline
 * actions on that plot. Most designer properties forward straight to _plot and raise the private
 * PropertyChanged event, which only repaints while in design mode. Mouse input runs OnMouseDown,
 * then OnMouseMove, then OnMouseUp through one shared CursorPick; a finished drag raises
 * GraphRegionSelected, and RangeSelectionHandler (subscribed by default) stores pending zoom
 * ranges that Draw applies on the next paint. Zoom changes are recorded through the UndoManager,
 * and undo or redo replaces _plot with the plot state it returns. Callers add traces and then call
 * DataUpdateComplete, which binds fonts, borders, cursor input and the annotation and marker
 * managers to the current plot.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Plot control for X/Y data.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class XYPlotControl : UserControl, IZoomable, ISelectable, IPanable, IUndoRedo
    {
    #region fields

        /// <summary>
        /// Guards Dispose so the plot, the components container and the base class are disposed at
        /// most once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Crosshair that follows the mouse while no pick is in progress; it is cleared on mouse
        /// down and mouse leave, and reset and disabled on every paint until OnMouseMove enables it
        /// again.
        /// </summary>
        private readonly CursorCrosshair _cursorCrossHair = new CursorCrosshair();
        /// <summary>
        /// Not readonly because ClearHeaders replaces it with a new manager bound to the current
        /// plot; SetHeading rebinds it to XYPlot each time it is called.
        /// </summary>
        private HeadingManager _headerManager = new HeadingManager();
        private readonly AnnotationManager _annotationManager = new AnnotationManager();
        private readonly GraphicMarkerManager _markerManager = new GraphicMarkerManager();
        /// <summary>
        /// Compared in AddTraces next to _traceIdForMaxIntensity, whose value DataUpdateComplete
        /// copies into _selectedTrace.
        /// </summary>
        private double _maxIntensity = 1.0;
        /// <summary>
        /// Which end of a peak baseline is being dragged; PeakHitTest fills it in OnMouseDown and
        /// OnMouseUp reads it to decide the argument order of ManualBaselineEventArgs.
        /// </summary>
        private BaselineEnd _endChosen;
        /// <summary>
        /// Data X of the baseline end that stays fixed while the other end is dragged, written by
        /// PeakHitTest through its ref parameter.
        /// </summary>
        private double _fixedBaselinePointTime;
        /// <summary>
        /// Intensity of the fixed baseline end, paired with _fixedBaselinePointTime when the
        /// baseline event is raised.
        /// </summary>
        private double _fixedBaselinePointIntensity;
        /// <summary>
        /// Lower bound of a pending X zoom; HandleXaxisZoom writes it and sets _updateRangeScale,
        /// and Draw applies it to _plot.Range on the next paint.
        /// </summary>
        private double _minPlotX = 100000.0;
        /// <summary>
        /// Lower bound of a pending absolute intensity zoom, applied by Draw through
        /// SetIntensityRange when _updateIntensityScale is set.
        /// </summary>
        private double _minPlotAbsY = 100000.0;
        /// <summary>
        /// Upper bound of the pending intensity zoom; HandleYaxisZoom compares against it so an
        /// unchanged range records no undo step.
        /// </summary>
        private double _maxPlotAbsY = 1.0;
        /// <summary>
        /// Pixel where the last pick began; OnMouseMove finds the cursor region from this point
        /// while panning, so the pan keeps working when the mouse leaves that region.
        /// </summary>
        private Point _cursorPickStartPoint;
        /// <summary>
        /// Trace id that DataUpdateComplete makes the selected trace; as an int field it starts at
        /// 0.
        /// </summary>
        private int _traceIdForMaxIntensity;
        /// <summary>
        /// Upper bound of the pending X zoom, paired with _minPlotX.
        /// </summary>
        private double _maxPlotX;
        /// <summary>
        /// Set when a new X range is stored; cleared by Draw once applied and by DataUpdateComplete
        /// so a zoom stored before new data is not applied to it.
        /// </summary>
        private bool _updateRangeScale;
        /// <summary>
        /// Set when a new intensity range is stored; cleared the same way as _updateRangeScale.
        /// </summary>
        private bool _updateIntensityScale;
        /// <summary>
        /// Second crosshair that OnPaint resets and disables on each repaint.
        /// </summary>
        private readonly CursorCrosshair _interactiveCrossHair = new CursorCrosshair();
        /// <summary>
        /// Selection state shown by the border colour; TogglePlotSelection flips it and
        /// ToggleControlSelection sets it from the ControlSelected event.
        /// </summary>
        private bool _plotIsSelected;
        /// <summary>
        /// Factor passed to AddAmplifier for a horizontal drag while amplifying; replaced by
        /// UpdateAmplifiers.
        /// </summary>
        private double _amplifyFactor = 2.0;
        /// <summary>
        /// When set and amplifying is off, a horizontal drag clears amplifiers in its X range
        /// instead of zooming.
        /// </summary>
        private bool _amplifyClearRegion;
        /// <summary>
        /// When set, a horizontal drag adds an amplifier instead of zooming X; it wins over
        /// _amplifyClearRegion.
        /// </summary>
        private bool _amplifyEnabled;
        /// <summary>
        /// Trace that hit tests, the X position marker, annotations, markers and the intensity zoom
        /// act on; HandleTraceSelection changes it from the clicked region.
        /// </summary>
        private int _selectedTrace;
        /// <summary>
        /// Drag-selection helper shared by all three mouse handlers: Start on press, Move while
        /// dragging and EndPick on release.
        /// </summary>
        private CursorPick _pick = new CursorPick();
        /// <summary>
        /// Not readonly because ApplyUndoRedo replaces it with the plot state returned by the undo
        /// manager.
        /// </summary>
        private XYGraphPlot _plot = new XYGraphPlot();
        /// <summary>
        /// Maps pixels to data regions; the plot is given it through AssignCursorInput, and every
        /// mouse handler calls Find on it to convert screen points to data values.
        /// </summary>
        private readonly CursorInput _cursorInput = new CursorInput();
        /// <summary>
        /// Border colour used whenever the plot is not selected, including the border set up by
        /// DataUpdateComplete.
        /// </summary>
        private Color _unselectedBorderColor = SystemColors.InactiveBorder;
        private Color _selectedBorderColor = SystemColors.ActiveCaption;
        /// <summary>
        /// Read by Draw on every paint; false makes Draw remove the marker group instead of adding
        /// it.
        /// </summary>
        private bool _displayXPositionMarker = true;
        /// <summary>
        /// Set by UpdateGraphicMarker; the next drag then starts a diagonal pick and becomes a
        /// graphic marker instead of a zoom, after which it is reset.
        /// </summary>
        private bool _pendingMarker;
        /// <summary>
        /// Group name under which the single X position marker is removed before a new one is
        /// added, so repeated paints never stack markers.
        /// </summary>
        protected const string XPositionMarkerName = "XPositionMarker";
        /// <summary>
        /// Mirrors whether RangeSelectionHandler is subscribed to GraphRegionSelected; true matches
        /// the subscription made in the constructor.
        /// </summary>
        private bool _enableAutoRangeSelectionHandling = true;
        /// <summary>
        /// Holds undo and redo plot snapshots; created in the constructor around the initial _plot.
        /// </summary>
        private readonly UndoManager<XYGraphPlot> _undoManager;
        /// <summary>
        /// Wraps plotScrollBar, so it can only be created after InitializeComponent has built the
        /// scroll bar.
        /// </summary>
        private readonly PlotScrollBarSupport _plotScrollBarSupport; 
        /// <summary>
        /// When not null, SetAnnotation adds this label to the plot on every Draw.
        /// </summary>
        private TextLabel _detectedPeakAnnotation;
        /// <summary>
        /// While true, the next drag starts a diagonal pick and RangeSelectionHandler turns it into
        /// an annotation instead of a zoom.
        /// </summary>
        private bool _pendingAnnotation;

        /// <summary>
        /// Built in InitializeComponent and attached as the control's ContextMenuStrip only while
        /// EnableContextMenu is true.
        /// </summary>
        private ContextMenuStrip XYPlotContextMenuStrip;
        /// <summary>
        /// Container that owns the context menu; Dispose disposes it.
        /// </summary>
        private IContainer components;
        private ToolStripMenuItem resetScalingToolStripMenuItem;
        private ToolStripMenuItem copyToClipboardToolStripMenuItem;
        private ToolStripMenuItem undoToolStripMenuItem;
        private ToolStripMenuItem redoToolStripMenuItem;
        /// <summary>
        /// Horizontal scroll bar docked at the bottom; hidden and disabled until
        /// EnableAutoScrolling is set.
        /// </summary>
        private HScrollBar plotScrollBar;

        #endregion

    #region events

        /// <summary>
        /// Raised by HandleXValueUpdate with the X of the data point nearest to a click, after
        /// snapping.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<RetentionTimeEventArgs> RetentionTimeSelected; //retention time or axis x position selected
        /// <summary>
        /// Each On... method copies nothing and calls the handler only when at least one subscriber
        /// exists, so raising with no subscribers is a no-op.
        /// </summary>
        private void OnRetentionTimeSelected(RetentionTimeEventArgs e)
        {
            if (RetentionTimeSelected != null)
                RetentionTimeSelected(this, e);
        }

        /// <summary>
        /// Raised from OnMouseMove with the data X and Y under the cursor, only while no pick is in
        /// progress and the cursor is over a cursor region.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphPointEventArgs> MovedOverGraph;
        private void OnMovedOverGraph(GraphPointEventArgs e)
        {
            if (MovedOverGraph != null)
                MovedOverGraph(this, e);
        }

        /// <summary>
        /// Raised from OnMouseUp after a ManualPeakPick drag that starts and ends in the same
        /// cursor region; the fixed end and the dragged end are ordered left to right.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<ManualBaselineEventArgs> ManualBaselineSelected; //start graph point and end graph point
        private void OnManualBaselineSelected(ManualBaselineEventArgs e)
        {
            if (ManualBaselineSelected != null)
                ManualBaselineSelected(this, e);
        }

        /// <summary>
        /// Raised by RaiseGraphRegionSelectedEvent at the end of every left-button drag or click;
        /// RangeSelectionHandler is subscribed in the constructor, so with auto-handling on each
        /// drag also zooms this control.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphRegionSelectedEventArgs> GraphRegionSelected; //x and y selected by user (region)
        private void OnGraphRegionSelected(GraphRegionSelectedEventArgs e)
        {
            if (GraphRegionSelected != null)
                GraphRegionSelected(this, e);
        }

        /// <summary>
        /// Raised by ResetScaling after the undo history is cleared and the plot rescaled.
        /// </summary>
        public event EventHandler<EventArgs> GraphResetScaling;
        private void OnResetScaling(EventArgs e)
        {
            if (GraphResetScaling != null)
                GraphResetScaling(this, e);
        }

        /// <summary>
        /// Raised on every mouse move during a pan with the start and current pixels and the new X
        /// range.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<ControlPannedEventArgs> ControlPanned;
        private void OnControlPanned(ControlPannedEventArgs e)
        {
            if(ControlPanned != null)
                ControlPanned(this, e);
        }

        /// <summary>
        /// Raised by RangeSelectionHandler after a horizontal drag has added or cleared an
        /// amplifier.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphAmplifiedEventArgs> GraphAmplified;
        private void OnGraphAmplified(GraphAmplifiedEventArgs e)
        {
            if (GraphAmplified != null)
                GraphAmplified(this, e);
        }

        /// <summary>
        /// Raised by HandleAnnotation with the drag pixels and the unordered data ranges, so
        /// subscribers see the drag direction.
        /// </summary>
        public event EventHandler<GraphAnnotationChangedEventArgs> GraphAnnotationChanged;
        private void OnGraphAnnotationChanged(GraphAnnotationChangedEventArgs e)
        {
            if (GraphAnnotationChanged != null)
                GraphAnnotationChanged(this, e);
        }
        
        /// <summary>
        /// Raised at the start of every mouse press with Selected set to true;
        /// ToggleControlSelection can be wired to it to keep one control selected.
        /// </summary>
        [Category("Control-Events")]
        public event EventHandler<ControlSelectedEventArgs> ControlSelected;
        private void OnControlSelected(ControlSelectedEventArgs e)
        {
            if (ControlSelected != null)
                ControlSelected(this, e);
        }

        /// <summary>
        /// Private, with only XYPlotControl_PropertyChanged subscribed, so the many property
        /// setters that raise it repaint only in design mode.
        /// </summary>
        private event EventHandler<EventArgs> PropertyChanged;
        private void OnPropertyChanged(EventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

    #endregion

    #region constructors

        /// <summary>
        /// Font defaults are set first because DataUpdateComplete passes them to the plot; the
        /// scroll bar support must be created after InitializeComponent, which creates
        /// plotScrollBar.
        /// </summary>
        public XYPlotControl()
        {
            FontFamilyName = @"Arial";
            MinimumFontSize = 0.13;
            MaximumFontSize = 0.16;
            Id = new ControlIdentification(@"XYPlotControl", -1, -1);
            InitializeComponent();
            // All painting in WM_PAINT with double buffering lets OnPaint redraw the whole plot
            // without flicker.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            // Subscribed here because _enableAutoRangeSelectionHandling starts true; the property
            // setter depends on this matching state to avoid a second subscription.
            GraphRegionSelected += RangeSelectionHandler;
            // Routes every property-change notification to the repaint handler that acts only in
            // design mode.
            PropertyChanged += XYPlotControl_PropertyChanged;
            _undoManager = new UndoManager<XYGraphPlot>(_plot);
            _plotScrollBarSupport = new PlotScrollBarSupport(plotScrollBar);

            //defaults for Category plot
            LegendPosition = HeadingManager.HeaderPosition.Top;
            // Legend width and minimum graph width used by MakeLegend when the legend is placed
            // left or right.
            LegendWidth = 10;
            CategoryGraphMinWidth = 15;

            // Loads sample traces so the designer shows a plot; OnPaint also reloads them on each
            // design-time paint.
            if (DesignMode)
                InitGraphDesignMode();
        }

        #endregion

    #region properties

        /// <summary>
        /// Protected so derived controls can replace the pick helper; the mouse handlers always use
        /// the current field value.
        /// </summary>
        protected CursorPick Pick
        {
            get { return _pick; }
            set { _pick = value; }
        }

        /// <summary>
        /// Passed in region selected, panned, amplified and control selected events so a handler
        /// serving several controls can tell them apart.
        /// </summary>
        [Browsable(false)]
        public ControlIdentification Id { get; set; }

        [Browsable(false)]
        public XYGraphPlot XYPlot
        {
            get { return _plot; }
        }

        [Browsable(false)]
        public CursorInput CursorTranslator
        {
            // Exposes the pixel-to-data translator that the plot fills while drawing.
            get { return _cursorInput; }
        }
        
        [Browsable(false)]
        public TextLabel DetectedPeakAnnotation
        {
            // Set by callers to keep one extra label on the plot; SetAnnotation adds it on each
            // Draw.
            get { return _detectedPeakAnnotation; }
            set { _detectedPeakAnnotation = value; }
        }

        [Browsable(false)]
        public bool PendingAnnotation
        {
            get { return _pendingAnnotation; }
            set { _pendingAnnotation = value; }
        }

        /// <summary>
        /// Color of the border when the plot control is in unselected state
        /// </summary>
        [Category(@"Border")]
        [Description(@"Color of the Border when the Control is unselected")]
        public Color UnselectedBorderColor
        {
            get { return _unselectedBorderColor; }
            set { _unselectedBorderColor = value; }
        }

        /// <summary>
        /// Color of the border when the plot control is in selected state
        /// </summary>
        [Category(@"Border")]
        [Description(@"Color of the Border when the Control is selected")]
        public Color SelectedBorderColor
        {
            get { return _selectedBorderColor; }
            set { _selectedBorderColor = value; }
        }

        /// <summary>
        /// Gradient fill color
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"The color for gradient fill of the background")]
        public Color BackgroundGradientColor
        {
            // Like most properties below, the getter reads the plot and the setter writes the plot
            // and raises PropertyChanged, which repaints only in design mode, so at run time
            // callers must invalidate to see the change.
            get { return _plot.PlotBackgroundGradientColor; }
            set
            {
                _plot.PlotBackgroundGradientColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Flag whether the background should be gradient filled
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"If set: gradient fill the background")]
        [DefaultValue(false)]
        public bool BackgroundGradientFill
        {
            get { return _plot.PlotBackgroundGradientFill; }
            set
            {
                _plot.PlotBackgroundGradientFill = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Direction of the gradient fill for the background
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Direction of gradient fill for the background")]
        public LinearGradientMode BackgroundGradientMode
        {
            get { return _plot.PlotBackgroundGradientMode; }
            set
            {
                _plot.PlotBackgroundGradientMode = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Flag whether the X position marker must be displayed
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Flag whether to display X Position marker")]
        public bool DisplayXPositionMarker
        {
            // Takes effect on the next paint, when Draw adds or removes the marker.
            get { return _displayXPositionMarker; }
            set { _displayXPositionMarker = value; }
        }

        /// <summary>
        /// Position where the XPosition marker will be displayed
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"X position where to display X Position marker")]
        public double XPositionMarkerPosition
        {
            // Data X at which AddXPositionMarker draws the marker; mouse clicks also move it
            // through UpdateXPosition.
            get { return _xPositionMarkerPosition; }
            set { _xPositionMarkerPosition = value; }
        }
        private double _xPositionMarkerPosition;

        /// <summary>
        /// Enables auto-zooming (handling of mouse selected regions)
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"enable auto-zooming")]
        public bool EnableAutoRangeSelectionHandling
        {
            get { return _enableAutoRangeSelectionHandling; }
            set
            {
                // Returning early on an unchanged value prevents a duplicate subscription, since
                // adding the same delegate twice would run the handler twice per drag.
                if (_enableAutoRangeSelectionHandling == value)
                    return;
                
                // Unsubscribing stops built-in zooming, amplifying, annotations and X clicks,
                // while GraphRegionSelected still reaches outside subscribers.
                if (value == false)
                    GraphRegionSelected -= RangeSelectionHandler;
                else
                    GraphRegionSelected += RangeSelectionHandler;

                _enableAutoRangeSelectionHandling = value;
            }
        }

        /// <summary>
        /// Enables/Disables undo/redo
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Enable/Disable the Undo/Redo feature")]
        public bool EnableUndoRedo
        {
            // Also decides whether the undo and redo menu items are shown when the context menu
            // opens.
            get { return _undoManager.Enable; }
            set { _undoManager.Enable = value; }
        }

        /// <summary>
        /// Enables the built-in context menu for the control
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Enable Control's own context menu")]
        public bool EnableContextMenu
        {
            get { return _enableContextMenu; }
            set
            {
                _enableContextMenu = value;
                // Assigning null detaches the built-in menu; the menu object itself stays owned by
                // components.
                ContextMenuStrip = _enableContextMenu ? XYPlotContextMenuStrip : null;
            }
        }

        private bool _enableContextMenu;

        /// <summary>
        /// Enable panning by using the scrollbar
        /// </summary>
        [Category(@"ScrollBar Properties")]
        [Description(@"Enable Panning Scrollbar")]
        public bool EnableAutoScrolling
        {
            get { return _enableAutoScrolling; }
            set
            {
                // Stored before syncing the scroll bar because UpdatePlotScrollBar reads
                // EnableAutoScrolling.
                _enableAutoScrolling = value;

                plotScrollBar.Enabled = value;
                plotScrollBar.Visible = value;

                // Resyncs the scroll bar with the current X range so it matches the view as soon
                // as it becomes visible.
                UpdatePlotScrollBar(XYPlot.Range);
                Invalidate();
            }
        }
        private bool _enableAutoScrolling;

        /// <summary>
        /// Chromatogram drawing style.
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Line drawing style")]
        public XYGraphBase.Style ChromatogramPlotStyle
        {
            get { return (_plot.XYPlotStyle); }
            set
            {
                _plot.XYPlotStyle = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turns smoothing of connected line style traces on or off
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"smoothing (anti-alias) of connected line style traces. This affects rendering quality only, and not the shape of the plot.")]
        [DefaultValue(false)]
        public bool SmoothConnectedLines
        {
            get { return _plot.SmoothConnectedLines; }
            set
            {
                _plot.SmoothConnectedLines = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turn on/off overlay of traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Overlay traces")]
        public bool Overlay
        {
            get { return _plot.Overlay; }
            set
            {
                _plot.Overlay = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Skew angle used for overlaid traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Skew angle for overlaid traces")]
        public double Skew
        {
            get { return _plot.Skew; }
            set
            {
                _plot.Skew = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Elevation angle used for overlaid traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Elevation for overlaid traces")]
        public double Elevation
        {
            get { return _plot.Elevation; }
            set
            {
                _plot.Elevation = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turn on/off backdrop drawing for overlaied traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Draw Backdrop in overlaid traces")]
        public bool DrawBackdrop
        {
            get { return _plot.Backdrop; }
            set
            {
                _plot.Backdrop = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turn on/off rotation of peak label drawing for traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Rotate peak label text")]
        [DefaultValue(false)]
        public bool RotateText
        {
            get { return _plot.Rotate; }
            set
            {
                _plot.Rotate = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turn on/off surrounding peak label with a box for traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Box peak label text")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(false)]
        public bool BoxText
        {
            get { return _plot.Boxed; }
            set
            {
                _plot.Boxed = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set the threshold that needs to be met for peak label to get drawn
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Threshold (%) for peak labels")]
        [DefaultValue(0)]
        public double LabelThreshold
        {
            get { return _plot.LabelThreshold; }
            set
            {
                _plot.LabelThreshold = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Get or set the amount to offset the peak labels
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Maximum label offset")]
        public double OffsetAmt
        {
            get { return _plot.LabelOffsetAmount; }
            set
            {
                _plot.LabelOffsetAmount = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Get or set Offset peak
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Flag: label permitted to be offset")]
        [DefaultValue(true)]
        public bool IsOffset
        {
            get { return _plot.LabelOffset; }
            set
            {
                _plot.LabelOffset = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turn on/off X axis offset for traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Flag: X axis is offset from data")]
        [DefaultValue(false)]
        public bool XOffset
        {
            // SetAxisOffsetsFlags writes both flags at once, so the current Y flag is read back to
            // leave it unchanged.
            get { return _plot.IsXAxisOffset(); }
            set
            {
                _plot.SetAxisOffsetsFlags(value, _plot.IsYAxisOffset());
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turn on/off Y axis offset for traces
        /// </summary>       
        [Category(@"Graph-Properties")]
        [Description(@"Flag: Y axis is offset from data")]
        [DefaultValue(false)]
        public bool YOffset
        {
            get { return (_plot.IsYAxisOffset()); }
            set
            {
                // Same pairing as XOffset: the current X flag is passed through so only the Y flag
                // changes.
                _plot.SetAxisOffsetsFlags(_plot.IsXAxisOffset(), value);
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turn on/off splitting of axis for traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Flag: X axis is split, into several equal sub ranges")]
        [DefaultValue(false)]
        public bool SplitAxis
        {
            get { return (_plot.IsXAxisSplit); }
            set
            {
                // Split divisions are set by Divisions, which the summary requires to be at least
                // 2.
                _plot.IsXAxisSplit = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// X axis split divisions (NumberOfXAxisSplits >= 2)
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Number of divisions of split X Axis")]
        [DefaultValue(2)]
        public int Divisions
        {
            get { return (_plot.NumberOfXAxisSplits); }
            set
            {
                _plot.NumberOfXAxisSplits = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turn on/off using percentage instead of intensity values for Y axis of traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Use % of base value for Y scale (else use absolute values)")]
        public bool PercentYScale
        {
            get { return _plot.PercentYScale; }
            set
            {
                _plot.PercentYScale = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Use exponential format for Y axis
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Show values on Y axis in E format, such as 1.0E6")]
        [DefaultValue(false)]
        public bool ExponentialYScale
        {
            get { return _plot.ExponentialYScale; }
            set
            {
                _plot.ExponentialYScale = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// X axis title
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Name to show on X Axis")]
        public string XAxisName
        {
            get { return (_plot.XAxisName); }
            set
            {
                _plot.XAxisName = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Y axis title
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Name to show on Y Axis")]
        public string YAxisName
        {
            // Returns the first name slot only; the setter writes the same title into both the
            // absolute and relative name slots, so both Y scale modes show it.
            get { return (_plot.YAxisName[0]); }
            set
            {
                // Keeps the current axis visibility and name frequency, changing only the
                // absolute-scale name.
                _plot.SetYAxis(_plot.ShowYAxis, value, _plot.YNameFrequency, GraphPlotBase.NameIndex.AbsoluteNameIndex);
                // Second call sets the relative-scale name to the same title.
                _plot.SetYAxis(_plot.ShowYAxis, value, _plot.YNameFrequency, GraphPlotBase.NameIndex.RelativeNameIndex);
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Color for axis lines
        /// </summary>
        [Category(@"Graph-Properties")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description(@"Color of the Axis line")]
        public Color AxisLineColor
        {
            get { return _plot.AxisLineColor; }
            set
            {
                _plot.AxisLineColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Draw horizontal gridlines for traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Horizontal axis grid lines")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        public bool HorizontalGridLines
        {
            get { return _plot.HorizontalGridlines; }
            set
            {
                _plot.HorizontalGridlines = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Draw vertical gridlines for traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Vertical axis grid lines")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        public bool VerticalGridLines
        {
            get { return _plot.VerticalGridlines; }
            set
            {
                _plot.VerticalGridlines = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Trace line thickness for axis lines
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Thickness of the Axis line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(0)]
        public int AxisLineThickness
        {
            get { return _plot.AxisLineThickness; }
            set
            {
                // Unlike the other plot properties this calls Invalidate directly, so the new
                // thickness is drawn at run time too.
                _plot.AxisLineThickness = value;
                Invalidate();
            }                
        }

        /// <summary>
        /// Axis name color
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Color of the Axis name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisNameColor
        {
            get { return _plot.AxisNameColor; }
            set
            {
                _plot.AxisNameColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Axis numeric  value color
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Color of the Axis numeric values or category labels")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisValueColor
        {
            get { return _plot.AxisValueColor; }
            set
            {
                _plot.AxisValueColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Get or set the baseline mode for auto scaling
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Method of auto scaling")]
        public BaseMode BaseMode
        {
            get { return _plot.BaseMode; }
            set
            {
                _plot.BaseMode = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turn on/off scaling to a fixed value
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Flag: Fix scaling to application provided value")]
        public bool FixedNormalization
        {
            // When set, the plot scales to FixedNormalizationValue rather than to the data.
            get { return _plot.FixScale; }
            set
            {
                _plot.FixScale = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Get or set the fixed scaling value for trace
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Fixed scaling value (100%), when FixedNormalization is set")]
        public double FixedNormalizationValue
        {
            get { return _plot.TraceScaleValue; }
            set
            {
                _plot.TraceScaleValue = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Get or set the normalization mode for auto scaling
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Method of automatic normalization")]
        public NormalMode NormalMode
        {
            get { return _plot.NormalMode; }
            set
            {
                _plot.NormalMode = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Percent of baseline for the minimum Y value.  Requires PercentBase mode
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Minimum Y value, as a % of base value")]
        public double PercentBaseMinY
        {
            // Forwards to the plot's Y axis minimum; the summary limits its meaning to PercentBase
            // mode.
            get { return _plot.YAxisMinimum; }
            set
            {
                _plot.YAxisMinimum = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Percent of baseline for the maximum Y value.  Requires PercentBase mode
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Maximum Y value, as a % of base value")]
        public double PercentBaseMaxY
        {
            // Forwards to the plot's Y axis maximum, paired with PercentBaseMinY.
            get { return _plot.YAxisMaximum; }
            set
            {
                _plot.YAxisMaximum = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Use same scaling for all overlaid/stacked traces.  Only relevant in PercentBase or
        /// ByOrdinal mode.
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"If set, apply same scaling to all overlaid or stacked plots")]
        public bool ScaleAllSame
        {
            get { return _plot.ScaleAllSame; }
            set
            {
                _plot.ScaleAllSame = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Flag whether Retention Time must be labelled
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"PeakLabel plot with X data values")]
        public bool LabelRT
        {
            get { return _plot.LabelX; }
            set
            {
                _plot.LabelX = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Precision with which the  peak labels are displayed
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"PeakLabel precision")]
        public int Precision
        {
            get { return _plot.LabelDecimals; }
            set
            {
                _plot.LabelDecimals = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Font Family name used for the axis title, values, user labels, peak labels and such.
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Font Family Name")]
        [DefaultValue(@"Arial")]
        public string FontFamilyName { get; set; }

        /// <summary>
        /// Maximum Font size used for the axis title, values, user labels, peak labels and such.
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Maximum Font Size")]
        [DefaultValue(0.16)]
        public double MaximumFontSize { get; set; }

        /// <summary>
        /// Minimum Font size used for the axis title, values, user labels, peak labels and such.
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Minimum Font Size")]
        [DefaultValue(0.13)]
        public double MinimumFontSize { get; set; }

        /// <summary>
        /// Colors used for the traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Trace Colors")]
        public List<Color> TraceColors
        {
            // Returns the plot's own list; CreateCategoryPlot clears and refills it in place, so a
            // caller holding this list sees those changes.
            get { return _plot.TraceColors;}
            set 
            { 
                _plot.TraceColors = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Line thickness used for the traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Trace Thickness")]
        public List<int> TraceThickness
        {
            // Live plot list, cleared and refilled by CreateCategoryPlot alongside TraceColors.
            get { return _plot.TraceThickness;}
            set 
            { 
                _plot.TraceThickness = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Dash styles used for the traces
        /// </summary>
        [Category(@"Graph-Properties")]
        [Description(@"Trace Dash Style")]
        public List<DashStyle> TraceDashStyle
        {
            // Live plot list, kept index-aligned with TraceColors by CreateCategoryPlot.
            get { return _plot.TraceDashStyle; }
            set
            {
                _plot.TraceDashStyle = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Location of the legend for category plots
        /// </summary>
        [Category(@"Graph-Category-Properties")]
        [Description(@"Location of legend")]
        public HeadingManager.HeaderPosition LegendPosition { get; set; }

        /// <summary>
        /// Width of the legend when it is placed left or right
        /// </summary>
        [Category(@"Graph-Category-Properties")]
        [Description(@"Width of legend when legend is left or right")]
        public int LegendWidth { get; set; }

        /// <summary>
        /// Minimum graph width for category plots when the legend is placed left or right
        /// </summary>
        [Category(@"Graph-Category-Properties")]
        [Description("Width of graph for category style plot, when legend is left or right.")]
        public int CategoryGraphMinWidth { get; set; }

        /// <summary>
        /// Flag whether the custom copy size is used by the context menu copy
        /// </summary>
        [Category(@"Graph Copy-Properties")]
        [DefaultValue(false)]
        [Description(@"Enables use of copy size and resolution from context menu")]
        public bool UseCustomCopy
        {
            // Read by the copy menu item to choose between the custom size and the last drawn
            // size.
            get { return _useCustomCopy; }
            set
            {
                _useCustomCopy = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        private bool _useCustomCopy;

        /// <summary>
        /// Width in pixels for custom copy
        /// </summary>
        [Category(@"Graph Copy-Properties")]
        [DefaultValue(false)]
        [Description(@"Width in pixels for custom copy feature")]
        public int CustomCopyWidth
        {
            // Width passed to the plot's CopyToClipboard when UseCustomCopy is set.
            get { return _customCopyWidth; }
            set
            {
                _customCopyWidth = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        private int _customCopyWidth;

        /// <summary>
        /// Height in pixels for custom copy
        /// </summary>
        [Category(@"Graph Copy-Properties")]
        [DefaultValue(false)]
        [Description(@"Height in pixels for custom copy feature")]
        public int CustomCopyHeight
        {
            // Height passed to the plot's CopyToClipboard when UseCustomCopy is set.
            get { return _customCopyHeight; }
            set
            {
                _customCopyHeight = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        private int _customCopyHeight;

    #endregion

    #region methods

        /// <summary>
        /// Clears the cursor input regions of the plot.
        /// </summary>
        public void InitializePlot()
        {
            // The cursor regions are rebuilt by the plot from AssignCursorInput, so this only
            // empties them.
            _cursorInput.Clear();
        }

        /// <summary>
        /// Applies font, border and cursor settings after the trace data has been updated.
        /// </summary>
        public void DataUpdateComplete()
        {
            // Selects the trace recorded by AddTraces, so hit tests and markers act on it after
            // new data.
            _selectedTrace = _traceIdForMaxIntensity;
            // Font settings reach the plot only here, so later changes to FontFamilyName or the
            // font sizes need another call.
            _plot.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
            _plot.TitleAtRight = true;
            _plot.SpaceAtRight = 10.0;
            // Without this the plot would not register its pixel regions, and every Find in the
            // mouse handlers would miss.
            _plot.AssignCursorInput(_cursorInput);
            // Starts unselected-looking regardless of _plotIsSelected; the next selection change
            // sets the colour again.
            _plot.SetBorderAttributes(true, _unselectedBorderColor, true);
            // Rebinds both managers to the current plot, which may have changed since the last
            // call through undo or redo.
            if (_annotationManager != null)
                _annotationManager.GraphPlot = _plot;
            if (_markerManager != null)
                _markerManager.GraphPlot = _plot;
            // Drops pending zoom ranges so the next Draw does not apply a range chosen before the
            // data changed.
            _updateRangeScale = false;
            _updateIntensityScale = false;
            // Undo snapshots refer to the old data, so the history is cleared.
            _undoManager.ClearUnDoRedo();
        }

        /// <summary>
        /// Creates a category plot with a legend from the given data series.
        /// </summary>
        public void CreateCategoryPlot(string[] categories, 
                                       DataSeries[] dataSeries,
                                       string chartTitle,
                                       Color legendTextColor,
                                       bool setStyles,
                                       double margin)
        {
            // Both arrays are required; every data series must then have one value per category.
            if (categories == null)
                throw new ArgumentNullException(@"categories");

            if (dataSeries == null)
                throw new ArgumentNullException(@"dataSeries");

            int categoryCount = categories.Length;

            // Forces overlay without elevation or backdrop, and scales all series together by
            // percent of the largest displayed value, so the series share one Y scale.
            if (setStyles)
            {
                Overlay = true;
                Elevation = 0.0;
                DrawBackdrop = false;

                BaseMode = BaseMode.LargestDisplayed;
                NormalMode = NormalMode.PercentBase;

                PercentYScale = false;
                
                ScaleAllSame = true;
            }

            var data = new double[dataSeries.Length][];
            // The three style lists are cleared so index i in each matches data series i in the
            // loop below.
            TraceColors.Clear();
            TraceDashStyle.Clear();
            TraceThickness.Clear();

            for (int i = 0; i < dataSeries.Length; i++)
            {
                double[] dataValues = dataSeries[i].DataValues;

                // For example 3 categories and a series of 4 values throws; the style lists are
                // then partly refilled.
                if (dataValues.Length != categoryCount)
                    throw new ArgumentException(@"Data series must have same length", @"dataSeries");

                data[i] = dataValues;
                // Set colours and styles
                TraceColors.Add(dataSeries[i].LineColor);
                TraceDashStyle.Add(dataSeries[i].LineStyle);
                TraceThickness.Add(dataSeries[i].LineThickness);
            }

            // Old traces are removed before the legend and new traces are added.
            XYPlot.ClearTraceList();

            // The legend is built before the traces, which also sets the minimum drawing size for
            // the chosen legend position.
            CreateLegend(dataSeries, chartTitle, legendTextColor);

            // Line traces go first so their colours keep the indexes filled above; symbol colours
            // are appended after them.
            AddCategoryPlotTraces(categories, data, margin);

            // Add any symbol traces at end;
            AddCategoryTraces(dataSeries);

            // Set  X axis options
            XYPlot.EnableCategoryAxis(0, categories);
        }

        /// <summary>
        /// Adds one symbol trace per data series that has a symbol and at least one value, placing
        /// point i at X = i so it sits on category i.
        /// </summary>
        private void AddCategoryTraces(DataSeries[] dataSeries)
        {
            foreach (DataSeries t in dataSeries)
            {
                var data = new XYTraceData();
                int count = t.DataValues.Length;
                // Series without values or with SymbolType.None add no trace and no colour.
                if (count != 0 && t.Symbol != Symbol.SymbolType.None)
                {
                    var points = new XYPoint[count];
                    for (int i = 0; i < count; i++)
                    {
                        points[i].X = i;
                        points[i].Y = t.DataValues[i];
                    }
                    data.PointsArray(points);
                    double symbolSize = t.SymbolSize;
                    // A size of 0 becomes 0.1 so the symbol stays visible.
                    if (symbolSize == 0)
                        symbolSize = 0.1;

                    // Appended after the line trace colours, so TraceColors grows by the number of
                    // symbol series.
                    TraceColors.Add(t.SymbolColor);
                    XYPlot.AddSymbolTrace(data, 0, true, string.Empty,
                                           new Symbol(t.Symbol) {FillSymbol = t.SymbolFilled},
                                           t.SymbolColor, t.SymbolColor, symbolSize);        
                }
            }
        }

        /// <summary>
        /// Places the legend at LegendPosition; because SetHeading clears all four positions first,
        /// the separate title is added afterwards.
        /// </summary>
        private void CreateLegend(DataSeries[] dataSeries, string chartTitle, Color legendTextColor)
        {
            var legend = MakeLegend(dataSeries, chartTitle, ref legendTextColor);

            SetHeading(LegendPosition, legend, false, false);

            // MakeLegend only puts the chart title inside a top legend, so for other positions the
            // title becomes its own top heading.
            if (LegendPosition != HeadingManager.HeaderPosition.Top)
            {
                if (!string.IsNullOrEmpty(chartTitle))
                {
                    // Centred title block added at the top next to a left, right or bottom legend.
                    var title = new TextBlock(50.0f, 1.3f, null);
                    title.Add(chartTitle, TextBlock.Centred, 0.1, legendTextColor, true);
                    if (_headerManager != null)
                        _headerManager.SetHeader(HeadingManager.HeaderPosition.Top, title, false, false);
                }
            }
        }

        /// <summary>
        /// The switch picks the legend width and the plot's minimum drawing size: top and bottom
        /// use 50, while left and right use LegendWidth (default 10) and CategoryGraphMinWidth
        /// (default 15) and centre the side headings.
        /// </summary>
        private TextBlock MakeLegend(DataSeries[] dataSeries, string chartTitle, ref Color legendTextColor)
        {
            string title = string.Empty;
            var legendMaker = new CategoryLegend();
            // Only the Top case passes the chart title into the legend block; other positions
            // leave it empty.
            switch (LegendPosition)
            {
                case HeadingManager.HeaderPosition.Top:
                    legendMaker.LegendWidth = 50;
                    XYPlot.SetTileMinDrawingSize(50, 10); //root plot area
                    title = chartTitle;
                    break;
                case HeadingManager.HeaderPosition.Bottom:
                    legendMaker.LegendWidth = 50;
                    XYPlot.SetTileMinDrawingSize(50, 10); //root plot area
                    break;
                case HeadingManager.HeaderPosition.Right:
                    legendMaker.LegendWidth = LegendWidth;
                    XYPlot.SetTileMinDrawingSize(CategoryGraphMinWidth, 10);
                    XYPlot.CenterSideHeadings(true);
                    break;
                case HeadingManager.HeaderPosition.Left:
                    legendMaker.LegendWidth = LegendWidth;
                    XYPlot.SetTileMinDrawingSize(CategoryGraphMinWidth, 10);
                    XYPlot.CenterSideHeadings(true);
                    break;
                default:
                    // Any position other than the four handled ones throws.
                    throw new ArgumentOutOfRangeException();
            }
            var legend = legendMaker.CreateCategoryPlotLegend(dataSeries, title, legendTextColor);
            return legend;
        }

        /// <summary>  
        /// This method creates a 2D "surface" or category plot.  In such plots, the data consists of categories arranged in X axis
        /// and stacked plots showing the magnitude of data of each series.
        /// </summary>
        /// <param name="categories">The category names</param>
        /// <param name="dataSeries">Each row is the data for one "slice" of value of a category</param>
        /// <param name="margin">The empty margin above highest value</param> 
        /// <returns>void</returns>
        public void CreateCategoryPlot(string[] categories, double[][] dataSeries, double margin)
        {
            // Both arrays are required, and every row must have one value per category.
            if (categories == null)
                throw new ArgumentNullException(@"categories");

            if (dataSeries == null)
                throw new ArgumentNullException(@"dataSeries");

            int categoryCount = categories.Length;
            foreach (double[] t in dataSeries)
            {
                // For example with 5 categories, a row of 4 values throws before any trace is
                // removed.
                if (t.Length != categoryCount)
                    throw new ArgumentException(@"Data series must have same length", @"dataSeries");
            }

            // Unlike the DataSeries overload this sets no styles and no legend.
            XYPlot.ClearTraceList();

            AddCategoryPlotTraces(categories, dataSeries, margin);

            // Print "categories" at detection times
            XYPlot.EnableCategoryAxis(0, categories);
        }

        /// <summary>
        /// Builds one trace per row with X = category index, then widens the X data range by the
        /// margin and completes the update.
        /// </summary>
        private void AddCategoryPlotTraces(string[] categories, double[][] dataSeries, double margin)
        {
            // Since the same X axis points are used, we store it just once
            var pointsX = new double[categories.Length];
            // For 4 categories X is 0, 1, 2, 3.
            for (int j = 0; j < pointsX.Length; j++)
                pointsX[j] = j;

            // Pass X array for each Y array === SAME X array for all traces
            var all_pointsX = new double[dataSeries.Length][];
            // Every row references the same X array, since all rows share the category positions.
            for (int i = 0; i < all_pointsX.Length; i++)
                all_pointsX[i] = pointsX;

            // Add each data series
            AddTraces(all_pointsX, dataSeries, dataSeries.Length);

            // Adjust min and max X values to account for margin
            XYPlot.XAxisDataMin -= margin;
            XYPlot.XAxisDataMax += margin;

            // Binds fonts, cursor input and managers and clears pending zooms before the repaint.
            DataUpdateComplete();
            Invalidate();
        }

        /// <summary>
        /// Adds one trace for each pair of X and Y arrays.
        /// </summary>
        /// <returns>The id of the last trace added, or -1</returns>
        public int AddTraces(double[][] pointsX, double[][] pointsY, int numberOfPlots)
        {
            // Stays -1 when either array is null or numberOfPlots is 0; numberOfPlots must not
            // exceed the length of either array.
            int traceId = -1;
            if ((pointsY != null) && (pointsX != null))
            {
                for (int i = 0; i < numberOfPlots; i++)
                {
                    double[] pointsYData = pointsY[i];
                    double[] pointsXData = pointsX[i];
                    // The X array sets the point count, so each Y array must be at least as long
                    // as its X array.
                    int numberOfPoints = pointsXData.Length;

                    var points = new XYPoint[numberOfPoints];
                    for (int j = 0; j < numberOfPoints; j++)
                    {
                        points[j].Y = pointsYData[j];
                        points[j].X = pointsXData[j];
                    }

                    var data = new XYTraceData();
                    data.PointsArray(points);
                    // AddTrace returns the new trace id; the last one added is returned.
                    traceId = _plot.AddTrace(data, false, string.Empty);
                    if (-1E50 > _maxIntensity)
                    {
                        _maxIntensity = -1E50;
                        _traceIdForMaxIntensity = traceId;
                    }
                }
            }

            // The scroll bar is set up for the new data, and undo snapshots from the old trace set
            // are dropped.
            InitializeScrollBar();
            _undoManager.ClearUnDoRedo();
            return (traceId);
        }

        /// <summary>
        /// Removes all traces from the plot.
        /// </summary>
        /// <returns>void</returns>
        public void RemoveAllTraces()
        {
            // Undo history is cleared with the traces so an undo cannot restore the removed data.
            _plot.ClearTraceList();
            _undoManager.ClearUnDoRedo();
        }

        /// <summary>
        /// Clears all headings and sets the given heading at the given position.
        /// </summary>
        /// <returns>void</returns>
        public virtual void SetHeading(HeadingManager.HeaderPosition headerPosition, TextBlock textBlock,
            bool toTop, bool toBottom)
        {
            // Clears all four positions and then sets one, so after this call only the given
            // heading exists.
            if (_headerManager != null)
            {
                _headerManager.GraphPlot = XYPlot;
                _headerManager.SetHeader(HeadingManager.HeaderPosition.Bottom, null, toTop, toBottom);
                _headerManager.SetHeader(HeadingManager.HeaderPosition.Top, null, toTop, toBottom);
                _headerManager.SetHeader(HeadingManager.HeaderPosition.Left, null, toTop, toBottom);
                _headerManager.SetHeader(HeadingManager.HeaderPosition.Right, null, toTop, toBottom);
                // Setting the requested position last lets a null textBlock clear every heading.
                _headerManager.SetHeader(headerPosition, textBlock, toTop, toBottom);
                Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// This method clears the headings for the plot.
        /// </summary>
        /// <returns>void</returns>
        public void ClearHeaders()
        {
            // A new manager bound to XYPlot replaces the old one, so earlier headings are dropped
            // with it.
            if (_headerManager != null)
            {
                _headerManager = new HeadingManager(XYPlot);
                // SetHeader with no arguments is also called by Draw on every paint.
                _headerManager.SetHeader();
                Invalidate(ClientRectangle);
            }
        }
        
        /// <summary>
        /// Toggles the selection state of the plot and updates the border color.
        /// </summary>
        /// <returns>void</returns>
        public void TogglePlotSelection()
        {
            // Flips the selection and updates the border colour; it does not repaint, so the
            // caller must invalidate.
            if (_plot != null)
            {
                _plotIsSelected = !_plotIsSelected;
                _plot.BorderColor = _plotIsSelected ? _selectedBorderColor : _unselectedBorderColor;
            }
        }

        /// <summary>
        /// Pans the X range by a percentage, or toggles panning when the percentage is -1.
        /// </summary>
        /// <returns>void</returns>
        public void Pan(double percentage, bool forward)
        {
            // if pass in a percentage of -1, toggle pan behavior
            if (percentage == -1)
                _panEnabled = !_panEnabled;
            else
            {
                // Any other percentage pans the X range by that amount in the given direction and
                // repaints; -1 only toggles mouse panning.
                if (_plot != null)
                    _plot.PanXRange(percentage, forward);
                Invalidate();
            }
        }

        /// <summary>
        /// Pans the X range to the given start and end.
        /// </summary>
        public void Pan(double start, double end)
        {
            // Sets the X range directly and does not repaint; OnMouseMove invalidates after
            // calling this.
            if (_plot != null)
                _plot.PanXRange(start, end);
        }

        /// <summary>
        /// Updates the amplifier settings.
        /// </summary>
        /// <returns>void</returns>
        public void UpdateAmplifiers(AmplifyAttribute attribute)
        {
            // A null attribute changes nothing and does not repaint.
            if (attribute != null)
            {
                // Clearing all amplifiers leaves the stored amplify flags and factor unchanged, so
                // the next horizontal drag still acts on them.
                if (attribute.ClearAllAmplifiers)
                    _plot.ClearAllAmplifiers();
                else
                {
                    // These flags decide whether the next horizontal drag amplifies, clears
                    // amplifiers, or zooms X.
                    _amplifyClearRegion = attribute.ClearAmplifyRegion;
                    _amplifyEnabled = attribute.EnableAmplifier;
                    _amplifyFactor = attribute.AmplifyFactor;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Updates the annotation settings.
        /// </summary>
        /// <returns>void</returns>
        public void UpdateAnnotation(AnnotationAttribute attribute)
        {
            if (attribute != null)
            {
                // Arms the next drag to create an annotation unless the attribute clears all
                // annotations.
                PendingAnnotation = (attribute.ClearAllAnnotations == false);
                _annotationManager.AnnotationUpdate(attribute);
                Invalidate();
            }
        }

        /// <summary>
        /// Adds an annotation for the given data ranges and trace.
        /// </summary>
        /// <returns>void</returns>
        public void AddAnnotation(AnnotationAttribute annotationAttribute, DoubleRange valuesX, DoubleRange valuesY, int traceId)
        {
            // Binds the manager lazily, since this can run before DataUpdateComplete has set its
            // plot.
            if (_annotationManager.GraphPlot == null)
                _annotationManager.GraphPlot = XYPlot;
            // Settings are applied before the handler so the new annotation uses them.
            _annotationManager.AnnotationUpdate(annotationAttribute);
            _annotationManager.AnnotationHandler(valuesX, valuesY, traceId);
        }

        /// <summary>
        /// Updates the graphic marker settings.
        /// </summary>
        /// <returns>void</returns>
        public void UpdateGraphicMarker(GraphicMarkerAttribute attribute)
        {
            if (attribute != null)
            {
                // Arms the next drag to create a graphic marker unless the attribute clears all
                // markers.
                _pendingMarker = (attribute.ClearAllMarkers == false);
                _markerManager.GraphicMarkerUpdate(attribute);
                Invalidate();
            }
        }

        /// <summary>
        /// Moves the X position marker and redraws the plot.
        /// </summary>
        /// <returns>void</returns>
        public void UpdateXPositionMarker(double time)
        {
            // Stores the position and repaints; Draw adds the marker only when
            // DisplayXPositionMarker is set.
            UpdateXPosition(time);
            Invalidate();
        }

        /// <summary>
        /// Tests whether a point hits a marker on the selected trace.
        /// </summary>
        /// <param name="point">Point to test for hitting a cursor region</param>
        /// <param name="region">Cursor region hit</param>
        /// <returns>The crosshair style to use at the point</returns>
        public CursorCrosshair.CrosshairStyle HitTest(Point point, ref CursorRegion region)
        {
            // A null region or a point missing every marker of the selected trace gives the normal
            // crosshair; a hit gives the small crosshair.
            CursorCrosshair.CrosshairStyle style = CursorCrosshair.CrosshairStyle.Crosshair;
            if (region != null)
            {
                // A temporary Graphics is created for the hit test and disposed by the using
                // block.
                using (Graphics graphics = CreateGraphics())
                {
                    if (_plot.HitTest(graphics, point, region, _selectedTrace) != null)
                        style = CursorCrosshair.CrosshairStyle.SmallCrosshair;
                }
            }
            return style;
        }

        /// <summary>
        /// Tests whether a point hits a peak marker, and finds the fixed end of its baseline.
        /// </summary>
        /// <returns>The data of the selected trace when a marker is hit, else null</returns>
        public IXYData PeakHitTest(Point point, ref CursorRegion region, ref Point startPoint, ref BaselineEnd endChosen, ref double fixedPointX, ref double fixedPointY)
        {
            // Returns null unless a marker of the selected trace is hit; only then are the ref
            // parameters written.
            IXYData data = null;
            if (region != null)
            {
                GraphicMarkerBase marker = _plot.HitTest(CreateGraphics(), point, region, _selectedTrace);
                if (marker != null)
                {
                    // Compares the pick's distance to the marker's start and end: the nearer end
                    // is dragged and the other stays fixed. With a marker from 5.0 to 6.0 and a
                    // pick at 5.8, 0.8 > 0.2, so the right end is dragged and 5.0 is fixed; equal
                    // distances choose Left.
                    endChosen = BaselineEnd.Left;
                    double pickX = region.XdataValue(point.X, point.Y);
                    data = _plot.GetTraceData(_selectedTrace);

                    if (Math.Abs(pickX - marker.StartPosition) > Math.Abs(pickX - marker.EndPosition))
                    {
                        endChosen = BaselineEnd.Right;
                        fixedPointX = marker.StartPosition;
                        fixedPointY = marker.StartIntensity;
                        // startPoint becomes the pixel of the fixed end, so the pick line is drawn
                        // from the fixed end to the mouse.
                        startPoint.X = region.XCoordinateAtValue(fixedPointX);
                        startPoint.Y = region.YCoordinateAtValue(fixedPointY);
                    }
                    else
                    {
                        // Left end dragged: the marker end is the fixed point.
                        fixedPointX = marker.EndPosition;
                        fixedPointY = marker.EndIntensity;
                        startPoint.X = region.XCoordinateAtValue(fixedPointX);
                        startPoint.Y = region.YCoordinateAtValue(fixedPointY);
                    }
                }
            }
            return (data);
        }

    #endregion

    #region graph display

        /// <summary>
        /// Prints the plot while the cursor input is locked.
        /// </summary>
        /// <param name="rect">The rectangle on the mediabounds of the printdocument</param>
        /// <param name="graphics">The graphics object from the printdocument</param>
        /// <returns>void</returns>
        public virtual void PrintPageHandler(Rectangle rect, Graphics graphics)
        {
            // The cursor input is locked only for the duration of the print drawing and unlocked
            // afterwards.
            _cursorInput.Lock();
            PrintPage(rect, graphics);
            _cursorInput.Unlock();
        }

        /// <summary>
        /// This method draws the plot onto a print page.
        /// </summary>
        /// <param name="marginBounds">The rectangle area on the print page to draw the plot in</param>
        /// <param name="graphics">The graphics object to draw the plot in</param>
        /// <returns>void</returns>
        public void PrintPage(Rectangle marginBounds, Graphics graphics)
        {
            // Prints with the same drawing path as the screen, sized to the given rectangle.
            Draw(marginBounds, graphics);
        }

        /// <summary>
        /// Draws the plot into the given rectangle.
        /// </summary>
        /// <returns>void</returns>
        public void Draw(Rectangle rect, Graphics graphics)
        {
            // The order matters: annotations, pending ranges and the X marker are pushed into the
            // plot before the plot draws.
            if (_plot != null)
            {
                // Annotations are re-applied on every draw, including DetectedPeakAnnotation.
                SetAnnotation();
                if (_updateRangeScale)
                {
                    // Pending X zoom from HandleXaxisZoom is applied once and its flag cleared.
                    _plot.Range = new DoubleRange(_minPlotX, _maxPlotX);
                    _updateRangeScale = false;
                }

                if (_updateIntensityScale)
                {
                    _plot.SetIntensityRange(_minPlotAbsY, _maxPlotAbsY);
                    // Reselects the trace after the intensity change so the selected trace is
                    // kept.
                    _plot.SelectTrace(_selectedTrace);
                    _updateIntensityScale = false;
                }

                // The marker is rebuilt on each paint so it follows the current intensity range of
                // the selected trace.
                if (_displayXPositionMarker)
                    AddXPositionMarker();
                else
                    _plot.RemoveMarker(XPositionMarkerName);

                _headerManager.SetHeader();
                // The plot draws into this rectangle, and CopyToClipboard later uses its size.
                _plot.RectangleRegion = rect;
                _plot.Draw(graphics);
            }
        }

    #endregion

    #region handlers
        /// <summary>
        /// Fills the plot with sample data for the designer.
        /// </summary>        
        protected void InitGraphDesignMode()
        {
            // Clears cursor regions, then loads two 10-point traces sharing one X array and a
            // 5-point caret symbol trace.
            InitializePlot();

            var xvalues = new double[2][];
            // testing with 2 traces
            // Make same number points 10 and same x values
            xvalues[0] = xvalues[1] = new double[] { 1.2, 1.4, 1.6, 1.8, 2, 2.2, 2.4, 2.6, 2.8, 3 };

            var yvalues = new double[2][];
            yvalues[0] = new double[] { 100, 1500, 3000, 3700, 4000, 4200, 3900, 3000, 1000, 50 };
            yvalues[1] = new double[] { 50, 700, 2000, 2200, 2250, 1900, 1600, 800, 200, 10 };

            // Existing traces and undo history are cleared before the sample traces are added.
            RemoveAllTraces();
            AddTraces(xvalues, yvalues, 2);

            //=== testing a symbol trace with symbol type: caret
            var data3 = new XYTraceData();
            var ppseries = new XYPoint[5];

            for (int i = 0; i < 5; i++)
            {
                // For i from 0 to 4, X runs 1.0, 1.333, 1.667, 2.0, 2.333 and Y falls 1000, 900,
                // 800, 700, 600.
                ppseries[i].X = 1.0 + i / 3.0;
                ppseries[i].Y = 1000 - i * 100;
            }

            data3.PointsArray(ppseries);

            XYPlot.AddSymbolTrace(data3, 0, true, @"Hi", new Symbol(Symbol.SymbolType.Caret), Color.Magenta,
                                   Color.MediumAquamarine, 0.1);

            // Binds fonts, cursor input and managers to the sample plot.
            DataUpdateComplete();
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed objects are disposed only when called from Dispose, not from a finalizer.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_plot != null)
                        _plot.Dispose();
                    if (components != null)
                        components.Dispose();
                }
                base.Dispose(disposing);
            }
            _disposed = true;
        }

        /// <summary>
        /// Replaces the X position marker on the selected trace.
        /// </summary>
        /// <returns>void</returns>
        private void AddXPositionMarker()
        {
            // Removing the group first keeps a single X position marker across repeated paints.
            _plot.RemoveMarker(XPositionMarkerName);

            // The marker runs from the lowest to the highest absolute intensity of the selected
            // trace at the stored X.
            DoubleRange intensities = _plot.TraceAbsoluteIntensityRange(_selectedTrace);

            var marker = new GraphicMarker
            {
                MarkerStyle = GraphicMarker.Style.SingleArrowLine,
                IntensityScale = GraphicMarker.ScaleType.Absolute,
                Behind = false,
                StartIntensity = intensities.Low,
                EndIntensity = intensities.High,
                StartPosition = _xPositionMarkerPosition,
                EndPosition = _xPositionMarkerPosition,
                TraceMarkerDrawnOn = _selectedTrace,
                Outline = true,
                Fill = true,
                LineColor = Color.Red,
                FillColor = Color.Black,
                SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
                IdValue = 0,
                FillDirection  = GraphicMarker.FillDirectionType.FillUp,
                GroupName = XPositionMarkerName
            };
            
            _plot.AddMarker(marker);
        }

        /// <summary>
        /// Adds or clears an amplifier over the selected X range.
        /// </summary>
        /// <returns>void</returns>
        private void HandleAmplify(Point start, Point end)
        {
            // The ordered range has Low at most High whatever the drag direction; adding wins when
            // both amplify flags are set.
            DoubleRange xrange = _cursorInput.OrderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            if (_amplifyEnabled)
                _plot.AddAmplifier(_amplifyFactor, xrange.Low, xrange.High);
            else if (_amplifyClearRegion)
                _plot.ClearAmplifier(xrange.Low, xrange.High);
        }

        /// <summary>
        /// Stores a new X range for zooming.
        /// </summary>
        /// <returns>True if the range changed</returns>
        private bool HandleXaxisZoom(DoubleRange range)
        {
            // An insignificant range is ignored, so a tiny drag records no zoom.
            if (!range.IsSignificant)
                return false;

            // Returns true only when the range differs; for example dragging again over the same
            // range returns false, and RangeSelectionHandler then records no undo step.
            if (_minPlotX != range.Low || _maxPlotX != range.High)
            {
                _minPlotX = range.Low;
                _maxPlotX = range.High;
                _updateRangeScale = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores a new intensity range for zooming.
        /// </summary>
        /// <returns>True if the range changed</returns>
        private bool HandleYaxisZoom(DoubleRange range)
        {
            // Same checks as HandleXaxisZoom, applied to the absolute intensity range.
            if (!range.IsSignificant)
                return false;

            // A change is stored and flagged for Draw; an identical range returns false.
            if (_minPlotAbsY != range.Low || _maxPlotAbsY != range.High)
            {
                _minPlotAbsY = range.Low;
                _maxPlotAbsY = range.High;
                _updateIntensityScale = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selects the trace and X position at the given point.
        /// </summary>
        /// <returns>void</returns>
        private void HandleXUpdate(Point start)
        {
            // Selects the trace under the click, then moves the X position on that trace.
            CursorRegion region = _cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            double xvalue = region.XdataValue(start.X, start.Y);
            HandleTraceSelection(start);
            HandleXValueUpdate(xvalue, region.TraceId);
        }

        /// <summary>
        /// Selects the trace at the given point.
        /// </summary>
        /// <returns>void</returns>
        private void HandleTraceSelection(Point start)
        {
            // Changes the selected trace only when a different trace region was clicked.
            int traceId = _cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll).TraceId;

            if (traceId != _selectedTrace)
            {
                _selectedTrace = traceId;
                _plot.SelectTrace(_selectedTrace);
            }
        }

        /// <summary>
        /// Snaps the X value to the nearest data point and raises the retention time event.
        /// </summary>
        /// <returns>void</returns>
        private void HandleXValueUpdate(double xValue, int traceId)
        {
            // Snaps to the nearest data point: when FindPoint returns a positive index, the X
            // becomes that point's X and RetentionTimeSelected is raised; otherwise the clicked X
            // is kept and no event is raised.
            IXYData data = _plot.GetDataForTraceId(traceId);
            int index = data.FindPoint(xValue);
            double xpos = xValue;
            if (index > 0)
            {
                xpos = data.X(index);
                OnRetentionTimeSelected(new RetentionTimeEventArgs(xpos));
            }
            // The marker position is stored in both cases; the repaint comes from
            // RangeSelectionHandler.
            UpdateXPosition(xpos);
        }

        /// <summary>
        /// Adds an annotation for the selected region.
        /// </summary>
        /// <returns>void</returns>
        private void HandleAnnotation(Point start, Point end)
        {
            // Unordered ranges keep the drag direction, unlike the ordered ranges used for
            // zooming.
            DoubleRange rangeX = _cursorInput.UnorderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            DoubleRange rangeY = _cursorInput.UnorderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);

            _annotationManager.AnnotationHandler(rangeX, rangeY, _selectedTrace);

            var eventArgs = new GraphAnnotationChangedEventArgs(start, end, rangeX, rangeY, _selectedTrace, new ControlIdentification());
            OnGraphAnnotationChanged(eventArgs);
            // Disarms annotation mode so the next drag zooms again.
            PendingAnnotation = false;
        }

        /// <summary>
        /// Adds a graphic marker for the selected region.
        /// </summary>
        /// <returns>void</returns>
        private void HandleGraphicMarker(Point start, Point end)
        {
            DoubleRange rangeX = _cursorInput.UnorderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            DoubleRange rangeY = _cursorInput.UnorderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            // The marker takes both data ranges in drag order on the selected trace.
            _markerManager.GraphicMarkerHandler(rangeX.Low, rangeX.High, rangeY.Low, rangeY.High, _selectedTrace);

            // Disarms marker mode so the next drag zooms again.
            _pendingMarker = false;
        }

        /// <summary>
        /// Applies the annotations to the plot.
        /// </summary>
        /// <returns>void</returns>
        private void SetAnnotation()
        {
            // Runs on every Draw, so annotations held by the manager are reapplied to the current
            // plot.
            _annotationManager.AnnotationSet();
            if (DetectedPeakAnnotation != null)
                _plot.AddAnnotation(DetectedPeakAnnotation);
        }

        /// <summary>
        /// Stores the X position marker position.
        /// </summary>
        /// <returns>void</returns>
        private void UpdateXPosition(double time)
        {
            // Only stores the value; the marker is rebuilt on the next Draw.
            _xPositionMarkerPosition = time;
        }

        /// <summary>
        /// Raises the region selected event for the pixel range between the two points.
        /// </summary>
        private void RaiseGraphRegionSelectedEvent(Point start, Point end)
        {
            // Point.IsEmpty is true for (0, 0), so a drag starting or ending at the control's
            // top-left pixel raises no event.
            if ((_cursorInput != null) && !start.IsEmpty && !end.IsEmpty)
            {
                // Ordered ranges give Low at most High, which the zoom handlers store as the new
                // range.
                DoubleRange rangeX = _cursorInput.OrderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                DoubleRange rangeY = _cursorInput.OrderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                var eventArgs = new GraphRegionSelectedEventArgs(new GenericRange<Point>(start, end), rangeX, rangeY, Id);
                OnGraphRegionSelected(eventArgs);
            }
        }

        /// <summary>
        /// Starts a cursor pick at the mouse position.
        /// </summary>
        /// <returns>void</returns>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Each press raises ControlSelected and hides the crosshair before a pick begins.
            base.OnMouseDown(e);
            OnControlSelected(new ControlSelectedEventArgs(true, Id));
            _cursorCrossHair.Clear(this);
            _cursorCrossHair.Enabled = false;

            // Clicks outside every cursor region start no pick, so the mouse move and up handlers
            // see no active pick.
            CursorRegion region = _cursorInput.Find(e.X, e.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var style = CursorPick.Style.Automatic;

            if (region != null)
            {
                // Annotation and marker modes use a diagonal pick with no end symbol.
                if (_pendingAnnotation)
                    _pick.Start(region, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                else if (_pendingMarker)
                    _pick.Start(region, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                else
                {
                    // Peak baseline editing is checked only when panning is off; a hit switches to
                    // ManualPeakPick starting from the fixed baseline end.
                    if (!_panEnabled)
                    {
                        Point startPoint = new Point(e.X, e.Y);
                        IXYData data = PeakHitTest(new Point(e.X, e.Y), ref region, ref startPoint, ref _endChosen, ref _fixedBaselinePointTime, ref _fixedBaselinePointIntensity);
                        if (data != null)
                        {
                            style = CursorPick.Style.ManualPeakPick;
                            _pick.DataStart = startPoint;
                            _pick.SetTrace(data);
                        }
                    }
                    // Without a marker hit the pick is automatic with cross symbols.
                    _pick.Start(region, this, new Point(e.X, e.Y), style, 
                        Symbol.SymbolType.Cross);
                }

                // Records the press point and the data X under it; panning keeps that data X under
                // the mouse.
                _cursorPickStartPoint = new Point(e.X, e.Y);
                CursorRegion creg = 
                    _cursorInput.Find(_cursorPickStartPoint.X, _cursorPickStartPoint.Y, 
                        CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                if (creg != null)
                    _cursorPanLockValue = creg.XdataValue(_cursorPickStartPoint.X, _cursorPickStartPoint.Y);
            }
        }

        /// <summary>
        /// Pans, moves the cursor pick or updates the crosshair.
        /// </summary>
        /// <returns>void</returns>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool updateGraph = false;
            // While a pick is active the crosshair is not updated; the pick either pans or follows
            // the mouse.
            if (_pick.PickStarted)
            {
                if (_panEnabled)
                {
                    // Panning is skipped when the whole data range is shown, since there is
                    // nothing to scroll to.
                    if (!_plot.PlotIsFullRange)
                    {
                        CursorRegion creg =
                            _cursorInput.Find(_cursorPickStartPoint.X, _cursorPickStartPoint.Y,
                                              CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                        if (creg != null)
                        {
                            double v = creg.XdataValue(e.X, e.Y);
                            // Shifts the range so the pressed data X stays under the mouse: with a
                            // lock value of 5.0, a current value of 4.0 and a range 2 to 8, the
                            // difference is 1.0 and the range becomes 3 to 9.
                            double difference = _cursorPanLockValue - v;
                            double newL = _plot.Range.Low + difference;
                            double newR = _plot.Range.High + difference;
                            Pan(newL, newR);

                            Point endPt = new Point(e.X, e.Y);
                            var eventArgs = new ControlPannedEventArgs(_cursorPickStartPoint, endPt, newL, newR, Id);
                            OnControlPanned(eventArgs);
                            // Keeps the scroll bar thumb in step with the panned range.
                            UpdatePlotScrollBar(new DoubleRange(newL, newR));
                            Invalidate();
                        }
                    }
                }
                else
                    _pick.Move(this, e);
                updateGraph = true;
            }

            // Only without an active pick does the crosshair follow the mouse and MovedOverGraph
            // fire.
            if (!updateGraph)
            {
                Point movePoint = new Point(e.X, e.Y);
                CursorRegion region = _cursorInput.Find(movePoint.X, movePoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                // Hit testing picks the small crosshair over markers of the selected trace.
                CursorCrosshair.CrosshairStyle style = HitTest(movePoint, ref region);

                if (region != null)
                {
                    double yvalue = region.YdataValue(movePoint.Y);
                    double xvalue = region.XdataValue(movePoint.X, movePoint.Y);
                    OnMovedOverGraph(new GraphPointEventArgs(xvalue, yvalue));
                }

                _cursorCrossHair.Enabled = true;
                _cursorCrossHair.UpdateMarkerStyle(this, style);
                _cursorCrossHair.Update(this, region, movePoint);
            }
        }

        /// <summary>
        /// Ends the cursor pick and raises the baseline or region selection event.
        /// </summary>
        /// <returns>void</returns>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_pick != null)
            {
                // A null result means no pick was active, so the release does nothing.
                GenericRange<Point> lastPoints = _pick.EndPick(this);
                if (lastPoints == null)
                    return;

                Point start = lastPoints.Low;
                Point end = lastPoints.High;
                // A right-button release ends the pick but raises no selection, leaving the
                // context menu to the right button.
                if (e.Button != MouseButtons.Right)
                {
                    _cursorCrossHair.Reset();
                    _cursorCrossHair.Enabled = false;

                    // A baseline edit needs both ends in the same region; the event always lists
                    // the left point first, so a dragged right end follows the fixed start.
                    if (_pick.StyleUsed == CursorPick.Style.ManualPeakPick)
                    {
                        CursorRegion region1 = _cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                        CursorRegion region2 = _cursorInput.Find(end.X, end.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                        if ((region1 == region2) && (region2 != null))
                        {
                            double timeToChoose = region2.XValue(end.X, end.Y).Value;
                            double intensityToChoose = region2.YValue(end.Y).Value;
                            if (_endChosen == BaselineEnd.Right)
                                OnManualBaselineSelected(new ManualBaselineEventArgs(_fixedBaselinePointTime,
                                    _fixedBaselinePointIntensity, timeToChoose, intensityToChoose));
                            else
                                OnManualBaselineSelected(new ManualBaselineEventArgs(timeToChoose,
                                    intensityToChoose, _fixedBaselinePointTime, _fixedBaselinePointIntensity));
                        }
                    }
                    else
                    {
                        // Point normalisation applies only to zooming; annotation and marker drags
                        // keep their raw points.
                        if (!_pendingAnnotation && !_pendingMarker)
                        {
                            // Only for the selection of the region/zoom in scenario do we want to perform
                            // any of the following operations

                            // Ensure that start is top-left, and end is bottom-right
                            if (end.X < start.X)
                            {
                                Point temp = start;
                                start = end;
                                end = temp;
                            }
                            if (end.Y > start.Y)
                            {
                                Point temp = start;
                                start = end;
                                end = temp;
                            }

                            // Copying start.X makes the selection exactly vertical, which
                            // RangeSelectionHandler treats as a Y zoom.
                            if (_pick.StyleUsed == CursorPick.Style.Diagonal)
                            {
                                // if we changed style to diagonal, we need to adjust the end points to be a straight line
                                end.X = start.X;
                            }
                        }
                        // Raised for zoom, annotation and marker drags alike;
                        // RangeSelectionHandler decides which action applies.
                        RaiseGraphRegionSelectedEvent(start, end);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the crosshair when the mouse leaves the control.
        /// </summary>
        /// <returns>void</returns>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Hides the crosshair so it does not stay drawn after the mouse leaves.
            _cursorCrossHair.Clear(this);
        }

        /// <summary>
        /// Redraws the control after a resize.
        /// </summary>
        /// <returns>void</returns>
        protected override void OnResize(EventArgs e)
        {
            // Repaints so the plot is redrawn for the new client size.
            Invalidate();
        }

        /// <summary>
        /// Paints the plot.
        /// </summary>
        /// <returns>void</returns>
        protected override void OnPaint(PaintEventArgs e)
        {
            // In the designer the sample data is reloaded on every paint.
            if (DesignMode)
                InitGraphDesignMode();

            // Both crosshairs are reset and disabled before the full redraw; OnMouseMove enables
            // the cursor crosshair again.
            _cursorCrossHair.Reset();
            _cursorCrossHair.Enabled = false;

            _interactiveCrossHair.Reset();
            _interactiveCrossHair.Enabled = false;
            
            // Draws into the full client rectangle.
            Draw(ClientRectangle, e.Graphics);
        }

        /// <summary>
        /// Passes key-up events to the key handler of the plot
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Key handling is delegated with the current plot, which can differ after undo or
            // redo.
            KeyUpHandler.HandleKeyUp(this, e.KeyData, _plot);
        }

        /// <summary>
        /// Handles a selected region: annotation, marker, X position, zoom or amplifier.
        /// </summary>
        /// <returns>void</returns>
        private void RangeSelectionHandler(object sender, GraphRegionSelectedEventArgs e)
        {
            // The clicked trace is selected first so every action below uses it.
            if (_cursorInput != null)
            {
                Point start = e.PixelRange.Low;
                Point end = e.PixelRange.High;
                HandleTraceSelection(start);
                // Moves of up to 3 pixels count as a click: a drag from (100, 100) to (102, 103)
                // sets the X position instead of zooming.
                bool xNotMoved = Math.Abs(start.X - end.X) <= 3;
                bool yNotMoved = Math.Abs(start.Y - end.Y) <= 3;

                // Pending annotation and marker modes take priority over clicks and zooms, and
                // each is used for one drag only.
                if (_pendingAnnotation)
                {
                    HandleAnnotation(start, end);
                    _pendingAnnotation = false;
                }
                else if (_pendingMarker)
                {
                    HandleGraphicMarker(start, end);
                    _pendingMarker = false;
                }
                else if (xNotMoved && yNotMoved)
                {
                    // A click moves the X position marker unless mouse panning is on.
                    if (PanEnabled == false)
                        HandleXUpdate(start);
                }
                else if (start.X == end.X) // Vertical, mean zoom Y_Axis
                {
                    if (HandleYaxisZoom(e.DataRangeY))
                    {
                        Do();
                    }
                }
                else if (start.Y == end.Y) // Horizontal, mean zoom X_Axis or amplifier
                {
                    // With amplify or clear set, a horizontal drag changes amplifiers instead of
                    // zooming X, and records no undo step.
                    if (_amplifyEnabled || _amplifyClearRegion)
                    {
                        HandleAmplify(start, end);
                        var eventArgs = new GraphAmplifiedEventArgs(_amplifyEnabled, _amplifyClearRegion, _amplifyFactor, start, end, Id);
                        OnGraphAmplified(eventArgs);
                    }
                    else if (HandleXaxisZoom(e.DataRangeX))
                    {                     
                        // The scroll bar is updated before the undo snapshot so both reflect the
                        // new range.
                        UpdatePlotScrollBar(e.DataRangeX);
                        Do();
                    }
                }
                else
                {
                    // Both zooms are evaluated, so each axis stores its new range even if the
                    // other is unchanged; one undo step covers both.
                    bool zoomedY = HandleYaxisZoom(e.DataRangeY);
                    bool zoomedX = HandleXaxisZoom(e.DataRangeX);
                    if (zoomedX)
                    { 
                        UpdatePlotScrollBar(e.DataRangeX);
                    } 
                    if (zoomedX || zoomedY)
                    {
                        Do();
                    }
                }

                // Repaints in every case so Draw applies pending ranges and markers.
                Invalidate();
            }
        }

        private void XYPlotControl_PropertyChanged(object sender, EventArgs e)
        {
            // Repaints only for this control's own changes in design mode; at run time callers
            // invalidate.
            if (sender == this)
                if (DesignMode)
                    Invalidate();
        }

        #endregion

    #region plot control handler

        /// <summary>
        /// Updates the selection state when a control has been selected.
        /// </summary>
        /// <returns>void</returns>
        public void ToggleControlSelection(object sender, ControlSelectedEventArgs e)
        {
            // Meant for ControlSelected of several controls: the sender becomes selected and
            // focused, and every other control deselects.
            if (sender != null && e != null)
            {
                if (sender == this)
                {
                    _plotIsSelected = e.Selected;
                    Select();
                }
                else
                {
                    _plotIsSelected = false;
                }
                // Only the border colour changes; no repaint is requested here.
                _plot.BorderColor = _plotIsSelected ? _selectedBorderColor : _unselectedBorderColor;
            }
        }

    #endregion

    #region events

        public bool ActiveSelection
        {
            // Reports the selection state shown by the border colour.
            get { return _plotIsSelected; }
        }
    #endregion

        #region zoomable

        /// <summary>
        /// Zooms in on the Y axis.
        /// </summary>
        public bool ZoomInY()
        {
            // Each zoom method repaints only when the plot reports a change and returns that
            // result.
            bool zoomedIn = _plot.ExpandVertical();
            if (zoomedIn)
                Invalidate();
            return zoomedIn;
        }

        /// <summary>
        /// Zooms out on the X axis.
        /// </summary>
        public bool ZoomOutX()
        {
            // Contracts the X range; the result reports whether the view changed.
            bool zoomedIn = _plot.ContractHorizontal();
            if (zoomedIn)
                Invalidate();
            return zoomedIn;
        }

        /// <summary>
        /// Zooms in on the X axis.
        /// </summary>
        public bool ZoomInX()
        {
            bool zoomedIn = _plot.ExpandHorizontal();
            if (zoomedIn)
                Invalidate();
            return zoomedIn;
        }

        /// <summary>
        /// Zooms out on the Y axis.
        /// </summary>
        public bool ZoomOutY()
        {
            bool zoomedIn = _plot.ContractVertical();
            if (zoomedIn)
                Invalidate();
            return zoomedIn;
        }

        /// <summary>
        /// Resets the scaling and clears the undo history.
        /// </summary>
        public void ResetScaling()
        {
            // Clears the undo history, returns the plot to full scale and raises
            // GraphResetScaling; it does not repaint.
            _undoManager.ClearUnDoRedo();
            _plot.ResetScaling();
            OnResetScaling(EventArgs.Empty);
        }

        #endregion
        #region pannable

        /// <summary>
        /// Flag whether mouse panning is enabled.
        /// </summary>
        public bool PanEnabled
        {
            // Setting this does not change the mouse cursor; TogglePan does.
            get { return _panEnabled; }
            set { _panEnabled = value; }
        }

        private bool _panEnabled;
        /// <summary>
        /// Data X under the mouse at the last press, kept fixed under the mouse while panning.
        /// </summary>
        private double _cursorPanLockValue;

        public void TogglePan()
        {
            _panEnabled = !_panEnabled;
            // The hand cursor shows that drags pan instead of select.
            Cursor = _panEnabled ? System.Windows.Forms.Cursors.Hand : System.Windows.Forms.Cursors.Arrow;
        }

        #endregion

        #region IUndoRedo
        /// <summary>
        /// Records the current plot state for undo.
        /// </summary>
        /// <returns>void</returns>
        public void Do()
        {
            // Records the plot state after a zoom so it can be undone.
            _undoManager.Do();
        }

        /// <summary>
        /// Restores the previous plot state.
        /// </summary>
        /// <returns>void</returns>
        public void UnDo()
        {
            // A null result, when nothing is left to undo, leaves the plot unchanged.
            ApplyUndoRedo(_undoManager.UnDo());
        }

        /// <summary>
        /// Restores the next plot state.
        /// </summary>
        /// <returns>void</returns>
        public void ReDo()
        {
            // A null result, when nothing is left to redo, leaves the plot unchanged.
            ApplyUndoRedo(_undoManager.ReDo());
        }

        /// <summary>
        /// Clears the undo/redo history.
        /// </summary>
        /// <returns>void</returns>
        public void ClearUnDoRedo()
        {
            _undoManager.ClearUnDoRedo();
        }

        private void ApplyUndoRedo(XYGraphPlot plot)
        {
            if (plot != null)
            {
                // The restored plot replaces _plot, then the view range and scroll bar are synced
                // and the control repainted.
                _plot = plot;
                ReadaptControlSettings();
                Invalidate();
            }
        }

        private void ReadaptControlSettings()
        {
            // When the restored data start or end differs from the full data limits, the view
            // range is set to them; then the scroll bar follows the resulting range.
            if (_plot.XAxisDataStart != _plot.XAxisDataMin || _plot.XAxisDataEnd != _plot.XAxisDataMax)
                _plot.Range = new DoubleRange(_plot.XAxisDataStart, _plot.XAxisDataEnd);

            UpdatePlotScrollBar(_plot.Range);
        }

        #endregion

        #region ContextMenu

        //ContextMenu stuff
        private void resetScalingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // ResetScaling does not repaint, so the menu handler invalidates.
            ResetScaling();
            Invalidate();
        }

        private void redoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ReDo();
        }

        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UnDo();
        }

        /// <summary>
        /// Copy Graph to clipboard
        /// </summary>
        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The custom size is used only when UseCustomCopy is set; otherwise the size of the
            // last drawn rectangle is used.
            if (UseCustomCopy)
                _plot.CopyToClipboard(CustomCopyWidth, CustomCopyHeight);
            else
                CopyToClipboard();
        }

        /// <summary>
        /// This method copies the grapg plot to the Clipboard
        /// </summary>
        /// <returns>void</returns>
        public void CopyToClipboard()
        {
            // Uses the rectangle of the last Draw, so it copies at the control's displayed size.
            Rectangle rect = _plot.RectangleRegion;
            CopyToClipboard(rect.Width, rect.Height);
        }

        /// <summary>
        /// This method copies the grapg plot to the Clipboard
        /// </summary>
        /// <returns>void</returns>
        public void CopyToClipboard(int width, int height)
        {
            _plot.CopyToClipboard(width, height);
        }

        private void XYPlotContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Items are found by name; reset is shown only while built-in range handling is on,
            // and undo and redo are shown only with undo enabled and enabled only when a step
            // exists.
            if (XYPlotContextMenuStrip.Items["resetScalingToolStripMenuItem"] != null)
                XYPlotContextMenuStrip.Items["resetScalingToolStripMenuItem"].Visible = EnableAutoRangeSelectionHandling;
            if (XYPlotContextMenuStrip.Items["undoToolStripMenuItem"] != null)
            {
                XYPlotContextMenuStrip.Items["undoToolStripMenuItem"].Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                    XYPlotContextMenuStrip.Items["undoToolStripMenuItem"].Enabled = _undoManager.UndoCount > 0;
            }
            if (XYPlotContextMenuStrip.Items["redoToolStripMenuItem"] != null)
            {
                XYPlotContextMenuStrip.Items["redoToolStripMenuItem"].Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                    XYPlotContextMenuStrip.Items["redoToolStripMenuItem"].Enabled = _undoManager.RedoCount > 0;
            }

        }

        #endregion

        private void InitializeScrollBar()
        {
            // Sets up the scroll bar for the current plot, honouring EnableAutoScrolling.
            _plotScrollBarSupport.InitializeScrollBar(EnableAutoScrolling, XYPlot);
        }

        private void UpdatePlotScrollBar(DoubleRange range)
        {
            // Moves the scroll bar to the given range when auto scrolling is on.
            _plotScrollBarSupport.UpdatePlotScrollBar(range, EnableAutoScrolling, XYPlot);
        }

        #region Component Designer generated code

        /// <summary>
        /// Builds the four-item context menu wired to the click handlers and a hidden, disabled
        /// scroll bar docked at the bottom and at most 15 pixels high; the menu is attached only
        /// when EnableContextMenu is set.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            XYPlotContextMenuStrip = new ContextMenuStrip(components);
            resetScalingToolStripMenuItem = new ToolStripMenuItem();
            copyToClipboardToolStripMenuItem = new ToolStripMenuItem();
            undoToolStripMenuItem = new ToolStripMenuItem();
            redoToolStripMenuItem = new ToolStripMenuItem();
            plotScrollBar = new HScrollBar();
            XYPlotContextMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // XYPlotContextMenuStrip
            // 
            XYPlotContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                resetScalingToolStripMenuItem,
                copyToClipboardToolStripMenuItem,
                undoToolStripMenuItem,
                redoToolStripMenuItem});
            XYPlotContextMenuStrip.Name = "ChromatogramContextMenuStrip";
            XYPlotContextMenuStrip.Size = new Size(175, 114);
            XYPlotContextMenuStrip.Opening += XYPlotContextMenuStrip_Opening;
            // 
            // resetScalingToolStripMenuItem
            // 
            resetScalingToolStripMenuItem.Image = Resource1.resetScale16;
            resetScalingToolStripMenuItem.Name = "resetScalingToolStripMenuItem";
            resetScalingToolStripMenuItem.Size = new Size(174, 22);
            resetScalingToolStripMenuItem.Text = ControlsResource.ResetScaling;
            resetScalingToolStripMenuItem.Click += resetScalingToolStripMenuItem_Click;
            // 
            // copyToClipboardToolStripMenuItem
            // 
            copyToClipboardToolStripMenuItem.Image = Resource1.clipboardAdd16;
            copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            copyToClipboardToolStripMenuItem.Size = new Size(174, 22);
            copyToClipboardToolStripMenuItem.Text = ControlsResource.CopyToClipboard;
            copyToClipboardToolStripMenuItem.Click += copyToClipboardToolStripMenuItem_Click;
            // 
            // undoToolStripMenuItem
            // 
            undoToolStripMenuItem.Image = Resource1.undo16;
            undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            undoToolStripMenuItem.Size = new Size(174, 22);
            undoToolStripMenuItem.Text = ControlsResource.UndoZoom;
            undoToolStripMenuItem.Click += undoToolStripMenuItem_Click;
            // 
            // redoToolStripMenuItem
            // 
            redoToolStripMenuItem.Image = Resource1.redo16;
            redoToolStripMenuItem.Name = "redoToolStripMenuItem";
            redoToolStripMenuItem.Size = new Size(174, 22);
            redoToolStripMenuItem.Text = ControlsResource.RedoZoom;
            redoToolStripMenuItem.Click += redoToolStripMenuItem_Click;
            // 
            // plotScrollBar
            // 
            plotScrollBar.Dock = DockStyle.Bottom;
            plotScrollBar.Enabled = false;
            plotScrollBar.Location = new Point(0, 139);
            plotScrollBar.MaximumSize = new Size(0, 15);
            plotScrollBar.Name = "plotScrollBar";
            plotScrollBar.Size = new Size(150, 11);
            plotScrollBar.TabIndex = 3;
            plotScrollBar.Visible = false;
            // 
            // XYPlotControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(plotScrollBar);
            Name = "XYPlotControl";
            XYPlotContextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
