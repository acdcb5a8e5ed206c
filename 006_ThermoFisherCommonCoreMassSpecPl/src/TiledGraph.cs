/*
 * Draws a plot area: background first, then an optional border. It then peels strips off the inner
 * rectangle for headings, in the order top, bottom, left, right, and gives what remains to the
 * contained graph along with the chosen font. A heading is drawn only if the space left can still
 * hold the minimum graph size, measured in characters and lines; otherwise that side is skipped.
 * Once font limits are set, the font size is recomputed on every draw from the smaller side of the
 * area. CopyFrom shares the heading TextBlocks by reference, so changing a block on a copy also
 * changes the source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A plot area in tiles: headings (text blocks) on any of its four sides and the contained
    /// graph in the tile left over, on a plain or gradient background inside an optional border.
    /// The font is chosen between the font limits to suit the size of the area.
    /// </summary>
    public abstract class TiledGraph : DrawnRectangle
    {
        /// <summary>
        /// One block per side; setting a side again replaces its block.
        /// </summary>
        private readonly Dictionary<HeadingManager.HeaderPosition, TextBlock> _headers = new Dictionary<HeadingManager.HeaderPosition, TextBlock>();
        private DrawnRectangle _contained;
        private string _fontFace = "Arial";
        private double _minFontSize = 6; // points
        /// <summary>
        /// These limits are in points but apply only after SetFontLimits sets _fontLimitsSet; until
        /// then GraphFont is used as assigned.
        /// </summary>
        private double _maxFontSize = 12;
        private bool _fontLimitsSet;
        /// <summary>
        /// Measured in characters and lines, and converted to pixels with the current font in
        /// DrawTiledGraph.
        /// </summary>
        private Size _minDrawingSize = new Size(10, 10);
        private bool _centerSideHeadings;

        protected TiledGraph()
        {
            // The gradient colour also starts white, so turning on the gradient fill shows a plain
            // background until PlotBackgroundGradientColor is changed.
            BorderColor = Color.White;
            PlotBackgroundColor = Color.White;
            PlotBackgroundGradientColor = Color.White;
            PlotBackgroundGradientMode = LinearGradientMode.Vertical;
        }

        public Font GraphFont { get; set; }

        public bool PaintBorder { get; set; }

        public Color BorderColor { get; set; }

        /// <summary>Whether the border is drawn solid (active) or dotted.</summary>
        public bool BorderActive { get; set; }

        public Color PlotBackgroundColor { get; set; }

        public bool PlotBackgroundGradientFill
        {
            get { return BackgroundGradientFill; }
            set { BackgroundGradientFill = value; }
        }

        public Color PlotBackgroundGradientColor { get; set; }

        public LinearGradientMode PlotBackgroundGradientMode { get; set; }

        public void SetBorderAttributes(bool paintBorder, Color color, bool active)
        {
            PaintBorder = paintBorder;
            BorderColor = color;
            BorderActive = active;
        }

        /// <summary>
        /// The face and the smallest and largest heights of the plot font, in inches (0.13 is
        /// about 9 points); the size used grows with the plot (one point per 40 pixels of its
        /// smaller side) inside these limits.
        /// </summary>
        public void SetFontLimits(string faceName, double minFontSize, double maxFontSize)
        {
            // An empty face name keeps the previous face. Sizes are converted from inches to
            // points (×72), and the minimum is clamped to at least 1 and to no more than the
            // maximum. For example, (0.2, 0.1) gives 7.2 and 7.2, while (0.08, 0.17) gives 5.76
            // and 12.24.
            _fontFace = string.IsNullOrEmpty(faceName) ? _fontFace : faceName;
            _minFontSize = Math.Max(1, Math.Min(minFontSize, maxFontSize) * 72);
            _maxFontSize = Math.Max(_minFontSize, maxFontSize * 72);
            _fontLimitsSet = true;
            // The font starts at the largest size, and the first draw resizes it to fit the area.
            GraphFont = new Font(_fontFace, (float)_maxFontSize);
        }

        /// <summary>The smallest tile (in characters) the contained graph may shrink to.</summary>
        public void SetTileMinDrawingSize(int widthInCharacters, int heightInLines)
        {
            _minDrawingSize = new Size(Math.Max(1, widthInCharacters), Math.Max(1, heightInLines));
        }

        /// <summary>Centres left and right headings vertically beside the graph.</summary>
        public void CenterSideHeadings(bool center)
        {
            _centerSideHeadings = center;
        }

        /// <summary>Sets (or with null removes) the heading on one side.</summary>
        public void SetHeader(HeadingManager.HeaderPosition position, TextBlock textBlock)
        {
            if (textBlock == null)
            {
                // Removing a side that has no heading does nothing.
                _headers.Remove(position);
            }
            else
            {
                _headers[position] = textBlock;
            }
        }

        public TextBlock GetHeader(HeadingManager.HeaderPosition position)
        {
            TextBlock block;
            return _headers.TryGetValue(position, out block) ? block : null;
        }

        protected void SetTopHeader(TextBlock textBlock)
        {
            SetHeader(HeadingManager.HeaderPosition.Top, textBlock);
        }

        protected void SetContained(DrawnRectangle contained)
        {
            _contained = contained;
        }

        /// <summary>Takes the tile settings and headings of source, with contained as the graph.</summary>
        protected void CopyFrom(TiledGraph source, DrawnRectangle contained)
        {
            // The contained graph is set even when source is null; the other settings are then
            // left as they were.
            _contained = contained;
            if (source == null)
            {
                return;
            }

            GraphFont = source.GraphFont;
            RectangleRegion = source.RectangleRegion;
            PaintBorder = source.PaintBorder;
            BorderColor = source.BorderColor;
            BorderActive = source.BorderActive;
            PlotBackgroundColor = source.PlotBackgroundColor;
            PlotBackgroundGradientFill = source.PlotBackgroundGradientFill;
            PlotBackgroundGradientColor = source.PlotBackgroundGradientColor;
            PlotBackgroundGradientMode = source.PlotBackgroundGradientMode;
            _fontFace = source._fontFace;
            _minFontSize = source._minFontSize;
            _maxFontSize = source._maxFontSize;
            _fontLimitsSet = source._fontLimitsSet;
            _minDrawingSize = source._minDrawingSize;
            _centerSideHeadings = source._centerSideHeadings;
            // Copies references into this instance's map, so headings this instance already had on
            // sides the source lacks are kept.
            foreach (KeyValuePair<HeadingManager.HeaderPosition, TextBlock> header in source._headers)
            {
                _headers[header.Key] = header.Value;
            }
        }

        /// <summary>
        /// Paints the background and border, lays the headings on their sides and draws the
        /// contained graph in the rest.
        /// </summary>
        protected void DrawTiledGraph(Graphics graphics)
        {
            Rectangle area = RectangleRegion;
            if (graphics == null || area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            if (_fontLimitsSet)
            {
                // The size is the smaller side divided by 40, clamped to the limits. With limits
                // of 6 to 12, a 400×300 area gives 7.5, and an 800×600 area gives 15, which is
                // capped at 12.
                float size = (float)Math.Max(_minFontSize, Math.Min(_maxFontSize, Math.Min(area.Width, area.Height) / 40.0));
                // A new Font is made only when the size changes by more than 0.01 or the face
                // differs.
                if (GraphFont == null || Math.Abs(GraphFont.Size - size) > 0.01 || GraphFont.Name != _fontFace)
                {
                    GraphFont = new Font(_fontFace, size);
                }
            }

            Font font = GraphFont ?? SystemFonts.DefaultFont;
            PaintBackground(graphics, area);
            int borderWidth = 0;
            if (PaintBorder)
            {
                // The 2-pixel pen is drawn 1 pixel in from the edge, so the whole border lies
                // inside the area.
                borderWidth = 2;
                using (Pen pen = new Pen(BorderColor, borderWidth))
                {
                    if (!BorderActive)
                    {
                        pen.DashStyle = DashStyle.Dot;
                    }

                    graphics.DrawRectangle(pen, area.Left + 1, area.Top + 1, area.Width - 2, area.Height - 2);
                }
            }

            // The inner area is inset 4 pixels per side when a border is drawn and 2 pixels
            // otherwise.
            Rectangle inner = Rectangle.Inflate(area, -borderWidth - 2, -borderWidth - 2);
            SizeF character = graphics.MeasureString("W", font);
            // A character is taken as the width of "W" in the current font, and a line as its
            // height.
            int minWidth = (int)(_minDrawingSize.Width * character.Width);
            int minHeight = (int)(_minDrawingSize.Height * font.GetHeight(graphics));
            // Order matters here: top and bottom headings take the full width first, and left and
            // right headings then get only the height left between them.
            inner = PlaceHeader(graphics, font, inner, HeadingManager.HeaderPosition.Top, minWidth, minHeight);
            inner = PlaceHeader(graphics, font, inner, HeadingManager.HeaderPosition.Bottom, minWidth, minHeight);
            inner = PlaceHeader(graphics, font, inner, HeadingManager.HeaderPosition.Left, minWidth, minHeight);
            inner = PlaceHeader(graphics, font, inner, HeadingManager.HeaderPosition.Right, minWidth, minHeight);
            // The graph gets a new region and font on every draw, and is skipped when no space
            // remains.
            if (_contained != null && inner.Width > 0 && inner.Height > 0)
            {
                _contained.RectangleRegion = inner;
                _contained.DrawFont = font;
                _contained.Draw(graphics);
            }
        }

        private void PaintBackground(Graphics graphics, Rectangle area)
        {
            if (PlotBackgroundGradientFill)
            {
                using (Brush brush = new LinearGradientBrush(area, PlotBackgroundColor, PlotBackgroundGradientColor, PlotBackgroundGradientMode))
                {
                    graphics.FillRectangle(brush, area);
                }
            }
            else
            {
                using (Brush brush = new SolidBrush(PlotBackgroundColor))
                {
                    graphics.FillRectangle(brush, area);
                }
            }
        }

        /// <summary>
        /// Draws the heading of one side in a strip of its size (when the graph keeps its
        /// smallest size) and returns the area left.
        /// </summary>
        private Rectangle PlaceHeader(Graphics graphics, Font font, Rectangle inner, HeadingManager.HeaderPosition position, int minWidth, int minHeight)
        {
            TextBlock block = GetHeader(position);
            if (block == null)
            {
                return inner;
            }

            Size size = block.Measure(graphics, font);
            switch (position)
            {
                case HeadingManager.HeaderPosition.Top:
                    // Skips the heading if the graph's height would drop below minHeight. For
                    // example, an inner height of 200 with a 30-pixel heading and a minHeight of
                    // 180 leaves 170, so the heading is not drawn.
                    if (inner.Height - size.Height < minHeight)
                    {
                        return inner;
                    }

                    block.Draw(graphics, new Rectangle(inner.Left, inner.Top, inner.Width, size.Height), font);
                    return Rectangle.FromLTRB(inner.Left, inner.Top + size.Height, inner.Right, inner.Bottom);
                case HeadingManager.HeaderPosition.Bottom:
                    if (inner.Height - size.Height < minHeight)
                    {
                        return inner;
                    }

                    block.Draw(graphics, new Rectangle(inner.Left, inner.Bottom - size.Height, inner.Width, size.Height), font);
                    return Rectangle.FromLTRB(inner.Left, inner.Top, inner.Right, inner.Bottom - size.Height);
                case HeadingManager.HeaderPosition.Left:
                    if (inner.Width - size.Width < minWidth)
                    {
                        return inner;
                    }

                    // The strip is the block's own height, placed at the left edge, and centred
                    // vertically when that option is on.
                    block.Draw(graphics, new Rectangle(inner.Left, SideTop(inner, size), size.Width, size.Height), font);
                    return Rectangle.FromLTRB(inner.Left + size.Width, inner.Top, inner.Right, inner.Bottom);
                // Handles Right and any other position value.
                default:
                    if (inner.Width - size.Width < minWidth)
                    {
                        return inner;
                    }

                    block.Draw(graphics, new Rectangle(inner.Right - size.Width, SideTop(inner, size), size.Width, size.Height), font);
                    return Rectangle.FromLTRB(inner.Left, inner.Top, inner.Right - size.Width, inner.Bottom);
            }
        }

        private int SideTop(Rectangle inner, Size size)
        {
            // Adds half the spare height, floored at 0, so a heading taller than the space starts
            // at the top. For example, a top of 20, a height of 300 and a block 100 high give 120.
            return _centerSideHeadings ? inner.Top + Math.Max(0, (inner.Height - size.Height) / 2) : inner.Top;
        }
    }
}
