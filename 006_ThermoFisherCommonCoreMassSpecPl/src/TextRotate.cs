using System;
using System.Drawing;
using System.Drawing.Drawing2D;

// ReSharper disable once CheckNamespace
namespace ThermoFisher.CommonCore.MassSpecPlot {
	/// <summary>
	/// Utility class for drawing rotated text
	/// </summary>
	internal class TextRotate : IDisposable {

		//------------Member Data-----------
		private readonly StringFormat _stringFormat = new StringFormat();

		#region //----------------------
		//-----------------Enumerations---------------
		#region //.....................
		/// <summary>
		/// Align text on the left,center or right of the specified point(the string is horizontal)
		/// </summary>
		public enum Xalign {
			/// <summary>
			/// text is placed towards left of specified point
			/// </summary>
			Left,
			/// <summary>
			/// text is Centered on specified point
			/// </summary>
			Center,
			/// <summary>
			/// text is placed towards right of specified point
			/// </summary>
			Right
		}
		#endregion
		#endregion
    
		#region //....................
		/// <summary>
		/// Align text on the baselin,top,bottom or center of the specified point (the string is horizontal)
		/// </summary>
		public enum YAlign {
			/// <summary>
			/// All characters are aligned by baseline 
			/// </summary>
			Bottom,
			/// <summary>
			/// baseline of  the single Line of text is centered on specified point
			/// All char of given string are not Centered,only base line is.
			/// </summary>
			Baseline,
			/// <summary>
			/// All char of given string  are Centered
			/// Used for single line strings only
			/// </summary>
			Center,
			/// <summary>
			/// All char of given string are aligned by Top
			/// </summary>
			Top
		}
		#endregion


		/// <summary>
		/// Sets the alignment for subsequent string drawing calls
		/// </summary>
		/// <param name="x">The X axis (Left,Center,Right)</param>
		/// <param name="y">The Y axis (Bottom,Baseline,Center,Top)</param>
		public void SetAlignment(Xalign x, YAlign y)
		{
			switch (x)
			{
				case Xalign.Left   : _stringFormat.Alignment =  StringAlignment.Near  ;
					break;
				case Xalign.Center : _stringFormat.Alignment =  StringAlignment.Center;
					break;
				case Xalign.Right  : _stringFormat.Alignment =  StringAlignment.Far   ;
					break;
			}

			switch (y)
			{
				// GDI+ has no baseline alignment, so Baseline is treated the same as Bottom.
				case YAlign.Bottom   : _stringFormat.LineAlignment = StringAlignment.Far;
					break;
				case YAlign.Baseline : _stringFormat.LineAlignment = StringAlignment.Far;
					break;
				case YAlign.Center   : _stringFormat.LineAlignment = StringAlignment.Center;
					break;
				case YAlign.Top      : _stringFormat.LineAlignment = StringAlignment.Near;
					break;
			}
		}





		#region //....................
		/// <summary>
		/// Draws the given string at a given point using given Brush.
		/// </summary>
		/// <param name="graphics">The g.</param>
		/// <param name="text">String to be drawn</param>
		/// <param name="font">Font to be used</param>
		/// <param name="angle">Angle of rotation</param>
		/// <param name="x">X axis of point</param>
		/// <param name="y">Y axis of point</param>
		/// <param name="brush">Brush to be used</param>
		/// <param name="format">The format.</param>
		internal static void DrawRotatedString(Graphics graphics, string text, Font font, float angle, float x, float y, Brush brush, StringFormat format)
		{
			// The smoothing mode is saved so the caller's setting comes back after the
			// high-quality path fill.
			SmoothingMode	saveSmoothingMode = graphics.SmoothingMode;
			using (GraphicsPath graphicsPath = new GraphicsPath()) {
				AddStringToPath (graphicsPath, graphics, text, font, angle, x, y, format);
				
				graphics.SmoothingMode = SmoothingMode.HighQuality;
				graphics.FillPath (brush, graphicsPath);
			}
			// The mode is restored only after the path is filled. An exception while filling would
			// leave HighQuality set on the graphics.
			graphics.SmoothingMode = saveSmoothingMode;	// Restore the current value
		}

