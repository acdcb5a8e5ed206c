/*
 * Draws a protein sequence as a wrapped grid of residue letters with N- and C-terminus cells,
 * modification highlights, position labels and fragment-ion markers, and scrolls it vertically by
 * whole rows. MeasureOverride derives the row height, font sizes and cell widths from the
 * available width and stores the extent and viewport. Render reads those values and the scroll
 * offset to redraw only the visible rows into a retained DrawingGroup. Mouse handlers hit-test
 * points back to residue indices to drive hover outlines, tooltips, selection and a match-detail
 * dialog, and they re-render after changing hover state. The IScrollInfo members move the offset
 * and re-render, so measurement must run before any drawing or hit-testing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using TopDown.FragmentMap.ViewModels;
using TopDown.FragmentMap.Controls.DetailDialog;
using TopDown.FragmentMap.ValueConverters;
using TopDownProteomics.Proteomics;
using System.Text;
using TopDown.MassSpectrometry;

namespace TopDown.FragmentMap.Controls
{
    /// <summary>
    /// Implements IScrollInfo for the vertical axis only; every horizontal member is a no-op or
    /// reports zero.
    /// </summary>
    internal class FragmentMapManualRenderInternal : Control, IScrollInfo
    {
        #region Public Fields
        /// <summary>
        /// Receives the current amino-acid or terminus selection whenever a click changes it, so it
        /// must be set before selection is enabled.
        /// </summary>
        public FragmentMapManualRender _parent = null;
        public bool CanVerticallyScroll { get; set; } = true;

        //DisplaySettings
        /// <summary>
        /// The number of residues per row before wrapping the sequence around.
        /// </summary>
        internal int _itemsPerRow = 25;

        /// <summary>
        /// Number format strings passed unchanged to the match-detail dialog for its mass columns.
        /// </summary>
        internal string _theoreticalMassFormat = "N";
        internal string _observedMassFormat = "N";
        internal string _massDifferenceFormat = "N";
        internal string _massDifferencePpmFormat = "N";

        /// <summary>
        /// When true, double-clicking a residue does not open the match-detail dialog.
        /// </summary>
        internal bool _disableCreateDialog = false;
        #endregion Public Fields

        #region Private Fields
        private readonly ToolTip _toolTip = new();

        /// <summary>
        /// Placeholder until MeasureOverride recomputes it from the width; scrolling, hit-testing
        /// and drawing all divide or multiply by this value.
        /// </summary>
        private double _rowHeight = 20;

        internal Brush _textBrush = Brushes.Black;
        internal Brush _cysteineBrush = Brushes.Orange;

        internal SequenceDisplayInfo _sequenceDisplayInfo = null;
        internal bool _allowAminoAcidSelection = false;
        internal bool _allowTerminalSelection = false;

        /// <summary>
        /// At most one of these is non-null after a click, because selecting one kind clears the
        /// other.
        /// </summary>
        internal SequenceDisplayAminoAcidInfo _selectedAminoAcid = null;
        internal SequenceDisplayTerminusInfo _selectedTerminus = null;

        internal Brush _lightCysteineBrush = null;
        internal Brush _darkCysteineBrush = null;

        internal Brush _fixedModificationBrush = null;
        /// <summary>
        /// When set, a modified residue with a solid background gets black or white text depending
        /// on that background's brightness.
        /// </summary>
        internal bool _autoColorModifiedResidues = false;
        internal bool _isDarkMode = false;

        // Typeface details computed at startup/resize.
        private float _pixelsPerDip = 1.0f;
        private GlyphTypeface _residueTypeface = null;
        private double _residueBaselineAdjust = 0.0;

        private GlyphTypeface _terminusTypeface = null;
        private double _terminusBaselineAdjust = 0.0;

        private GlyphTypeface _sideTypeface = null;
        private double _sideBaselineAdjust = 0.0;

        private double _residueFontSize = 12;
        private double _terminusFontSize = 12;
        private double _sideFontSize = 12;

        internal Brush _sideBrush = Brushes.Transparent;

        /// <summary>
        /// Vertical gap above the first row and below the last, included in the extent height and
        /// added to every row's y position.
        /// </summary>
        private double _topBottomPadding = 0.0;

        internal Brush _hoverBrush = Brushes.Transparent;
        internal Brush _selectBrush = Brushes.Transparent;

        internal Brush _fragGreenBrush = Brushes.Transparent;
        internal Brush _fragBlueBrush = Brushes.Transparent;
        internal Brush _fragRedBrush = Brushes.Transparent;

        /// <summary>
        /// Width of one residue column and of each side margin that holds position labels and the
        /// termini; both are recomputed in MeasureOverride.
        /// </summary>
        private double _indexWidth = 10;
        private double _sideWidth = 10;

        /// <summary>
        /// Render redraws into this group and OnRender draws it once, so reopening it replaces what
        /// is shown without a new OnRender pass.
        /// </summary>
        private readonly DrawingGroup _backingStore = new();

        /// <summary>
        /// Hover index: -2 means nothing, -1 the N-terminus, the sequence length the C-terminus,
        /// and any other value a residue index.
        /// </summary>
        private int _mouseOverIndex = -2;

        #endregion Private Fields

        #region Protected Methods
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Residues use a bold face and termini a normal face of the control's own font family.
            _residueTypeface = SetupResidueFont(FontFamily, FontWeights.Bold);
            _terminusTypeface = SetupResidueFont(FontFamily, FontWeights.Normal);
            // Side labels use a monospaced face so that space-padded position numbers line up
            // right-aligned down the left margin.
            _sideTypeface = SetupResidueFont(new FontFamily("Courier New"), FontWeights.Bold);

            // Captured once at initialization and passed to every GlyphRun.
            _pixelsPerDip = (float)VisualTreeHelper.GetDpi(this).PixelsPerDip;

            ToolTip = _toolTip;
            _toolTip.PlacementTarget = this;
            // The tooltip stays up for one second and waits 250 ms between showings.
            ToolTipService.SetShowDuration(this, 1000);
            ToolTipService.SetBetweenShowDelay(this, 250);
        }

        /// <summary>
        /// Sets up a glyph typeface for a given font family and font weight.
        /// </summary>
        /// <param name="family">The font family to use.</param>
        /// <param name="weights">The font weight to use with the font family.</param>
        /// <returns>The created glyph typeface.</returns>
        private static GlyphTypeface SetupResidueFont(FontFamily family, FontWeight weights)
        {
            // Resolves the glyph typeface for the family in normal style and stretch; throws when
            // the font has none, so initialization fails instead of drawing without glyph data.
            if (new Typeface(family, FontStyles.Normal, weights, FontStretches.Normal).TryGetGlyphTypeface(out GlyphTypeface gtf))
            {
                return gtf;
            }

            throw new InvalidOperationException("No GlyphTypeface found");
        }
        #endregion Protected Methods

        #region Public Methods
        public void RebuildAll()
        {
            // Measuring recomputes row height, fonts and cell widths before the invalidated visual
            // is redrawn with them.
            InvalidateMeasure();
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The width never drops below MinWidth, so every size derived below stays positive
            // even under a zero constraint.
            var availableWidth = Math.Max(MinWidth, constraint.Width);

            // An empty or missing sequence reserves no height and leaves the cached sizes and
            // scroll data unchanged.
            if (_sequenceDisplayInfo == null || _sequenceDisplayInfo.Sequence.Count == 0)
            {
                // Return available width if control is empty
                return new Size(availableWidth, 0);
            }

            int sequenceLength = _sequenceDisplayInfo.Sequence.Count;
            // Rows are rounded up so a partial last row still gets space; for example, 60 residues
            // at 25 per row give 3 rows.
            int numRows = (int)Math.Ceiling((double)sequenceLength / _itemsPerRow);

            // Since the data is formatted for a wrapped horizontal layout, we can only measure and size appropriately
            _rowHeight = availableWidth * 0.03333 + 20;
            // Row height and font grow linearly with width; at 600 wide the row is about 40 high
            // and the residue font about 19, making the side font about 13.3.
            _residueFontSize = availableWidth * 0.02333 + 5;

            _terminusFontSize = _residueFontSize;
            _sideFontSize = _residueFontSize * 0.7;

            _residueBaselineAdjust = _residueTypeface.Baseline * _residueFontSize;
            _terminusBaselineAdjust = _terminusTypeface.Baseline * _terminusFontSize;
            _sideBaselineAdjust = _sideTypeface.Baseline * _sideFontSize;

            // The side margin fits the longest position label, the sequence length itself, plus
            // ten percent; for 150 residues it is the width of "150".
            _sideWidth = GetGlyphRunWidth(sequenceLength.ToString(), _sideFontSize, _sideTypeface) * 1.1;

            // Residue columns share whatever width the two side margins leave, so each row exactly
            // spans the available width.
            _indexWidth = (availableWidth - 2 * _sideWidth) / _itemsPerRow;

            _topBottomPadding = _residueFontSize / 5.5;
            // Full content height is one row height per row plus padding above and below.
            var desired = new Size(availableWidth, (_rowHeight * numRows) + (2 * _topBottomPadding));

            // The viewport keeps the constraint's height while the extent takes the full content
            // height; the difference is how far the content can scroll.
            VerifyScrollData(
                new Size(availableWidth, constraint.Height),
                new Size(availableWidth, desired.Height)
            );

            // Returns the viewport rather than the desired size, so the control takes only the
            // visible height and scrolls the rest.
            return _Viewport;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // The backing store is refilled before being drawn, so each layout-driven render
            // reflects the latest offset and state.
            Render();

            drawingContext.DrawDrawing(_backingStore);
        }

        public void Render()
        {
            // The context must be closed before the new content takes effect in the DrawingGroup.
            DrawingContext drawingContext = _backingStore.Open();
            Render(drawingContext);
            drawingContext.Close();
        }

        private void Render(DrawingContext drawingContext)
        {
            // With nothing to draw the store is left empty, clearing any previous content.
            if (_sequenceDisplayInfo == null || _sequenceDisplayInfo.Sequence.Count == 0)
            {
                return;
            }

            // A transparent fill over the whole viewport makes every point hit-testable, so mouse
            // moves and clicks register between glyphs.
            drawingContext.DrawRectangle(
                Brushes.Transparent,
                null,
                new Rect(0, 0, _Viewport.Width, _Viewport.Height)
            );

            int sequenceLength = _sequenceDisplayInfo.Sequence.Count;

            double yOffset = _Offset.Y;
            // Only rows overlapping the viewport are drawn; with a row height of 40, offset 80 and
            // viewport 200, rows 2 to 7 are covered, starting at residue 50 with 25 per row.
            int rowStart = (int)(yOffset / _rowHeight);
            int rowEnd = rowStart + (int)(_Viewport.Height / _rowHeight);
            int residueStart = rowStart * _itemsPerRow;
            int residueEnd = Math.Min(sequenceLength, ((rowEnd + 1) * _itemsPerRow));

            int itemInRow = 0;
            int row = rowStart;
            // Digit count of the sequence length sets the padding width of left-hand labels so
            // they align.
            var numDigits = CountNumberOfDigits(sequenceLength);

            // These are local per-render values scaled from the font, used for corner radii and
            // outline thickness, separate from the field of the same role.
            var topBottomPadding = _residueFontSize / 4;
            var selectPadding = _residueFontSize / 7.5;

            double xOffset = (itemInRow * _indexWidth) + _sideWidth;
            // The row's top in control coordinates: content position minus the scroll offset plus
            // the top padding.
            double yOffsetAdj = (row * _rowHeight) - yOffset + _topBottomPadding;

            // When scrolled past the first row, the left margin shows the first row's starting
            // position; only the top row shows the N-terminus.
            if (rowStart > 0)
            {
                string rowIndex = ((row * _itemsPerRow) + 1).ToString().PadLeft(numDigits);
                var rowPosition = new Point(0, row * _rowHeight + _residueBaselineAdjust - yOffset + _topBottomPadding);
                DrawLabelText(rowIndex, rowPosition, drawingContext);
            }
            else if (_sequenceDisplayInfo.NTerminus != null)
            {
                (var indices, var advances) = GetGlyphRunData("N", _terminusFontSize, _terminusTypeface);
                // The N glyph is centered in the left margin and placed on the residue baseline,
                // shifted down by a quarter of the row height left over after the glyph.
                var terminusPos = new Point((_sideWidth - advances[0]) / 2, yOffsetAdj + _residueBaselineAdjust + ((_rowHeight - (_residueTypeface.Height * _residueFontSize)) * 0.25));
                var nTerminusRun = new GlyphRun(_terminusTypeface, 0, false, _terminusFontSize, _pixelsPerDip, indices, terminusPos, advances, null, null, null, null, null, null);
                drawingContext.DrawGlyphRun(_sideBrush, nTerminusRun);

                if (_sequenceDisplayInfo.NTerminus.IsModified)
                {
                    drawingContext.DrawRoundedRectangle(_sequenceDisplayInfo.NTerminus.ModificationBrush, null,
                            new Rect(0, yOffsetAdj + 0.5 * selectPadding, _indexWidth - (2 * selectPadding), (_rowHeight * 0.85) - selectPadding),
                            topBottomPadding * 0.7, topBottomPadding * 0.7);
                }

                // A selection outline takes precedence; the hover outline appears only when the
                // terminus is not selected.
                if (_sequenceDisplayInfo.NTerminus == _selectedTerminus)
                {
                    drawingContext.DrawRoundedRectangle(null, new Pen(_selectBrush, selectPadding),
                        new Rect(0.5 * selectPadding, yOffsetAdj, _sideWidth * 0.9, _rowHeight * 0.85),
                        topBottomPadding, topBottomPadding);
                }
                else if (_mouseOverIndex == -1)
                {
                    drawingContext.DrawRoundedRectangle(null, new Pen(_hoverBrush, selectPadding),
                        new Rect(0.5 * selectPadding, yOffsetAdj, _sideWidth * 0.9, _rowHeight * 0.85),
                        topBottomPadding, topBottomPadding);
                }
            }

            for (var i = residueStart; i < residueEnd; i++)
            {
                // A full row triggers a wrap: the end position goes in the right margin, then the
                // start position of the next row goes in the left margin.
                if (itemInRow == _itemsPerRow)
                {
                    string rowIndex = ((row + 1) * _itemsPerRow).ToString();
                    var rowPosition = new Point(xOffset, yOffsetAdj + _residueBaselineAdjust);
                    DrawLabelText(rowIndex, rowPosition, drawingContext);

                    itemInRow = 0;
                    row++;
                    xOffset = (itemInRow * _indexWidth) + _sideWidth;
                    yOffsetAdj = (row * _rowHeight) - yOffset + _topBottomPadding;

                    // Starting positions are 1-based; with 25 per row, row 1 starts at 26 after
                    // row 0 ends with the label 25.
                    string rowIndex2 = ((row * _itemsPerRow) + 1).ToString().PadLeft(numDigits);
                    var rowPosition2 = new Point(0, yOffsetAdj + _residueBaselineAdjust);
                    DrawLabelText(rowIndex2, rowPosition2, drawingContext);
                }

                var item = _sequenceDisplayInfo.Sequence[i];
                char symbol = item.Residue.Symbol;
                (var indices, var advances) = GetGlyphRunData(new ReadOnlySpan<char>(in symbol), _residueFontSize, _residueTypeface);
                // The glyph is centered in its column by splitting the spare width, and placed
                // vertically like the termini so the whole row shares one baseline.
                var position = new Point(xOffset + ((_indexWidth - advances[0]) / 2),
                    yOffsetAdj + _residueBaselineAdjust + ((_rowHeight - (_residueTypeface.Height * _residueFontSize)) * 0.25));
                var run = new GlyphRun(_residueTypeface, 0, false, _residueFontSize, _pixelsPerDip, indices, position, advances, null, null, null, null, null, null);

                // Backgrounds are drawn before the letter so the glyph stays on top.
                if (item.IsModified)
                {
                    drawingContext.DrawRoundedRectangle(item.ModificationBrush, null,
                        new Rect(xOffset + selectPadding, yOffsetAdj + 0.5 * selectPadding, _indexWidth - (2 * selectPadding), (_rowHeight * 0.85) - selectPadding),
                        topBottomPadding * 0.7, topBottomPadding * 0.7);
                }

                // Ambiguous modifications get an outline inset inside the modification background,
                // so both can show on one residue.
                if (item.HasAmbiguousModification)
                {
                    var ambiguousPen = new Pen(item.AmbiguousModificationBrush, selectPadding);
                    drawingContext.DrawRoundedRectangle(null, ambiguousPen,
                        new Rect(xOffset + (selectPadding * 1.5), yOffsetAdj + selectPadding, _indexWidth - (3 * selectPadding), (_rowHeight * 0.85) - (selectPadding * 2)),
                        topBottomPadding * 0.5, topBottomPadding * 0.5);
                }

                // Text color is chosen in order: cysteine or default, then contrast color for
                // modified residues, then the fixed-modification brush, which overrides the
                // others.
                Brush brush = item.Residue.Symbol == 'C' ? _cysteineBrush : _textBrush;
                if (_autoColorModifiedResidues && item.IsModified)
                {
                    if (item.ModificationBrush is SolidColorBrush colorBrush)
                    {
                        // A background brighter than 128 on the weighted scale gets black text and
                        // a darker one gets white; non-solid brushes keep the earlier color.
                        brush = PickContrastValueConverter.GetWeightedBrightness(colorBrush.Color) > 128d ? Brushes.Black : Brushes.White;
                    }
                }

                if (item.HasFixedModification)
                {
                    brush = _fixedModificationBrush;
                }

                drawingContext.DrawGlyphRun(brush, run);

                // The selected residue is outlined in place of any hover outline.
                if (item == _selectedAminoAcid)
                {
                    drawingContext.DrawRoundedRectangle(null, new Pen(_selectBrush, selectPadding),
                        new Rect(xOffset + (_indexWidth * 0.05), yOffsetAdj, _indexWidth * 0.9, _rowHeight * 0.85),
                        topBottomPadding, topBottomPadding);
                }
                else if (i == _mouseOverIndex)
                {
                    drawingContext.DrawRoundedRectangle(null, new Pen(_hoverBrush, selectPadding),
                        new Rect(xOffset + (_indexWidth * 0.05), yOffsetAdj, _indexWidth * 0.9, _rowHeight * 0.85),
                        topBottomPadding, topBottomPadding);
                }

                itemInRow++;
                xOffset = (itemInRow * _indexWidth) + _sideWidth;
            }

            // If rows remain below the viewport, the last drawn row gets an end label; only when
            // the sequence end is visible does the C-terminus appear, in the cell after the last
            // residue.
            if (residueEnd < sequenceLength)
            {
                string rowIndex = ((row + 1) * _itemsPerRow).ToString();
                var rowPosition = new Point(xOffset, row * _rowHeight + _residueBaselineAdjust - yOffset);
                DrawLabelText(rowIndex, rowPosition, drawingContext);
            }
            else if (_sequenceDisplayInfo.CTerminus != null)
            {
                (var indices, var advances) = GetGlyphRunData("C", _terminusFontSize, _terminusTypeface);
                // xOffset already points one column past the last residue, so the C glyph fills
                // the next cell, which is the right margin when the last row is full.
                var terminusPos = new Point(xOffset + ((_indexWidth - advances[0]) / 2),
                    yOffsetAdj + _residueBaselineAdjust +
                    ((_rowHeight - (_residueTypeface.Height * _residueFontSize)) * 0.25));
                var cTerminusRun = new GlyphRun(_terminusTypeface, 0, false, _terminusFontSize, _pixelsPerDip, indices, terminusPos, advances, null, null, null, null, null, null);
                drawingContext.DrawGlyphRun(_sideBrush, cTerminusRun);

                if (_sequenceDisplayInfo.CTerminus.IsModified)
                {
                    drawingContext.DrawRoundedRectangle(_sequenceDisplayInfo.CTerminus.ModificationBrush, null,
                            new Rect(xOffset + selectPadding, yOffsetAdj + 0.5 * selectPadding, _indexWidth - (2 * selectPadding), (_rowHeight * 0.85) - selectPadding),
                            topBottomPadding * 0.7, topBottomPadding * 0.7);
                }

                if (_sequenceDisplayInfo.CTerminus == _selectedTerminus)
                {
                    drawingContext.DrawRoundedRectangle(null, new Pen(_selectBrush, selectPadding),
                        new Rect(xOffset + (_indexWidth * 0.05), yOffsetAdj, _indexWidth * 0.9, _rowHeight * 0.85),
                        topBottomPadding, topBottomPadding);
                }
                else if (_mouseOverIndex == sequenceLength)
                {
                    drawingContext.DrawRoundedRectangle(null, new Pen(_hoverBrush, selectPadding),
                        new Rect(xOffset + (_indexWidth * 0.05), yOffsetAdj, _indexWidth * 0.9, _rowHeight * 0.85),
                        topBottomPadding, topBottomPadding);
                }
            }

            // Fragment markers are drawn last so they sit over letters and backgrounds, one ion
            // pair at a time.
            if (_sequenceDisplayInfo.Matches != null)
            {
                var fragmentWidth = _indexWidth * 0.28;
                DrawFragments(drawingContext, IonPair.AX, fragmentWidth, yOffset, _topBottomPadding);
                DrawFragments(drawingContext, IonPair.BY, fragmentWidth, yOffset, _topBottomPadding);
                DrawFragments(drawingContext, IonPair.CZ, fragmentWidth, yOffset, _topBottomPadding);
            }
        }

        private Brush GetFragmentBrush(TopDown.MassSpectrometry.IIonType ionType)
        {
            // Maps each ion pair to its configured color; any other pair is drawn in black.
            if (ionType.IonPair == IonPair.AX)
            {
                return _fragGreenBrush;
            }
            if (ionType.IonPair == IonPair.BY)
            {
                return _fragBlueBrush;
            }
            if (ionType.IonPair == IonPair.CZ)
            {
                return _fragRedBrush;
            }
            return Brushes.Black;
        }

        /// <summary>
        /// Draws a label in the side typeface with its baseline at the given origin.
        /// </summary>
        private void DrawLabelText(string text, Point origin, DrawingContext drawingContext)
        {
            (var indices, var advances) = GetGlyphRunData(text, _sideFontSize, _sideTypeface);
            var run = new GlyphRun(_sideTypeface, 0, false, _sideFontSize, _pixelsPerDip, indices, origin, advances, null, null, null, null, null, null);
            drawingContext.DrawGlyphRun(_sideBrush, run);
        }

        private void DrawFragments(DrawingContext drawingContext, IonPair ionPair, double fragmentWidth, double yOffset, double topPadding)
        {
            if (_sequenceDisplayInfo == null)
            {
                return;
            }

            foreach (var match in _sequenceDisplayInfo.Matches)
            {
                if (match.IonType.IonPair == ionPair)
                {
                    // A cleavage site index maps to a column and row like a residue; with 25 per
                    // row, site 27 is at column 2 of row 1.
                    int itemInRow = match.CleavageSiteIndex % _itemsPerRow;
                    int row = match.CleavageSiteIndex / _itemsPerRow;
                    // Markers sit on the left edge of the site's column, pushed further left for
                    // N-terminal ions than for others so the two shapes fall on opposite sides of
                    // the gap.
                    double fontAdjust = match.IonType.Terminus == Terminus.N ? 0.23 : 0.045;

                    double xOffset = (itemInRow * _indexWidth) + _sideWidth - (_indexWidth * fontAdjust);
                    // Markers start two paddings below the row top, one more than the letters use.
                    double yOffsetAdj = (row * _rowHeight) - yOffset + 2 * topPadding;

                    Brush brush = GetFragmentBrush(match.IonType);
                    // Marker height follows the residue glyph height so the marker spans the
                    // letter it sits beside.
                    DrawFragment(drawingContext, brush, xOffset, yOffsetAdj, fragmentWidth, _residueTypeface.Height * _residueFontSize * 0.95, match.IonType);
                }
            }
        }

        private static void DrawFragment(DrawingContext drawingContext, Brush brush, double x, double y, double width, double height, TopDown.MassSpectrometry.IIonType ionType)
        {
            // Took too long trying to figure out a way to do this in a math-y way.
            // Figured it's easier to just hard-code it.
            Point[] points;
            Point origin;
            // Each marker is a vertical bar with a flag, with heights in ninths of the given
            // height. N-terminal bars lie on the right and their flag points up and left;
            // C-terminal bars lie on the left and their flag points down and right.
            if (ionType.Terminus == Terminus.N)
            {
                origin = new Point(x + width, y);
                if (ionType.IonPair == IonPair.AX)
                {
                    // For the AX pair the flag reaches 3/9 above the top, the highest of the
                    // N-terminal shapes; BY reaches 1.4/9 and CZ ends in a flat step at the top.
                    points =
                    [
                        new Point(x + width, y + (height * 8 / 9)),
                        new Point(x + (width * 2d / 3d), y + (height * 8 / 9)),
                        new Point(x + (width * 2d / 3d), y + (height * 0.5 / 9)),
                        new Point(x, y - (height * 1.4 / 9)),
                        new Point(x, y - (height * 3d / 9))
                    ];
                }
                else if (ionType.IonPair == IonPair.BY)
                {
                    points =
                    [
                        new Point(x + width, y + (height * 8 / 9)),
                        new Point(x + (width * 2d / 3d), y + (height * 8 / 9)),
                        new Point(x + (width * 2d / 3d), y + (height * 0.8 / 9)),
                        new Point(x, y - (height * 0.05 / 9)),
                        new Point(x, y - (height * 1.4 / 9))
                    ];
                }
                else
                {
                    // The CZ shape is a square hook: the bar rises to 1.2/9 and then steps
                    // straight left to the top-left corner.
                    points =
                    [
                        new Point(x + width, y + height),
                        new Point(x + (width * 2d / 3d), y + height),
                        new Point(x + (width * 2d / 3d), y + (height * 1.2 / 9)),
                        new Point(x, y + (height * 1.2 / 9)),
                        new Point(x, y)
                    ];
                }
            }
            else
            {
                // C-terminal shapes start 1/9 down from the top on the left edge; their flags hang
                // below the bottom, reaching 12/9 for AX, 10.4/9 for BY and flat at the bottom for
                // CZ.
                origin = new Point(x, y + height / 9);
                if (ionType.IonPair == IonPair.AX)
                {
                    points =
                    [
                        new Point(x, y + height),
                        new Point(x + width, y + (height * 12 / 9)),
                        new Point(x + width, y + (height * 10.4 / 9)),
                        new Point(x + width / 3d, y + (height * 8.5 / 9)),
                        new Point(x + width / 3d, y + (height / 9))
                    ];
                }
                else if (ionType.IonPair == IonPair.BY)
                {
                    points =
                    [
                        new Point(x, y + height),
                        new Point(x + width, y + (height * 10.4 / 9)),
                        new Point(x + width, y + (height * 9.05 / 9)),
                        new Point(x + width / 3d, y + (height * 8.2 / 9)),
                        new Point(x + width / 3d, y + (height / 9))
                    ];
                }
                else
                {
                    points =
                    [
                        new Point(x, y + height),
                        new Point(x + width, y + height),
                        new Point(x + width, y + (height * 7.8 / 9)),
                        new Point(x + width / 3d, y + (height * 7.8 / 9)),
                        new Point(x + width / 3d, y + (height / 9))
                    ];
                }
            }

            var geometry = new PathGeometry();

            // The polyline is unstroked and open, but a filled figure closes back to its start, so
            // the outline is filled solid with the fragment brush.
            var figure = new PathFigure(origin, [ new PolyLineSegment(points, false) ], false);
            geometry.Figures.Add(figure);
            drawingContext.DrawGeometry(brush, null, geometry);
        }

        private static int CountNumberOfDigits(int number)
        {
            // Counts decimal digits by range checks; zero and negatives give 1 and 150 gives 3.
            if (number < 10) return 1;
            if (number < 100) return 2;
            if (number < 1000) return 3;
            if (number < 10000) return 4;
            if (number < 100_000) return 5;
            if (number < 1_000_000) return 6;
            if (number < 10_000_000) return 7;
            if (number < 100_000_000) return 8;
            if (number < 1_000_000_000) return 9;
            return 10;
        }

        private static (ushort[] indicies, double[] advances) GetGlyphRunData(ReadOnlySpan<char> text, double size, GlyphTypeface glyphTypeface)
        {
            // Looks up each character's glyph index and scales its em-relative advance by the font
            // size to get widths in device-independent units.
            var indices = new ushort[text.Length];
            var advances = new double[text.Length];
            for (int n = 0; n < text.Length; n++)
            {
                ushort glyphIndex = glyphTypeface.CharacterToGlyphMap[text[n]];
                indices[n] = glyphIndex;
                advances[n] = glyphTypeface.AdvanceWidths[glyphIndex] * size;
            }

            return (indices, advances);
        }

        private static double GetGlyphRunWidth(ReadOnlySpan<char> text, double size, GlyphTypeface glyphTypeface)
        {
            // Returns the same total width that GetGlyphRunData would produce, summed without
            // building arrays.
            double result = 0;
            for (int n = 0; n < text.Length; n++)
            {
                ushort glyphIndex = glyphTypeface.CharacterToGlyphMap[text[n]];
                result += glyphTypeface.AdvanceWidths[glyphIndex] * size;
            }

            return result;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (_sequenceDisplayInfo == null || _sequenceDisplayInfo.Sequence.Count == 0)
            {
                return;
            }

            var loc = e.GetPosition(this);
            (var index, var item, var matches) = HitTest(loc);
            // The tooltip and hover state change only when the pointer enters a different item;
            // positions with no item leave the previous hover in place.
            if (item != null && index != _mouseOverIndex)
            {
                // Closing first makes the tooltip reopen with its new content instead of keeping
                // the old text.
                _toolTip.IsOpen = false;
                var toolTipContentBuilder = new StringBuilder();
                if (item is SequenceDisplayAminoAcidInfo aminoAcid)
                {
                    // Residues are labeled by symbol and 1-based position, so index 0 for M shows
                    // as M1.
                    toolTipContentBuilder.Append($"{aminoAcid.Residue.Symbol}{index + 1}");
                }
                else if (item is SequenceDisplayTerminusInfo terminus)
                {
                    toolTipContentBuilder.Append($"{terminus.Terminus}-Terminus");
                }

                if (item.IsModified)
                {
                    foreach (var ptm in item.Modifications)
                    {
                        toolTipContentBuilder.Append($"{Environment.NewLine}{ptm.Name}");
                    }
                }

                if (item.HasAmbiguousModification)
                {
                    foreach (var ptm in item.AmbiguousModifications)
                    {
                        toolTipContentBuilder.Append($"{Environment.NewLine}{ptm.Name}");
                    }
                }

                if (item.HasFixedModification)
                {
                    toolTipContentBuilder.Append($"{Environment.NewLine}{item.FixedModification.Name}");
                }

                _toolTip.Content = toolTipContentBuilder.ToString();
                // Storing the new index before rendering lets Render draw the hover outline at the
                // new cell.
                _mouseOverIndex = index;
                Render();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Resetting to -2 clears every hover outline on the next render.
            _mouseOverIndex = -2;
            Render();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Clicks select only the kinds allowed by the two flags; a click on a disallowed kind
            // or empty space changes nothing.
            if (_allowAminoAcidSelection || _allowTerminalSelection)
            {
                var loc = e.GetPosition(this);
                (var index, var item, var matches) = HitTest(loc);
                if (item != null)
                {
                    // Selection is exclusive across residues and termini: both previous selections
                    // are cleared, the other kind is set to null, and the parent is told both
                    // values.
                    if (item is SequenceDisplayAminoAcidInfo aminoAcid && _allowAminoAcidSelection)
                    {
                        if (_selectedAminoAcid != null)
                        {
                            _selectedAminoAcid.IsSelected = false;
                        }

                        if (_selectedTerminus != null)
                        {
                            _selectedTerminus.IsSelected = false;
                        }
                        _selectedTerminus = null;
                        _parent.SelectedTerminus = null;

                        _selectedAminoAcid = aminoAcid;
                        _parent.SelectedAminoAcid = aminoAcid;
                        _selectedAminoAcid.IsSelected = true;
                    }
                    else if (item is SequenceDisplayTerminusInfo terminus && _allowTerminalSelection)
                    {
                        if (_selectedAminoAcid != null)
                        {
                            _selectedAminoAcid.IsSelected = false;
                        }

                        if (_selectedTerminus != null)
                        {
                            _selectedTerminus.IsSelected = false;
                        }
                        _selectedAminoAcid = null;
                        _parent.SelectedAminoAcid = null;

                        _selectedTerminus = terminus;
                        _parent.SelectedTerminus = terminus;
                        _selectedTerminus.IsSelected = true;
                    }
                }
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (!_disableCreateDialog)
            {
                var loc = e.GetPosition(this);
                (_, _, var matches) = HitTest(loc);

                // HitTest gives no matches for termini, margins or empty cells, and none when the
                // sequence has no matches, so no dialog opens there.
                if (matches == null || !matches.Any())
                {
                    return;
                }

                // The dialog lists every match at the clicked cleavage site and blocks until
                // closed.
                MatchingFragmentDetailDialog dialog = MatchingFragmentDetailDialog.CreateDialog(matches,
                    _theoreticalMassFormat, _observedMassFormat, _massDifferenceFormat, _massDifferencePpmFormat);
                dialog.ShowDialog();
            }
        }

        private (int, ISequenceDisplayItemInfo, IEnumerable<SequenceDisplayMatchInfo>) HitTest(Point p)
        {
            if (_sequenceDisplayInfo == null || _sequenceDisplayInfo.Sequence.Count == 0)
            {
                return (-2, null, null);
            }

            // The row is found in content coordinates by adding the scroll offset; at offset 0
            // with a 40 row height, y 50 lands in row 1.
            int row = (int)((p.Y + _Offset.Y) / _rowHeight);

            // The left margin hit-tests only as the N-terminus, and only in the first row.
            if (p.X < _sideWidth)
            {
                if (row == 0)
                {
                    return (-1, _sequenceDisplayInfo.NTerminus, null);
                }
                return (-2, null, null);
            }
            // With a side width of 30 and an index width of 20, x 75 gives column 2, so row 1 at
            // 25 per row is index 27.
            int column = (int)((p.X - _sideWidth) / _indexWidth);

            if (column >= _itemsPerRow)
            {
                return (-2, null, null);
            }

            var index = row * _itemsPerRow + column;
            // The cell just past the last residue is the C-terminus, matching where Render draws
            // it.
            if (index == _sequenceDisplayInfo.Sequence.Count)
            {
                return (index, _sequenceDisplayInfo.CTerminus, null);
            }

            SequenceDisplayAminoAcidInfo aminoAcid = null;
            IEnumerable<SequenceDisplayMatchInfo> matches = null;

            if (index < _sequenceDisplayInfo.Sequence.Count)
            {
                aminoAcid = _sequenceDisplayInfo.Sequence[index];
            }

            if (_sequenceDisplayInfo.Matches?.Count > 0)
            {
                // Matches are filtered lazily by cleavage site, so they are enumerated only when
                // the caller consumes them.
                matches = _sequenceDisplayInfo.Matches.Where(x => x.CleavageSiteIndex == index);
            }

            return (index, aminoAcid, matches);
        }
        #endregion Private Methods

        #region Public Properties

        public bool CanHorizontallyScroll { get; set; }

        /// <summary>
        /// Extent and viewport report height only; widths and horizontal offset are always zero for
        /// the scroll owner.
        /// </summary>
        public double ExtentHeight => _Extent.Height;

        public double ExtentWidth => 0;

        public double HorizontalOffset => 0;

        public ScrollViewer ScrollOwner { get; set; }

        public double VerticalOffset => _Offset.Y;

        public double ViewportHeight => _Viewport.Height;

        public double ViewportWidth => 0;
        #endregion Public Properties

        #region IScrollInfo Members

        public void LineDown()
        {
            // Line steps move by one row height; SetVerticalOffset clamps and snaps the result.
            SetVerticalOffset(VerticalOffset + _rowHeight);
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - _rowHeight);
        }

        public void LineLeft() { }

        public void LineRight() { }

        /// <summary>
        /// Returns empty for empty rectangles, null, the control itself or non-descendants.
        /// Otherwise it scrolls so the descendant's rectangle is in view and returns the visible
        /// part relative to the new viewport.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            if (rectangle.IsEmpty ||
                visual == null ||
                visual == this ||
                !IsAncestorOf(visual))
            {
                return Rect.Empty;
            }

            // Converts the rectangle into this control's space, then into content space by adding
            // the current offsets.
            rectangle = visual.TransformToAncestor(this).TransformBounds(rectangle);

            Rect viewRect = new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight);
            rectangle.X += viewRect.X;
            rectangle.Y += viewRect.Y;

            // The horizontal result is discarded by SetHorizontalOffset, so only the vertical
            // calculation moves the view.
            viewRect.X = CalculateNewScrollOffset(viewRect.Left, viewRect.Right, rectangle.Left, rectangle.Right);
            viewRect.Y = CalculateNewScrollOffset(viewRect.Top, viewRect.Bottom, rectangle.Top, rectangle.Bottom);

            SetHorizontalOffset(viewRect.X);
            SetVerticalOffset(viewRect.Y);

            // Compute the visible portion of the bounding rectangle
            rectangle.Intersect(viewRect);

            // Return rectangle perspective from child in terms of parent
            rectangle.X -= viewRect.X;
            rectangle.Y -= viewRect.Y;

            return rectangle;
        }

        private static double CalculateNewScrollOffset(double topView, double bottomView, double topChild, double bottomChild)
        {
            // With a view from 100 to 300, a child at 50 to 90 scrolls the top to 50 and a child
            // at 350 to 400 scrolls it to 200. A child at 80 to 400 straddles both edges, so
            // neither flag is set and the view stays.
            bool offBottom = topChild < topView && bottomChild < bottomView;
            bool offTop = bottomChild > bottomView && topChild > topView;
            bool tooLarge = (bottomChild - topChild) > (bottomView - topView);

            if (!offBottom && !offTop)
            {
                // This is fully visible, so keep it this way
                return topView;
            }

            // If not completely visible, or less than a page total,
            // bring the whole item into view
            if ((offBottom && !tooLarge) || (offTop && tooLarge))
            {
                return topChild;
            }

            // Otherwise bring the whole thing into view
            return bottomChild - (bottomView - topView);
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + _rowHeight);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - _rowHeight);
        }

        public void MouseWheelLeft() { }

        public void MouseWheelRight() { }

        public void PageDown()
        {
            // Page steps move by a viewport height before clamping and row snapping.
            SetVerticalOffset(VerticalOffset + ViewportHeight);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - ViewportHeight);
        }

        public void PageLeft() { }

        public void PageRight() { }

        /// <summary>
        /// Horizontal scrolling is not supported; the offset is always zero.
        /// </summary>
        public void SetHorizontalOffset(double offset) { }

        public void SetVerticalOffset(double offset)
        {
            // Offsets are clamped to the scrollable range; a target at or past the end goes
            // exactly to the end, unsnapped, so the last rows can show fully.
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset >= ExtentHeight - ViewportHeight)
            {
                offset = Math.Max(0, ExtentHeight - ViewportHeight);
            }
            else
            {
                // Offsets within range snap down to a row boundary; with a row height of 40, 95
                // becomes 80, so the top row is never cut.
                offset = (int)(offset / _rowHeight) * _rowHeight;
            }

            // Rendering and scroll-owner notification happen only when the offset really changes.
            if (offset != _Offset.Y)
            {
                _Offset.Y = offset;

                Render();

                ScrollOwner?.InvalidateScrollInfo();
            }
        }

        private Vector _Offset;
        private Size _Extent;
        private Size _Viewport;
        #endregion

        /// <summary>
        /// Records viewport and extent from measurement and keeps the current offset inside the new
        /// range.
        /// </summary>
        private void VerifyScrollData(Size viewport, Size extent)
        {
            if (double.IsInfinity(viewport.Height))
            {
                // An unbounded height, such as inside an unconstrained parent, is treated as
                // showing all content, which leaves nothing to scroll.
                viewport.Height = extent.Height;
            }

            _Extent = extent;
            _Viewport = viewport;

            // After a resize the offset is pulled back into range; with an extent of 500, a
            // viewport of 300 and offset 400 it becomes 200, and content shorter than the viewport
            // gives 0.
            _Offset.Y = Math.Max(0, Math.Min(_Offset.Y, ExtentHeight - ViewportHeight));

            ScrollOwner?.InvalidateScrollInfo();
        }
    }
}
