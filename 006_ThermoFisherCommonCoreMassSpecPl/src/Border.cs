using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// This is a CompositRectangle that is a border around another rectangle
	/// </summary>
	internal class Border : DrawnRectangle
	{
		//------------------------- private members
		/// <summary>The rectangle that is surrounded</summary>
		private DrawnRectangle _contents;
		/// <summary>The width of the border</summary>
		private int _width; // in device coordinates
		/// <summary>The color of the border - default is white</summary>
		private Color _color;
		/// <summary>Whether or not to paint the border</summary>
		private Boolean _paintBorder;
		/// <summary>true if this border should be drawn solid in its <see cref="_color"/>,
		/// false if it should be drawn dotted over white</summary>
		private Boolean _isActive;

		/// <summary>
		/// contained object sets client rectangle
		/// </summary>
		private DrawnRectangle Contents { set { _contents = value; UpdateClientRect(); } }
		/// <summary>
		/// Width of the border
		/// </summary>
		public int Width { get { return _width; } set { _width = Math.Max(0, value); } }
		/// <summary>
		/// color of the border
		/// </summary>
		public Color Color { get { return _color; } set { _color = value; } }
		/// <summary>
		/// whether or not to draw the border
		/// </summary>
		public Boolean PaintBorder { get { return _paintBorder; } set { _paintBorder = value; } }
		/// <summary>
		/// whether the border is drawn as active
		/// </summary>
		public Boolean IsActive { set { _isActive = value; } }

		/// <summary>
		/// A constructor for a border
		/// </summary>
		/// <param name="width">width of the border</param>
		/// <param name="containedObject">the content</param>
		public Border(int width, DrawnRectangle containedObject)
		{
			// Width is clamped to zero or more before Contents is set, because setting Contents
			// runs UpdateClientRect, which reads _width to inset the client area.
			Width = width;
			Contents = containedObject;
			_color = Color.White;
			// start active
			_isActive = true;
		}
		/// <summary>
		/// update the client rect
		/// </summary>
		public void UpdateClientRect()
		{
			// The inset is applied only to an axis longer than twice the border width. For
			// example, a 10-pixel-wide region with a 6-pixel border keeps its full width rather
			// than becoming negative.
			Rectangle clientRect = RectangleRegion;
			if (RectangleRegion.Width > (2 * _width))
			{
				clientRect.X += _width;
				clientRect.Width -= _width * 2;
			}
			if (RectangleRegion.Height > (2 * _width))
			{
				clientRect.Y += _width;
				clientRect.Height -= _width * 2;
			}
			// With no contents there is nothing to resize, so the computed rectangle is discarded.
			if (_contents != null)
			{
				_contents.RectangleRegion = clientRect;
			}
		}
		/// <summary>
		/// Draw the border and contained object
		/// </summary>
		/// <param name="graphics">context to draw to</param>
		public override void Draw(Graphics graphics)
		{
			// The client rectangle is recomputed on every draw, so the contents follow any change
			// to this region or to Width since construction.
			UpdateClientRect();
			if (_paintBorder)
			{
				if (_isActive)
				{
					using (Pen p = new Pen(_color, (float)GetPenWidth(graphics)))
					{
						// Each pass draws a one-pixel-inset rectangle, so a border of width N is N
						// nested outlines. Passes whose rectangle has collapsed are skipped by
						// DrawRect.
						for (int pos = 0; pos < _width; ++pos)
						{
							DrawRect(graphics, p,
																RectangleRegion.Left + pos, RectangleRegion.Top + pos,
																RectangleRegion.Right - pos, RectangleRegion.Bottom - pos);
						}
					}
				}

				else
				{
					// fill the border with white, then draw a dotted line in the border color
					using (Pen p = new Pen(Color.White, (float)GetPenWidth(graphics)))
					{
						for (int pos = 0; pos < _width; ++pos)
						{
							DrawRect(
									graphics, p,
									RectangleRegion.Left + pos, RectangleRegion.Top + pos,
									RectangleRegion.Right - pos, RectangleRegion.Bottom - pos);
						}
					}

					using (Pen p1 = new Pen(_color,
						(float)GetPenWidth(graphics)))
					{
						p1.DashStyle = DashStyle.Dot;
						// Only the innermost ring gets the dotted line; the outer rings stay
						// white.
						int pos = _width - 1;
						DrawRect(graphics, p1,
							RectangleRegion.Left + pos, RectangleRegion.Top + pos,
							RectangleRegion.Right - pos, RectangleRegion.Bottom - pos);
					}
				}
			}
			if (_contents != null)
			{
				// Gradient-filled contents are erased first so that their background is repainted
				// under the new drawing.
				if (_contents.BackgroundGradientFill)
					_contents.Erase(graphics);
				_contents.Draw(graphics);
			}
		}

		/// <summary>
		/// Draw a rectangle with a pen
		/// </summary>
		/// <param name="graphics"></param>
		/// <param name="pen"></param>
		/// <param name="xLeft"></param>
		/// <param name="yTop"></param>
		/// <param name="xRight"></param>
		/// <param name="yBottom"></param>
		private static void DrawRect(Graphics graphics,
			Pen pen,
			int xLeft, int yTop, int xRight, int yBottom)
		{
			// make sure it is valid
			if ((xLeft < xRight) && (yTop < yBottom))
			{
				// The four edges are drawn as separate lines that share corner points. This keeps
				// the Left/Top/Right/Bottom coordinates exactly as given, with no width or height
				// conversion.
				graphics.DrawLine(pen, xLeft, yTop, xRight, yTop);
				graphics.DrawLine(pen, xRight, yTop, xRight, yBottom);
				graphics.DrawLine(pen, xRight, yBottom, xLeft, yBottom);
				graphics.DrawLine(pen, xLeft, yBottom, xLeft, yTop);
			}
		}
	}

}