		/// <summary>
		/// Measures the rotated string.
		/// </summary>
		/// <param name="graphics">The graphics.</param>
		/// <param name="text">The text.</param>
		/// <param name="font">The font.</param>
		/// <param name="angle">The angle.</param>
		/// <returns></returns>
		internal SizeF MeasureRotatedString(Graphics graphics, string text, Font font, float angle)
		{
			return MeasureRotatedString(graphics, text, font, angle, _stringFormat);
		}


		/// <summary>
		/// Measures the rotated string.
		/// </summary>
		/// <param name="graphics">The graphics.</param>
		/// <param name="text">The text.</param>
		/// <param name="font">The font.</param>
		/// <param name="angle">The angle.</param>
		/// <param name="format">The format.</param>
		/// <returns></returns>
		internal static SizeF MeasureRotatedString(Graphics graphics, string text, Font font, float angle, StringFormat format)
		{
			SizeF size;
		    using (GraphicsPath graphicsPath = new GraphicsPath()) {
		        AddStringToPath (graphicsPath, graphics, text, font, angle, 0, 0, format);

		        RectangleF bounds = graphicsPath.GetBounds();
		        // The origin offset of the bounds is added twice to give a symmetric size around
		        // the path. Bounds at X = 2 with a width of 40 give a width of 44.
		        size  = new SizeF {Width = bounds.Width + (2.0f*bounds.X), 
						Height = bounds.Height + (2.0f*bounds.Y)};
		    }

		    return size;
		}


		/// <summary>
		/// Adds the string to path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="graphics">The graphics.</param>
		/// <param name="text">The text.</param>
		/// <param name="font">The font.</param>
		/// <param name="angle">The angle.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="format">The format.</param>
		/// <returns></returns>
		private static GraphicsPath AddStringToPath(GraphicsPath path, Graphics graphics, string text, Font font,
								  float angle, float x, float y, StringFormat format)
		{
			// AddString takes an em size in device units. Outside display units, points are
			// converted with DpiX / 72, so 10 pt at 96 dpi becomes about 13.3. In display units a
			// fixed factor of 1.35 is used instead.
			float	displayUnitFactor	= graphics.PageUnit == GraphicsUnit.Display ? 1.35f : (graphics.DpiX / 72f);
			// The font's own style is passed, so bold or italic is applied to rotated text.
			path.AddString (text, font.FontFamily, (int)font.Style, font.SizeInPoints * displayUnitFactor, new PointF (x, y), format);
			
			using (Matrix rotateMatrix = new Matrix())	{
				// The rotation pivots around the anchor point, so the alignment to (x, y) is kept
				// after rotating. The angle is in degrees and clockwise in GDI+.
				rotateMatrix.RotateAt (angle, new PointF(x, y));
				path.Transform (rotateMatrix);
			}
			return path;
		}



		#endregion

		#region //................
		/// <summary>
		/// Draws the rotated string.
		/// </summary>
		/// <param name="g">The graphics.</param>
		/// <param name="text">The text.</param>
		/// <param name="font">The font.</param>
		/// <param name="angle">The angle.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="color">The color.</param>
		public void DrawRotatedString(Graphics g, string text, Font font, float angle, float x, float y, Color color)
		{
			// A brush is created and disposed for each call. The overload that takes a brush
			// avoids this when drawing many strings.
			using (Brush brush = new SolidBrush (color))
				DrawRotatedString(g, text, font, angle, x, y, brush, _stringFormat);
		}
		#endregion

		/// <summary>
		/// Draws the rotated string.
		/// </summary>
		/// <param name="g">The g.</param>
		/// <param name="text">The text.</param>
		/// <param name="font">The font.</param>
		/// <param name="angle">The angle.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="brush">The brush.</param>
		public void DrawRotatedString(Graphics g, string text, Font font, float angle, float x, float y, Brush brush)
		{
			DrawRotatedString(g, text, font, angle, x, y, brush, _stringFormat);
		}





		/// <summary>
		/// Releases all resources used by this <see cref="TextRotate"/> instance.
		/// </summary>
		public void Dispose ()
		{
			// This is the only owned resource. The instance must not be used after it is disposed.
			_stringFormat.Dispose ();
		}
	}
}
