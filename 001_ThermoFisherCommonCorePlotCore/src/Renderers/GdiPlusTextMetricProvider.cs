using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore.Renderers
{
    /// <summary>
    ///     Class implements <c>ITextMetricProvider</c> using GDI+.
    /// </summary>
    public class GdiPlusTextMetricProvider : ITextMetricProvider, IDisposable
    {
        /// <summary>   
        ///     Gets or sets the gdi to bowser scale.
        /// </summary>
        ///
        /// <value>
        ///     The gdi to bowser scale.
        /// </value>
        public double GdiToBrowserScale { get; set; } = 1.0;
        private readonly Bitmap _bitmap;
        private readonly Dictionary<string, Font> _fontDictionary;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public GdiPlusTextMetricProvider(bool cacheFonts = true)
        {
            // The 1x1 bitmap exists only as a drawing surface for measurement.
            _bitmap = new Bitmap(1, 1);
            _fontDictionary = cacheFonts ? new Dictionary<string, Font>() : null;
        }

        /// <summary>
        ///     Finalizer. Dispose() was not called
        /// </summary>
        ~GdiPlusTextMetricProvider()
        {
            Dispose(false);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Dispose(bool disposing) executes in two distinct scenarios.
        ///     If disposing equals true, the method has been called directly
        ///     or indirectly by a user's code. Managed and unmanaged resources
        ///     can be disposed.
        ///     If disposing equals false, the method has been called by the
        ///     runtime from inside the finalizer and you should not reference
        ///     other objects. Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path nothing is released here.
            if (disposing)
            {
                if (_fontDictionary != null)
                {
                    foreach (var font in _fontDictionary.Values)
                        font.Dispose();
                    _fontDictionary.Clear();
                }

                _bitmap.Dispose();
            }
        }

        /// <inheritdoc />
        public Font ConvertFont(PlotFont plotFont)
        {
            // Fonts with equal keys share one cached Font.
            if (_fontDictionary == null || !_fontDictionary.TryGetValue(plotFont.Key, out var font))
            {
                var fontType = plotFont.Face;
                // FontStyle has no oblique, so oblique maps to italic. Weights up to Medium stay
                // regular.
                var style = (fontType.Style == PlotFontStyles.Italic) || (fontType.Style == PlotFontStyles.Oblique) ? FontStyle.Italic : FontStyle.Regular;
                if (fontType.Weight > PlotFontWeights.Medium)
                    style |= FontStyle.Bold;
                font = new Font(fontType.FontFamily, (float)plotFont.Size, style, GraphicsUnit.Point);
                _fontDictionary?.Add(plotFont.Key, font);
            } 
            return font;
        }


        /// <inheritdoc />
        public PlotSize MeasureString(string text, PlotFont font, double angle, bool exactMeasure)
        {
            // Null or empty text measures 0 by 0 without creating a Graphics.
            if (string.IsNullOrEmpty(text))
            {
                return new PlotSize(0, 0);
            }
            using (var graphics = Graphics.FromImage(_bitmap))
            {
                return MeasureString(text, font, angle, graphics);
            }
        }

        /// <inheritdoc />
        public PlotSize MeasureString(string text, PlotFont font, double angle, Graphics graphics)
        {
            float w, h;

            using (var format = new StringFormat(StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip))
            {

                // The layout box is only an upper bound. NoWrap and NoClip keep the text on one
                // line and unclipped, so the measured bounds are those of the text itself.
                var rect = new RectangleF(0, 0, 10000, 10000);
                // A single range covering the whole string means ranges[0] holds the bounds of the
                // full text.
                format.SetMeasurableCharacterRanges(new[] { new CharacterRange(0, text.Length) });
                var textFont = ConvertFont(font);
                var ranges = graphics.MeasureCharacterRanges(text, textFont, rect, format);
                // Without a cache this call owns the font and releases it. With a cache the
                // dictionary owns it until Dispose.
                if (_fontDictionary == null)
                    textFont.Dispose();
                rect = ranges[0].GetBounds(graphics);
                w = rect.Width;
                h = rect.Height;
            }
            if (angle != 0)
            {
                var mins = new[]
                {
                    new PointF(0, 0),
                    new PointF(w, 0),
                    new PointF(w, h),
                    new PointF(0, h)
                };
                using (var transformMatrix = new Matrix())
                {
                    // Rotates the four corners about the origin and takes their bounding box. For
                    // example, a 10 by 2 box at 90 degrees gives corners (0,0), (0,10), (-2,10)
                    // and (-2,0), so the size is 2 by 10.
                    transformMatrix.RotateAt((float)angle, mins[0]);
                    transformMatrix.TransformPoints(mins);
                    w = mins.Max(p => p.X) - mins.Min(p => p.X);
                    h = mins.Max(p => p.Y) - mins.Min(p => p.Y);
                }
            }

            // Scaling is applied after rotation, to both extents.
            return new PlotSize(w * GdiToBrowserScale, h * GdiToBrowserScale);
        }
    }
}
