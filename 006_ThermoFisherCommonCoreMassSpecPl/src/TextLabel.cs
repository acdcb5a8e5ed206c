using System;
using System.Drawing;
using System.Text;

// ReSharper disable once CheckNamespace
namespace ThermoFisher.CommonCore.MassSpecPlot {
	/// <summary>
	/// Format and display text labels in a drawing
	/// </summary>
	public class TextLabel : DrawnRectangle {
		#region //=========================Constructor - Destructor   
		/// <summary>
		/// Initialises a new instance of the <see cref="TextLabel"/> class.
		/// </summary>
		public TextLabel() {
			// Defaults: the margin is 0.4 of the width of one test character, and label shifting
			// is on.
			AutoSpaceForRotatedLabels = true;
			RotatedLabelSpace = 8;
			Margin = 0.4;
			TextColor = Color.Black;
			LineColor = Color.DarkOliveGreen;
			PermitShift = true;
		}

		/// <summary>
		/// Initialises a new instance of the TextLabel class from an existing one
		/// </summary>
		/// <param name="textLabel">An existing labels object</param>
		public TextLabel(TextLabel textLabel) {
			// The same defaults as the parameterless constructor, so that a null source still
			// gives a usable object. PermitShift is set only at the end, from the source label.
			AutoSpaceForRotatedLabels = true;
			RotatedLabelSpace = 8;
			Margin = 0.4;
			TextColor = Color.Black;
			LineColor = Color.DarkOliveGreen;

			if (textLabel == null)
				return;

			// Each label is copied into a new PeakLabel and goes through Insert, so the copy
			// has its own chain and the source list is never shared. The source lines are already
			// wrapped, so they are not passed through AddNewLabel again.
			for (PeakLabel	label = textLabel._labels; (label != null); label = label.Next)
				Insert (new PeakLabel (label), label.Priority);

			Rotate = textLabel.Rotate;
			Boxed = textLabel.Boxed;
			_maxShift = textLabel._maxShift;
			JoiningLine = textLabel.JoiningLine;
			LineColor = textLabel.LineColor;
			TextColor = textLabel.TextColor;
			LineThickness = textLabel.LineThickness;
			Margin = textLabel.Margin;
			ForceInGraph = textLabel.ForceInGraph;
			Trace = textLabel.Trace;

			AllowLabelsBelowPeakApex = textLabel.AllowLabelsBelowPeakApex;
			AutoSpaceForRotatedLabels = textLabel.AutoSpaceForRotatedLabels;
			RotatedLabelSpace = textLabel.RotatedLabelSpace;

			_formulaExtraHeight = textLabel._formulaExtraHeight;
			_smallTextReduceHeight = textLabel._smallTextReduceHeight;
			_smallFontReduction = textLabel._smallFontReduction;

			ElbowMarkersPermitted = textLabel.ElbowMarkersPermitted;
			PermitShift = textLabel.PermitShift;
		}
		#endregion

		#region //=========================New Public Properties
		private readonly double		_formulaExtraHeight		=  0.25;
		private readonly double		_smallTextReduceHeight	=  0.25;
		private readonly float		_smallFontReduction		=  0.75f;
		const int LabelShiftStep=3;
		const int LabelShiftStepUp=5;

		private PeakLabel		_labels;
		private int				_maxShift;
		private Collision		_collision;

		/// <summary>
		/// When true, makes the text direction align to the upslope (or hypotenuse of the horizon) 
		/// of the peak rather than being vertical.
		/// </summary>
		public bool		Rotate			{ get; set; }

