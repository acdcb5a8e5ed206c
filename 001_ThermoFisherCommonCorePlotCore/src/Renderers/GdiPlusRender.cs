/*
 * Implements the plot rendering interface on top of a GDI+ Graphics, turning plot colors, pens,
 * brushes, rectangles, path geometries and text into System.Drawing calls. Most draw calls build
 * short-lived GDI+ pens, brushes and paths from the plot types and dispose them before returning.
 * Pens made by CreatePen are the exception: they are converted once and reused. When alpha-blended
 * lines are turned off, translucent colors are made opaque by mixing them with the color of one of
 * the last three filled rectangles under the shape. In that mode text is queued and drawn only
 * when the renderer is disposed. Clip, smoothing and interpolation Push and Pop calls share one
 * stack of saved graphics states, so they must be paired in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using ThermoFisher.CommonCore.PlotCore.Interfaces;
using Brush = System.Drawing.Brush;
using Pen = System.Drawing.Pen;

namespace ThermoFisher.CommonCore.PlotCore.Renderers
{
    /// <summary>
    /// Each draw request reaches the Graphics given at construction, or the one created over an
    /// Image. Dispose must run on the owning path so that queued text is drawn and an owned
    /// Graphics is released.
    /// </summary>
    public class GdiPlusRender : IPlotRender, IDisposable
    {
        /// <summary>
        /// Target of every draw call. It is disposed here only when _ownGraphics is set.
        /// </summary>
        private readonly Graphics _graphics;
        /// <summary>
        /// True only when the Image constructor created the Graphics, so a caller-supplied Graphics
        /// is never disposed by this class.
        /// </summary>
        private readonly bool _ownGraphics;
        /// <summary>
        /// Converts plot fonts and measures text. It is disposed together with the renderer.
        /// </summary>
        private readonly GdiPlusTextMetricProvider _textMetricProvider = new GdiPlusTextMetricProvider(true);
        /// <summary>
        /// One LIFO stack of Graphics.Save states shared by PushClip, PushSmooth and
        /// PushInterpolation, so any Pop restores whatever state was pushed last.
        /// </summary>
        private readonly Stack<GraphicsState> _graphicStates = new Stack<GraphicsState>();
        /// <summary>
        /// When false, colors lose their alpha through ConvertColorNoAlpha, and text calls are
        /// queued in _delayedTexts instead of drawn at once. The Image constructor leaves it at
        /// true.
        /// </summary>
        private readonly bool _supportAlphaBlendLines = true;

        /// <summary>
        /// Wraps a caller-owned Graphics. supportAlphaBlendLines selects between real alpha drawing
        /// and the opaque blend-and-defer mode.
        /// </summary>
        public GdiPlusRender(Graphics graphics, bool supportAlphaBlendLines = true)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }
            _graphics = graphics;
            _supportAlphaBlendLines = supportAlphaBlendLines;
        }

        /// <summary>
        /// Creates and owns a Graphics over the image, keeping alpha blending on.
        /// </summary>
        public GdiPlusRender(Image image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            _graphics = Graphics.FromImage(image);
            _ownGraphics = true;
        }

        /// <summary>
        /// The finalizer passes false, so queued text is not drawn and no GDI+ objects are touched
        /// on the finalizer thread.
        /// </summary>
        ~GdiPlusRender()
        {
            Dispose(false);
        }

        /// <summary>
        /// Draws any queued text before releasing resources, so in the deferred-text mode text only
        /// appears on the target once this is called.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true. The queued text is flushed before the
        /// metric provider is disposed, because that provider still converts the fonts used for
        /// drawing it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                WriteDelayedText();
                _textMetricProvider.Dispose();
                if (_ownGraphics)
                {
                    _graphics.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws the queued text entries in insertion order. This runs after all shapes, so text
        /// ends up above anything painted earlier.
        /// </summary>
        private void WriteDelayedText()
        {
            foreach (var delayedText in _delayedTexts)
            {
                Font font = _textMetricProvider.ConvertFont(delayedText.TheFont);
                using (Brush brush = ConvertBrush(delayedText.TheBrush))
                {
                    // Rotated entries carry their angle and full format. Aligned entries carry
                    // only a horizontal alignment. All other entries are drawn at X, Y with
                    // default formatting.
                    if (delayedText.IsRotated)
                    {
                        SmoothingMode oldSmooth = _graphics.SmoothingMode;
                        using (StringFormat sf = new StringFormat())
                        {
                            PlotStringFormat format = delayedText.Format;
                            sf.Alignment = ConvertAlignment(format.Alignment);
                            sf.LineAlignment = ConvertLineAlignment(format.LineAlignment);
                            // The state is saved before the transform is replaced and restored
                            // afterwards. The rotation matrix is assigned rather than combined, so
                            // any existing transform is ignored while this one string is drawn.
                            GraphicsState render = _graphics.Save();
                            using (Matrix matrix = new Matrix())
                            {
                                // Rotates by Angle degrees around the anchor point, so the text
                                // turns about X, Y instead of the page origin.
                                matrix.RotateAt(delayedText.Angle, new PointF(delayedText.X, delayedText.Y), MatrixOrder.Append);
                                _graphics.Transform = matrix;
                                _graphics.DrawString(delayedText.Text, font, brush, delayedText.X, delayedText.Y, sf);
                            }
                            _graphics.Restore(render);
                        }
                        _graphics.SmoothingMode = oldSmooth;
                    }
                    else if (delayedText.IsAligned)
                    {
                        using (StringFormat sf = new StringFormat())
                        {
                            sf.Alignment = ConvertAlignment(delayedText.Format.Alignment);
                            _graphics.DrawString(delayedText.Text, font, brush, delayedText.X, delayedText.Y, sf);
                        }
                    }
                    else
                    {
                        _graphics.DrawString(delayedText.Text, font, brush, delayedText.X, delayedText.Y);
                    }
                }
            }
        }

        #region Implementation of IPlotRender

        /// <summary>
        /// This renderer asks for no WPF-specific drawing adjustments.
        /// </summary>
        public bool ApplyWpfRenderFixes { get { return false; } }

        /// <summary>
        /// Reports that its measurements come from GDI+ itself and can be relied on for layout.
        /// </summary>
        public bool HasAccurateTextMetrics { get { return true; } }

        /// <summary>
        /// Identifier string for this renderer kind.
        /// </summary>
        public string Id { get { return "Gdi"; } }

        /// <summary>
        /// Fills the rectangle with a two-color linear gradient whose angle comes from the mode.
        /// None and unknown modes fall back to the horizontal angle of 0 degrees.
        /// </summary>
        public void DrawGradientRectangle(PlotColor firstColor, PlotColor secondColor, PlotLinearGradientMode gradientMode, PlotRectangle rectangle)
        {
            double angle;
            switch (gradientMode)
            {
                case PlotLinearGradientMode.None:
                    angle = 0;
                    break;
                case PlotLinearGradientMode.Horizontal:
                    angle = 0;
                    break;
                case PlotLinearGradientMode.Vertical:
                    angle = 90;
                    break;
                case PlotLinearGradientMode.Diagonal:
                    angle = 45;
                    break;
                default:
                    angle = 0;
                    break;
            }
            // The brush's gradient rectangle matches the filled rectangle, so the color runs from
            // edge to edge of the area.
            using (Brush brush = new LinearGradientBrush(ConvertRectangle(rectangle), ConvertColor(firstColor), ConvertColor(secondColor), (float)angle))
            {
                // firstColor is recorded as the fill color. Later opaque-blend pens and brushes
                // over this area mix toward it.
                var lastFilledColor = firstColor;
                Rectangle lastFilledRect;
                _graphics.FillRectangle(brush, lastFilledRect = ConvertRectangle(rectangle));
                StackRect(lastFilledColor, lastFilledRect);
            }
        }

        /// <summary>
        /// Straight channel copy that keeps alpha, used when alpha blending is enabled.
        /// </summary>
        private static Color ConvertColor(PlotColor color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Makes a translucent color opaque by moving each channel toward targetColor by the
        /// transparent fraction (255 - A) / 255. A fully opaque color is returned unchanged. For
        /// example, A 0 gives fraction 1 and yields the target color exactly, and A 128 moves a
        /// channel about half way.
        /// </summary>
        private static Color ConvertColorNoAlpha(PlotColor color, PlotColor targetColor)
        {
            if (color.A == 255)
            {
                return Color.FromArgb(color.A, color.R, color.G, color.B);
            }
            var whiteFraction = (255 - color.A) / 255.0;
            // A white target uses MakeWhite, which is the same blend with 255 as the target
            // channel.
            if (targetColor == PlotColor.White)
            {
                return Color.FromArgb(255,
                                      MakeWhite(color.R, whiteFraction),
                                      MakeWhite(color.G, whiteFraction),
                                      MakeWhite(color.B, whiteFraction)
                                     );
            }

            return Color.FromArgb(255,
                                  MakeBlend(color.R, targetColor.R, whiteFraction),
                                  MakeBlend(color.G, targetColor.G, whiteFraction),
                                  MakeBlend(color.B, targetColor.B, whiteFraction)
                                 );
        }

        /// <summary>
        /// Linear interpolation from color toward targetColor, truncated to int and clamped to 0 to
        /// 255. For example, color 200, target 100 and factor 0.5 give 200 + (-100 × 0.5) = 150.
        /// </summary>
        private static int MakeBlend(byte color, byte targetColor, double blendFactor)
        {
            var value = (int)(color + (targetColor - color) * blendFactor);
            if (value > 255)
            {
                return 255;
            }
            if (value >= 0)
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Moves a channel toward 255. For example, channel 0 with a factor of 127/255 gives
        /// (int)(255 × 0.498) = 127, and channel 255 stays at 255 for any factor.
        /// </summary>
        private static int MakeWhite(byte color, double whiteFactor)
        {
            var value = (int)(color + (255 - color) * whiteFactor);
            if (value > 255)
            {
                return 255;
            }
            if (value >= 0)
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Truncates toward zero into integer pixels. For example, (2.9, -1.7) becomes (2, -1).
        /// </summary>
        private static Point ConvertPoint(PlotPoint plotPoint)
        {
            return new Point((int)plotPoint.X, (int)plotPoint.Y);
        }

        /// <summary>
        /// Keeps fractional coordinates for sub-pixel drawing.
        /// </summary>
        private static PointF ConvertPointF(PlotPoint plotPoint)
        {
            return new PointF((float)plotPoint.X, (float)plotPoint.Y);
        }

        /// <summary>
        /// Uses a fixed 100 by 100 rectangle at the origin. That rectangle feeds the opaque-blend
        /// lookup and the area of gradient pens.
        /// </summary>
        private Pen ConvertPen(IPlotPen pen)
        {
            return ConvertPen(pen, new Rectangle(0, 0, 100, 100));
        }
        /// <summary>
        /// Builds a GDI+ pen from a plot pen. rectangle is the area the stroke covers, used both to
        /// find the fill color underneath in opaque mode and as the area of a gradient pen. It
        /// returns null for a null pen or a pen without a brush. The caller owns and disposes the
        /// result.
        /// </summary>
        private Pen ConvertPen(IPlotPen pen, Rectangle rectangle)
        {
            if (pen == null)
            {
                return null;
            }
            var brush = pen.Brush;
            if (brush == null)
            {
                return null;
            }
            float width;
            // Treats the plot width as pixels at 96 per inch and rescales it to the current page
            // unit. Inch divides by 96, Millimeter divides by 96/25.4 and Document multiplies by
            // 3. For example, width 2 in Millimeter gives about 0.53, and Pixel or any other unit
            // uses the width as given.
            switch (_graphics.PageUnit)
            {
                case GraphicsUnit.Inch:
                    width = (float)(pen.Width / 96.0);
                    break;
                case GraphicsUnit.Document:
                    width = (float)(pen.Width * 3.0);
                    break;
                case GraphicsUnit.Millimeter:
                    width = (float)(pen.Width / 3.7795275590551185);
                    break;
                default:
                    width = (float)pen.Width;
                    break;
            }

            var solid = brush as PlotSolidColorBrush;
            if (solid != null)
            {
                Pen renres;
                if (_supportAlphaBlendLines)
                {
                    renres = new Pen(ConvertColor(solid.Color), width);
                }
                else
                {
                    //fake pen
                    var blendColor = BlendColor(rectangle);
                    renres = new Pen(ConvertColorNoAlpha(solid.Color, blendColor), width);
                }
                // If a dash setting throws, the half-built pen is disposed before rethrowing, so
                // its GDI+ handle does not leak.
                try
                {
                    PlotDashStyle dashStyle = pen.DashStyle;
                    // A dash style with an empty Dashes array still sets the style and offset, but
                    // through ConvertDashStyle it stays Solid and keeps the default pattern.
                    if (dashStyle != null)
                    {
                        renres.DashStyle = ConvertDashStyle(dashStyle);
                        renres.DashOffset = (float)dashStyle.Offset;
                        var length = dashStyle.Dashes.Length;
                        if (length > 0)
                        {
                            var dashPattern = new float[length];
                            for (int i = 0; i < length; i++)
                            {
                                dashPattern[i] = (float)dashStyle.Dashes[i];
                            }
                            renres.DashPattern = dashPattern;
                        }
                    }
                }
                catch
                {
                    renres.Dispose();
                    throw;
                }
                return renres;
            }
            // A gradient pen uses the GDI+ Pen(Brush) constructor, so it has width 1 and ignores
            // the width and dash style computed above.
            var linearGradientBrush = brush as PlotLinearGradientBrush;
            if (linearGradientBrush != null)
            {
                return new Pen(ConvertBrush(linearGradientBrush, rectangle));
            }

            throw new ArgumentException("Pen type not supported");
        }

        /// <summary>
        /// Finds the color under a shape in opaque mode. The recent-fill queue is copied oldest
        /// first and walked from the end, so the newest intersecting fill wins. It falls back to
        /// white when nothing intersects.
        /// </summary>
        private PlotColor BlendColor(Rectangle rectangle)
        {
            if (_lastFilledRectList != null)
            {
                var rectAndColors = _lastFilledRectList.ToArray();
                for (int index = rectAndColors.Length - 1; index >= 0; index--)
                {
                    var rac = rectAndColors[index];
                    if (rectangle.IntersectsWith(rac.Rect))
                    {
                        return rac.Color;
                    }
                }
            }
            return PlotColor.White;
        }

        /// <summary>
        /// Custom is chosen only when an explicit dash array exists. Otherwise the line is solid.
        /// </summary>
        private static DashStyle ConvertDashStyle(PlotDashStyle dashStyle)
        {
            if ((dashStyle != null) && (dashStyle.Dashes.Length != 0))
            {
                return DashStyle.Custom;
            }
            return DashStyle.Solid;
        }

        /// <summary>
        /// Creates the GDI+ brush for a plot brush over rectangle, which sets the extent of the
        /// gradient and the area for the blend lookup. Any brush other than solid or linear
        /// gradient throws. The caller disposes the result.
        /// </summary>
        private Brush ConvertBrush(PlotBrush brush, Rectangle rectangle)
        {
            var solid = brush as PlotSolidColorBrush;
            if (solid != null)
            {
                if (_supportAlphaBlendLines)
                {
                    return new SolidBrush(ConvertColor(solid.Color));
                }
                return new SolidBrush(ConvertColorNoAlpha(solid.Color, BlendColor(rectangle)));
            }
            var linearGradient = brush as PlotLinearGradientBrush;
            if (linearGradient != null)
            {
                if (_supportAlphaBlendLines)
                {
                    // The gradient runs across rectangle at the brush's angle in degrees.
                    return new LinearGradientBrush(rectangle,
                                                    ConvertColor(linearGradient.Color),
                                                    ConvertColor(linearGradient.GradientColor),
                                                    (float)linearGradient.Angle
                                                );
                }
                //fake pen
                var blendColor = BlendColor(rectangle);

                return new LinearGradientBrush(rectangle,
                                               ConvertColorNoAlpha(linearGradient.Color, blendColor),
                                               ConvertColorNoAlpha(linearGradient.GradientColor, blendColor),
                                               (float)linearGradient.Angle
                                              );
            }
            throw new ArgumentException("Brush type not supported");
        }

        /// <summary>
        /// Direct integer copy of position and size.
        /// </summary>
        private Rectangle ConvertRectangle(PlotRectangle rectangle)
        {
            return new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// Float copy for the exact-rectangle calls.
        /// </summary>
        private RectangleF ConvertRectangleF(PlotRectangleExact rectangle)
        {
            return new RectangleF((float)rectangle.X, (float)rectangle.Y, (float)rectangle.Width, (float)rectangle.Height);
        }

        /// <summary>
        /// Fills with a solid color and records the rectangle and color for later opaque blending.
        /// </summary>
        public void DrawFilledRectangle(PlotColor fillColor, PlotRectangle rectangle)
        {
            using (Brush fillBrush = new SolidBrush(ConvertColor(fillColor)))
            {
                var lastFilledColor = fillColor;
                Rectangle lastFilledRect;
                _graphics.FillRectangle(fillBrush, lastFilledRect = ConvertRectangle(rectangle));
                StackRect(lastFilledColor, lastFilledRect);
            }
        }

        /// <summary>
        /// Returns zero size for null or empty text. Otherwise the provider measures at the given
        /// angle against the live Graphics.
        /// </summary>
        public PlotSize MeasureRotatedString(string text, PlotFont font, float angle, PlotStringFormat format)
        {
            if ((text == null) || (text.Length == 0))
            {
                return new PlotSize(0, 0);
            }
            return _textMetricProvider.MeasureString(text, font, angle, _graphics);
        }

        /// <summary>
        /// Vertical alignment mapping. An unknown value centers.
        /// </summary>
        private StringAlignment ConvertLineAlignment(PlotStringAlignment lineAlignment)
        {
            switch (lineAlignment)
            {
                case PlotStringAlignment.Center:
                    return StringAlignment.Center;
                case PlotStringAlignment.Far:
                    return StringAlignment.Far;
                case PlotStringAlignment.Near:
                    return StringAlignment.Near;
                default:
                    return StringAlignment.Center;
            }
        }

        /// <summary>
        /// Horizontal alignment mapping. Justify has no StringAlignment counterpart and centers, as
        /// do unknown values.
        /// </summary>
        private StringAlignment ConvertAlignment(PlotTextAlignment alignment)
        {
            switch (alignment)
            {
                case PlotTextAlignment.Left:
                    return StringAlignment.Near;
                case PlotTextAlignment.Right:
                    return StringAlignment.Far;
                case PlotTextAlignment.Center:
                    return StringAlignment.Center;
                case PlotTextAlignment.Justify:
                    return StringAlignment.Center;
                default:
                    return StringAlignment.Center;
            }
        }

        /// <summary>
        /// The pen is converted with the line's bounding box, so in opaque mode the blend color
        /// comes from a fill under the segment itself.
        /// </summary>
        public void DrawLine(IPlotPen pen, PlotPoint first, PlotPoint second)
        {
            if (pen != null)
            {
                using (Pen temporaryPen = ConvertPen(pen, RectangleFromPoints(first, second)))
                {
                    _graphics.DrawLine(temporaryPen, ConvertPointF(first), ConvertPointF(second));
                }
            }

        }

        /// <summary>
        /// Integer bounding box of two points, padded by one so that horizontal or vertical
        /// segments still have area. For example, (5,2) and (1,8) give X 1, Y 2, width 5, height 7.
        /// </summary>
        private Rectangle RectangleFromPoints(PlotPoint first, PlotPoint second)
        {
            var x = (int)Math.Min(first.X, second.X);
            var y = (int)Math.Min(first.Y, second.Y);
            var width = 1 + (int)Math.Abs(first.X - second.X);
            var height = 1 + (int)Math.Abs(first.Y - second.Y);
            return new Rectangle
                       {
                           X = x,
                           Y = y,
                           Width = width,
                           Height = height
                       };
        }

        /// <summary>
        /// Bounding box of a point array, with each coordinate truncated to int and one added to
        /// each size. An empty array yields a 1 by 1 box at the origin.
        /// </summary>
        private Rectangle RectangleFromPoints(PointF[] points)
        {
            var first = true;
            int minX = 0, maxX = 0, minY = 0, maxY = 0;
            foreach (var pointF in points)
            {
                if (first)
                {
                    first = false;
                    minX = maxX = (int)pointF.X;
                    minY = maxY = (int)pointF.Y;
                }
                else
                {
                    minX = Math.Min(minX, (int)pointF.X);
                    maxX = Math.Max(maxX, (int)pointF.X);
                    minY = Math.Min(minY, (int)pointF.Y);
                    maxY = Math.Max(maxY, (int)pointF.Y);
                }
            }
            if (first)
            {
                return new Rectangle(0, 0, 1, 1);
            }
            return new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }


        /// <summary>
        /// Same bounding box as the PointF overload, for integer points.
        /// </summary>
        private Rectangle RectangleFromPoints(Point[] points)
        {
            var first = true;
            int minX = 0, maxX = 0, minY = 0, maxY = 0;
            foreach (Point pointF in points)
            {
                if (first)
                {
                    first = false;
                    minX = maxX = pointF.X;
                    minY = maxY = pointF.Y;
                }
                else
                {
                    minX = Math.Min(minX, pointF.X);
                    maxX = Math.Max(maxX, pointF.X);
                    minY = Math.Min(minY, pointF.Y);
                    maxY = Math.Max(maxY, pointF.Y);
                }
            }
            if (first)
            {
                return new Rectangle(0, 0, 1, 1);
            }
            return new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }

        /// <summary>
        /// Draws independent segments as one GDI+ path in which each segment starts a new subpath.
        /// An OverflowException from GDI+, such as one caused by extreme coordinates, skips the
        /// drawing without an error.
        /// </summary>
        public void DrawLines(IPlotPen pen, PlotLine[] lines)
        {
            if (pen != null)
            {
                var convertedLines = ConvertLinesToSimpleGraphicsPath(lines);
                using (Pen temporaryPen = ConvertPen(pen, RectangleFromPoints(convertedLines.Item1)))
                {
                    using (var path = new GraphicsPath(convertedLines.Item1, convertedLines.Item2, FillMode.Winding))
                    {
                        try
                        {
                            _graphics.DrawPath(temporaryPen, path);
                        }
                        catch (OverflowException)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts Lines to PointF[] for GDI+, necessary because lines may not join
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        private Tuple<PointF[], byte[]> ConvertLinesToSimpleGraphicsPath(PlotLine[] lines)
        {
            // Two points per line. Mode 0 is the GDI+ Start type and mode 1 is Line. ConvertPoint
            // truncates each endpoint to whole pixels before it is stored as PointF.
            var validPoints = lines.Length * 2;
            var points = new PointF[validPoints];
            var pointModes = new byte[validPoints];
            int index = 0;
            for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                points[index] = ConvertPoint(lines[lineIndex].From);
                pointModes[index++] = 0;
                points[index] = ConvertPoint(lines[lineIndex].To);
                pointModes[index++] = 1;
            }
            return new Tuple<PointF[], byte[]>(points, pointModes);
        }

        /// <summary>
        /// A non-null brush forces every figure to be filled whatever its IsFilled flag, and the
        /// figure bounds drive the gradient and blend lookup.
        /// </summary>
        public void DrawPathGeometry(PlotBrush brush, IPlotPen pen, PlotPathGeometry path)
        {
            var alwaysFill = brush != null;
            DrawPathGeometry(brush, pen, path, path.CalculateBounds(), alwaysFill);
        }

        /// <summary>
        /// The fill comes before the outline so the stroke is painted on top. With the default
        /// alwaysFill of false, only figures marked IsFilled are filled.
        /// </summary>
        protected void DrawPathGeometry(PlotBrush brush, IPlotPen pen, PlotPathGeometry path, PlotRectangle rect, bool alwaysFill = false)
        {
            var bounds = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
            if (brush != null)
            {
                FillPathGeometry(brush, path, bounds, alwaysFill);
            }
            if (pen != null)
            {
                OutlinePathGeometry(pen, path, bounds);
            }
        }

        /// <summary>
        /// Strokes each figure separately. Straight parts are drawn as a GDI+ path. Curve point
        /// lists are drawn as cardinal splines through their points, closed when the figure is
        /// closed, with anti-aliasing switched on for the curves only.
        /// </summary>
        private void OutlinePathGeometry(IPlotPen pen, PlotPathGeometry path, Rectangle rectangle)
        {
            using (Pen temporaryPen = ConvertPen(pen, rectangle))
            {
                foreach (PlotPathFigure plotPathFigure in path.Figures)
                {
                    var sortTuple = MakeGraphicsPath(plotPathFigure);
                    var points = sortTuple.Item1;
                    //don't convert to GDI path points needed
                    if (points.Length > 0 || sortTuple.Item3.Count > 0)
                    {
                        //now convert to
                        using (var gdiPath = points.Length > 0 ? new GraphicsPath(points, sortTuple.Item2) : new GraphicsPath())
                        {
                            gdiPath.FillMode = FillMode.Winding;
                            var pathAndCurves = new PathAndCurves
                            {
                                Path = gdiPath,
                                Curves = sortTuple.Item3
                            };
                            try
                            {
                                if (points.Length > 0)
                                    _graphics.DrawPath(temporaryPen, pathAndCurves.Path);
                                var curves = pathAndCurves.Curves;
                                var oldSmooth = _graphics.SmoothingMode;
                                _graphics.SmoothingMode = SmoothingMode.AntiAlias;
                                foreach (var curve in curves)
                                {
                                    if (plotPathFigure.IsClosed)
                                        _graphics.DrawClosedCurve(temporaryPen, curve);
                                    else
                                        _graphics.DrawCurve(temporaryPen, curve);
                                }
                                _graphics.SmoothingMode = oldSmooth;
                            }
                            catch (OverflowException)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges every selected figure into one GDI+ path and fills it with the Alternate rule, so
        /// overlapping figures leave holes where they overlap an even number of times. Curve point
        /// lists are filled as straight polylines, not splines.
        /// </summary>
        private void FillPathGeometry(PlotBrush brush, PlotPathGeometry path, Rectangle rectangle, bool alwaysFill = false)
        {
            var convertedPointsList = new List<ConvertedPoints>();
            using (Brush solidBrush = ConvertBrush(brush, rectangle))
            {
                foreach (PlotPathFigure plotPathFigure in path.Figures)
                {
                    if (plotPathFigure.IsFilled || alwaysFill)
                    {
                        var convertedPoints = MakeGraphicsPath(plotPathFigure);
                        convertedPointsList.Add(new ConvertedPoints { Points = convertedPoints.Item1, PointModes = convertedPoints.Item2, CurvePoints = convertedPoints.Item3 });
                    }
                }
                //create all points in one gps path
                var validPoints = 0;
                //first gather points
                foreach (var cp in convertedPointsList)
                {
                    var smoothPoints = cp.CurvePoints;
                    if (smoothPoints.Count > 0)
                    {
                        foreach (var smt in smoothPoints.ToArray())
                        {
                            validPoints += smt.Length;
                        }
                    }
                    validPoints += cp.Points.Length;
                }
                var points = new PointF[validPoints];
                var pointModes = new Byte[validPoints];
                var index = 0;
                //now copy
                foreach (var cp in convertedPointsList)
                {
                    var smoothPoints = cp.CurvePoints;
                    if (smoothPoints.Count > 0)
                    {
                        foreach (var smt in smoothPoints.ToArray())
                        {
                            var count = smt.Length;
                            // Each curve array becomes its own subpath: the first point is marked
                            // Start and the rest Line.
                            if (count > 0)
                            {
                                Array.Copy(smt, 0, points, index, count);
                                pointModes[index] = 0;
                                for (int i = 1; i < count; i++)
                                    pointModes[index + i] = 1;
                                index += count;
                            }

                        }
                    }
                    // Straight points keep the modes from MakeGraphicsPath, which already open
                    // with a Start.
                    var pls = cp.Points;
                    if (pls.Length > 0)
                    {
                        for (int i = index; i < index + pls.Length; i++)
                        {
                            var j = i - index;
                            var pt = pls[j];
                            points[i] = new PointF(pt.X, pt.Y);
                            pointModes[i] = cp.PointModes[j];
                        }
                        index += pls.Length;
                    }
                }
                try
                {
                    // No fill call is made when there are no selected figures, or when they
                    // contain no points.
                    if (points.Length > 0)
                    {
                        using (var gdiPath = new GraphicsPath(points, pointModes))
                        {
                            gdiPath.FillMode = FillMode.Alternate;
                            _graphics.FillPath(solidBrush, gdiPath);
                        }
                    }
                }
                catch (OverflowException)
                {
                }
            }
        }



        /// <summary>
        /// Splits a figure into a straight-line point list with GDI+ point types, plus a list of
        /// curve point arrays. A figure with both line and Bezier segments puts everything into the
        /// straight list so that the pieces join into one outline. A figure with only lines fills
        /// the straight list. A figure with only Bezier segments fills just the curve list.
        /// </summary>
        private Tuple<PointF[], byte[], List<PointF[]>> MakeGraphicsPath(PlotPathFigure plotPathFigure)
        {
            var smoothedPoints = new List<PointF[]>();
            var segments = plotPathFigure.Segments;
            var validSegments = segments.Count;
            var gdiPoints = new List<PointF>(validSegments + 1);//enoug for lines + first
            var pointTypes = new List<byte>(validSegments + 1);
            var hasLineSegments = false;
            var hasSmoothLineSegments = false;

            for (int index = 0; index < validSegments; index++)
            {
                var currSeg = segments[index];
                if (currSeg is PlotLineSegment) hasLineSegments = true;
                if (currSeg is PlotPolyBezierSegment) hasSmoothLineSegments = true;
            }
            if (hasSmoothLineSegments && hasLineSegments)
            {
                //the idea is to connect line segments into one path so they unite
                for (int index = 0; index < validSegments; index++)
                {
                    var currSeg = segments[index];
                    var pLineSegment = currSeg as PlotLineSegment;
                    if (pLineSegment != null)
                    {
                        gdiPoints.Add(ConvertPointF(pLineSegment.PathPoint));
                        // A line segment marked IsLine continues the current subpath, and any
                        // other line segment starts a new one at its point.
                        var pathPointType = pLineSegment.IsLine ? PathPointType.Line : PathPointType.Start;
                        pointTypes.Add((byte)pathPointType);
                    }
                    else
                    {
                        var pathArc = currSeg as PlotPolyBezierSegment;
                        if ((pathArc != null) && (pathArc.Points.Length > 0))
                        {
                            // In the mixed case, Bezier control points are appended as plain line
                            // points, so they draw as a polyline and not as a curve.
                            foreach (PlotPoint point in pathArc.Points)
                            {
                                pointTypes.Add((byte)PathPointType.Line);
                                gdiPoints.Add(ConvertPointF(point));
                            }
                        }
                    }
                }
                
            }
            else
            {

                if (hasLineSegments)
                {
                    for (int index = 0; index < validSegments; index++)
                    {
                        var pathLine = segments[index] as PlotLineSegment;
                        if (pathLine != null)
                        {
                            gdiPoints.Add(ConvertPointF(pathLine.PathPoint));
                            var pathPointType = pathLine.IsLine ? PathPointType.Line : PathPointType.Start;
                            pointTypes.Add((byte)pathPointType);
                        }
                    }
                }
                else
                {
                    for (int index = 0; index < validSegments; index++)
                    {
                        var pathArc = segments[index] as PlotPolyBezierSegment;
                        if ((pathArc != null) && (pathArc.Points.Length > 0))
                        {
                            PlotPoint[] plotPoints = pathArc.Points;
                            // Only the Bezier-only case builds separate curve arrays. Segments
                            // with no points add nothing.
                            var pointIndex = plotPoints.Length;
                            if (pointIndex > 0)
                            {
                                var pts = new PointF[pointIndex];
                                for (int index2 = 0; index2 < pointIndex; index2++)
                                {
                                    pts[index2] = ConvertPointF(plotPoints[index2]);
                                }
                                smoothedPoints.Add(pts);
                            }
                        }
                    }
                }
            }

            byte[] pointModes;
            PointF[] points;
            //if first point is no line add asnother one
            if (pointTypes.Count > 0)
            {
                // Type 0 is the GDI+ Start type. If the first collected point is not a Start, the
                // figure's StartPoint is put in front as one. For example, StartPoint (0,0)
                // followed by lines to (5,0) and (5,5) gives points (0,0),(5,0),(5,5) with modes
                // 0,1,1.
                if (pointTypes[0] == 0)
                {
                    pointModes = new byte[pointTypes.Count];
                    points = new PointF[pointTypes.Count];
                    for (int index = 0; index < pointTypes.Count; index++)
                    {
                        pointModes[index] = pointTypes[index];
                        points[index] = gdiPoints[index];
                    }
                }
                else
                {
                    pointModes = new byte[pointTypes.Count + 1];
                    points = new PointF[pointTypes.Count + 1];
                    pointModes[0] = 0;
                    points[0] = ConvertPointF(plotPathFigure.StartPoint);
                    for (int index = 0; index < pointTypes.Count; index++)
                    {
                        pointModes[index + 1] = pointTypes[index];
                        points[index + 1] = gdiPoints[index];
                    }
                }
            }
            else
            {
                // A figure with no straight points returns empty arrays, which callers test for
                // before building a GDI+ path.
                pointModes = new byte[0];
                points = new PointF[0];
            }
            return new Tuple<PointF[], byte[], List<PointF[]>>(points, pointModes, smoothedPoints);
        }

        /// <summary>
        /// Draws text rotated by angle degrees around (x, y), aligned by format. In the opaque mode
        /// it is queued with the same data for WriteDelayedText.
        /// </summary>
        public void DrawRotatedString(string text,
                                      PlotFont font,
                                      float angle,
                                      float x,
                                      float y,
                                      PlotBrush brush,
                                      PlotStringFormat format)
        {
            if (_supportAlphaBlendLines)    //does not matter for strings, we can do it now
            {
                var oldSmooth = _graphics.SmoothingMode;
                Font dfont = _textMetricProvider.ConvertFont(font);
                using (var sf = new StringFormat())
                {
                    sf.Alignment = ConvertAlignment(format.Alignment);
                    sf.LineAlignment = ConvertLineAlignment(format.LineAlignment);
                    using (Brush draaaBrush = ConvertBrush(brush))
                    {
                        // The graphics state is saved so that the rotation matrix, which replaces
                        // the current transform, is undone after this string.
                        var render = _graphics.Save();
                        using (var matrix = new Matrix())
                        {
                            matrix.RotateAt(angle, new PointF(x, y), MatrixOrder.Append);
                            _graphics.Transform = matrix;
                            _graphics.DrawString(text, dfont, draaaBrush, x, y, sf);
                        }
                        _graphics.Restore(render);
                    }
                }
                _graphics.SmoothingMode = oldSmooth;
            }
            else
            {
                //we need to do this at the end as older painters will first paint the pen then the brush 
                _delayedTexts.Add(new DelayedText { IsRotated = true, Angle = angle, Format = format, Text = text, TheFont = font, X = x, Y = y, TheBrush = brush });
            }
        }

        /// <summary>
        /// Fast polygon path for pens made by CreatePen. The fill and stroke each build their own
        /// integer path from the first validPoints points. A pen that is not an EmfRenderPen draws
        /// no stroke.
        /// </summary>
        public void DrawFastFigure(PlotBrush brush, Interfaces.IRenderPen pen, PlotPoint[] points, int validPoints, bool strokeAsBrush, bool closeFigure = false)
        {
            if (brush != null)
            {
                using (Brush solidBrush = ConvertBrush(brush))
                {
                    var converted = ConvertSimpleGraphicsPath(points, validPoints, closeFigure);
                    using (var path = new GraphicsPath(converted.Item1, converted.Item2, FillMode.Winding))
                    {
                        // CloseFigure joins the last point back to the first for the fill, in
                        // addition to the copied closing point.
                        if (closeFigure)
                            path.CloseFigure();
                        try
                        {
                            _graphics.FillPath(solidBrush, path);
                        }
                        catch (OverflowException)
                        {
                        }
                    }
                }
            }
            var drawPen = (pen as EmfRenderPen)?.ConvertedPen;
            if (drawPen != null)
            {
                var converted = ConvertSimpleGraphicsPath(points, validPoints, closeFigure);
                using (var path = new GraphicsPath(converted.Item1, converted.Item2, FillMode.Winding))
                {
                    try
                    {
                        _graphics.DrawPath(drawPen, path);
                    }
                    catch (OverflowException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Same fast polygon drawing with a plot pen that is converted for this call. The pen's
        /// blend area is the bounding box of the converted points.
        /// </summary>
        public void DrawFastFigure(PlotBrush brush, IPlotPen pen, PlotPoint[] points, int validPoints, bool isFilled, bool closeFigure = false)
        {
            if (brush != null)
            {
                using (Brush solidBrush = ConvertBrush(brush))
                {
                    var converted = ConvertSimpleGraphicsPath(points, validPoints, closeFigure);
                    using (var path = new GraphicsPath(converted.Item1, converted.Item2, FillMode.Winding))
                    {
                        if(closeFigure)
                            path.CloseFigure();
                        try
                        {
                            _graphics.FillPath(solidBrush, path);
                        }
                        catch (OverflowException)
                        {
                        }
                    }
                }
            }
            if (pen != null)
            {
                var convertedfinal = ConvertSimpleGraphicsPath(points, validPoints, closeFigure);

                using (var drawPen = ConvertPen(pen, RectangleFromPoints(convertedfinal.Item1)))
                {
                    using (var path = new GraphicsPath(convertedfinal.Item1, convertedfinal.Item2, FillMode.Winding))
                    {
                        try
                        {
                            _graphics.DrawPath(drawPen, path);
                        }
                        catch (OverflowException)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the first validPoints points to whole-pixel integer points in one open subpath,
        /// adding a copy of the first point when closeFigure is set. For example, 3 points with
        /// closing give 4 points typed Start, Line, Line, Line. validPoints must be at least one
        /// when not closing, since index 0 is always written.
        /// </summary>
        private Tuple<Point[], byte[]> ConvertSimpleGraphicsPath(PlotPoint[] points, int validPoints, bool closeFigure)
        {
            var final = validPoints;
            if (closeFigure)
                final++;
            var convertedPoints = new Point[final];
            var convertedPointTypes = new byte[final];
            for (int index = 0; index < validPoints; index++)
            {
                convertedPoints[index] = ConvertPoint(points[index]);
                convertedPointTypes[index] = (byte)PathPointType.Line;
            }
            if (closeFigure)
            {
                convertedPoints[validPoints] = convertedPoints[0];
                convertedPointTypes[validPoints] = (byte)PathPointType.Line;
            }
            convertedPointTypes[0] = (byte)PathPointType.Start;
            return new Tuple<Point[], byte[]>(convertedPoints, convertedPointTypes);
        }

        /// <summary>
        /// Fills and then outlines an integer rectangle. The fill is recorded for opaque blending,
        /// and a non-solid brush is recorded as white. The outline pen uses the default 100 by 100
        /// blend area, not the rectangle.
        /// </summary>
        public void DrawRectangle(PlotBrush brush, IPlotPen pen, PlotRectangle rect)
        {
            if (brush != null)
            {
                using (System.Drawing.Brush effective = ConvertBrush(brush))
                {
                    var lastFilledColor = ((brush as PlotSolidColorBrush)?.Color) ?? PlotColor.White;
                    Rectangle lastFilledRect;
                    _graphics.FillRectangle(effective, lastFilledRect = ConvertRectangle(rect));
                    StackRect(lastFilledColor, lastFilledRect);
                }
            }
            if (pen != null)
            {
                using (Pen effectivePen = ConvertPen(pen))
                {
                    _graphics.DrawRectangle(effectivePen, ConvertRectangle(rect));
                }
            }
        }

        /// <summary>
        /// Float-precision rectangle. Its fill is not recorded in the recent-fill queue, so later
        /// opaque-blend lookups do not see it.
        /// </summary>
        public void DrawRectangleExact(PlotBrush brush, IPlotPen pen, PlotRectangleExact rect)
        {
            if (brush != null)
            {
                using (Brush effective = ConvertBrush(brush))
                {
                    _graphics.FillRectangle(effective, ConvertRectangleF(rect));
                }
            }
            if (pen != null)
            {
                using (Pen effectivePen = ConvertPen(pen))
                {
                    var rcF = ConvertRectangleF(rect);
                    _graphics.DrawRectangle(effectivePen, rcF.X, rcF.Y, rcF.Width, rcF.Height);
                }

            }
        }

        /// <summary>
        /// point is the center and the axes are the full width and height. For example, center
        /// (10,10) with axes 4 and 6 gives the box x 8, y 7, 4 by 6. Only a pen from CreatePen
        /// draws the outline.
        /// </summary>
        public void DrawEllipse(PlotBrush brush, IRenderPen pen, PlotPoint point, double horizontalAxis, double verticalAxis)
        {
            var x = (float)(point.X - horizontalAxis / 2);
            var y = (float)(point.Y - verticalAxis / 2);
            if (brush != null)
            {
                using (Brush effective = ConvertBrush(brush))
                {
                    _graphics.FillEllipse(effective, x, y, (float)horizontalAxis, (float)verticalAxis);
                }
            }
            var converted = (pen as EmfRenderPen);
            if (converted != null)
            {
                var effectivePen = converted.ConvertedPen;
                _graphics.DrawEllipse(effectivePen, x, y, (float)horizontalAxis, (float)verticalAxis);
            }
        }

        /// <summary>
        /// Uses the same fixed 100 by 100 origin rectangle as the one-argument ConvertPen, for
        /// gradient extent and blend lookup.
        /// </summary>
        private Brush ConvertBrush(PlotBrush brush)
        {
            return ConvertBrush(brush, new Rectangle(0, 0, 100, 100));
        }

        /// <summary>
        /// Draws unformatted text at (x, y) right away, or queues it in the opaque mode.
        /// </summary>
        public void DrawText(string text, PlotFont font, PlotBrush textBrush, double x, double y)
        {
            //we need to do this at the end as older painters will first paint the pen then the brush 
            if (_supportAlphaBlendLines)
            {
                using (Brush drawingBrush = ConvertBrush(textBrush))
                {
                    _graphics.DrawString(text, _textMetricProvider.ConvertFont(font), drawingBrush, (float)x, (float)y);
                }
            }
            else
            {
                _delayedTexts.Add(new DelayedText { Text = text, TheFont = font, TheBrush = textBrush, X = (float)x, Y = (float)y });
            }
        }

        /// <summary>
        /// Text waiting for WriteDelayedText. It is filled only when alpha blending is off and is
        /// read only during Dispose.
        /// </summary>
        private readonly List<DelayedText> _delayedTexts = new List<DelayedText>();
        /// <summary>
        /// The last three filled rectangles with their colors, oldest first, used by BlendColor.
        /// </summary>
        private Queue<RectAndColor> _lastFilledRectList = new Queue<RectAndColor>();

        /// <summary>
        /// Everything needed to replay one text call later. IsRotated and IsAligned choose how
        /// WriteDelayedText formats it.
        /// </summary>
        private class DelayedText
        {
            public string Text { get; set; }
            public PlotFont TheFont { get; set; }
            public PlotBrush TheBrush { get; set; }
            public float X { get; set; }
            public float Y { get; set; }

            public bool IsRotated { get; set; }

            public float Angle { get; set; }

            public PlotStringFormat Format { get; set; }

            public bool IsAligned { get; set; }
        }

        /// <summary>
        /// One recorded fill: the area and the plot color that went into it.
        /// </summary>
        private class RectAndColor
        {
            public Rectangle Rect { get; set; }
            public PlotColor Color { get; set; }
        }

        /// <summary>
        /// Saves the state and then narrows the current clip to its intersection with the
        /// rectangle, so nested clips can only shrink the drawable area. PopClip undoes it.
        /// </summary>
        public void PushClip(PlotRectangle clipGeometry)
        {
            _graphicStates.Push(_graphics.Save());
            Region clipRegion = _graphics.Clip;
            Rectangle rectangle = ConvertRectangle(clipGeometry);
            clipRegion.Intersect(rectangle);
            _graphics.Clip = clipRegion;
        }

        /// <summary>
        /// Restores the most recently pushed state of any kind. It does nothing when the stack is
        /// empty.
        /// </summary>
        public void PopClip()
        {
            if (_graphicStates.Count > 0)
            {
                _graphics.Restore(_graphicStates.Pop());
            }
        }

        /// <summary>
        /// Measures the tight bounds of all characters through a character range over a 10000 by
        /// 10000 layout area, which for typical text avoids wrapping. Null or empty text gives zero
        /// size.
        /// </summary>
        public PlotSize MeasureStringExact(string text, PlotFont font)
        {
            Font dfont = _textMetricProvider.ConvertFont(font);
            if (string.IsNullOrEmpty(text))
            {
                return new PlotSize(0, 0);
            }
            var range = new CharacterRange[]{new CharacterRange(0, text.Length)};
            var layoutRect = new RectangleF(0, 0, 10000, 10000);
            using (var sf = new StringFormat())
            {
                sf.SetMeasurableCharacterRanges(range);
                var stringBounds = _graphics.MeasureCharacterRanges(text, dfont, layoutRect, sf);
                var bounds = stringBounds[0].GetBounds(_graphics);
                return new PlotSize(bounds.Width, bounds.Height);
            }
        }

        /// <summary>
        /// Draws text with horizontal alignment relative to x. In the opaque mode it is queued with
        /// IsAligned so WriteDelayedText applies the same alignment.
        /// </summary>
        public void DrawText(string text, PlotFont font, PlotBrush textBrush, int x, int y, PlotTextAlignment alignment)
        {
            if (_supportAlphaBlendLines)
            {
                using (Brush drawingBrush = ConvertBrush(textBrush))
                {
                    using (var sf = new StringFormat())
                    {
                        sf.Alignment = ConvertAlignment(alignment);
                        _graphics.DrawString(text, _textMetricProvider.ConvertFont(font), drawingBrush, x, y, sf);
                    }
                }
            }
            else
            {
                _delayedTexts.Add(new DelayedText { Text = text, TheFont = font, TheBrush = textBrush, X = x, Y = y, Format = new PlotStringFormat { Alignment = alignment }, IsAligned = true });
            }
        }

        /// <summary>
        /// Saves the state, then turns on anti-aliasing with high-quality source-over compositing
        /// until the matching Pop.
        /// </summary>
        public void PushSmooth()
        {
            _graphicStates.Push(_graphics.Save());
            _graphics.CompositingMode = CompositingMode.SourceOver;
            _graphics.CompositingQuality = CompositingQuality.HighQuality;
            _graphics.SmoothingMode = SmoothingMode.AntiAlias;
        }

        public void PopSmooth()
        {
            if (_graphicStates.Count > 0)
            {
                _graphics.Restore(_graphicStates.Pop());
            }
        }

        /// <summary>
        /// Saves the state, then selects bicubic image scaling for smooth and nearest-neighbor for
        /// sharp pixels.
        /// </summary>
        public void PushInterpolation(bool smooth)
        {
            _graphicStates.Push(_graphics.Save());
            _graphics.InterpolationMode = smooth ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
        }

        public void PopInterpolation()
        {
            if (_graphicStates.Count > 0)
            {
                _graphics.Restore(_graphicStates.Pop());
            }
        }

        /// <summary>
        /// Pen converted once from a plot pen with the default blend area and reused across draw
        /// calls. Disposing it releases the GDI+ pen, and the plot properties are read through from
        /// the wrapped pen.
        /// </summary>
        private class EmfRenderPen : IRenderPen
        {
            public EmfRenderPen(IPlotPen pen, GdiPlusRender owner)
            {
                InitialPen = pen;
                ConvertedPen = owner.ConvertPen(pen);
            }
            private IPlotPen InitialPen { get; }

            public Pen ConvertedPen { get; }

            public void Dispose()
            {
                ConvertedPen?.Dispose();
            }

            public PlotBrush Brush => InitialPen.Brush;
            public double Width => InitialPen.Width;
            public PlotDashStyle DashStyle => InitialPen.DashStyle;
        }

        /// <summary>
        /// The caller owns the returned pen and must dispose it. Only pens made here are accepted
        /// by the IRenderPen draw overloads.
        /// </summary>
        public IRenderPen CreatePen(IPlotPen pen)
        {
            return new EmfRenderPen(pen, this);
        }

        /// <summary>
        /// Casts the pen directly, so a pen from another source throws InvalidCastException. The
        /// endpoints are truncated to whole pixels.
        /// </summary>
        public void DrawLine(IRenderPen pen, PlotPoint first, PlotPoint second)
        {
            _graphics.DrawLine(((EmfRenderPen)pen).ConvertedPen, ConvertPoint(first), ConvertPoint(second));
        }

        /// <summary>
        /// Same fill-and-record behavior as the plot-pen overload, but the outline uses the
        /// pre-converted pen.
        /// </summary>
        public void DrawRectangle(PlotBrush brush, IRenderPen pen, PlotRectangle rect)
        {
            if (brush != null)
            {
                using (System.Drawing.Brush effective = ConvertBrush(brush))
                {
                    var lastFilledColor = ((brush as PlotSolidColorBrush)?.Color) ?? PlotColor.White;
                    Rectangle lastFilledRect;
                    _graphics.FillRectangle(effective, lastFilledRect = ConvertRectangle(rect));
                    StackRect(lastFilledColor, lastFilledRect);
                }
            }
            if (pen != null)
            {
                _graphics.DrawRectangle(((EmfRenderPen)pen).ConvertedPen, ConvertRectangle(rect));
            }
        }

        /// <summary>
        /// Keeps a sliding window of the three most recent fills. For example, after a fourth fill
        /// the first one is dropped.
        /// </summary>
        private void StackRect(PlotColor lastFilledColor, Rectangle lastFilledRect)
        {
            if (_lastFilledRectList == null)
            {
                _lastFilledRectList = new Queue<RectAndColor>();
            }
            
            _lastFilledRectList.Enqueue(new RectAndColor()
            {
                Rect = lastFilledRect,
                Color = lastFilledColor
            });
            if (_lastFilledRectList.Count > 3)
            {
                _lastFilledRectList.Dequeue();
            }
        }

        /// <summary>
        /// No adjustment is made here, so Push and Pop sharp-line calls leave the graphics state as
        /// it is.
        /// </summary>
        public void PushSharpLineFix()
        {
            //not needed on windows :(
        }

        public void PopSharpLineFix()
        {
            //not needed on windows :(
        }

        #endregion

        /// <summary>
        /// Per-figure result of MakeGraphicsPath kept until FillPathGeometry merges all figures.
        /// </summary>
        private class ConvertedPoints
        {
            public PointF[] Points { get; set; }
            public Byte[] PointModes { get; set; }
            public List<PointF[]> CurvePoints { get; set; }
        }
        /// <summary>
        /// A straight-line GDI+ path paired with the curve point lists of the same figure.
        /// </summary>
        private class PathAndCurves
        {
            public GraphicsPath Path { get; set; }
            public List<PointF[]> Curves { get; set; }
        }
    }
}
