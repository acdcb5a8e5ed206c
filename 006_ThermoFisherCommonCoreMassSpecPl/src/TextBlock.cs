using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A block of text items for a plot heading or legend: a width in characters, a number of
    /// rows, and items placed at a character column (or centred, column -1002) on a row.
    /// </summary>
    public class TextBlock
    {
        /// <summary>The column value that centres an item across the block.</summary>
        public const double Centred = -1002.0;

        private readonly List<Item> _items = new List<Item>();

        private class Item
        {
            public string Text;
            public double Column;
            public double Row;
            public Color Color;
            public bool Bold;
            public bool Appended;
        }

        public TextBlock(float widthInCharacters, float lines, Font font)
        {
            WidthInCharacters = widthInCharacters;
            Lines = lines;
            Font = font;
        }

        public float WidthInCharacters { get; private set; }

        public float Lines { get; private set; }

        /// <summary>The font of the block; null uses the font of the plot.</summary>
        public Font Font { get; set; }

        /// <summary>
        /// Adds text at the column (in characters from the left, or Centred) of the row
        /// (rows may be fractional).
        /// </summary>
        public void Add(string text, double column, double row, Color color, bool bold)
        {
            _items.Add(new Item { Text = text ?? string.Empty, Column = column, Row = row, Color = color, Bold = bold });
            Lines = Math.Max(Lines, (float)Math.Ceiling(row + 1));
        }

        /// <summary>
        /// Adds text on the row of the last item, gap characters after where that item ends
        /// (on row 0 from the left edge when the block is empty).
        /// </summary>
        public void Append(string text, double gap, Color color, bool bold)
        {
            double row = _items.Count > 0 ? _items[_items.Count - 1].Row : 0;
            _items.Add(new Item { Text = text ?? string.Empty, Column = gap, Row = row, Color = color, Bold = bold, Appended = true });
            Lines = Math.Max(Lines, (float)Math.Ceiling(row + 1));
        }

        /// <summary>The pixel size of the block in the given font.</summary>
        public Size Measure(Graphics graphics, Font plotFont)
        {
            Font font = Font ?? plotFont;
            SizeF character = graphics.MeasureString("W", font);
            return new Size((int)Math.Ceiling(WidthInCharacters * character.Width), (int)Math.Ceiling(Lines * font.GetHeight(graphics)));
        }

        /// <summary>Draws the items inside area.</summary>
        public void Draw(Graphics graphics, Rectangle area, Font plotFont)
        {
            Font font = Font ?? plotFont;
            if (graphics == null || font == null)
            {
                return;
            }

            float lineHeight = font.GetHeight(graphics);
            float charWidth = graphics.MeasureString("W", font).Width;
            float lastRight = area.Left;
            foreach (Item item in _items)
            {
                using (Font itemFont = new Font(font, item.Bold ? FontStyle.Bold : font.Style))
                using (Brush brush = new SolidBrush(item.Color))
                {
                    SizeF size = graphics.MeasureString(item.Text, itemFont);
                    float x = item.Appended ? lastRight + (float)item.Column * charWidth
                        : item.Column == Centred ? area.Left + (area.Width - size.Width) / 2 : area.Left + (float)item.Column * charWidth;
                    lastRight = x + size.Width;
                    float y = area.Top + (float)item.Row * lineHeight;
                    graphics.DrawString(item.Text, itemFont, brush, x, y);
                }
            }
        }
    }
}
