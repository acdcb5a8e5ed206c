using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Text measuring and drawing for the plots. MeasureStringExact gives the size of the drawn
    /// glyphs of a string, without the padding that Graphics.MeasureString adds. An instance
    /// draws one label line whose part after the delimiter is written in the small font (small
    /// text); the line starts at (Xstart, Ystart), is centred in maxPixels when asked, and runs
    /// upwards when rotated.
    /// </summary>
    internal class EnhancedStringDisplay
    {
        private readonly string _splitAt;
        private readonly Graphics _graphics;
        private readonly int _maxPixels;
        private readonly bool _centre;
        private readonly bool _rotated;
        private readonly Font _smallFont;

        public EnhancedStringDisplay(string text, string splitAt, Graphics graphics, int maxPixels, int lineHeight, int lines,
            bool drawing, bool formula, int offset, bool centre, bool rotated, bool useSmallFont, Font smallFont, bool display)
        {
            _splitAt = splitAt;
            _graphics = graphics;
            _maxPixels = maxPixels;
            _centre = centre;
            _rotated = rotated;
            _smallFont = useSmallFont ? smallFont : null;
        }

        public Font StringFont { get; set; }

        public int Xstart { get; set; }

        public int Ystart { get; set; }

        /// <summary>
        /// The exact size of text in font: the bounds of its character range under a typographic
        /// format. An empty or null text measures as zero width at the font's height.
        /// </summary>
        public static SizeF MeasureStringExact(Graphics graphics, string text, Font font)
        {
            if (graphics == null || font == null)
            {
                return SizeF.Empty;
            }

            if (string.IsNullOrEmpty(text))
            {
                return new SizeF(0, font.GetHeight(graphics));
            }

            using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                format.SetMeasurableCharacterRanges(new[] { new CharacterRange(0, text.Length) });
                RectangleF layout = new RectangleF(0, 0, 100000, 100000);
                Region[] regions = graphics.MeasureCharacterRanges(text, font, layout, format);
                RectangleF bounds = regions.Length > 0 ? regions[0].GetBounds(graphics) : RectangleF.Empty;
                foreach (Region region in regions)
                {
                    region.Dispose();
                }

                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    return graphics.MeasureString(text, font, new PointF(0, 0), format);
                }

                return new SizeF(bounds.Width, bounds.Height);
            }
        }

        /// <summary>The drawn width of text: the main part in StringFont, the small text in the small font.</summary>
        public float GetStringLength(string text)
        {
            string main, small;
            Split(text, out main, out small);
            float width = MeasureStringExact(_graphics, main, StringFont).Width;
            if (small.Length > 0)
            {
                width += MeasureStringExact(_graphics, small, _smallFont ?? StringFont).Width;
            }

            return width;
        }

        /// <summary>Draws text with the brush.</summary>
        public void Display(string text, Brush brush)
        {
            if (_graphics == null || StringFont == null || brush == null)
            {
                return;
            }

            string main, small;
            Split(text, out main, out small);
            float width = GetStringLength(text);
            float shift = _centre && _maxPixels > 0 ? Math.Max(0, (_maxPixels - width) / 2) : 0;
            GraphicsState state = _graphics.Save();
            _graphics.TranslateTransform(Xstart, Ystart);
            if (_rotated)
            {
                _graphics.RotateTransform(-90);
            }

            using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
            {
                _graphics.DrawString(main, StringFont, brush, shift, 0, format);
                if (small.Length > 0)
                {
                    float mainWidth = MeasureStringExact(_graphics, main, StringFont).Width;
                    float drop = StringFont.GetHeight(_graphics) - (_smallFont ?? StringFont).GetHeight(_graphics);
                    _graphics.DrawString(small, _smallFont ?? StringFont, brush, shift + mainWidth, Math.Max(0, drop), format);
                }
            }

            _graphics.Restore(state);
        }

        private void Split(string text, out string main, out string small)
        {
            text = text ?? string.Empty;
            int at = string.IsNullOrEmpty(_splitAt) ? -1 : text.IndexOf(_splitAt, StringComparison.Ordinal);
            if (at < 0)
            {
                main = text;
                small = string.Empty;
                return;
            }

            main = text.Substring(0, at);
            small = text.Substring(at + _splitAt.Length);
        }
    }
}