		/// <summary>
		/// Get/Set the amount a label can be shifted to fit it in
		/// </summary>
		public int		MaxShift { 
			get { return _maxShift;	}
			set { _maxShift = Math.Max (0, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether joining line is used to connect the label to the trace
		/// </summary>
		public bool		JoiningLine		{ get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether curved joining lines are used
		/// </summary>
		public bool		SmoothJoiningLine	{ get; set; }

		/// <summary>
		/// Gets or Sets the colour used for the pointer lines
		/// </summary>
		public Color	LineColor		{ get; set; }

		/// <summary>
		/// Gets or Sets the colour used for the text
		/// </summary>
		public Color	TextColor		{ get; set; }

		/// <summary>
		/// Gets or sets the width for the pointer lines
		/// </summary>
		public int		LineThickness	{ get; set; }

		internal Collision Collision { set { _collision = value; } }

		internal ClashBox ClashBox { get; set; }

		/// <summary>
		/// Gets or Sets the margin which extends horizontally and vertically around the text
		/// </summary>
		public double Margin { get; set; }

		/// <summary>
		/// Gets or set whether the label should not cross a plot trace
		/// </summary>
		public bool TestCollision { get; set; }

		/// <summary>
		/// Gets or sets whether labels should not be allowed to cross a previously plotted label
		/// </summary>
		public bool TestClashBox { get; set; }

		/// <summary>
		/// Gets or sets whether labels should be forced in the graph. When necessary, the label may be forced in by
		/// shortening it to the hypotenuse of the horizon where it would be in the graph region
		/// </summary>
		public bool ForceInGraph { get; set; }

		/// <summary>
		/// Gets of Sets the trace id for which label association is to be taken
		/// </summary>
		public int Trace { get; set; }

		/// <summary>
		/// Gets or Sets whether the label text is 'boxed' or enclosed within a rectangle.
		/// </summary>
		public bool Boxed { get; set; }

		// if set, specifies whether a label may be put below the top of a peak. If false, all labels are put 
		// above the maximum y point found within the horizontal extent of the label box
		public bool AllowLabelsBelowPeakApex { get; set; }

		// Sets whether, when drawing rotated labels (see Rotate member variable), a margin 
		// is provided to reserve space for a rotated label. This is because rotation will
		// mean a greater chance of overlap with another label. 
		// if set, only works if the margin is zero, 
		// RotatedLabelSpace determines the space. This is shared equally to the right and 
		// left of the label, or subtracted from the margin if this is > 0
		public bool AutoSpaceForRotatedLabels { get; set; }

		// sets the theoretical maximum width of a rotated label in characters. This is currently only 
		// used in reserving space for labels when drawing rotated labels. If AutoSpaceForRotatedLabels 
		// is false, this is ignored
		public double RotatedLabelSpace { get; set; }
		#endregion

		/// <summary>
		/// Set whether collisions between traces and between labels are to be considered
		/// </summary>
		/// <param name="protectTrace">If true tells labels they should not cross traces.</param>
		/// <param name="protectLabel">If true tells labels they should not cross labels.</param>
		public void SetProtection (bool protectTrace, bool protectLabel)
		{
			TestCollision = protectTrace;
			TestClashBox = protectLabel;
		}

		/// <summary>
		/// Gets whether labels have been defined
		/// </summary>
		public bool IsEmpty ()
		{
			return (_labels == null);
		}

		/// <summary>
		/// Clears out of all the current labels, but leaves attributes like Boxed, LineColor and TextColor 
		/// unchanged.
		/// </summary>
		public void Clear ()
		{
			_labels = null;
		}

		/// <summary>
		/// Inserts one or more labels. Ordered by priority
		/// </summary>
		/// <param name="label">An immutable data structure describing the label. 
		/// Text can be of the form "Fe<SUP>3</SUP>PO<SUB>4</SUB>" or there can be multiple lines by 
		/// seperating them with \r, \n, \r\n etc in the string. These are removed and lines added automatically</param>
		/// <param name="priority">A value between 0 and 1 typically, that specifies whether the label should be placed. 
		/// Those with the highest priority are placed first and get precedent. 
		/// If they are known to no collide with anything, thay get placed in any case</param>
		public void Insert (PeakLabel label, double priority)
		{
			if (label == null)
				throw new ArgumentNullException ("label");
			// Walk past every label whose priority is strictly greater, so the list stays in
			// descending priority order. A new label with equal priority goes in front of the
			// existing ones of that priority, so among equals the most recently inserted is drawn
			// first.
			PeakLabel  current	= _labels;
			PeakLabel  previous = null;
			// On an empty list, or when the new priority is greater than or equal to the head's,
			// the loop never runs and the label becomes the new head.
			while ((current != null) && (current.Priority > priority)) {
				previous = current;
				current = current.Next;
			}

			if (previous != null) {
				// The label's own Next is overwritten here, so a label that is already in this or
				// another list must not be inserted again, or the chain it belonged to would be
				// cut.
				previous.Next = label;
				label.Next = current;
			} else {
				label.Next = _labels;
				_labels = label;
			}
		}

		/// <summary>
		/// Small utility function to  pass an array of char*'s (typical for C, doesn't just have to be char* on 
		/// this platform) 
		/// </summary>
		/// <param name="lineList">A char* array of char*'s containing lines (each char* is null terminated)</param>
		/// <param name="lineCount">The number of entries in the linelist</param>
		/// <param name="x">x position of peak</param>
		/// <param name="y">y position of peak</param>
		/// <param name="priority">The priority of the line (range 0 to 1)</param>
		/// <remarks>charLabel is more powerful, but this avoids the passing of an array</remarks>
		public void Add (char[][] lineList, int lineCount, int x, int y, double priority)
		{
			if ((lineList == null) || (lineList.Length == 0))
				return;

			// The array is sized from lineCount, but only the first min(lineList.Length,
			// lineCount) entries are filled. If lineCount is larger, the remaining entries stay
			// null until AddNewLabel replaces them with empty strings.
			string[]	lines	= new string[lineCount];
			int			count	= Math.Min (lineList.Length, lineCount);

			StringBuilder stringBuilder = new StringBuilder();
			for (int i=0; i < count;i++) {
				stringBuilder.Length = 0;
				// Each row is read up to its first zero char, like a C string, or to the end of
				// the row if it has no zero.
				for (int j=0; (j < lineList [i].Length) && (lineList [i][j] != 0); j++)
					stringBuilder.Append (lineList [i][j]);
				lines [i] = stringBuilder.ToString();
			}

			PeakLabel label = new PeakLabel	{
				LineList		= lines,
				Lines			= lineCount,
				X				= x,					// set positions so this label will appear in line and above peak
				Y				= y,
				Priority		= priority,
				XAnchor			= XAnchor.CentreX,		// so text placed above the peak centred
				YAnchor			= YAnchor.BottomY,
				TextAlign		= TextAlign.AlignCentre
			};

			AddNewLabel (label);
		}

		/// <summary>
		/// Adds a label to the collection of labels to be drawn,
		/// using fields defined by the PeakLabel structure
		/// </summary>
		/// <param name="label"></param>
		public void AddNewLabel (PeakLabel label)
		{
			if (label == null)
				throw new ArgumentNullException ("label");

			// The per-line arrays must have room for Lines entries before the loop below indexes
			// SmallText.
			label.EnsureCapacity();

			int			count	= Math.Min (label.LineList.Length, label.Lines);

			for (int i=0; i < count; i++) {
				if (label.LineList [i] == null)
					label.LineList [i] = String.Empty;
				// Small-text lines are wrapped in angle brackets, which later mark them for the
				// reduced font. The wrapping is applied on every call, so a label passed in twice
				// gains a pair of brackets each time.
				if (label.SmallText [i])				// convert markers
					label.LineList [i] = "<" + label.LineList [i] + ">";
			}
			Insert (label, label.Priority);
		}

		/// <summary>
		/// Deletes any labels within a specified X or Time range.
		/// </summary>
		/// <param name="anchorXStart">Start value of the range.</param>
		/// <param name="anchorXEnd">Final value of the range.</param>
		/// <param name="traceId">Trace number.</param>
		public void DeleteLabelsInXRange (double anchorXStart, double anchorXEnd, int traceId)
		{
			PeakLabel label = _labels;
			PeakLabel previousLabel = null, nextLabel;
		
			while (label != null) {
				// Next is saved before any unlinking, so the walk can carry on after the current
				// node has been removed from the chain.
				nextLabel = label.Next;
				// if the trace id isn't specified, we delete all labels, otherwise it must
				// match the one for the label
				if ((traceId == -1) || (label.Trace == traceId))
				{
					// we assume that the label contains a valid 'Position' values
					// we allow all values in the range to be deleted
					if (label.Position >= anchorXStart && label.Position <= anchorXEnd)
					{
						if (previousLabel != null)
							previousLabel.Next = label.Next;
						else
							_labels = label.Next;

						// previousLabel is not moved forward after a removal, so it still points
						// at the last label that was kept.
						label = nextLabel;
						continue;
					}
				}

				previousLabel = label;
				label = nextLabel;
			}
		}

		/// <summary>
		/// Test if a label matches the client supplied data, and should actually be drawn.
		/// </summary>
		/// <param name="clientData">User supplied data.</param>
		/// <returns>True if the label spcified by the client data has passed collision detection</returns>
		public bool Flagged (object clientData)
		{
			PeakLabel	label = _labels;
			bool		found = false;

			// A PointF is a boxed value type, so reference equality would never match it. It is
			// unboxed and compared by value instead. A label whose ClientData is null or of
			// another type is skipped while a PointF is being searched for.
			if (clientData is PointF) {
				PointF pointClientData = (PointF) clientData;
				for (; label != null; label = label.Next)
					if ((label.ClientData is PointF) && ((PointF)label.ClientData == pointClientData)) {
						// Only the first matching label is looked at. The result is whether that
						// label passed collision detection, not just whether a match was found.
						found = label.CanDraw;
						break;
					}
			} else {
				for (; label != null; label = label.Next)
					if (label.ClientData == clientData) {
						found = label.CanDraw;
						break;
					}
			}
			return found;
		}

		/// <summary>
		/// Removes a label given associated client data
		/// </summary>
		/// <param name="clientData"></param>
		/// <returns></returns>
		public bool Remove (object clientData)
		{
			PeakLabel	label			= _labels;
			PeakLabel	previousLabel	= null;
			bool		found			= false;

			if (clientData is PointF) {
				PointF pointClientData = (PointF) clientData;
				// Unlike Flagged, every matching label is removed, not just the first one.
				while (label != null) {
					PeakLabel	nextLabel = label.Next;

					// Here too a label whose ClientData is not a PointF is skipped.
					if ((label.ClientData is PointF) && ((PointF)label.ClientData == pointClientData)) {
						found	= true;
						if (previousLabel != null)
							previousLabel.Next = nextLabel;
						else
							_labels = nextLabel;

					} else {
						previousLabel = label;
					}

					label = nextLabel;
				}
			} else {
				while (label != null) {
					PeakLabel	nextLabel = label.Next;

					// Any other client data is matched by reference, so an equal but separate
					// object does not match.
					if (label.ClientData == clientData) {
						found	= true;
						if (previousLabel != null)
							previousLabel.Next = nextLabel;
						else
							_labels = nextLabel;

					} else {
						previousLabel = label;
					}

					label = nextLabel;
				}
			}
			return found;
		}

		/// <summary>
		/// Deletes only those labels for a specified trace number. If  a trace number of -1 
		/// is passed all labels are deleted
		/// </summary>
		/// <param name="traceId"></param>
		public void DeleteLabelsInTrace (int traceId)
		{
			PeakLabel	label			= _labels;
			PeakLabel	previousLabel	= null;

			while (label != null) {
				PeakLabel	nextLabel = label.Next;

				// if the trace id isn't specified, we delete all labels, otherwise it must
				// match the one for the label
				if ((traceId == -1) || (label.Trace == traceId)) {
					if (previousLabel != null)
						previousLabel.Next = label.Next;
					else
						_labels = label.Next;

				} else {
					previousLabel = label;
				}

				label = nextLabel;
			}
		}

		/// <summary>
		/// Gets the maximum number of lines above all the peaks
		/// </summary>
		/// <returns></returns>
		public int MaxLinesAbove ()
		{
			int		value	= 0;
			for (PeakLabel label = _labels; (label != null); label = label.Next)
				if (label.AboveGraph)
					if (label.Lines > value) 
						value = label.Lines;

			return value;
		}

		/// <summary>
		/// Gets the width of the longest line in the label
		/// </summary>
		/// <returns></returns>
		public int MaxLineLength ()
		{
			int value = 0;
			for (PeakLabel label = _labels; label != null; label = label.Next) {
				for (int i=0; i < label.Lines; i++) {
					// This measures length in characters, not pixels, and small-text lines include
					// the two bracket markers. A null entry beyond the filled lines would throw
					// here.
					if (label.LineList [i].Length > value) 
						value = label.LineList [i].Length;
				}
			}
			return value;
		}

		/// <summary>
		/// Convert any label coordinates from intensity and position values to 
		/// pixel coordinates
		/// </summary>
		/// <param name="intensityToPixel"></param>
		/// <param name="startIntensity"></param>
		/// <param name="bottom"></param>
		/// <param name="positionToPixel"></param>
		/// <param name="startRange"></param>
		/// <param name="xLeft"></param>
		/// <param name="amplify"></param>
		public void Convert (double		intensityToPixel,	double	startIntensity, int bottom,
							 double		positionToPixel,	double	startRange,		int xLeft,
							 Amplify	amplify) {
			for (PeakLabel label = _labels; label != null; label = label.Next) {
				double intensity	= label.Intensity;
				double position		= label.Position;
				// BeginPlot is called before every Factor lookup, so each label's amplification
				// factor is looked up from a fresh start and does not depend on the position of
				// the previous label.
				if ((amplify != null) && amplify.Filled()) {
					amplify.BeginPlot();
					intensity *= amplify.Factor (position);
				}
				// Linear mapping from data units to pixels. Position 105 with startRange 100, 2 px
				// per unit and xLeft 50 gives 60. The cast truncates toward zero. intensityToPixel
				// is normally negative, so that higher intensity gives a smaller y above bottom.
				label.X	= (int) ((position - startRange	) * positionToPixel) + xLeft;
				label.Y	= (int) ((intensity - startIntensity) * intensityToPixel) + bottom;
				// The far end of the pointer line is scaled with the same factors and the same
				// amplification rules.
				if (label.HasPointerLine) {
					intensity	= label.EndIntensity;
					position	= label.EndPosition;
					if ((amplify != null) && amplify.Filled()) {
						amplify.BeginPlot();
						intensity *= amplify.Factor (position);
					}
					label.XEnd	= (int) ((position - startRange	) * positionToPixel) + xLeft;
					label.YEnd	= (int) ((intensity - startIntensity) * intensityToPixel) + bottom;
				}
			}
		}

		/// <summary>
		/// Renames the trace id.
		/// </summary>
		/// <param name="trace1">The trace1.</param>
		/// <param name="trace2">The trace2.</param>
		public bool Rename (int trace1, int trace2)
		{
			PeakLabel label = _labels;
			bool result = false;

			for (; label != null; label = label.Next) {
				if (label.Trace == trace1) {
					label.Trace = trace2;
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Swaps the labels.
		/// </summary>
		/// <param name="trace1">The trace1.</param>
		/// <param name="trace2">The trace2.</param>
		public void SwapLabels (int trace1, int trace2)
		{
			// -1 is used as a temporary id. Any labels that already carry trace -1 will end up on
			// trace2 after the swap.
			Rename (trace1, -1);
			Rename (trace2, trace1);
			Rename (-1, trace2);
		}

		#region //=========================tracePlot support
		#region //----------------------------------------------  Properties

		/// <summary>
		/// Gets or sets a value used to indicate if element markers are to be 
		/// drawn using an elbow way, with markers having a shortened segment 
		/// which points to the left or right. 
		/// </summary>
		public bool	ElbowMarkersPermitted
		{
			get;
			set;
		}

		/// <summary>
		/// A value indicating if label shifting is allowed to align the labels. 
		/// </summary>
		public bool	PermitShift
		{
			get;
			set;
		}
		#endregion

		#region //----------------------------------------------  Operations

		/// <summary>
		/// Draws the graph
		/// </summary>
		/// <param name="graphics"></param>
		public override void Draw (Graphics graphics)
		{
			InternalDraw (graphics, false, false);
		}

		/// <summary>
		/// Tests the label to see if it collides with anything else that has been drawn
		/// </summary>
		/// <param name="graphics"></param>
		public void TestDraw (Graphics graphics)
		{
			InternalDraw (graphics, true, false);
		}

		/// <summary>
		/// Draws flagged label(s)
		/// </summary>
		/// <param name="graphics"></param>
		public void DrawFlagged (Graphics graphics)
		{
			InternalDraw (graphics, false, true);
		}


		/// <summary>
		/// Internals the draw.
		/// </summary>
		/// <param name="graphics">The graphics.</param>
		/// <param name="testOnly">if set to <c>true</c> [test only].</param>
		/// <param name="flaggedOnly">if set to <c>true</c> [flagged only].</param>
		private void InternalDraw (Graphics graphics, bool testOnly, bool flaggedOnly)
		{
			if (DrawFont == null)
				return;

			SizeF sizeOfSingleChar	= graphics.MeasureString (Resource1.TestCharacter, DrawFont);

			// Small text is drawn at 75% of the main font size. The font is created for each draw
			// and disposed afterwards.
			using (Font	smallFont	= new Font (DrawFont.FontFamily, DrawFont.Size * _smallFontReduction, DrawFont.Style)) {
				using (StringFormat stringFormat = new StringFormat())  {

					string	splitAt		= Resource1.DelimiterCharacter;
					// used for drawing the pointer lines, from the label to the line of interest
					using (Pen		linePen		= new Pen (LineColor, GetPenWidth(graphics,LineThickness))) {

						using (Brush	textBrush	= new SolidBrush (TextColor)) {
							int		xLabelShiftStep, 
									yLabelShiftStep, 
									shiftUpValue,
									peakMarkerGap, 
									peakCenterAdjust;

							bool	releaseCollision	= false;
							// A ClashBox created here lasts only for this call, so labels placed
							// in earlier calls are not avoided. A ClashBox supplied by the caller
							// is kept, so label avoidance can carry across several TextLabel
							// objects.
							if (ClashBox == null) {
								ClashBox	= new ClashBox ();
								releaseCollision	= true;
							}

							// Trace collision testing needs a Collision object, so without one the
							// TestCollision setting is switched off for good, not just for this
							// call.
							if (_collision == null)
								TestCollision = false;

							int		marginPixels, marginAdjustment;

							InitializeMargins (out marginPixels, out marginAdjustment, Margin, sizeOfSingleChar.Width);
							InitializeAdjustments (sizeOfSingleChar, _maxShift, out xLabelShiftStep, out yLabelShiftStep, 
													out shiftUpValue, out peakMarkerGap, out peakCenterAdjust);

							int		xStartPoint = 0, xEndPoint = 0;

							// The horizontal pixel range covered by the collision data limits
							// where trace tests apply. Without it, both ends stay at 0.
							if (TestCollision && (_collision != null)) {
								GenericRange<int>	range = _collision.Coordinates;
								xStartPoint = range.Low;
								xEndPoint = range.High;
							}

							RenderLabel renderLabel = new	RenderLabel {
								TraceNumber				= Trace, 
								MaxShift				= _maxShift, 
								JoiningLine				= JoiningLine, 
								TraceCollision			= _collision, 
								RectangleRegion			= RectangleRegion, 
								Rotate					= Rotate, 
								DrawFont				= DrawFont, 
								ClashBoxList			= ClashBox, 
								Boxed					= Boxed, 
								FormulaExtraHeight		= _formulaExtraHeight, 
								SmallTextReduceHeight	= _smallTextReduceHeight, 
								ForceInGraph			= ForceInGraph, 
								AllowLabelsBelowPeakApex= AllowLabelsBelowPeakApex, 
								TestCollision			= TestCollision, 
								TestClashBox			= TestClashBox, 
								SmoothJoiningLine		= SmoothJoiningLine, 
								ElbowMarkersPermitted	= ElbowMarkersPermitted, 

								LabelShiftStep			= LabelShiftStep, 
								
								GraphicsSurface			= graphics,

								MarginPixels			= marginPixels, 
								MarginAdjustment		= marginAdjustment, 
								SingleChar				= sizeOfSingleChar, 
								LeftRightLabelShiftStep	= xLabelShiftStep, 
								UpDownLabelShiftStep	= yLabelShiftStep, 
								DrawFlaggedOnly			= flaggedOnly, 
								XStartPoint				= xStartPoint, 
								XEndPoint				= xEndPoint, 
								SplitAt					= splitAt, 
								SmallFont				= smallFont, 
								ShiftUpStep				= shiftUpValue, 
								PeakMarkerGap			= peakMarkerGap, 
								TestOnly				= testOnly, 
								StringFormat			= stringFormat, 
								PeakCentreAdjust		= peakCenterAdjust,
								TextBrush				= textBrush,
								LinePen					= linePen
							};

							RenderLabels (renderLabel);

							if (releaseCollision)
								ClashBox = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Renders the labels.
		/// </summary>
		/// <param name="renderLabel">The render label.</param>
		private void RenderLabels (RenderLabel renderLabel)
		{
			// The reject list is built before any label is drawn. The list is walked in priority
			// order, so higher-priority labels claim space first.
			renderLabel.CreateRejectList (_collision);

			for (PeakLabel label = _labels; label != null; label = label.Next)
				renderLabel.DrawLabel (label);
		}
		#endregion
		#endregion


		#region //========================= 
		/// <summary>
		/// Initializes the margins.
		/// </summary>
		/// <param name="marginPixels">The margin pixels.</param>
		/// <param name="marginAdjustment">The margin adjustment.</param>
		/// <param name="margin">The margin.</param>
		/// <param name="width">The width.</param>
		private static void InitializeMargins (out int marginPixels, out int marginAdjustment, 
												double margin, float width)
		{
			// The margin is a fraction of one character's width. With a width of 10 px and Margin
			// 0.4 this gives 4 px, and an adjustment of 2 px for each side.
			marginPixels		= (int) (width * margin);
			marginAdjustment	= marginPixels / 2;
		}

		/// <summary>
		/// Initializes the adjustments.
		/// </summary>
		/// <param name="sizeOfSingleChar">The size of single char.</param>
		/// <param name="maxShift">The maximum shift.</param>
		/// <param name="xLabelShiftStep">The x label shift step.</param>
		/// <param name="yLabelShiftStep">The y label shift step.</param>
		/// <param name="shiftUpValue">The shift up value.</param>
		/// <param name="peakMarkerGap">The peak marker gap.</param>
		/// <param name="peakCenterAdjust">The peak center adjust.</param>
		private static void InitializeAdjustments (SizeF sizeOfSingleChar, int maxShift,
													out int xLabelShiftStep, out int yLabelShiftStep, out int shiftUpValue,
													out int peakMarkerGap, out int peakCenterAdjust)
		{
			// For a 30 px character height this gives a marker gap of 2, a centre adjust of 10 and
			// a vertical step of 15. The gap is at least 1 px, and the steps never go below 3 and
			// 5 px, even for tiny fonts.
			peakMarkerGap		= Math.Max (1, (int)(sizeOfSingleChar.Height / 15f));
			peakCenterAdjust	= (int) (sizeOfSingleChar.Height / 3f);

			xLabelShiftStep		= Math.Max (LabelShiftStep, (int) (sizeOfSingleChar.Width / 3f));
			yLabelShiftStep		= Math.Max (LabelShiftStepUp, (int) (sizeOfSingleChar.Height / 2f));

			// Labels that may shift are raised by a quarter of the character height instead of a
			// fifth. For 30 px this is 7 px instead of 6 px.
			if (maxShift != 0)
				shiftUpValue= (int) (0.25 * sizeOfSingleChar.Height);
			else
				shiftUpValue		= (int) (0.20 * sizeOfSingleChar.Height);
				
		}
		#endregion

		#region //================= 
		/// <summary>
		/// Bounding box required to draw this label
		/// </summary>
		/// <param name="graphics">The graphics.</param>
		/// <returns>The size of the bounding box.</returns>
		public Size CalculateBoundingBox (Graphics graphics)
		{
			if (graphics == null)
				return new Size();

			if (DrawFont == null)
				return new Size();

			string	splitAt			= Resource1.DelimiterCharacter;
			SizeF	sizeOfSingleChar= graphics.MeasureString (Resource1.TestCharacter, DrawFont);

			using (Font	smallFont	= new Font (DrawFont.FontFamily, DrawFont.Size * _smallFontReduction, DrawFont.Style)) {
				
				int		marginPixels, marginAdjustment;

				InitializeMargins (out marginPixels, out marginAdjustment, Margin, sizeOfSingleChar.Width);

				bool	rotationRequired	= false;
				// Only the head label, which has the highest priority, is measured and checked for
				// rotation.
				if (_labels != null)
					rotationRequired = (Rotate || _labels.Rotated);

				return CalculateBoundingBox (graphics, marginPixels, _labels, splitAt, rotationRequired, smallFont);
			}
		}

		/// <summary>
		/// Gets the margin in pixels.
		/// </summary>
		/// <param name="graphics">The graphics.</param>
		/// <returns>The margin in pixels for the supplied information stored in RenderLabel</returns>
		public int	MarginInPixels (Graphics graphics)
		{
			int	result = 0;

			if (graphics != null) {
				SizeF sizeOfSingleChar	= graphics.MeasureString (Resource1.TestCharacter, DrawFont);
				int		marginAdjustment;
				InitializeMargins (out result, out marginAdjustment, Margin, sizeOfSingleChar.Width);
			}
			return result;
		}

		/// <summary>
		/// Bounding box required to draw this label, using its predicted rotation
		/// </summary>
		/// <param name="graphics">The graphics.</param>
		/// <returns></returns>
		public Size CalculateExactBoundingBox (Graphics graphics)
		{
			if (graphics == null)
				return new Size();

			if (DrawFont == null)
				return new Size();

			string splitAt			= Resource1.DelimiterCharacter;

			// The exact box leaves out the margin.
			using (Font	smallFont	= new Font (DrawFont.FontFamily, DrawFont.Size * _smallFontReduction, DrawFont.Style))
				return CalculateBoundingBox (graphics, 0, _labels, splitAt, Rotate || ((_labels != null) && _labels.Rotated), smallFont);
		}

		/// <summary>
		/// Calculates the bounding box.
		/// </summary>
		/// <param name="graphics">The graphics.</param>
		/// <param name="marginPixels">The margin pixels.</param>
		/// <param name="label">The label.</param>
		/// <param name="splitAtString">The split at string.</param>
		/// <param name="rotateThisLabel">if set to <c>true</c> [rotate this label].</param>
		/// <param name="smallFont">The small font.</param>
		/// <returns></returns>
		private Size	CalculateBoundingBox (Graphics graphics, int marginPixels, PeakLabel label, string splitAtString, bool rotateThisLabel, Font smallFont)
		{
			// (-1, -1) is returned for a missing label or a label with no measurable text.
			Size bounds = new	Size (-1, -1);
			bool hasEnhancedText = false, hasSmallText = false;
			int longestLineWidth = -1;

			if ((DrawFont == null) || (label == null))
				return bounds;

			int formatted = 0;
			int smallTextNo = 0;
			SizeF lineSize = new SizeF();

			int i;
			// i is declared outside the loop because its final value is used below as the line
			// count.
			for (i = 0; i < label.Lines; i++) {
				// we cope with enhanced text, by stripping 
				// out any markup and accounting for the space this
				// will take using this to replace the space
				if ((label.Formula != null) && label.Formula [i]) {
					lineSize = EnhancedStringDisplay.MeasureStringExact (graphics, label.LineList [i], DrawFont);
					hasEnhancedText = true;
					formatted++;
					EnhancedStringDisplay	enhancedString = new EnhancedStringDisplay (label.LineList [i], splitAtString, graphics,
																						0, 0, 0, false, false, 0, false, false, 
																						true, smallFont, false) {
																							StringFont = DrawFont };
					// For formulas, the width comes from the enhanced-string layout, because the
					// raw text includes markup that is not drawn. The height is still taken from
					// the raw measure.
					lineSize.Width = (float)enhancedString.GetStringLength (label.LineList [i]);
				} else if ((label.SmallText != null) && label.SmallText [i]) {
					lineSize = EnhancedStringDisplay.MeasureStringExact (graphics, label.LineList [i], DrawFont);
					hasSmallText = true;
					smallTextNo++;

					EnhancedStringDisplay enhancedString = new EnhancedStringDisplay (label.LineList [i], splitAtString, graphics,
																		0, 0, 0, false, false, 0, false, false, 
																		true, smallFont, false) {
																			StringFont = DrawFont };
					lineSize.Width = (float)enhancedString.GetStringLength (label.LineList [i]);
				} else {
					lineSize = EnhancedStringDisplay.MeasureStringExact (graphics, label.LineList [i], DrawFont);
				}

				if (lineSize.Width > longestLineWidth) {
					longestLineWidth = (int)lineSize.Width;
				}
			}
			// The line height is taken from the last line measured only. For 3 lines of 20 px with
			// a 4 px margin and one formula line, the height is 60 + 4 + 5 = 69 before the final
			// +1.
			if ((i != 0) && (longestLineWidth != 0)) {

				int height = (int) lineSize.Height;

				bounds.Width = longestLineWidth + marginPixels;
				bounds.Height = height * i + marginPixels;

				if (hasEnhancedText)
					bounds.Height += formatted * (int) (height * _formulaExtraHeight);

				if (hasSmallText)
					bounds.Height -= smallTextNo * (int) (height * _smallTextReduceHeight);

				// A rotated label is turned by 90 degrees for bounding purposes, so its width and
				// height swap.
				if (rotateThisLabel) {
					int swap = bounds.Width;
					bounds.Width	= bounds.Height; 
					bounds.Height	= swap;
				}

				// One pixel is added to each side so that an outline drawn around the box fits.
				bounds.Height++;
				bounds.Width++;
			}
			return bounds;
		}

		/// <summary>
		/// Gets the label array.
		/// </summary>
		/// <returns></returns>
		public string[][][] GetLabelArray()
		{
			PeakLabel peakLabel = _labels;

			System.Collections.Generic.List<System.Collections.Generic.List<string[]>> traceLabelsArray = new System.Collections.Generic.List<System.Collections.Generic.List<string[]>>();

			while (peakLabel != null)
			{
				int trace = peakLabel.Trace;

				string[] tempLabelsArray = new string[peakLabel.Lines];
				for (int i = 0; i < peakLabel.Lines; ++i)
					tempLabelsArray[i] = peakLabel.LineList[i];

				// The outer list is indexed by trace id, so it is padded with empty lists up to
				// the highest id. A negative trace id would throw when indexing.
				while (traceLabelsArray.Count <= trace)
				{
					System.Collections.Generic.List<string[]> newCollection = new System.Collections.Generic.List<string[]>();
					traceLabelsArray.Add(newCollection);
				}

				System.Collections.Generic.List<string[]> test = traceLabelsArray[trace];
				test.Add(tempLabelsArray);

				peakLabel = peakLabel.Next;
			}

			string[][][] result = new string[traceLabelsArray.Count][][];
			for (int i = 0; i < result.Length; ++i)
			{
				result[i] = traceLabelsArray[i].ToArray();
			}

			return result;
		}
		#endregion

		#region //-------------------------------------------------
		/// <summary>
		/// Anchor position of text alignement.
		/// </summary>
		public enum TextAlign {
			/// <summary>
			/// Indicates labels are to be aligned on the left side.
			/// </summary>
			AlignLeft,
			/// <summary>
			/// Indicates labels are to be aligned in the 
			/// centre of the peak.
			/// </summary>
			AlignCentre,
			/// <summary>
			/// Indicates labels are to be aligned on the 
			/// right hand side of the peak.
			/// </summary>
			AlignRight
		}

		/// <summary>
		/// Where to anchor the value given in the label structure. 
		/// This is used to align the label over its nominal point.
		/// </summary>
		public enum XAnchor {
			/// <summary>
			/// Indicates that the nominal position is assumed to be 
			/// on the left hand side of the label.
			/// </summary>
			LeftX,
			/// <summary>
			/// Indicates that the nominal position is assumed to be 
			/// in the centre of the label.
			/// </summary>
			CentreX,
			/// <summary>
			/// Indicates that the nominal position is assumed to the right 
			/// of the label.
			/// </summary>
			RightX
		}

		/// <summary>
		/// Where to anchor the value given in the label structure. 
		/// This is used to align the label over its' nominal point.
		/// </summary>
		public enum YAnchor {
			/// <summary>
			/// Indicates that the nominal position is assumed to be 
			/// at the top of the label.
			/// </summary>
			TopY,
			/// <summary>
			/// Indicates that the nominal position is assumed to be 
			/// in the centre of the label.
			/// </summary>
			CentreY,
			/// <summary>
			/// Indicates that the nominal position is assumed to be at 
			/// the bottom of the label.
			/// </summary>
			BottomY
		}
		#endregion
	}
}
