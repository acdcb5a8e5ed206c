/*
 * Wraps a ChromatogramPlot in a Windows Forms user control. Most designer-visible properties write
 * straight through to the plot, and mouse input becomes zooms, pans, amplifier regions,
 * annotations, graphic markers, retention-time picks and manual baseline or peak edits. A drag
 * starts a CursorPick in OnMouseDown, is extended or turned into a pan in OnMouseMove, and ends in
 * OnMouseUp, which raises GraphRegionSelected; RangeSelectionHandler, subscribed by default, sorts
 * the drag into a case. Zoom requests are stored as pending state and reach the plot only inside
 * Draw, so they need a repaint. Trace data enters through AddChromatogramTraces, which ends in
 * DataUpdateComplete to select the tallest trace and clear undo history.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// control bounded to the Chromatogram plot
    /// </summary>
    [TypeConverter(typeof (ExpandableObjectConverter))]
    public class ChromatogramPlotControl : UserControl, IZoomable, ISelectable, IPanable, IUndoRedo
    {
        #region Events

        /// <summary>
        /// Raised while dragging in pan mode, on each mouse move that shifts the visible time
        /// range. It carries the drag's start and current pixel points and the new low and high
        /// times.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<ControlPannedEventArgs> ControlPanned;

        /// <summary>
        /// Raised at the start of every mouse down, with Selected set to true and this control's
        /// Id. ToggleControlSelection has the handler signature needed to share this event across
        /// sibling controls.
        /// </summary>
        [Category("Control-Events")]
        public event EventHandler<ControlSelectedEventArgs> ControlSelected;

        /// <summary>
        /// Raised after a horizontal drag has added or cleared an amplifier region. It carries the
        /// amplify flags, the factor and the drag's pixel end points.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphAmplifiedEventArgs> GraphAmplified;

        /// <summary>
        /// Raised after a drag finishes a pending annotation. The args carry the unordered data
        /// ranges, the selected trace and a new ControlIdentification rather than this control's
        /// Id.
        /// </summary>
        public event EventHandler<GraphAnnotationChangedEventArgs> GraphAnnotationChanged;

        /// <summary>
        /// Raised on left-button mouse up for ordinary drags and clicks. The constructor subscribes
        /// RangeSelectionHandler here, so zooming and retention-time picking run through this
        /// event. EnableAutoRangeSelectionHandling removes or restores that subscription.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphRegionSelectedEventArgs> GraphRegionSelected;

        /// <summary>
        /// Raised as the last step of ResetScaling, after the plot scaling, the scroll bar and the
        /// undo history were reset.
        /// </summary>
        public event EventHandler<EventArgs> GraphResetScaling;

        /// <summary>
        /// Raised when a drag that began on a marker of the selected trace ends in the same cursor
        /// region. The args hold the fixed end and the dragged end, ordered left then right in
        /// time.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<ManualBaselineEventArgs> ManualBaselineSelected;

        /// <summary>
        /// Raised when a drag in AddManualPeak mode ends in the same cursor region it started in.
        /// The args hold the pressed point and the release point, ordered by time.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<ManualBaselineEventArgs> ManualPeakAdded;

        /// <summary>
        /// Raised on each mouse move when no pick is running and the pointer is inside a cursor
        /// region. It carries the data-space time and intensity under the pointer.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<GraphPointEventArgs> MovedOverGraph;

        /// <summary>
        /// Raised only when a click snaps to an actual point of a trace. A click that finds no
        /// point still moves the marker but raises nothing.
        /// </summary>
        [Category("Graph-Events")]
        public event EventHandler<RetentionTimeEventArgs> RetentionTimeSelected;

        /// <summary>
        /// Private notification raised by most property setters. Its only subscriber repaints in
        /// design mode, so at run time a setter change shows only after the caller invalidates.
        /// </summary>
        private event EventHandler<EventArgs> PropertyChanged;

        #endregion Events

        #region Fields

        /// <summary>
        /// Group name for the single retention-time marker. AddRetentionTimeMarker and Draw remove
        /// by this name before adding, which keeps at most one such marker on the plot.
        /// </summary>
        protected const string RetentionTimeMarkerName = "RetentionTimeMarker";
        /// <summary>
        /// Holds the annotation settings from UpdateAnnotation or AddAnnotation and creates
        /// annotations on the plot. SetAnnotation rebinds it to the current plot on every draw.
        /// </summary>
        private readonly AnnotationManager _annotationManager = new AnnotationManager();
        /// <summary>
        /// Hover crosshair drawn by OnMouseMove. Mouse down, mouse leave and every paint clear or
        /// reset it, and only a mouse move with no pick running enables it again.
        /// </summary>
        private readonly CursorCrosshair _cursorCrossHair = new CursorCrosshair();
        private readonly CursorInput _cursorInput = new CursorInput();
        private readonly List<TextLabel> _detectedPeakAnnotation = new List<TextLabel>();
        /// <summary>
        /// Second crosshair, which this class only resets and disables in OnPaint.
        /// </summary>
        private readonly CursorCrosshair _interactiveCrossHair = new CursorCrosshair();
        /// <summary>
        /// Created in the constructor after InitializeComponent, because it needs the scroll bar
        /// instance that InitializeComponent creates.
        /// </summary>
        private readonly PlotScrollBarSupport _plotScrollBarSupport;
        /// <summary>
        /// Keeps the graphic marker settings from UpdateGraphicMarker. DataUpdateComplete binds it
        /// to the plot, and HandleGraphicMarker adds a marker from a drag.
        /// </summary>
        private readonly GraphicMarkerManager _markerManager = new GraphicMarkerManager();
        /// <summary>
        /// Undo history of plot states. Do records a state after each accepted drag zoom, and UnDo
        /// or ReDo hand back a plot that replaces _chromatogram.
        /// </summary>
        private readonly UndoManager<ChromatogramPlot> _undoManager;

        /// <summary>
        /// Factor passed to AddAmplifier on the next horizontal drag while amplifying is on;
        /// UpdateAmplifiers replaces it.
        /// </summary>
        private double _amplifyFactor = 2;

        /// <summary>
        /// When set and amplifying is off, the next horizontal drag clears amplifiers inside its
        /// time range instead of zooming.
        /// </summary>
        private bool _amplifyClearRegion;
        private bool _amplifyEnabled;
        private ChromatogramPlot _chromatogram = new ChromatogramPlot();
        /// <summary>
        /// Data time under the pointer at mouse down. Panning shifts the range by the difference
        /// between this time and the time now under the pointer, so the range moves with the
        /// pointer.
        /// </summary>
        private double _cursorPanLockTime;
        /// <summary>
        /// Pixel where the current drag began. Panning maps the current pointer through the cursor
        /// region found at this point.
        /// </summary>
        private Point _cursorPickStartPoint;
        /// <summary>
        /// Pixel size used by the context-menu copy when UseCustomCopy is set; otherwise the plot's
        /// current rectangle size is used.
        /// </summary>
        private int _customCopyHeight;
        private int _customCopyWidth;
        private bool _disposed;
        private bool _displayRetentionTimeMarker = true;
        private bool _enableAutoRangeSelectionHandling = true;
        private bool _enableAutoScrolling;
        private bool _enableContextMenu;
        /// <summary>
        /// Which end of a hit marker the user drags, set by PeakHitTest. Right means the marker
        /// start stays fixed and the drag moves the end.
        /// </summary>
        private BaselineEnd _endChosen;
        /// <summary>
        /// Time and intensity of the baseline end that stays put during a manual baseline or manual
        /// add-peak drag. CreateManualBaselineArgs pairs it with the release point.
        /// </summary>
        private double _fixedBaselinePointIntensity;
        private double _fixedBaselinePointTime;
        private string _fontFamilyName;
        private HeadingManager _headerManager = new HeadingManager();
        /// <summary>
        /// Pending Y zoom. HandleYaxisZoom fills AbsRange and sets UpdatePending, and Draw applies
        /// it with SetIntensityRange and clears the flag.
        /// </summary>
        private ScaleUpdate _intensityScaleUpdate = new ScaleUpdate {UpdatePending = false, AbsRange = new DoubleRange(100000, 1)};

        private double _maximumFontSize;
        /// <summary>
        /// Largest per-trace intensity seen since the last RemoveAllTraces. It starts far below any
        /// real intensity, so the first trace added becomes the tallest.
        /// </summary>
        private double _maxIntensity = -1e50;
        /// <summary>
        /// Pending X zoom limits written by HandleXaxisZoom and applied as the plot Range in Draw
        /// while _updateRangeScale is set.
        /// </summary>
        private double _maxPlotTime;
        private double _minimumFontSize;
        /// <summary>
        /// HandleXaxisZoom accepts a range only when it differs from this min and max pair, so
        /// these starting values decide whether the first zoom counts as a change.
        /// </summary>
        private double _minPlotTime = 100000;
        /// <summary>
        /// Set by UpdateGraphicMarker. The next drag then places a graphic marker instead of
        /// zooming, and the flag clears after that one use.
        /// </summary>
        private bool _pendingMarker;
        /// <summary>
        /// Tracks the drag in progress. It is started in OnMouseDown, moved in OnMouseMove and
        /// ended in OnMouseUp, and its style decides how the release is handled.
        /// </summary>
        private CursorPick _pick = new CursorPick();
        /// <summary>
        /// True once a retention time has been chosen while display is allowed.
        /// AddRetentionTimeMarker draws the marker only then.
        /// </summary>
        private bool _retentionTimeMarkerEnabled;
        private Color _retentionTimeMarkerColor = Color.Red;
        /// <summary>
        /// Retention time the marker is drawn at. Clicks set it through UpdateRetentionTime, and
        /// the public property sets it directly.
        /// </summary>
        private double _retentionTimeMarkerRetentionTime = -1000;
        private int _retentionTimeMarkerThickness;
        private Color _selectedBorderColor = SystemColors.ActiveCaption;
        /// <summary>
        /// Trace id that picks, annotations, markers and hit tests apply to. DataUpdateComplete
        /// resets it to the tallest trace, and clicks on a trace change it.
        /// </summary>
        private int _selectedTrace;
        private Color _unselectedBorderColor = SystemColors.InactiveBorder;
        /// <summary>
        /// Id of the trace with the largest intensity. AddCountedTrace updates it, and
        /// DataUpdateComplete uses it to choose the default selected trace.
        /// </summary>
        private int _traceIdForMaxIntensity;
        /// <summary>
        /// Set while an X zoom is pending for the next Draw. DataUpdateComplete clears it, so a
        /// zoom made on old data is not applied to new traces.
        /// </summary>
        private bool _updateRangeScale;
        private bool _useCustomCopy;

        private HScrollBar plotScrollBar;
        private ContextMenuStrip ChromatogramContextMenuStrip;
        private IContainer components;
        private ToolStripMenuItem resetScalingToolStripMenuItem;
        private ToolStripMenuItem copyToClipboardToolStripMenuItem;
        private ToolStripMenuItem undoToolStripMenuItem;
        private ToolStripMenuItem redoToolStripMenuItem;

        #endregion Fields

        /// <summary>
        /// The font size and family setters each resend all three font values to the plot. Once the
        /// three assignments finish, the plot holds Arial at 0.13 to 0.16 inch. InitializeComponent
        /// must run before the scroll bar helper is built, since it creates plotScrollBar.
        /// </summary>
        public ChromatogramPlotControl()
        {
            MinimumFontSize = 0.13;
            MaximumFontSize = 0.16;
            FontFamilyName = "Arial";
            // Id travels in the selection, pan, amplify and region events raised by this control;
            // callers may replace it.
            Id = new ControlIdentification("ChromatogramPlotControl", -1, -1);
            InitializeComponent();
            // AllPaintingInWmPaint with double buffering lets OnPaint draw the whole plot off
            // screen and skip the separate background erase.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // Gets rid of some annoying flickering on the screen when drawing
            SetStyle(ControlStyles.DoubleBuffer, true);
            // Matches _enableAutoRangeSelectionHandling starting as true, so the property setter's
            // guard stays in step with the actual subscription.
            GraphRegionSelected += RangeSelectionHandler; //update selection to selected range
            PropertyChanged += ChromatogramPlotControl_PropertyChanged;
            // The undo manager is tied to the plot instance created by the field initializer.
            _undoManager = new UndoManager<ChromatogramPlot>(_chromatogram);
            _plotScrollBarSupport = new PlotScrollBarSupport(plotScrollBar);
            // Supplies the X axis label and four Y axis label variants to the plot.
            _chromatogram.SetAxesLabels("RT(min)", "Intensity", "Relative Intensity", "Abundance", "Relative Abundance");
			ScaleAllSame = false;
		}

        #region Properties

        /// <summary>
        /// Whether this control shows the selected border colour; ToggleControlSelection and
        /// TogglePlotSelection change it.
        /// </summary>
        [Browsable(false)]
        public bool ActiveSelection { get; private set; }

        /// <summary>
        /// When set, a mouse down in a data region starts a ManualAddPeak drag whose release raises
        /// ManualPeakAdded. A pending annotation, a pending marker or a hit on a marker takes
        /// precedence.
        /// </summary>
        [Browsable(false)]
        public bool AddManualPeak { get; set; }

        /// <summary>
        /// color of lines showing amplified regions.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("color of lines showing amplified regions.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AmplifierLineColor
        {
            get { return Chromatogram.AmplifierLineColor; }
            // Like most setters here, this writes straight to the plot and raises PropertyChanged,
            // which repaints only in design mode.
            set
            {
                Chromatogram.AmplifierLineColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// color of scale factor above amplified region
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of scale factor text above amplified regions.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AmplifierTextColor
        {
            get { return Chromatogram.AmplifierTextColor; }
            set
            {
                Chromatogram.AmplifierTextColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Smoothing of the Peak Joining lines
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Smoothing of automatic peak labeling joining lines")]
        [DefaultValue(false)]
        public bool ApexLabelJoiningLineSmoothed
        {
            get { return _chromatogram.ApexLabelSmoothJoiningLine; }
            set
            {
                _chromatogram.ApexLabelSmoothJoiningLine = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// color of the Peak Joining lines and Text Boxes
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of automatic peak labeling joining lines and boxes")]
        public Color ApexLabelLineColor
        {
            get { return _chromatogram.ApexLabelLineColor; }
            set
            {
                _chromatogram.ApexLabelLineColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Get or set the Peak Label Line Thickness
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Thickness of automatic peak labeling joining lines and boxes")]
        [DefaultValue(0)]
        public int ApexLabelLineThickness
        {
            get { return _chromatogram.ApexLabelLineThickness; }
            set
            {
                _chromatogram.ApexLabelLineThickness = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// color of the RTs at the Peaks produced by the Auto Peak Detector.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Sets the color of automatic peak labeling text")]
        public Color ApexLabelTextColor
        {
            get { return _chromatogram.ApexLabelColor; }
            set
            {
                _chromatogram.ApexLabelColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// color of the Axis line
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of the Axis line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisLineColor
        {
            get { return Chromatogram.AxisLineColor; }
            set
            {
                Chromatogram.AxisLineColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Set or Get the Axis line thickness
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Thickness of the Axis line")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(0)]
        public int AxisLineThickness
        {
            get { return Chromatogram.AxisLineThickness; }
            set
            {
                // Unlike its neighbours, this setter repaints directly instead of raising
                // PropertyChanged.
                Chromatogram.AxisLineThickness = value;
                Invalidate();
            }
        }
        /// <summary>
        /// color of the Axis names
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of the Axis name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisNameColor
        {
            get { return Chromatogram.AxisNameColor; }
            set
            {
                Chromatogram.AxisNameColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// color of the Axis numeric values or category labels
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of the Axis numeric values or category labels")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisValueColor
        {
            get { return Chromatogram.AxisValueColor; }
            set
            {
                Chromatogram.AxisValueColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Color for gradient background
        /// </summary>
        [Category("Graph-Properties")]
        [Description("The color for gradient fill of the background")]
        public Color BackgroundGradientColor
        {
            get { return _chromatogram.PlotBackgroundGradientColor; }
            set
            {
                _chromatogram.PlotBackgroundGradientColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Set gradient fill background
        /// </summary>
        [Category("Graph-Properties")]
        [Description("If set: gradient fill the background")]
        [DefaultValue(false)]
        public bool BackgroundGradientFill
        {
            get { return _chromatogram.PlotBackgroundGradientFill; }
            set
            {
                _chromatogram.PlotBackgroundGradientFill = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Direction of gradient fill of background (from top, bottom, left, right
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Direction of gradient fill for the background")]
        public LinearGradientMode BackgroundGradientMode
        {
            get { return _chromatogram.PlotBackgroundGradientMode; }
            set
            {
                _chromatogram.PlotBackgroundGradientMode = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Baseline Mode
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Method of auto scaling")]
        public BaseMode BaseMode
        {
            get { return _chromatogram.BaseMode; }
            set
            {
                _chromatogram.BaseMode = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Peak Labels with surrounding box
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Box peak label text")]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool BoxText
        {
            get { return _chromatogram.Boxed; }
            set
            {
                _chromatogram.Boxed = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// UnDo and ReDo can replace the instance this returns, so a reference kept across those
        /// calls may point at a plot no longer drawn.
        /// </summary>
        [Browsable(false)]
        public ChromatogramPlot Chromatogram
        {
            get { return _chromatogram; }
        }
        /// <summary>
        /// Type of lines to use to draw plot
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Chro Line drawing style")]
        [DefaultValue(XYGraphBase.Style.PointToPoint)]
        public XYGraphBase.Style ChromatogramPlotStyle
        {
            get { return _chromatogram.XYPlotStyle; }
            set
            {
                _chromatogram.XYPlotStyle = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Maps pixels to data regions. DataUpdateComplete hands it to the plot, and every mouse
        /// handler looks regions up in it.
        /// </summary>
        [Browsable(false)]
        public CursorInput CursorTranslator
        {
            get { return _cursorInput; }
        }
        [Category("Graph Copy-Properties")]
        [Description("Height in pixels for custom copy feature")]
        [DefaultValue(false)]
        public int CustomCopyHeight
        {
            get { return _customCopyHeight; }
            set
            {
                _customCopyHeight = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        [Category("Graph Copy-Properties")]
        [Description("Width in pixels for custom copy feature")]
        [DefaultValue(false)]
        public int CustomCopyWidth
        {
            get { return _customCopyWidth; }
            set
            {
                _customCopyWidth = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        [Browsable(false)]
        public TextLabel DetectedPeakAnnotation
        {
            // Creates an empty label when the list is empty, so the getter never returns null.
            // When several labels were added through AddDetectedPeakAnnotation, it returns only
            // the first.
            get
            {
                if (_detectedPeakAnnotation.Count == 0)
                    _detectedPeakAnnotation.Add(new TextLabel());
                return _detectedPeakAnnotation[0];
            }

            set
            {
                // A null value is ignored; otherwise the whole list is replaced by this one label.
                if (value != null)
                {
                    _detectedPeakAnnotation.Clear();
                    _detectedPeakAnnotation.Add(value);
                }
            }
        }

        public bool DisplayRetentionTimeMarker
        {
            get { return _displayRetentionTimeMarker; }
            // Turning display off also disarms the marker. Turning it back on then shows nothing
            // until UpdateRetentionTime sets a time again.
            set
            {
                _displayRetentionTimeMarker = value;
                if (!value)
                    _retentionTimeMarkerEnabled = false;
            }
        }
        /// <summary>
        /// divisions of split X Axis
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Number of divisions of split X Axis")]
        [DefaultValue(2)]
        public int Divisions
        {
            get { return _chromatogram.NumberOfXAxisSplits; }
            set
            {
                _chromatogram.NumberOfXAxisSplits = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Overlaid traces
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Draw Backdrop in overlaid traces")]
        [DefaultValue(true)]
        public bool DrawBackdrop
        {
            get { return _chromatogram.Backdrop; }
            set
            {
                _chromatogram.Backdrop = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Elevation of overlaid traces
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Elevation for overlaid traces")]
        [DefaultValue(30)]
        public double Elevation
        {
            get { return _chromatogram.Elevation; }
            set
            {
                _chromatogram.Elevation = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Use Handler to Zoom Plot
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Enable Auto Zooming")]
        [DefaultValue(true)]
        public bool EnableAutoRangeSelectionHandling
        {
            get { return _enableAutoRangeSelectionHandling; }
            set
            {
                // The guard avoids subscribing RangeSelectionHandler twice, which would handle
                // each region selection two times.
                if (_enableAutoRangeSelectionHandling == value)
                    return;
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
        /// <summary>
        /// Custom horizontal ScrollBar control.
        /// </summary>
        [Category("ScrollBar Properties")]
        [Description("Enable Panning Scrollbar")]
        public bool EnableAutoScrolling
        {
            get { return _enableAutoScrolling; }
            set
            {
                // Enables and shows the scroll bar together, then resyncs it to the current plot
                // range.
                _enableAutoScrolling = value;
                plotScrollBar.Enabled = value;
                plotScrollBar.Visible = value;
                UpdatePlotScrollBar(Chromatogram.Range);
                Invalidate();
            }
        }
        /// <summary>
        /// Determines whether the control users custom context menu or uses the container menu
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Enable Control's own context menu")]
        [DefaultValue(false)]
        public bool EnableContextMenu
        {
            get { return _enableContextMenu; }
            set
            {
                _enableContextMenu = value;
                // Attaches the built-in menu only when enabled; otherwise the control has no menu
                // of its own.
                ContextMenuStrip = _enableContextMenu ? ChromatogramContextMenuStrip : null;
            }
        }
        /// <summary>
        /// This property allows you to enable/disable the Undo/Redo feature
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Enable/Disable the Undo/Redo feature")]
        [DefaultValue(false)]
        public bool EnableUndoRedo
        {
            get { return _undoManager.Enable; }
            // The context menu shows its undo and redo items only while this is set.
            set { _undoManager.Enable = value; }
        }

        [Category("Graph-Properties")]
        [Description("Show values on Y axis in E format, such as 1.0E6")]
        [DefaultValue(false)]
        public bool ExponentialYScale
        {
            get { return _chromatogram.ExponentialYScale; }
            set
            {
                _chromatogram.ExponentialYScale = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Flag: Scaling value (for plot) to use provided value
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: Fix scaling to application provided value")]
        [DefaultValue(false)]
        public bool FixedNormalization
        {
            get { return _chromatogram.FixScale; }
            set
            {
                _chromatogram.FixScale = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Normalize scaling to this value
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Fixed scaling value (100%), when FixedNormalization is set")]
        [DefaultValue(100)]
        public double FixedNormalizationValue
        {
            get { return _chromatogram.TraceScaleValue; }
            set
            {
                _chromatogram.TraceScaleValue = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Font Name used for axis names and values
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Font Family Name")]
        [DefaultValue("Arial")]
        public string FontFamilyName
        {
            get { return _fontFamilyName; }
            set
            {
                _fontFamilyName = value;
                _chromatogram.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }

        [Browsable(false)]
        public ControlIdentification Id { get; set; }
        /// <summary>
        /// Flag: This property determines if annotations that are too long for
        /// the width between two peaks can be automatically offset
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: label permitted to be offset")]
        [DefaultValue(true)]
        public bool IsOffset
        {
            get { return _chromatogram.LabelOffset; }
            set
            {
                _chromatogram.LabelOffset = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Peak Labels are plot with retention times
        /// </summary>
        [Category("Graph-Properties")]
        [Description("PeakLabel plot with RT")]
        [DefaultValue(true)]
        public bool LabelRT
        {
            get { return _chromatogram.LabelTime; }
            set
            {
                _chromatogram.LabelTime = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Peak Labels are plot with scan numbers
        /// </summary>
        [Category("Graph-Properties")]
        [Description("PeakLabel plot with Scan Number")]
        [DefaultValue(false)]
        public bool LabelScanNumber
        {
            get { return _chromatogram.LabelScan; }
            set
            {
                _chromatogram.LabelScan = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Threshold (%) for peak labels
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Threshold (%) for peak labels")]
        public double LabelThreshold
        {
            get { return _chromatogram.LabelThreshold; }
            set
            {
                _chromatogram.LabelThreshold = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Maximum font size (Inch)
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Maximum font size (inch)")]
        [DefaultValue(0.16)]
        public double MaximumFontSize
        {
            get { return _maximumFontSize; }
            set
            {
                _maximumFontSize = value;
                _chromatogram.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }
        /// <summary>
        /// Minimum font size (Inch)
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Minimum font size (inch)")]
        [DefaultValue(0.13)]
        public double MinimumFontSize
        {
            get { return _minimumFontSize; }
            set
            {
                _minimumFontSize = value;
                _chromatogram.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
                Invalidate();
            }
        }
        [Category("Graph-Properties")]
        [Description("Method of automatic normalization")]
        [DefaultValue(NormalMode.PercentBase)]
        public NormalMode NormalMode
        {
            get { return _chromatogram.NormalMode; }
            set
            {
                _chromatogram.NormalMode = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Maximum offset amount for peak labels
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Maximum label offset")]
        [DefaultValue(3.5)]
        public double OffsetAmt
        {
            get { return _chromatogram.LabelOffsetAmount; }
            set
            {
                _chromatogram.LabelOffsetAmount = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Overlaid traces
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Overlay traces")]
        [DefaultValue(false)]
        public bool Overlay
        {
            get { return _chromatogram.Overlay; }
            set
            {
                _chromatogram.Overlay = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        public bool PanEnabled { get; set; }
        [Browsable(false)]
        public bool PendingAnnotation { get; set; }

        [Category("Graph-Properties")]
        [Description("Maximum Y value, as a % of base value")]
        [DefaultValue(100)]
        public double PercentBaseMaxY
        {
            get { return _chromatogram.YAxisMaximum; }
            set
            {
                _chromatogram.YAxisMaximum = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        [Category("Graph-Properties")]
        [Description("Minimum Y value, as a % of base value")]
        [DefaultValue(0)]
        public double PercentBaseMinY
        {
            get { return _chromatogram.YAxisMinimum; }
            set
            {
                _chromatogram.YAxisMinimum = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        [Category("Graph-Properties")]
        [Description("Use % of base value for Y scale (else use absolute values)")]
        [DefaultValue(true)]
        public bool PercentYScale
        {
            get { return _chromatogram.PercentYScale; }
            set
            {
                _chromatogram.PercentYScale = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Peak Label Precision
        /// </summary>
        [Category("Graph-Properties")]
        [Description("PeakLabel precision")]
        [DefaultValue(2)]
        public int Precision
        {
            get { return _chromatogram.LabelDecimals; }
            set
            {
                _chromatogram.LabelDecimals = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Color of the retention time marker for both the plot and for the text.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of selected retention time marker")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color RetentionTimeMarkerColor
        {
            get { return _retentionTimeMarkerColor; }
            set
            {
                _retentionTimeMarkerColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        public double RetentionTimeMarkerRetentionTime
        {
            get { return _retentionTimeMarkerRetentionTime; }
            // Only stores the time. Unlike UpdateRetentionTimeMarker, it neither arms the marker
            // nor repaints.
            set
            {
                _retentionTimeMarkerRetentionTime = value;
            }
        }

        /// <summary>
        /// The thickness of the retention time marker
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Thickness of selected retention time marker")]
        [DefaultValue(0)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int RetentionTimeMarkerThickness
        {
            get { return _retentionTimeMarkerThickness; }
            set
            {
                _retentionTimeMarkerThickness = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Peak Labels are rotated
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Rotate peak label text")]
        [DefaultValue(false)]
        public bool RotateText
        {
            get { return _chromatogram.Rotate; }
            set
            {
                _chromatogram.Rotate = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        [Category("Graph-Properties")]
        [Description("If set, apply same scaling to all overlaid or stacked plots")]
        [DefaultValue(false)]
        public bool ScaleAllSame
        {
            get { return _chromatogram.ScaleAllSame; }
            set
            {
                _chromatogram.ScaleAllSame = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Get or Set the Height of the horizontal scrollbar that can be used to pan to the graph
        /// </summary>
        [Category("ScrollBar Properties")]
        [Description("Sets the height in pixels of the ScrollBar for panning")]
        public int ScrollBarHeight
        {
            get { return plotScrollBar.Height; }
            set
            {
                plotScrollBar.Height = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Show / Hide  the horizontal scrollbar that can be used to pan to the graph
        /// </summary>
        [Category("ScrollBar Properties")]
        [Description("Show / Hide Panning Scrollbar")]
        public bool ScrollBarVisible
        {
            get { return plotScrollBar.Visible; }
            // ResetScaling hides the bar again, and EnableAutoScrolling overwrites this
            // visibility.
            set { plotScrollBar.Visible = value; }
        }
        /// <summary>
        /// color of the selected border
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of the Border when Control is selected")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color SelectedBorderColor
        {
            get { return _selectedBorderColor; }
            set
            {
                _selectedBorderColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Percent highlighting of selected trace.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Percent of highlighting of selected trace. Zero disables highlights")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int SelectedTracePercentHighlight
        {
            get { return Chromatogram.SelectedTraceHighlightShade; }
            set
            {
                Chromatogram.SelectedTraceHighlightShade = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        [Category("Graph-Properties")]
        [Description("gets or Sets whether to the Control should have a Border")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowBorder
        {
            get { return Chromatogram.PaintBorder; }
            set
            {
                // Passes UnselectedBorderColor whatever the selection state is;
                // ToggleControlSelection and TogglePlotSelection recolour the border later.
                Chromatogram.SetBorderAttributes(value, UnselectedBorderColor, true);
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Skew angle of overlaid traces
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Skew angle for overlaid traces")]
        [DefaultValue(0)]
        public double Skew
        {
            get { return _chromatogram.Skew; }
            set
            {
                _chromatogram.Skew = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Flag that determines whether connected points appear as a smoothed line
        /// </summary>
        [Category("Graph-Properties")]
        [Description("smoothing (anti-alias) of connected line style traces. This affects rendering quality only, and not the shape of the plot.")]
        [DefaultValue(false)]
        public bool SmoothConnectedLines
        {
            get { return _chromatogram.SmoothConnectedLines; }
            set
            {
                _chromatogram.SmoothConnectedLines = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Flag that determines whether the X axis is split or not
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: X axis is split, into several equal sub ranges")]
        [DefaultValue(false)]
        public bool SplitAxis
        {
            get { return _chromatogram.IsXAxisSplit; }
            set
            {
                _chromatogram.IsXAxisSplit = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Color of traces
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Trace Colors")]
        public List<Color> TraceColors
        {
            get { return _chromatogram.TraceColors; }
            set
            {
                // A null list is ignored and the current one kept; the dash style and thickness
                // setters below follow the same rule.
                if (value != null)
                {
                    _chromatogram.TraceColors = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Style of lines of a trace
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Trace Dash Style")]
        public List<DashStyle> TraceDashStyle
        {
            get { return _chromatogram.TraceDashStyle; }
            set
            {
                if (value != null)
                {
                    _chromatogram.TraceDashStyle = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Thickness of a trace
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Trace Thickness")]
        public List<int> TraceThickness
        {
            get { return _chromatogram.TraceThickness; }
            set
            {
                if (value != null)
                {
                    _chromatogram.TraceThickness = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// color of the unselected border
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Color of the Border when Control is not selected")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color UnselectedBorderColor
        {
            get { return _unselectedBorderColor; }
            set
            {
                _unselectedBorderColor = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Determines whether the custom copy feature is usable from context menu
        /// custom feature controls width, height and resolution of the snapshot
        /// </summary>
        [Category("Graph Copy-Properties")]
        [Description("Enables use of copy size and resolution from context menu")]
        [DefaultValue(false)]
        public bool UseCustomCopy
        {
            get { return _useCustomCopy; }
            set
            {
                _useCustomCopy = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Name shown on X axis
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Name to show on X Axis")]
        public string XAxisName
        {
            get { return _chromatogram.XAxisName; }
            set
            {
                _chromatogram.XAxisName = value;
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        ///Flag: This property determines if the X axis is offset.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: X axis is offset from data")]
        [DefaultValue(false)]
        public bool XOffset
        {
            get { return _chromatogram.IsXAxisOffset(); }
            set
            {
                // Rewrites both offset flags, reading back the Y flag so that only X changes.
                _chromatogram.SetAxisOffsetsFlags(value, _chromatogram.IsYAxisOffset());
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Name shown on Y axis
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Name to show on Y Axis")]
        public string YAxisName
        {
            // Reads the first Y axis name. The setter writes the same name to both the absolute
            // and the relative slot, so either Y scale mode shows it.
            get { return _chromatogram.YAxisName[0]; }
            set
            {
                _chromatogram.SetYAxis(_chromatogram.ShowYAxis, value, _chromatogram.YNameFrequency,
                                       GraphPlotBase.NameIndex.AbsoluteNameIndex);
                _chromatogram.SetYAxis(_chromatogram.ShowYAxis, value, _chromatogram.YNameFrequency,
                                       GraphPlotBase.NameIndex.RelativeNameIndex);
                OnPropertyChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        ///Flag: This property determines if the Y axis is offset.
        /// </summary>
        [Category("Graph-Properties")]
        [Description("Flag: Y axis is offset from data")]
        [DefaultValue(false)]
        public bool YOffset
        {
            get { return _chromatogram.IsYAxisOffset(); }
            set
            {
                // Reads back the X flag so that only Y changes.
                _chromatogram.SetAxisOffsetsFlags(_chromatogram.IsXAxisOffset(), value);
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Exposes the drag tracker to derived controls; replacing it affects the drag handled by
        /// the next mouse events.
        /// </summary>
        protected CursorPick Pick
        {
            get { return _pick; }
            set { _pick = value; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Applies the attribute and then places an annotation at the given data ranges on the
        /// given trace straight away, without waiting for a drag. It does not repaint.
        /// </summary>
        public void AddAnnotation(AnnotationAttribute annotationAttribute, DoubleRange valuesX, DoubleRange valuesY,
                                  int traceId)
        {
            _annotationManager.AnnotationUpdate(annotationAttribute);
            _annotationManager.AnnotationHandler(valuesX, valuesY, traceId);
        }

        /// <summary>
        /// Adds a set of chromatogram traces to the plot. Each trace is built from the
        /// times (in minutes), intensities and scan numbers at the same index.
        /// </summary>
        /// <param name="chromatogramTimes">Times of occurrence of points of chromatogram peaks in decimal Minutes</param>
        /// <param name="chromatogramIntensities">Intensities of points of peaks of the chromatogram</param>
        /// <param name="scans">Optional scan numbers. This is for displaying x-axis values in units of scan number instead of minutes.</param>
        /// <param name="numberChromatograms">Number of Chromatograms in this set</param>
        /// <param name="traceCounter">Trace number counter</param>
        public void AddChromatogramTraces(double[][] chromatogramTimes, double[][] chromatogramIntensities, int[][] scans, int numberChromatograms, ref int traceCounter)
        {
            // All three arrays must be present; otherwise no trace is added, but
            // DataUpdateComplete still runs and resets selection, pending zooms and undo history.
            // numberChromatograms must not exceed the rows of any array. Row i of intensities and
            // scans needs at least as many entries as row i of times, which sets the point count;
            // shorter rows throw IndexOutOfRangeException.
            if (chromatogramIntensities != null && chromatogramTimes != null && scans != null)
            {
                for (int i = 0; i < numberChromatograms; i++)
                {
                    var intensities = chromatogramIntensities[i];
                    var times = chromatogramTimes[i];
                    var scanNumbers = scans[i];

                    int maxCount = times.Length;
                    var traceArray = new PeaksPoint[maxCount];

                    // Splitting of a few lines intentionally to make it easier to debug
                    // Do not merge these statements to be single line
                    for (int j = 0; j < maxCount; j++)
                    {
                        traceArray[j].Intensity = intensities[j];
                        traceArray[j].Position = times[j];
                        traceArray[j].ScanPosition = scanNumbers[j];
                    }
                    // An empty trace counts as intensity 0 when competing for the tallest trace.
                    double intensity = 0.0;
                    if (intensities.Length > 0)
                    {
                        intensity = intensities.Max();
                    }
                    // AddCountedTrace returns the counter plus one, so consecutive traces get
                    // consecutive ids. Starting at 0 with two rows gives ids 0 and 1 and leaves
                    // traceCounter at 2.
                    traceCounter = AddCountedTrace(traceCounter, intensity, traceArray);
                }
            }
            DataUpdateComplete();
        }

        public void AddChromatogramTraces(double[][] chromatogramTimes, double[][] chromatogramIntensities, int numberChromatograms, ref int traceCounter)
        {
            // Same flow as the overload above, but without a scan array.
            if (chromatogramIntensities != null && chromatogramTimes != null)
            {
                for (int i = 0; i < numberChromatograms; i++)
                {
                    var intensities = chromatogramIntensities[i];
                    var times = chromatogramTimes[i];
                    int maxCount = times.Length;
                    var traceArray = new PeaksPoint[maxCount];

                    // Splitting of a few lines intentionally to make it easier to debug
                    // Do not merge these statements to be single line
                    for (int j = 0; j < maxCount; j++)
                    {
                        traceArray[j].Intensity = intensities[j];
                        traceArray[j].Position = times[j];
                        // Without real scan numbers, points get 1-based positions: the first point
                        // is scan 1 and the tenth is scan 10.
                        traceArray[j].ScanPosition = j + 1;
                    }
                    double intensity = 0.0;
                    if (intensities.Length > 0)
                    {
                        intensity = intensities.Max();
                    }
                    traceCounter = AddCountedTrace(traceCounter, intensity, traceArray);
                }
            }
            DataUpdateComplete();
        }
        
        public void AddDetectedPeakAnnotation(TextLabel annotation)
        {
            // Appends to the list that SetAnnotation passes to the plot; the
            // DetectedPeakAnnotation getter still returns only the first entry.
            _detectedPeakAnnotation.Add(annotation);
        }
        
        public void ClearDetectedPeakAnnotation()
        {
            _detectedPeakAnnotation.Clear();
        }

        public void ClearHeaders()
        {
            if (_headerManager != null)
            {
                // Replaces the heading manager with a new one bound to the current plot, then
                // calls the argument-less SetHeader. The null check only guards the field itself.
                _headerManager = new HeadingManager(Chromatogram);
                _headerManager.SetHeader();
                Invalidate(ClientRectangle);
            }
        }

        public void ClearUnDoRedo()
        {
            _undoManager.ClearUnDoRedo();
        }
        
        /// <summary>
        /// Copies the contents of the chromatogram to the clip board so it can be pasted into another application. 
        /// You can specify the size the chromatogram is to copy as. This does not affect the size of the chromatogram as
        /// it is viewed or panned.
        /// </summary>
        public void CopyToClipboard(int width, int height)
        {
            _chromatogram.CopyToClipboard(width, height);
        }

        /// <summary>
        /// Copies the contents of the chromatogram to the clip board so it can be pasted into another application. 
        /// The size of the image is determined by the chromatogram's pixel size.
        /// </summary>
        public void CopyToClipboard()
        {
            // Uses the rectangle set by the last Draw, so the image size follows the most recent
            // paint or print.
            var rect = _chromatogram.RectangleRegion;
            CopyToClipboard(rect.Width, rect.Height);
        }

        public void DataUpdateComplete()
        {
            // Chooses the tallest trace tracked by AddCountedTrace. With a single trace,
            // SelectTrace is not called, though _selectedTrace is still set.
            _selectedTrace = _traceIdForMaxIntensity;
            if (Chromatogram.TraceList.Count > 1)
                Chromatogram.SelectTrace(_selectedTrace);
            // Re-sends the font settings, the cursor input and the unselected border to the plot,
            // and rebinds the marker manager to it.
            _chromatogram.SetFontAttributes(FontFamilyName, MinimumFontSize, MaximumFontSize);
            _chromatogram.AssignCursorInput(_cursorInput);
            _chromatogram.SetBorderAttributes(true, _unselectedBorderColor, true);
            if (_markerManager != null)
                _markerManager.GraphPlot = _chromatogram;
            // Pending X and Y zooms from earlier data are dropped and undo history is cleared, so
            // zoom state does not carry over to newly loaded traces.
            _updateRangeScale = false;
            _intensityScaleUpdate.UpdatePending = false;
            ClearUnDoRedo();
        }

        public void Do()
        {
            _undoManager.Do();
        }
        
        public void Draw(Rectangle rect, Graphics graphics)
        {
            if (_chromatogram != null)
            {
                // Annotations, the pending X range, the pending Y range and the retention-time
                // marker are applied before headers and the draw rectangle, so one draw reflects
                // every pending change.
                SetAnnotation();
                if (_updateRangeScale)
                {
                    _chromatogram.Range = new DoubleRange(_minPlotTime, _maxPlotTime);
                    _updateRangeScale = false;
                }
                if (_intensityScaleUpdate.UpdatePending)
                {
                    _chromatogram.SetIntensityRange(_intensityScaleUpdate.AbsRange, NormalMode);
                    _intensityScaleUpdate.UpdatePending = false;
                }
                // With display off, the marker is removed on each draw. With display on,
                // AddRetentionTimeMarker re-adds it at the current time on the selected trace.
                if (_displayRetentionTimeMarker)
                    AddRetentionTimeMarker();
                else
                    _chromatogram.RemoveMarker(RetentionTimeMarkerName);
                _headerManager.SetHeader();
                // The plot draws into this rectangle, and the argument-less CopyToClipboard later
                // reuses it for its image size.
                _chromatogram.RectangleRegion = rect;
                _chromatogram.Draw(graphics);
            }
        }
        public CursorCrosshair.CrosshairStyle HitTest(Point point, ref CursorRegion region)
        {
            // Returns SmallCrosshair when the plot reports an object under the point on the
            // selected trace, otherwise Crosshair. With a null region no test is done. The using
            // block disposes the temporary Graphics.
            var style = CursorCrosshair.CrosshairStyle.Crosshair;
            if (region != null)
            {
                using (var graphics = CreateGraphics())
                {
                    if (_chromatogram.HitTest(graphics, point, region, _selectedTrace) != null)
                    {
                        style = CursorCrosshair.CrosshairStyle.SmallCrosshair;
                    }
                }
            }
            return style;
        }
        
        public void InitializeChromatogram()
        {
            // Only clears the cursor region table.
            _cursorInput.Clear();
        }
        
        public void Pan(double percentage, bool forward)
        {
            // A percentage of -1 toggles pan mode instead of panning. Unlike TogglePan, it leaves
            // the cursor shape unchanged and does not repaint.
            if (percentage == -1)
            {
                PanEnabled = !PanEnabled;
                return;
            }
            // Otherwise asks the plot to shift its X range by the percentage in the given
            // direction, then repaints.
            if (_chromatogram != null)
                _chromatogram.PanXRange(percentage, forward);
            Invalidate();
        }

        public void Pan(double start, double end)
        {
            if (_chromatogram != null)
            {
                // Moves the X range to the given limits; OnMouseMove calls this on each step of
                // drag panning.
                _chromatogram.PanXRange(start, end);
            }
            Invalidate();
        }
        
        public PeaksPointArray PeakHitTest(Point point, ref CursorRegion region, ref Point startPoint, ref BaselineEnd endChosen, ref double fixedPointTime, ref double fixedPointIntensity)
        {
            PeaksPointArray peaks = null;
            if (region != null)
            {
                // Asks the plot for a marker under the point on the selected trace. When none is
                // hit, the ref arguments stay unchanged and null is returned.
                GraphicMarkerBase gm = _chromatogram.HitTest(CreateGraphics(), point, region, _selectedTrace);
                if (gm != null)
                {
                    endChosen = BaselineEnd.Left;
                    double positionAtMouseClickedDown = region.XdataValue(point.X, point.Y);
                    peaks = _chromatogram.GetPeaks(_selectedTrace);
                    // The end nearer the click is dragged and the other stays fixed. For a marker
                    // from 2.0 to 3.0 min clicked at 2.8, 0.8 > 0.2, so the side is Right, the
                    // fixed point is the start at 2.0, and startPoint gets that point's pixel
                    // position.
                    if (Math.Abs(positionAtMouseClickedDown - gm.StartPosition) > Math.Abs(positionAtMouseClickedDown - gm.EndPosition))
                    {
                        endChosen = BaselineEnd.Right;
                        fixedPointTime = gm.StartPosition;
                        fixedPointIntensity = gm.StartIntensity;
                        startPoint.X = region.XCoordinateAtValue(fixedPointTime);
                        startPoint.Y = region.YCoordinateAtValue(fixedPointIntensity);
                    }
                    else
                    {
                        // A click nearer the start, or exactly midway, drags the start: the side
                        // stays Left and the marker end is the fixed point.
                        fixedPointTime = gm.EndPosition;
                        fixedPointIntensity = gm.EndIntensity;
                        startPoint.X = region.XCoordinateAtValue(fixedPointTime);
                        startPoint.Y = region.YCoordinateAtValue(fixedPointIntensity);
                    }
                }
            }
            return peaks;
        }

        /// <summary>
        /// Draws the plot into the given bounds for printing
        /// </summary>
        /// <param name="marginBounds"></param>
        /// <param name="graphics"></param>
        public void PrintPage(Rectangle marginBounds, Graphics graphics)
        {
            // Draw also applies pending zooms and markers, so printing consumes them the same way
            // a paint does.
            Draw(marginBounds, graphics);
        }


        /// <summary>
        /// This method is responsible for rendering the chart on parameter Graphics.
        /// </summary>
        /// <param name="rect">region to print</param>
        /// <param name="graphics">provided by caller</param>
        public virtual void PrintPageHandler(Rectangle rect, Graphics graphics)
        {
            _cursorInput.Lock();  //Block pick handling as it may interfare with marker handling on paint
            PrintPage(rect, graphics);
            _cursorInput.Unlock(); //Resume pick handling
        }
        public void ReDo()
        {
            // A null from the undo manager means there is nothing to redo, and the plot stays
            // untouched.
            ApplyUndoRedo(_undoManager.ReDo());
        }
        public void RemoveAllTraces()
        {
            // Resets the max intensity so the next batch picks its own tallest trace.
            // _traceIdForMaxIntensity keeps its old value until a new trace is added.
            _chromatogram.ClearTraceList();
            _maxIntensity = -1e50;
        }
        public void ResetScaling()
        {
            _chromatogram.ResetScaling();
            // A LargeChange equal to the full span makes the thumb cover the whole bar, and the
            // bar is then hidden. Undo history is cleared, and the caller must repaint; the menu
            // handler does.
            plotScrollBar.LargeChange = plotScrollBar.Maximum - plotScrollBar.Minimum;
            plotScrollBar.Visible = false;
            ClearUnDoRedo();
            OnResetScaling(EventArgs.Empty);
        }
        public virtual void SetHeading(HeadingManager.HeaderPosition headerPosition, TextBlock textBlock, bool toTop,
                                       bool toBottom)
        {
            if (_headerManager != null)
            {
                // Binds the heading manager to the current plot first, since UnDo or ReDo may have
                // replaced it.
                _headerManager.GraphPlot = Chromatogram;
                _headerManager.SetHeader(headerPosition, textBlock, toTop, toBottom);
                Invalidate(ClientRectangle);
            }
        }
        
        public void ToggleControlSelection(object sender, ControlSelectedEventArgs e)
        {
            // When this is subscribed to the ControlSelected events of several controls, the
            // sender takes its selection state from the args and gets focus, every other control
            // deselects, and each recolours its border.
            if (e != null)
            {
                if (sender == this)
                {
                    ActiveSelection = e.Selected;
                    Select();
                }
                else
                    ActiveSelection = false;
                _chromatogram.BorderColor = ActiveSelection ? _selectedBorderColor : _unselectedBorderColor;
            }
        }

        public void TogglePan()
        {
            // Also switches the cursor to a hand while panning and back to an arrow.
            PanEnabled = !PanEnabled;
            Cursor = PanEnabled ? Cursors.Hand : Cursors.Arrow;
        }
        
        public void TogglePlotSelection()
        {
            if (_chromatogram != null)
            {
                // The colour is chosen from the state before the flip, so it matches the new
                // state.
                _chromatogram.BorderColor = ActiveSelection ? _unselectedBorderColor : _selectedBorderColor;
                ActiveSelection = !ActiveSelection;
            }
        }
        
        public void UnDo()
        {
            ApplyUndoRedo(_undoManager.UnDo());
        }
        
        public void UpdateAmplifiers(AmplifyAttribute attribute)
        {
            if (attribute != null)
            {
                // ClearAllAmplifiers removes every amplifier at once and leaves the amplify flags
                // as they were. Otherwise the flags and factor are stored for the next horizontal
                // drag, where enabling wins over clearing.
                if (attribute.ClearAllAmplifiers)
                    _chromatogram.ClearAllAmplifiers();
                else
                {
                    _amplifyClearRegion = attribute.ClearAmplifyRegion;
                    _amplifyEnabled = attribute.EnableAmplifier;
                    _amplifyFactor = attribute.AmplifyFactor;
                }
                Invalidate();
            }
        }

        public void UpdateAnnotation(AnnotationAttribute attribute)
        {
            if (attribute != null)
            {
                // Arms the next drag to create an annotation unless the attribute clears all
                // annotations. The drag is used once, and then the flag drops.
                PendingAnnotation = !attribute.ClearAllAnnotations;
                _annotationManager.AnnotationUpdate(attribute);
                Invalidate();
            }
        }

        public void UpdateGraphicMarker(GraphicMarkerAttribute attribute)
        {
            if (attribute != null)
            {
                // Arms the next drag to place a graphic marker unless the attribute clears all
                // markers, and the flag drops after that drag.
                _pendingMarker = !attribute.ClearAllMarkers;
                _markerManager.GraphicMarkerUpdate(attribute);
                Invalidate();
            }
        }

        public void UpdateRetentionTimeMarker(double time)
        {
            // Stores the time, arms the marker if display is allowed, and repaints. Unlike a
            // click, it does not snap to a trace point.
            UpdateRetentionTime(time);
            Invalidate();
        }
        public bool ZoomInX()
        {
            // The plot reports whether the range changed, and the control repaints only then.
            // These zoom calls do not call Do, so they add no undo step.
            var retVal = _chromatogram.ExpandHorizontal();
            if (retVal)
                Invalidate();
            return retVal;
        }
        public bool ZoomInY()
        {
            var retVal = _chromatogram.ExpandVertical();
            if (retVal)
                Invalidate();
            return retVal;
        }
        public bool ZoomOutX()
        {
            var retVal = _chromatogram.ContractHorizontal();
            if (retVal)
                Invalidate();
            return retVal;
        }
        public bool ZoomOutY()
        {
            var retVal = _chromatogram.ContractVertical();
            if (retVal)
                Invalidate();
            return retVal;
        }
        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Builds two ten-point sample traces from 1.2 to 3.0 min with interleaved odd and even
        /// scan numbers for display in the designer. Trace 0, which peaks at 4200, becomes the
        /// selected trace.
        /// </summary>
        protected virtual void CreateDesignerData()
        {
            InitializeChromatogram();

            int traceCount = 0;

            var chromatogramTimes = new double[2][];
            chromatogramTimes[0] = new[] { 1.2, 1.4, 1.6, 1.8, 2.0, 2.2, 2.4, 2.6, 2.8, 3.0 };
            chromatogramTimes[1] = new[] { 1.2, 1.4, 1.6, 1.8, 2.0, 2.2, 2.4, 2.6, 2.8, 3.0 };

            var chromatogramIntensities = new double[2][];
            chromatogramIntensities[0] = new[] { 100.0, 1500.0, 3000.0, 3700.0, 4000.0, 4200.0, 3900.0, 3000.0, 1000.0, 50.0 };
            chromatogramIntensities[1] = new[] { 50.0, 700.0, 2000.0, 2200.0, 2250.0, 1900.0, 1600.0, 800.0, 200.0, 10.0 };

            var scanNumbers = new int[2][];
            scanNumbers[0] = new[] { 1, 3, 5, 7, 9, 11, 13, 15, 17, 19};
            scanNumbers[1] = new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20};

            // RemoveAllTraces resets the tallest-trace tracking before the sample data is added.
            RemoveAllTraces();
            AddChromatogramTraces(chromatogramTimes, chromatogramIntensities, scanNumbers, 2, ref traceCount);
            
        }

        protected override void Dispose(bool disposing)
        {
            // The flag stops a second call from disposing the plot again, while base disposal runs
            // on every call.
            if (!_disposed)
            {
                if (disposing && _chromatogram != null)
                {
                    _chromatogram.Dispose();
                    components.Dispose();
                }
            }
            _disposed = true;
            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Private Methods
        
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Key handling is delegated together with the current plot instance.
            KeyUpHandler.HandleKeyUp(this, e.KeyData, _chromatogram);
        }

        protected override void OnLoad(EventArgs e)
        {
            // The plot background follows the control's BackColor. OnPaint copies it again on
            // every paint, so later BackColor changes also take effect.
            Chromatogram.PlotBackgroundColor = BackColor;
            if (DesignMode)
                CreateDesignerData();
            base.OnLoad(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
			base.OnMouseDown(e);
            // Any press first reports this control as selected and removes the hover crosshair
            // before a drag starts.
            OnControlSelected(new ControlSelectedEventArgs(true, Id));
            _cursorCrossHair.Clear(this);
            _cursorCrossHair.Enabled = false;
            var cursorRegion = _cursorInput.Find(e.X, e.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var pickStyle = CursorPick.Style.Automatic;
            // Picks start only inside a data region; presses where no region is found, or where
            // the region has no X data type, start nothing.
            if (cursorRegion != null && cursorRegion.XdataType != CursorRegion.CursorInputType.CursorNone)
            {
                if (AddManualPeak)
                {
                    pickStyle = CursorPick.Style.ManualAddPeak;
                    PeaksPointArray peaks = _chromatogram.GetPeaks(_selectedTrace);
                    // The drag line starts at the trace point that FindPoint returns for the
                    // clicked time, or at the click itself when no point is found. The fixed
                    // baseline point keeps the exact clicked time and intensity instead.
                    int index = peaks.FindPoint(cursorRegion.XdataValue(e.X, e.Y));
                    if (index >= 0)
                    {
                        PeaksPoint l = peaks[index];
                        _pick.DataStart = new Point { X = cursorRegion.XCoordinateAtValue(l.Position), Y = cursorRegion.YCoordinateAtValue(l.Intensity) };
                    }
                    else
                    {
                        _pick.DataStart = new Point(e.X, e.Y);
                    }
                    _pick.SetTrace(peaks);
                    _fixedBaselinePointTime = cursorRegion.XValue(e.X, e.Y).Value;
                    _fixedBaselinePointIntensity = cursorRegion.YValue(e.Y).Value;
                }
                // Drag styles take priority in this order. A pending annotation or marker starts a
                // diagonal pick and overrides the add-peak setup above. Otherwise, a hit on a
                // marker switches to ManualPeakPick, even in add-peak mode. Otherwise, the
                // add-peak or automatic style is used.
                if (PendingAnnotation)
                {
                    _pick.Start(cursorRegion, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                }
                else if (_pendingMarker)
                {
                    _pick.Start(cursorRegion, this, new Point(e.X, e.Y), CursorPick.Style.Diagonal, Symbol.SymbolType.None);
                }
                else
                {
                    // In pan mode the marker hit test is skipped, so the drag pans instead of
                    // moving a baseline end.
                    if (!PanEnabled)
                    {
                        Point starting = new Point(e.X, e.Y);
                        // Passes the baseline fields by reference, so PeakHitTest can store the
                        // fixed end and the chosen side for ManualPeakPickComplete.
                        PeaksPointArray peaksOnTrace = PeakHitTest(new Point(e.X, e.Y), ref cursorRegion, ref starting,  ref _endChosen, ref _fixedBaselinePointTime, ref _fixedBaselinePointIntensity);
                        if (peaksOnTrace != null)
                        {
                            pickStyle = CursorPick.Style.ManualPeakPick;
                            _pick.DataStart = starting;
                            _pick.SetTrace(peaksOnTrace);
                        }
                    }
                    _pick.Start(cursorRegion, this, new Point(e.X, e.Y), pickStyle, Symbol.SymbolType.Cross);
                }
                // Records the pixel and the data time of the press for panning in OnMouseMove.
                _cursorPickStartPoint = new Point(e.X, e.Y);
                var cursorRegionAtStart = _cursorInput.Find(_cursorPickStartPoint.X, _cursorPickStartPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                if (cursorRegionAtStart != null)
                {
                    _cursorPanLockTime = cursorRegionAtStart.XdataValue(_cursorPickStartPoint.X, _cursorPickStartPoint.Y);
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _cursorCrossHair.Clear(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var pickMoveDrawn = false;
            // While a pick runs, pan mode moves the X range and other modes extend the pick.
            // Either way, the hover crosshair and MovedOverGraph are skipped.
            if (_pick.PickStarted)
            {
                if (PanEnabled)
                {
                    // A plot already showing its full X range is not panned.
                    if (!Chromatogram.PlotIsFullRange)
                    {
                        var cursorRegion = _cursorInput.Find(_cursorPickStartPoint.X, _cursorPickStartPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                        if (cursorRegion != null)
                        {
                            var cursorTimeAtCurrentLocation = cursorRegion.XdataValue(e.X, e.Y);
                            // A press at 5.0 min with the pointer now over 4.0 min gives an offset
                            // of +1.0, so a 2–8 min range becomes 3–9 min.
                            var offsetOver = _cursorPanLockTime - cursorTimeAtCurrentLocation;
                            var lowRangeValue = Chromatogram.Range.Low + offsetOver;
                            var highRangeValue = Chromatogram.Range.High + offsetOver;
                            // The pan, the event and the scroll bar update all use the same new
                            // limits.
                            Pan(lowRangeValue, highRangeValue);
                            var endPoint = new Point(e.X, e.Y);
                            var panEventArgs = new ControlPannedEventArgs(_cursorPickStartPoint, endPoint, lowRangeValue, highRangeValue, Id);
                            OnControlPanned(panEventArgs);
                            UpdatePlotScrollBar(new DoubleRange(lowRangeValue, highRangeValue));
                            Invalidate();
                        }
                    }
                }
                else
                {
                    _pick.Move(this, e);
                }
                pickMoveDrawn = true;
            }
            if (!pickMoveDrawn)
            {
                var pixelPoint = new Point(e.X, e.Y);
                var cursorRegion = _cursorInput.Find(pixelPoint.X, pixelPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                // The hit test picks a smaller crosshair when the pointer is over an object on the
                // selected trace.
                var crosshairStyle = HitTest(pixelPoint, ref cursorRegion);
                // MovedOverGraph fires only inside a cursor region. The crosshair updates anyway,
                // with a null region outside.
                if (cursorRegion != null)
                {
					double yDimens = cursorRegion.YdataValue(pixelPoint.Y);
					double xDimens = cursorRegion.XdataValue(pixelPoint.X, pixelPoint.Y);
					OnMovedOverGraph(new GraphPointEventArgs(xDimens, yDimens));
                }
                _cursorCrossHair.Enabled = true;
                _cursorCrossHair.UpdateMarkerStyle(this, crosshairStyle);
                _cursorCrossHair.Update(this, cursorRegion, pixelPoint);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Without a pick tracker, a release on a region with no X data type selects the trace
            // there, and nothing else happens.
            if (_pick == null)
            {
				var cursorRegion = _cursorInput.Find(e.X, e.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                if (cursorRegion != null && cursorRegion.XdataType == CursorRegion.CursorInputType.CursorNone)
                {
                    HandleTraceSelection(new Point(e.X, e.Y));
                }
                return;
            }
            // EndPick returning null ends the handling here, and no event is raised.
            var point = _pick.EndPick(this);
            if (point == null)
            {
                return;
            }
            //May or may not be ordered
            var start = @point.Low;
            var end = @point.High;
            // Right-button releases end the pick without raising anything.
            if (e.Button != MouseButtons.Right)
            {
                _cursorCrossHair.Reset();
                _cursorCrossHair.Enabled = false;
                // Manual baseline and add-peak drags report through their own events and never
                // reach GraphRegionSelected.
                switch (_pick.StyleUsed)
                {
                    case CursorPick.Style.ManualPeakPick:
                        ManualPeakPickComplete(start, end);
                        return;
                    case CursorPick.Style.ManualAddPeak:
                        ManualAddPeakComplete(start, end);
                        return;
                    default:
                        break;
                }

                // Only plain drags are reordered; annotation and marker drags keep their
                // direction. Start is first made the left point, then swapped to hold the larger
                // Y, and the second rule overrides the first. For example, (100,50) to (200,150)
                // ends as start (200,150) and end (100,50).
                if (!PendingAnnotation && !_pendingMarker)
                {
                    if (end.X < start.X)
                    {
                        var swap = start;
                        start = end;
                        end = swap;
                    }
                    if (end.Y > start.Y)
                    {
                        var swap = start;
                        start = end;
                        end = swap;
                    }
                    // A diagonal pick is reduced to its vertical extent by giving both ends the
                    // same X.
                    if (_pick.StyleUsed == CursorPick.Style.Diagonal)
                    {
                        end.X = start.X;
                    }
                }
                // Annotation and marker drags go through this event as well; RangeSelectionHandler
                // checks their flags first.
                RaiseGraphRegionSelectedEvent(start, end);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Chromatogram.PlotBackgroundColor = BackColor;
            // The repaint covers any crosshair drawn earlier, so both crosshairs are reset and
            // disabled. The next mouse move with no pick re-enables the hover one.
            _cursorCrossHair.Reset();
            _cursorCrossHair.Enabled = false;
            _interactiveCrossHair.Reset();
            _interactiveCrossHair.Enabled = false;
            var clientRect = ClientRectangle;

            if (plotScrollBar.Visible)
            {
                // The plot area stops 2 pixels above the visible scroll bar: a 300-pixel-tall
                // control with a 15-pixel bar leaves 283 pixels for the plot.
                clientRect.Height = ClientRectangle.Height - plotScrollBar.Height - 2;
            }

            Draw(clientRect, e.Graphics);
        }
        protected override void OnResize(EventArgs e)
        {
            // Keeps the scroll bar at full width, 15 pixels above the bottom edge, then repaints.
            plotScrollBar.Width = Size.Width;
            var point = new Point(0, Size.Height - 15);
            plotScrollBar.Location = point;
            Invalidate();
        }

        private int AddCountedTrace(int traceCounter, double maxIntensity, PeaksPoint[] tracePoints)
        {
			// Wraps the points and adds them under the id traceCounter. The strict comparison
			// below means a tie keeps the earlier trace as the tallest. The scroll bar is
			// reinitialized after every trace.
			var myPeaks = new PeaksPointArray();
			myPeaks.PointsArray(tracePoints);
			_chromatogram.AddTrace(myPeaks, traceCounter, false, string.Empty);
            if (maxIntensity > _maxIntensity)
            {
                _maxIntensity = maxIntensity;
                _traceIdForMaxIntensity = traceCounter;
            }
            InitializeScrollBar();
            traceCounter = traceCounter + 1;
            return traceCounter;
        }
        
        private void AddRetentionTimeMarker()
        {
            // Removing first means repeated draws never stack markers.
            _chromatogram.RemoveMarker(RetentionTimeMarkerName);
            if (_retentionTimeMarkerEnabled)
            {
                // A single-arrow line at the retention time, from 0 to 100 percent intensity on
                // the selected trace and clipped to the trace's intensity. Its colour and
                // thickness come from the marker properties.
                var tempMarker = new GraphicMarker
                    {
                        MarkerStyle = GraphicMarker.Style.SingleArrowLine,
                        IntensityScale = GraphicMarker.ScaleType.Percent,
                        StartIntensity = 0,
                        EndIntensity = 100,
                        StartPosition = _retentionTimeMarkerRetentionTime,
                        EndPosition = _retentionTimeMarkerRetentionTime,
                        TraceMarkerDrawnOn = _selectedTrace,
                        Outline = true,
                        Fill = true,
                        LineColor = RetentionTimeMarkerColor,
                        FillColor = Color.Black,
                        SymbolAtMarkerEnds = new Symbol(Symbol.SymbolType.None),
                        FillDirection = GraphicMarker.FillDirectionType.FillUp,
                        GroupName = RetentionTimeMarkerName,
                        ClipIntensityToTrace = true,
                        Thickness = RetentionTimeMarkerThickness
                    };
                _chromatogram.AddMarker(tempMarker);
            }
        }
        private void ApplyUndoRedo(ChromatogramPlot plot)
        {
            // The returned plot becomes the live one, and ReadaptControlSettings re-applies its X
            // range and scroll bar before the repaint.
            if (plot != null)
            {
                _chromatogram = plot;
                ReadaptControlSettings();
                Invalidate();
            }
        }
        private void ChromatogramContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Items are looked up by name, so the Name values set in InitializeComponent must
            // match these strings. Reset scaling shows only with automatic range handling. Undo
            // and redo show only while the feature is on and are enabled only when history exists.
            if (ChromatogramContextMenuStrip.Items["resetScalingToolStripMenuItem"] != null)
            {
                ChromatogramContextMenuStrip.Items["resetScalingToolStripMenuItem"].Visible =
                    EnableAutoRangeSelectionHandling;
            }
            if (ChromatogramContextMenuStrip.Items["undoToolStripMenuItem"] != null)
            {
                ChromatogramContextMenuStrip.Items["undoToolStripMenuItem"].Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                {
                    ChromatogramContextMenuStrip.Items["undoToolStripMenuItem"].Enabled = _undoManager.UndoCount > 0;
                }
            }
            if (ChromatogramContextMenuStrip.Items["redoToolStripMenuItem"] != null)
            {
                ChromatogramContextMenuStrip.Items["redoToolStripMenuItem"].Visible = EnableUndoRedo;
                if (EnableUndoRedo)
                {
                    ChromatogramContextMenuStrip.Items["redoToolStripMenuItem"].Enabled = _undoManager.RedoCount > 0;
                }
            }
        }
        private void ChromatogramPlotControl_PropertyChanged(object sender, EventArgs e)
        {
            // Repaints on property changes only inside the designer.
            if (sender == this && DesignMode)
                Invalidate();
        }
        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The custom size applies only when UseCustomCopy is set; otherwise the current plot
            // size is used.
            if (UseCustomCopy)
            {
                _chromatogram.CopyToClipboard(CustomCopyWidth, CustomCopyHeight);
                return;
            }
            CopyToClipboard();
        }
        private ManualBaselineEventArgs CreateManualBaselineArgs(bool pointAtRight, CursorRegion cursorEndRegion, Point end)
        {
            // Arguments run left then right in time. When pointAtRight is set, the fixed point is
            // the left end: fixed at 2.0 min and released at 3.0 gives (2.0, fixed intensity, 3.0,
            // release intensity). Otherwise, the release point comes first.
            double timeAtEnd = cursorEndRegion.XValue(end.X, end.Y).Value;
            double yDimens = cursorEndRegion.YValue(end.Y).Value;
            ManualBaselineEventArgs args;
            if (pointAtRight)
            {
                args = new ManualBaselineEventArgs(_fixedBaselinePointTime, _fixedBaselinePointIntensity, timeAtEnd, yDimens);
            }
            else
            {
                args = new ManualBaselineEventArgs(timeAtEnd, yDimens, _fixedBaselinePointTime, _fixedBaselinePointIntensity);
            }
            return args;
        }
        private void HandleAmplify(Point start, Point end)
        {
            // Uses the time range sorted low to high; enabling wins over clearing when both flags
            // are set.
            var orderedDataXRange = _cursorInput.OrderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            if (_amplifyEnabled)
            {
                _chromatogram.AddAmplifier(_amplifyFactor, orderedDataXRange.Low,  orderedDataXRange.High);
            }
            else if (_amplifyClearRegion)
            {
                _chromatogram.ClearAmplifier(orderedDataXRange.Low, orderedDataXRange.High);
            }
        }

        private void HandleAnnotation(Point start, Point end)
        {
            // Unordered ranges keep the drag direction from start to end instead of sorting. The
            // pending flag is cleared here as well as in the caller.
            var unorderedXRange = _cursorInput.UnorderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var unorderedYRange = _cursorInput.UnorderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            _annotationManager.AnnotationHandler(unorderedXRange, unorderedYRange, _selectedTrace);
            var args = new GraphAnnotationChangedEventArgs(start, end, unorderedXRange, unorderedYRange, _selectedTrace, new ControlIdentification());
            OnGraphAnnotationChanged(args);
            PendingAnnotation = false;
        }

        private void HandleGraphicMarker(Point start, Point end)
        {
            var unorderedXRange = _cursorInput.UnorderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var unorderedYRange = _cursorInput.UnorderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            // Passes the unordered drag corners and the selected trace to the marker manager, then
            // clears the pending flag.
            _markerManager.GraphicMarkerHandler(unorderedXRange.Low, unorderedXRange.High, unorderedYRange.Low, unorderedYRange.High, _selectedTrace);
            _pendingMarker = false;
        }
        private void HandleRetentionTimeUpdate(Point start)
        {
            // The trace under the click is selected first, and the snap then uses the region's
            // trace id.
            var region = _cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            if (region != null)
            {
                var time = region.XdataValue(start.X, start.Y);
                HandleTraceSelection(start);
                HandleRetentionTimeUpdate(time, region.TraceId);
            }
        }

        private void HandleRetentionTimeUpdate(double retentionTime, int traceId)
        {
            // An unknown trace id changes nothing. Otherwise the time snaps to the point FindPoint
            // returns; a negative index keeps the raw clicked time and raises no event, but the
            // marker moves in both cases. If a click at 2.13 finds the point at 2.2 min, both the
            // marker and the event use 2.2.
            var peaksForTraceId = _chromatogram.GetPeaksForTraceId(traceId);
            if (peaksForTraceId != null)
            {
                var index = peaksForTraceId.FindPoint(retentionTime);
                var rt = retentionTime;
                if (index >= 0)
                {
                    rt = peaksForTraceId[index].Position;
                    OnRetentionTimeSelected(new RetentionTimeEventArgs(rt));
                }
                UpdateRetentionTime(rt);
            }
        }

        private void HandleTraceSelection(Point start)
        {
            // A click outside every region leaves the selection unchanged.
            var region = _cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            if (region != null)
            {
                var id = region.TraceId;
                UpdateSelectedTrace(id);
            }
        }

        private bool HandleXaxisZoom(DoubleRange range)
        {
            // Insignificant ranges are rejected. A significant range is stored only when it
            // differs from the pending pair, and true tells the caller to record an undo step; the
            // plot changes at the next Draw.
            if (!range.IsSignificant)
                return false;
            if (_minPlotTime != range.Low || _maxPlotTime != range.High)
            {
                _minPlotTime = range.Low;
                _maxPlotTime = range.High;
                _updateRangeScale = true;
                return true;
            }
            return false;
        }

        private bool HandleYaxisZoom(DoubleRange range)
        {
            // Any significant range is stored without a change check, so repeating the same Y zoom
            // still returns true and records an undo step.
            if (!range.IsSignificant)
                return false;
            _intensityScaleUpdate.AbsRange = range;
            _intensityScaleUpdate.UpdatePending = true;
            return true;
        }

        private void InitializeScrollBar()
        {
            _plotScrollBarSupport.InitializeScrollBar(EnableAutoScrolling, Chromatogram);
        }
        private void ManualAddPeakComplete(Point start, Point end)
        {
            // Start and end must resolve to the same region object; drags that cross regions or
            // end outside them are dropped. The fixed point is the left end when its time is at or
            // before the release time: pressed at 2.0 and released at 1.5 makes 1.5 the left end.
            var startRegion = _cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var endRegion = _cursorInput.Find(end.X, end.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            if (startRegion == endRegion)
            {
                if (endRegion != null)
                {
                    double timeAtEnd = endRegion.XValue(end.X, end.Y).Value;

                    var args = CreateManualBaselineArgs(_fixedBaselinePointTime <= timeAtEnd, endRegion, end);
                    OnManualPeakAdded(args);
                }
            }
        }
        private void ManualPeakPickComplete(Point start, Point end)
        {
            // Same region rule as for added peaks, but the side comes from the end PeakHitTest
            // chose rather than from comparing times.
            var startRegion = _cursorInput.Find(start.X, start.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            var endRegion = _cursorInput.Find(end.X, end.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
            if (startRegion == endRegion)
            {
                if (endRegion != null)
                {
                    var args = CreateManualBaselineArgs(_endChosen == BaselineEnd.Right, endRegion, end);
                    OnManualBaselineSelected(args);
                }
            }
        }
        /// <summary>
        /// Each raiser below checks for subscribers before invoking, since invoking an event
        /// delegate with none attached throws NullReferenceException.
        /// </summary>
        private void OnControlPanned(ControlPannedEventArgs e)
        {
            if (ControlPanned != null)
            {
                ControlPanned(this, e);
            }
        }
        private void OnControlSelected(ControlSelectedEventArgs e)
        {
            if (ControlSelected != null)
            {
                ControlSelected(this, e);
            }
        }
        private void OnGraphAmplified(GraphAmplifiedEventArgs e)
        {
            if (GraphAmplified != null)
            {
                GraphAmplified(this, e);
            }
        }
        private void OnGraphAnnotationChanged(GraphAnnotationChangedEventArgs e)
        {
            if (GraphAnnotationChanged != null)
            {
                GraphAnnotationChanged(this, e);
            }
        }
        /// <summary>
        /// While automatic range handling is on, this also runs RangeSelectionHandler alongside any
        /// outside subscribers.
        /// </summary>
        private void OnGraphRegionSelected(GraphRegionSelectedEventArgs e)
        {
            if (GraphRegionSelected != null)
            {
                GraphRegionSelected(this, e);
            }
        }
        private void OnManualBaselineSelected(ManualBaselineEventArgs e)
        {
            if (ManualBaselineSelected != null)
            {
                ManualBaselineSelected(this, e);
            }
        }
        private void OnManualPeakAdded(ManualBaselineEventArgs e)
        {
            if (ManualPeakAdded != null)
            {
                ManualPeakAdded(this, e);
            }
        }
        private void OnMovedOverGraph(GraphPointEventArgs e)
        {
            if (MovedOverGraph != null)
            {
                MovedOverGraph(this, e);
            }
        }
        
        private void OnPropertyChanged(EventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        
        private void OnResetScaling(EventArgs e)
        {
            if (GraphResetScaling != null)
            {
                GraphResetScaling(this, e);
            }
        }
        
        private void OnRetentionTimeSelected(RetentionTimeEventArgs e)
        {
            if (RetentionTimeSelected != null)
            {
                RetentionTimeSelected(this, e);
            }
        }

        private void plotScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // The helper moves the plot's range from the scroll event, and the repaint shows the
            // result.
            _plotScrollBarSupport.Scroll(this, Chromatogram, e);
            Invalidate();
        }
        private void RaiseGraphRegionSelectedEvent(Point start, Point end)
        {
            // Point.IsEmpty is true only at (0,0), so a press or release exactly on the top-left
            // pixel raises nothing. The data ranges are sorted low to high, while the pixel range
            // keeps the points as given.
            if (_cursorInput != null && !start.IsEmpty && !end.IsEmpty)
            {
                var xRange = _cursorInput.OrderedXdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                var yRange = _cursorInput.OrderedYdataRange(start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
                var args = new GraphRegionSelectedEventArgs(new GenericRange<Point>(start, end), xRange, yRange, Id);
                OnGraphRegionSelected(args);
            }
        }
        private void RangeSelectionHandler(object sender, GraphRegionSelectedEventArgs e)
        {
            if (_cursorInput == null)
                return;
            var start = e.PixelRange.Low;
            var end = e.PixelRange.High;
            // The trace under the start point is selected before any case, so annotations, markers
            // and snaps use it.
            HandleTraceSelection(start);
            // A drag counts as still along an axis when it moves 3 pixels or less along it. From
            // (100,200) to (102,80) moves 2 across and 120 down, so it is a vertical drag and
            // zooms Y.
            var horzMove = Math.Abs(start.X - end.X) <= 3;
            var vertMove = Math.Abs(start.Y - end.Y) <= 3;
            // Cases are tried in order: pending annotation, pending marker, click, vertical drag,
            // horizontal drag, then diagonal drag. Pending annotations and markers take the drag
            // whatever its shape.
            if (PendingAnnotation)
            {
                HandleAnnotation(start, end);
                PendingAnnotation = false;
            }
            else if (_pendingMarker)
            {
                HandleGraphicMarker(start, end);
                _pendingMarker = false;
            }
            else if (horzMove & vertMove)
            {
                // In pan mode a click does not move the retention-time marker.
                if (!PanEnabled)
                {
                    HandleRetentionTimeUpdate(start);
                }
            }
            else if (horzMove)
            {
                // An accepted Y zoom is recorded in undo history at once, though it reaches the
                // plot only at the next Draw.
                if (HandleYaxisZoom(e.DataRangeY))
                {
                    Do();
                }
            }
            else if (vertMove)
            {
                // A horizontal drag amplifies or clears amplifiers when either flag is set; only
                // otherwise does it zoom X and sync the scroll bar.
                if (_amplifyEnabled || _amplifyClearRegion)
                {
                    HandleAmplify(start, end);
                    var args = new GraphAmplifiedEventArgs(_amplifyEnabled, _amplifyClearRegion, _amplifyFactor, start, end, Id);
                    OnGraphAmplified(args);
                }
                else if (HandleXaxisZoom(e.DataRangeX))
                {
                    UpdatePlotScrollBar(e.DataRangeX);
                    Do();
                }
            }
            else
            {
                // A diagonal drag tries both axes. The scroll bar follows only an accepted X zoom,
                // and a single undo step covers either or both.
                var updatedVert = HandleYaxisZoom(e.DataRangeY);
                var updatedHorz = HandleXaxisZoom(e.DataRangeX);
                if (updatedHorz)
                    UpdatePlotScrollBar(e.DataRangeX);
                if (updatedHorz | updatedVert)
                {
                    Do();
                }
            }
            // Repaints after every selection, so pending zooms, markers and annotations get drawn.
            Invalidate();
        }

        private void ReadaptControlSettings()
        {
            // When a restored plot's axis start or end differs from its data limits, its Range is
            // set from that start and end again. The scroll bar is resynced in either case.
            if (_chromatogram.XAxisDataStart != _chromatogram.XAxisDataMin || _chromatogram.XAxisDataEnd != _chromatogram.XAxisDataMax)
            {
                _chromatogram.Range = new DoubleRange(_chromatogram.XAxisDataStart, _chromatogram.XAxisDataEnd);
            }
            UpdatePlotScrollBar(_chromatogram.Range);
        }
        private void redoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ReDo();
        }
        private void resetScalingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // ResetScaling does not repaint by itself, so the menu handler does.
            ResetScaling();
            Invalidate();
        }
        private void SetAnnotation()
        {
            // Runs on every draw, rebinding the annotation manager to the current plot and passing
            // the whole detected-peak list rather than just the first label.
            _annotationManager.GraphPlot = Chromatogram;
            _annotationManager.AnnotationSet();
            if (_detectedPeakAnnotation != null)
                _chromatogram.AddAnnotation(_detectedPeakAnnotation);
        }
        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UnDo();
        }
        private void UpdatePlotScrollBar(DoubleRange range)
        {
            _plotScrollBarSupport.UpdatePlotScrollBar(range, EnableAutoScrolling, Chromatogram);
        }

        private void UpdateRetentionTime(double time)
        {
            // Stores the time and arms the marker only while display is allowed; the marker
            // appears at the next draw.
            _retentionTimeMarkerRetentionTime = time;
            if (DisplayRetentionTimeMarker)
                _retentionTimeMarkerEnabled = true;
        }

        private void UpdateSelectedTrace(int traceId)
        {
            // The plot is re-selected only when the id changes, so repeated clicks on the same
            // trace skip SelectTrace.
            if (traceId != _selectedTrace)
            {
                _selectedTrace = traceId;
                _chromatogram.SelectTrace(_selectedTrace);
            }
        }
        #endregion Private Methods

        #region Component Designer generated code

        /// <summary>
        /// Builds the bottom-docked scroll bar, disabled and hidden at first, and the four-item
        /// context menu. The Opening handler finds items by the Name values set here, and each menu
        /// click routes to ResetScaling, the copy handler, UnDo or ReDo.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            plotScrollBar = new HScrollBar();
            ChromatogramContextMenuStrip = new ContextMenuStrip(components);
            resetScalingToolStripMenuItem = new ToolStripMenuItem();
            undoToolStripMenuItem = new ToolStripMenuItem();
            redoToolStripMenuItem = new ToolStripMenuItem();
            copyToClipboardToolStripMenuItem = new ToolStripMenuItem();
            ChromatogramContextMenuStrip.SuspendLayout();
            SuspendLayout();
            //
            // plotScrollBar
            //
            plotScrollBar.Dock = DockStyle.Bottom;
            plotScrollBar.Enabled = false;
            plotScrollBar.Location = new Point(0, 139);
            plotScrollBar.MaximumSize = new Size(0, 15);
            plotScrollBar.Name = "plotScrollBar";
            plotScrollBar.Size = new Size(150, 11);
            plotScrollBar.TabIndex = 2;
            plotScrollBar.Visible = false;
            plotScrollBar.Scroll += plotScrollBar_Scroll;
            //
            // ChromatogramContextMenuStrip
            //
            ChromatogramContextMenuStrip.Items.AddRange(new ToolStripItem[]
                {
                    resetScalingToolStripMenuItem,
                    copyToClipboardToolStripMenuItem,
                    undoToolStripMenuItem,
                    redoToolStripMenuItem
                });
            ChromatogramContextMenuStrip.Name = "ChromatogramContextMenuStrip";
            ChromatogramContextMenuStrip.Size = new Size(174, 114);
            ChromatogramContextMenuStrip.Opening += ChromatogramContextMenuStrip_Opening;
            //
            // resetScalingToolStripMenuItem
            //
            resetScalingToolStripMenuItem.Image = Resource1.resetScale16;
            resetScalingToolStripMenuItem.Name = "resetScalingToolStripMenuItem";
            resetScalingToolStripMenuItem.Size = new Size(173, 22);
            resetScalingToolStripMenuItem.Text = ControlsResource.ResetScaling;
            resetScalingToolStripMenuItem.Click += resetScalingToolStripMenuItem_Click;
            //
            // undoToolStripMenuItem
            //
            undoToolStripMenuItem.Image = Resource1.undo16;
            undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            undoToolStripMenuItem.Size = new Size(173, 22);
            undoToolStripMenuItem.Text = ControlsResource.UndoZoom;
            undoToolStripMenuItem.Click += undoToolStripMenuItem_Click;
            //
            // redoToolStripMenuItem
            //
            redoToolStripMenuItem.Image = Resource1.redo16;
            redoToolStripMenuItem.Name = "redoToolStripMenuItem";
            redoToolStripMenuItem.Size = new Size(173, 22);
            redoToolStripMenuItem.Text = ControlsResource.RedoZoom;
            redoToolStripMenuItem.Click += redoToolStripMenuItem_Click;
            //
            // copyToClipboardToolStripMenuItem
            //
            copyToClipboardToolStripMenuItem.Image = Resource1.clipboardAdd16;
            copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            copyToClipboardToolStripMenuItem.Size = new Size(173, 22);
            copyToClipboardToolStripMenuItem.Text = ControlsResource.CopyToClipboard;
            copyToClipboardToolStripMenuItem.Click += copyToClipboardToolStripMenuItem_Click;
            //
            // ChromatogramPlotControl
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(plotScrollBar);
            Name = "ChromatogramPlotControl";
            ChromatogramContextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion Component Designer generated code
    }
}
