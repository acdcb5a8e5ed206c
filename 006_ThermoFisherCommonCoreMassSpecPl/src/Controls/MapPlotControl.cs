/*
 * A Windows Forms control that paints a FileMapPlot above a horizontal panning scroll bar and
 * turns mouse drags into data-range selections. A mouse press inside a cursor region starts a
 * CursorPick. The mouse release orders the picked points and raises GraphRegionSelected, whose
 * built-in handler records undo state and then zooms in mass, in the X direction, or in both.
 * Zoom, pan, scroll, copy and print calls all work on the one current plot object, which undo and
 * redo can swap for a stored one. The scroll bar is resynchronised through PlotScrollBarSupport
 * whenever the X range changes. The context menu items call the same public methods.
 */
#region Using directives
using System;
using System.ComponentModel;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.MassSpecPlot.PointStyleProperties;
#endregion

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
   /// <summary>
   /// This is the main UserControl for the Spectrum.Controls namespace
   /// </summary>
   public class MapPlotControl : UserControl, IZoomable, ISelectable, IPanable, IUndoRedo
   {
      #region Construction and destructor

      /// <summary>
      /// The identification is created before InitializeComponent so that its name can replace the
      /// designer's name afterwards. The undo manager and scroll bar helper are created last,
      /// because they need the plot field and the designer-built scroll bar to exist.
      /// </summary>
      public MapPlotControl( )
      {
         m_id = new ControlIdentification( "MapControl", -1, -1 );

         InitializeComponent( );

         this.SetStyle( ControlStyles.AllPaintingInWmPaint, true ); // use own drawing
         this.SetStyle( ControlStyles.DoubleBuffer, true ); // use double buffer to prevent flicker

         // InitializeComponent sets Name to its designer value; this line runs after it, so the
         // identification name is the one that is kept.
         this.Name = m_id.Name;

         Map.SetBorderAttributes( true, m_unselectedBorderColor, true );
         // This subscription matches the default true value of m_enableAutoRangeSelectionHandling,
         // so the property setter's add and remove calls stay balanced.
         GraphRegionSelected += RangeSelectionHandler;
         // Each time the plot reports prepared data, the scroll bar is rebuilt from the new X
         // extent.
         Map.DataPrepared += Map_DataPrepared;

         // The undo manager is bound to the plot instance that exists at construction.
         _undoManager = new UndoManager<FileMapPlot>( m_fileMapPlot );
         _plotScrollBarSupport = new PlotScrollBarSupport( plotScrollBar );
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         // Guarded so a second Dispose call releases nothing twice; base.Dispose releases the handle and child controls.
         if ( !_disposed )
         {
            if ( disposing )
            {
               if ( m_fileMapPlot != null )
               {
                  // This disposes whichever plot is current, which after an undo or redo can be a
                  // stored plot rather than the one created with the field.
                  m_fileMapPlot.Dispose( );

                  if ( components != null )
                     components.Dispose( );
               }
            }

            _disposed = true;
         }
         base.Dispose( disposing );
      }

      #endregion Construction and destructor

      #region Data Members

      /// <summary>
      /// Lets derived controls read or replace the drag tracker that the mouse-down, mouse-move and
      /// mouse-up handlers share.
      /// </summary>
      protected CursorPick Pick
      {
         get { return m_pick; }
         set { m_pick = value; }
      }

      /// <summary>
      /// Draw and SetHeading reach the heading manager through this property, so a replacement set
      /// here is the one used when painting.
      /// </summary>
      protected HeadingManager HeaderManager
      {
         get { return m_headerManager; }
         set { m_headerManager = value; }
      }
      private bool _disposed;
      /// <summary>
      /// This flag is written only by ToggleControlSelection. It decides the border colour and is
      /// exposed as ActiveSelection.
      /// </summary>
      private bool _plotIsSelected;
      /// <summary>
      /// Limits the failure message box to one per run of failing paints; a successful draw clears
      /// it.
      /// </summary>
      private bool _drawErrorShown;
      private System.Windows.Forms.HScrollBar plotScrollBar;
      /// <summary>
      /// Shown by a single-point click in RangeSelectionHandler, while _cursorCrossHair follows the
      /// pointer when no drag is active. OnPaint disables both.
      /// </summary>
      private CursorCrosshair _interactiveCrossHair = new CursorCrosshair( );
      private CursorCrosshair _cursorCrossHair = new CursorCrosshair( );
      private readonly UndoManager<FileMapPlot> _undoManager;
      private readonly PlotScrollBarSupport _plotScrollBarSupport;
      private CursorPick m_pick = new CursorPick( );
      private System.ComponentModel.IContainer components;
      private HeadingManager m_headerManager = new HeadingManager( );

      private FileMapPlot m_fileMapPlot = new FileMapPlot( );
      private ControlIdentification m_id;

      /// <summary>
      /// When true, a mouse press starts a diagonal pick with no symbol, and the mouse release
      /// passes the points on without reordering them.
      /// </summary>
      private bool m_pendingAnnotation;
      private ContextMenuStrip MapContextMenuStrip;
      private ToolStripMenuItem resetScalingToolStripMenuItem;
      private ToolStripMenuItem copyToClipboardToolStripMenuItem;
      private ToolStripMenuItem undoZoomToolStripMenuItem;
      private ToolStripMenuItem redoZoomToolStripMenuItem;
      private CursorInput m_cursorInput = new CursorInput( );
      private bool m_enableAutoRangeSelectionHandling = true;

      private Color m_unselectedBorderColor = SystemColors.InactiveBorder;
      private Color m_selectedBorderColor = SystemColors.ActiveCaption;

      // start point of the current drag, used when panning
      private Point _cursorPickStartPoint;
      /// <summary>
      /// This flag only decides whether the undo and redo menu items are shown; range-selection
      /// zooms call Do whatever its value.
      /// </summary>
      private bool m_enableUndoRedo;
      private bool m_contextMenu;
      /// <summary>
      /// The value is handed to PlotScrollBarSupport on every initialise and update call.
      /// </summary>
      private bool m_enableAutoScrolling;
      /// <summary>
      /// When true, dragging pans the X range instead of extending a pick.
      /// </summary>
      private bool m_panEnabled;
      #endregion Data Members


      #region Public methods

      /// <summary>
      /// The identification travels in ControlSelected and GraphRegionSelected arguments so
      /// listeners can tell which control raised them. Replacing it does not rename the control,
      /// because Name is copied from it only in the constructor.
      /// </summary>
      [Browsable( false )]
      [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
      public ControlIdentification ControlId
      {
         get { return m_id; }
         set { m_id = value; }
      }


      /// <summary>
      /// Returns the current plot. UnDo and ReDo can replace that object, so a reference taken
      /// earlier may no longer be the one displayed.
      /// </summary>
      [Browsable( false )]
      [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
      public FileMapPlot Map
      {
         get { return m_fileMapPlot; }
      }

      /// <summary>
      /// Maps pixel positions to cursor regions and data values. The mouse handlers, range
      /// selection and print locking all go through it.
      /// </summary>
      [Browsable( false )]
      [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
      public CursorInput CursorTranslator
      {
         get { return m_cursorInput; }
         set { m_cursorInput = value; }
      }

      [Browsable( false )]
      [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
      public bool PendingAnnotation
      {
         get { return m_pendingAnnotation; }
         set { m_pendingAnnotation = value; }
      }


      /// <summary>
      /// Returns or sets whether the Control will automatically handle the selection of Ranges within the Map.
      /// Setting to false will disable automatic zooming when a range is selected
      /// </summary>
      [Category( "Graph-Properties" )]
      [Description( "Enable Auto Zoom" )]
      public bool EnableAutoRangeSelectionHandling
      {
         get { return m_enableAutoRangeSelectionHandling; }
         set
         {
            // if nothing changed...
            if (m_enableAutoRangeSelectionHandling == value)
               return;

            // The early return above keeps the handler attached at most once. A second
            // subscription would record undo state and zoom twice for each selection.
            if (!value)
               GraphRegionSelected -= RangeSelectionHandler;
            else
               GraphRegionSelected += RangeSelectionHandler;

            m_enableAutoRangeSelectionHandling = value;
         }
      }

      /// <summary>
      /// Sets the Undo Redo feature
      /// </summary>
      [Category( "Graph-Properties" )]
      [Description( "Enable/Disable the Undo/Redo feature" )]
      public bool EnableUndoRedo
      {
         set { m_enableUndoRedo = value; }
         get { return m_enableUndoRedo; }
      }

      /// <summary>
      /// Enables or Disables the use of the Control`s own ContextMenu
      /// </summary>
      [Category( "Graph-Properties" )]
      [Description( "Enable/disable the Controls own Context menu" )]
      public bool EnableContextMenu
      {
         set { m_contextMenu = value; }
         get { return m_contextMenu; }
      }

      /// <summary>
      /// Enables or Disables the use of the scroll bar assosiated with the Control
      /// </summary>
      [Category( "ScrollBar Properties" )]
      [Description( "Enable Panning Scrollbar" )]
      public bool EnableAutoScrolling
      {
         set
         {
            m_enableAutoScrolling = value;
            plotScrollBar.Enabled = value;
            plotScrollBar.Visible = value;
            // The flag is stored first because PlotScrollBarSupport reads EnableAutoScrolling
            // while it fits the bar to the plot's current range.
            UpdatePlotScrollBar( Map.Range );
            Invalidate( );
         }
         get { return m_enableAutoScrolling; }
      }


      [Category( "ScrollBar Properties" )]
      [Description( "Show / Hide Panning Scrollbar" )]
      public bool ScrollBarVisible
      {
         // OnPaint reserves space for the bar only while it is visible, so hiding it lets the map
         // use the full height on the next paint.
         get { return plotScrollBar.Visible; }
         set { plotScrollBar.Visible = value; }
      }


      [Category( "ScrollBar Properties" )]
      [Description( "Sets the height in pixels of the ScrollBar for panning" )]
      public int ScrollBarHeight
      {
         get { return plotScrollBar.Height;}
         // The repaint is needed because OnPaint subtracts the bar height from the area given to
         // the map.
         set { plotScrollBar.Height = value; Invalidate();}
      }
      [Category( "Border Properties" )]
      [Description( "Color the border should have, when not selected" )]
      public Color UnselectedBorderColor
      {
         // Read only when ToggleControlSelection runs (and once in the constructor), so a change
         // shows after the next selection change.
         get { return m_unselectedBorderColor; }
         set { m_unselectedBorderColor = value; }
      }

      [Category( "Border Properties" )]
      [Description( "Color the border should have, when selected" )]
      public Color SelectedBorderColor
      {
         get { return m_selectedBorderColor; }
         set { m_selectedBorderColor = value; }
      }

      [Category( "Graph" )]
      [Description( "If set, larger points are drawn (eliptical) for higher intensities" )]
      public bool EnhancePointSize
      {
         // Forwards to the current plot, so after an undo or redo the value is whatever the
         // restored plot holds.
         get
         {
            return m_fileMapPlot.EnhanceSize;
         }

         set
         {
            m_fileMapPlot.EnhanceSize = value;
         }
      }

      #region Events

      /// <summary>
      /// Raised with Selected set to true on every mouse press, including a right-button press,
      /// before any pick starts.
      /// </summary>
      [Category( "Control-Events" )]
      public event EventHandler<ControlSelectedEventArgs> ControlSelected;
      /// <summary>
      /// Raises the ControlSelected event
      /// </summary>
      /// <param name="e"></param>
      private void OnControlSelected( ControlSelectedEventArgs e )
      {
         if (ControlSelected != null)
            ControlSelected( this, e );
      }

      /// <summary>
      /// Raised by ResetScaling after the plot is rescaled and the undo history is cleared.
      /// </summary>
      public event EventHandler<EventArgs> GraphResetScaling;
      /// <summary>
      /// Raises the GraphResetScaling event
      /// </summary>
      /// <param name="e"></param>
      private void OnResetScaling( EventArgs e )
      {
         // reset the autoscaling
         if (GraphResetScaling != null)
            GraphResetScaling( this, e );
      }


      /// <summary>
      /// Raised when the mouse is released, carrying both the pixel end points and the ordered data
      /// ranges for X and Y.
      /// </summary>
      [Category( "Graph-Events" )]
      public event EventHandler<GraphRegionSelectedEventArgs> GraphRegionSelected;
      /// <summary>
      /// Raises the GraphRegionSelected event
      /// </summary>
      /// <param name="e"></param>
      private void OnGraphRegionSelected( GraphRegionSelectedEventArgs e )
      {
         if (GraphRegionSelected != null)
            GraphRegionSelected( this, e );
      }

      /// <summary>
      /// Runs when the plot signals that its data is prepared.
      /// </summary>
      private void Map_DataPrepared( object sender, EventArgs e )
      {
         InitializeScrollBar( );
      }
      #endregion Events

      // this method is an example of how a control should perform an operation on range selection
      // e.g. this example will auto zoom to the selected range
      private void RangeSelectionHandler( object sender, GraphRegionSelectedEventArgs e )
      {
         // Without a cursor translator, nothing happens at all, not even a repaint.
         if (m_cursorInput != null)
         {
            Point low = e.PixelRange.Low;
            Point high = e.PixelRange.High;

            bool del = true;
            // Both end points must fall in the same cursor region. Otherwise nothing is zoomed and
            // the control only repaints to clear the pick drawing.
            CursorRegion c1 = m_cursorInput.Find( low.X, low.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll );
            CursorRegion c2 = m_cursorInput.Find( high.X, high.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll );

            if (c1 != null && c1 == c2)
            {
               // With equal X and equal Y the selection is a click. The interactive crosshair is
               // placed at the X data value, and del stays false because a repaint would run
               // OnPaint, which disables that crosshair.
               if (low.X == high.X)
               {
                  if (low.Y == high.Y)
                  {
                     _interactiveCrossHair.Enabled = true;
                     _interactiveCrossHair.Update( this, m_cursorInput,
                        e.DataRangeX.Low, CursorRegion.TraceType.IonMapTrace,
                        CursorPick.Style.WideVertical );
                     del = false;
                  }
                  else
                  {
                     // zoom in the vertical direction (mass)
                     Do( );
                     // Equal X with different Y is a mass-only zoom. The scroll bar is not updated
                     // because the X range is unchanged. Diagonal picks reach this branch, because
                     // the mouse-up handler copies p1.X into p2.X for them.
                     m_fileMapPlot.MassRange = new DoubleRange( e.DataRangeY.Low, e.DataRangeY.High );
                  }
               }
               else if (low.Y == high.Y)
               {
                  // zoom in the horizontal direction (RT)
                  Do( );
                  m_fileMapPlot.UpdateXRange( e.DataRangeX );
                  UpdatePlotScrollBar( e.DataRangeX );
               }
               else
               {
                  // zoom in both directions
                  Do( );
                  m_fileMapPlot.UpdateXRange( e.DataRangeX );
                  m_fileMapPlot.MassRange = new DoubleRange( e.DataRangeY.Low, e.DataRangeY.High );
                  UpdatePlotScrollBar( e.DataRangeX );
               }
            }

            // Every zoom branch, and a selection that spans two regions, ends with a repaint.
            if (del)
            {
               Invalidate( );
            }


         }
      }

      public virtual void PrintPageHandler( Rectangle rect, Graphics graphics )
      {
         // The cursor input stays locked for the whole time the plot is drawn into the printer
         // rectangle.
         m_cursorInput.Lock( );
         PrintPage( rect, graphics );
         m_cursorInput.Unlock( );
      }
      #endregion

      #region Event handlers

      protected override void OnMouseDown( MouseEventArgs e )
      {
         base.OnMouseDown( e );
         // Any press marks this control as the selected one, even one that starts no pick.
         OnControlSelected( new ControlSelectedEventArgs( true, ControlId ) );

         // The hover crosshair is erased before a pick starts, so the two drawings do not overlap.
         _cursorCrossHair.Clear( this );
         _cursorCrossHair.Enabled = false;

         // A press outside every cursor region starts no pick and records no pan start point.
         CursorRegion c = m_cursorInput.Find( e.X, e.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll );

         CursorPick.Style style = CursorPick.Style.Automatic;

         if (c != null)
         {
            // Annotation presses use a diagonal pick with no symbol; ordinary presses let the pick
            // choose its style and mark the start with a cross.
            if (m_pendingAnnotation)
               m_pick.Start( c, this, new Point( e.X, e.Y ), CursorPick.Style.Diagonal, Symbol.SymbolType.None );
            else
               m_pick.Start( c, this, new Point( e.X, e.Y ), style, Symbol.SymbolType.Cross );

            // The pan code in OnMouseMove reads this point and moves it forward after each pan
            // step.
            _cursorPickStartPoint = new Point( e.X, e.Y );
         }
      }


      protected override void OnMouseMove( MouseEventArgs e )
      {
         base.OnMouseMove( e );

         bool drawn = false;

         // While a pick is active, a move either pans or extends the pick, and the hover crosshair
         // is skipped.
         if (m_pick.PickStarted)
         {
            //drag graph to new position if panning is active
            if (m_panEnabled)
            {

               // Both the last point and the current point are converted to X data values in the
               // region found at the last point. For example, pixels 100 and 120 that map to 5.0
               // and 5.4 give Pan(5.0, 5.4). The start point is then moved, so the next move pans
               // only by the new increment.
               CursorRegion c = m_cursorInput.Find( _cursorPickStartPoint.X, _cursorPickStartPoint.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll );
               if (c != null)
               {
                  double start = c.XdataValue( _cursorPickStartPoint.X, _cursorPickStartPoint.Y );
                  double end = c.XdataValue( e.X, e.Y );
                  Pan( start, end );
                  Invalidate( );
                  _cursorPickStartPoint = new Point( e.X, e.Y );
               }
            }
            else
               m_pick.Move( this, e );
            drawn = true;
         }

         if (!drawn)
         {
            // find region
            Point point = new Point( e.X, e.Y );
            // The region can be null outside the plot area, and it is passed to the crosshair as
            // found.
            CursorRegion r = m_cursorInput.Find( point.X, point.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll );

            _cursorCrossHair.Enabled = true;
            _cursorCrossHair.Update( this, r, point );

         }
      }

      protected override void OnResize( EventArgs e )
      {
         // set the location and width of the scroll bar
         plotScrollBar.Width = Size.Width;
         // Places the bar 2 pixels above the bottom edge. For example, a height of 150 with an
         // 11-pixel bar gives Y = 137.
         Point sbLocation = new Point( 0, Size.Height - plotScrollBar.Height - 2 );
         plotScrollBar.Location = sbLocation;

         Invalidate( );
      }

      protected override void OnPaint( PaintEventArgs e )
      {
         // A full repaint erases any crosshair drawing, so both crosshairs are reset and disabled
         // before the map is drawn.
         _cursorCrossHair.Reset( );
         _cursorCrossHair.Enabled = false;
         _interactiveCrossHair.Reset( );
         _interactiveCrossHair.Enabled = false;

         Rectangle rect = ClientRectangle;

         // ensure that  a ScrollBar doesn't overflow the map
         if (plotScrollBar.Visible)
         {
            // For example, a client height of 150 and a bar height of 11 give the map 137 pixels,
            // ending where OnResize placed the bar.
            rect.Height = ClientRectangle.Height - plotScrollBar.Height - 2;
         }
         try
         {
            Draw( rect, e.Graphics );
            _drawErrorShown = false;
         }
         catch(Exception ex)
         {
            // Drawing errors are shown instead of thrown, so a bad data set does not end the paint
            // loop; the box appears once until a draw succeeds again.
            if (!_drawErrorShown)
            {
               _drawErrorShown = true;
               MessageBox.Show(ex.Message, "Failed to draw map");
            }
         }

         
         
      }

      protected override void OnMouseUp( MouseEventArgs e )
      {
         base.OnMouseUp( e );
         // A null result means no pick was in progress, for instance when the press was outside
         // every region.
         GenericRange<Point> endPick = m_pick.EndPick( this );

         if (endPick == null)
            return;

         Point p1 = endPick.Low;
         Point p2 = endPick.High;

         // A right-button release raises no selection.
         if (e.Button != MouseButtons.Right)
         {
            // Only ordinary picks are reordered; annotation picks keep the order in which they
            // were drawn. For example, p1=(300,50) and p2=(100,200) first swap on X to give
            // (100,200),(300,50). The second test, 50 > 200, is false, so they stay that way.
            // Diagonal picks then get equal X, which RangeSelectionHandler treats as a mass zoom.
            if (m_pendingAnnotation != true)
            {
               // reorder the points so that high always contains the high values
               if (p2.X < p1.X)
               {
                  Point temp = p1;
                  p1 = p2;
                  p2 = temp;
               }
               // Screen Y grows downward, so this swap leaves in p1 the point that is lower on the
               // screen.
               if (p2.Y > p1.Y)
               {
                  Point temp = p1;
                  p1 = p2;
                  p2 = temp;
               }

               // for a vertical pick, low and high X values must be equal
               if (m_pick.StyleUsed == CursorPick.Style.Diagonal)
                  p2.X = p1.X;
            }

            // remove the cross from the lookup table if the plot is redisplayed
            _cursorCrossHair.Reset( );
            _cursorCrossHair.Enabled = false;

            // The points go out as pixels; the data ranges are derived from them when the event is
            // raised.
            RaiseGraphRegionSelectedEvent( p1, p2 );
         }
      }
      private void RaiseGraphRegionSelectedEvent( Point start, Point end )
      {
         if (m_cursorInput != null)
         {
            GraphRegionSelectedEventArgs evArgs;

            DoubleRange x = new DoubleRange( );
            DoubleRange y = new DoubleRange( );


            // Point.IsEmpty is true for (0,0), so a pick that starts or ends exactly at the
            // top-left pixel raises no event.
            if (!start.IsEmpty && !end.IsEmpty)
            {
               // The cursor input converts both pixel points into data values and returns each
               // range ordered low to high, whatever order the pixels arrived in.
               x = m_cursorInput.OrderedXdataRange( start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll );
               y = m_cursorInput.OrderedYdataRange( start, end, CursorRegion.CursorRegionProperties.CursorRegionMatchAll );

               evArgs = new GraphRegionSelectedEventArgs( new GenericRange<Point>( start, end ), x, y, ControlId );

               OnGraphRegionSelected( evArgs );
            }
         }
      }

      #endregion Event handlers

      #region ISelectable Interface

      public void ToggleControlSelection( object sender, ControlSelectedEventArgs e )
      {
         // When a control is selected, it gets the focus.
         if (sender != null && e != null)
         {
            // The control that raised the event takes its Selected flag and the focus; any other
            // control handling the same event deselects itself.
            if (sender == this)
            {
               _plotIsSelected = e.Selected;
               Select( );
            }
            else
               _plotIsSelected = false;

            // The border is recoloured from the current colour properties each time this runs.
            m_fileMapPlot.BorderColor = _plotIsSelected ? m_selectedBorderColor : m_unselectedBorderColor;
         }
      }

      public bool ActiveSelection
      {
         // PlotControlTable.FindActiveControl reads this to find which registered control is
         // selected.
         get { return _plotIsSelected; }
      }
      #endregion

      #region IPanable panning and scrollbar methods

      public bool PanEnabled
      {
         get { return m_panEnabled; }
         set { m_panEnabled = value; }
      }
      public void Pan( double percentage, bool forward )
      {

         // A percentage of -1 toggles pan mode instead of panning; unlike TogglePan, it leaves the
         // mouse cursor shape unchanged.
         if (percentage == -1)
         {
            //toggle panning
            m_panEnabled = !m_panEnabled;
            return;
         }


         if (m_fileMapPlot != null)
         {
            // The full data X extent is passed as the limit for the pan.
            m_fileMapPlot.PanXRange( percentage, forward, new DoubleRange( Map.XAxisDataMin, Map.XAxisDataMax ) );
         }
      }


      /// <summary>
      /// Takes X data values rather than a percentage. It does not repaint; OnMouseMove invalidates
      /// after calling it.
      /// </summary>
      public void Pan( double start, double end )
      {
         if (m_fileMapPlot != null)
         {
            m_fileMapPlot.PanXRange( start, end );
         }
      }

      public void TogglePan( )
      {
         //Toggles m_pan and set the appearance of the mouse pointer to hand shape
         m_panEnabled = !m_panEnabled;

         if (m_panEnabled)
         {
            // The hand cursor shows that dragging will pan.
            Cursor = Cursors.Hand;
         }
         else { Cursor = Cursors.Arrow; };


      }

      #endregion
      #region IPrintable methods
      public void CopyToClipboard( int width, int height )
      {
         m_fileMapPlot.CopyToClipboard( width, height );
      }

      public void CopyToClipboard( )
      {
         // Uses the rectangle set by the most recent Draw, so the copy matches the size last
         // painted or printed.
         Rectangle original = m_fileMapPlot.RectangleRegion;
         CopyToClipboard( original.Width, original.Height );
      }

      public void PrintPage( Rectangle marginBounds, Graphics graphics )
      {
         Draw( marginBounds, graphics );
      }

      public void Draw( Rectangle rect, Graphics graphics )
      {
         if (m_fileMapPlot != null)
         {
            // Paint and print both come through here; the header is refreshed before the rectangle
            // is set and the plot is drawn.
            HeaderManager.SetHeader( );
            // The rectangle is kept on the plot, and CopyToClipboard reads it back from there.
            m_fileMapPlot.RectangleRegion = rect;
            m_fileMapPlot.Draw( graphics );
         }
      }
      #endregion

      #region IHeadable methods


      public virtual void SetHeading( HeadingManager.HeaderPosition headerPosition, TextBlock textBlock, bool toTop, bool toBottom )
      {
         if (HeaderManager != null)
         {
            // The heading manager is pointed at the current plot before each change, so the
            // heading goes to the plot shown at the time of the call.
            HeaderManager.GraphPlot = Map;
            HeaderManager.SetHeader( headerPosition, textBlock, toTop, toBottom );

            Invalidate(ClientRectangle );
         }
      }
      #endregion

      #region IZoomable methods
      protected override void OnKeyUp( KeyEventArgs e )
      {
         base.OnKeyUp( e );

         // Keyboard zoom and navigation are handled by KeyUpHandler, working on the control and
         // its current plot.
         KeyUpHandler.HandleKeyUp( this, e.KeyData, m_fileMapPlot );
      }

      /// <summary>
      /// Each zoom method returns true only when the plot changed, and repaints only then. Unlike
      /// range-selection zooms, none of them calls Do, so they add no undo step.
      /// </summary>
      public bool ZoomInY( )
      {
         bool invalidate = m_fileMapPlot.ExpandVertical( );

         if (invalidate) Invalidate( );

         return invalidate;
      }

      public bool ZoomOutX( )
      {
         bool invalidate = m_fileMapPlot.ContractHorizontal( );

         if (invalidate) Invalidate( );

         return invalidate;
      }

      public bool ZoomInX( )
      {
         bool invalidate = m_fileMapPlot.ExpandHorizontal( );

         if (invalidate) Invalidate( );

         return invalidate;
      }

      public bool ZoomOutY( )
      {
         bool invalidate = m_fileMapPlot.ContractVertical( );

         if (invalidate) Invalidate( );

         return invalidate;
      }

      public void ResetScaling( )
      {
         m_fileMapPlot.ResetScaling( );


         // Setting LargeChange to the full span makes the thumb fill the track before the bar is
         // hidden.
         plotScrollBar.LargeChange = plotScrollBar.Maximum - plotScrollBar.Minimum;
         plotScrollBar.Visible = false;
         // The history is cleared so that an undo cannot return to a zoom from before the reset.
         ClearUnDoRedo( );
         OnResetScaling( EventArgs.Empty );
         Invalidate( );
      }
      #endregion


      #region ScrollBar methods

      private void InitializeScrollBar( )
      {
         // The EnableAutoScrolling value decides how the helper sets up the bar for the current
         // plot.
         _plotScrollBarSupport.InitializeScrollBar( EnableAutoScrolling, Map );
      }

      private void plotScrollBar_Scroll( object sender, ScrollEventArgs e )
      {
         // The helper moves the plot's X window to match the new scroll position; the repaint
         // below then shows it.
         _plotScrollBarSupport.Scroll( this, Map, e );

         Invalidate( );
      }

      private void UpdatePlotScrollBar( DoubleRange range )
      {
         _plotScrollBarSupport.UpdatePlotScrollBar( range, EnableAutoScrolling, Map );
      }

      #endregion

      #region IUndoRedo methods

      /// <summary>
      /// Stores the current plot state. It must be called before a range change, as
      /// RangeSelectionHandler does, so that an undo returns to the view from before the zoom.
      /// </summary>
      public void Do( )
      {
         _undoManager.Do( );
      }

      public void UnDo( )
      {
         // A null result from the manager means there is nothing to undo, and ApplyUndoRedo then
         // ignores it.
         ApplyUndoRedo( _undoManager.UnDo( ) );
      }

      public void ReDo( )
      {
         ApplyUndoRedo( _undoManager.ReDo( ) );
      }

      public void ClearUnDoRedo( )
      {
         _undoManager.ClearUnDoRedo( );
      }

      private void ApplyUndoRedo( FileMapPlot plot )
      {
         if (plot != null)
         {
            // The restored plot becomes the current one, so Map, the zoom methods and drawing all
            // use it from here on.
            m_fileMapPlot = plot;
            ReadaptControlSettings( );
            Invalidate( );
         }
      }


      private void ReadaptControlSettings( )
      {
         // ReSet the Autozoom global values to represent the current state of the Plot control
         if (m_fileMapPlot.XAxisDataStart != m_fileMapPlot.XAxisDataMin ||
            m_fileMapPlot.XAxisDataEnd != m_fileMapPlot.XAxisDataMax)
         {
            // When the restored view is zoomed away from the full data extent, Range is set to the
            // displayed start and end so the scroll bar matches. A full-extent view keeps its
            // stored Range.
            m_fileMapPlot.Range = new DoubleRange( m_fileMapPlot.XAxisDataStart, m_fileMapPlot.XAxisDataEnd );
         }

         // Update the PlotScrollbar
         UpdatePlotScrollBar( m_fileMapPlot.Range );
      }
      #endregion

      #region Mouse context menu handling
      private void resetScalingToolStripMenuItem_Click( object sender, EventArgs e )
      {
         ResetScaling( );
      }

      private void copyToClipboardToolStripMenuItem_Click( object sender, EventArgs e )
      {
         CopyToClipboard( );
      }
      private void undoZoomToolStripMenuItem_Click( object sender, EventArgs e )
      {
         UnDo( );
         Invalidate( );
      }

      private void redoZoomToolStripMenuItem_Click( object sender, EventArgs e )
      {
         ReDo( );
         Invalidate( );
      }

      private void MapContextMenuStrip_Opening( object sender, CancelEventArgs e )
      {
         // The items are found by the names set in InitializeComponent, so renaming an item there
         // hides it from this logic.
         if (MapContextMenuStrip.Items["resetScalingToolStripMenuItem"] != null)
            MapContextMenuStrip.Items["resetScalingToolStripMenuItem"].Visible = EnableAutoRangeSelectionHandling;
         if (MapContextMenuStrip.Items["undoZoomToolStripMenuItem"] != null)
         {
            MapContextMenuStrip.Items["undoZoomToolStripMenuItem"].Visible = EnableUndoRedo;
            // Undo and redo are enabled only when the manager has steps to move through in that
            // direction.
            if (EnableUndoRedo)
               MapContextMenuStrip.Items["undoZoomToolStripMenuItem"].Enabled = _undoManager.UndoCount > 0;
         }
         if (MapContextMenuStrip.Items["redoZoomToolStripMenuItem"] != null)
         {
            MapContextMenuStrip.Items["redoZoomToolStripMenuItem"].Visible = EnableUndoRedo;
            if (EnableUndoRedo) MapContextMenuStrip.Items["redoZoomToolStripMenuItem"].Enabled = _undoManager.RedoCount > 0;
         }
      }
      #endregion

      #region Designer generated code
      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent( )
      {
         this.components = new System.ComponentModel.Container();
         this.plotScrollBar = new System.Windows.Forms.HScrollBar();
         this.MapContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
         this.resetScalingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.copyToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.undoZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.redoZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.MapContextMenuStrip.SuspendLayout();
         this.SuspendLayout();
         // 
         // plotScrollBar
         // 
         this.plotScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.plotScrollBar.Location = new System.Drawing.Point(0, 139);
         this.plotScrollBar.Name = "plotScrollBar";
         this.plotScrollBar.Size = new System.Drawing.Size(150, 11);
         this.plotScrollBar.TabIndex = 0;
         this.plotScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.plotScrollBar_Scroll);
         // 
         // MapContextMenuStrip
         // 
         this.MapContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.resetScalingToolStripMenuItem,
            this.copyToClipboardToolStripMenuItem,
            this.undoZoomToolStripMenuItem,
            this.redoZoomToolStripMenuItem});
         this.MapContextMenuStrip.Name = "MapContextMenuStrip";
         this.MapContextMenuStrip.Size = new System.Drawing.Size(174, 114);
         this.MapContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.MapContextMenuStrip_Opening);
         // 
         // resetScalingToolStripMenuItem
         // 
         this.resetScalingToolStripMenuItem.Image = global::ThermoFisher.CommonCore.MassSpecPlot.Resource1.resetScale16;
         this.resetScalingToolStripMenuItem.Name = "resetScalingToolStripMenuItem";
         this.resetScalingToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
         this.resetScalingToolStripMenuItem.Text = "Reset Scaling";
         this.resetScalingToolStripMenuItem.Click += new System.EventHandler(this.resetScalingToolStripMenuItem_Click);
         // 
         // copyToClipboardToolStripMenuItem
         // 
         this.copyToClipboardToolStripMenuItem.Image = global::ThermoFisher.CommonCore.MassSpecPlot.Resource1.clipboardAdd16;
         this.copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
         this.copyToClipboardToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
         this.copyToClipboardToolStripMenuItem.Text = "Copy To Clipboard";
         this.copyToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copyToClipboardToolStripMenuItem_Click);
         // 
         // undoZoomToolStripMenuItem
         // 
         this.undoZoomToolStripMenuItem.Image = global::ThermoFisher.CommonCore.MassSpecPlot.Resource1.undo16;
         this.undoZoomToolStripMenuItem.Name = "undoZoomToolStripMenuItem";
         this.undoZoomToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
         this.undoZoomToolStripMenuItem.Text = "Undo Zoom";
         this.undoZoomToolStripMenuItem.Click += new System.EventHandler(this.undoZoomToolStripMenuItem_Click);
         // 
         // redoZoomToolStripMenuItem
         // 
         this.redoZoomToolStripMenuItem.Image = global::ThermoFisher.CommonCore.MassSpecPlot.Resource1.redo16;
         this.redoZoomToolStripMenuItem.Name = "redoZoomToolStripMenuItem";
         this.redoZoomToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
         this.redoZoomToolStripMenuItem.Text = "Redo Zoom";
         this.redoZoomToolStripMenuItem.Click += new System.EventHandler(this.redoZoomToolStripMenuItem_Click);
         // 
         // MapPlotControl
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ContextMenuStrip = this.MapContextMenuStrip;
         this.Controls.Add(this.plotScrollBar);
         this.Name = "MapPlotControl";
         this.MapContextMenuStrip.ResumeLayout(false);
         this.ResumeLayout(false);

      }
      #endregion
   }
}
