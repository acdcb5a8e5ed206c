using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// A class to implement a buffered line
	/// </summary>
	internal class BufferedLine : IBufferedLine
	{
		//--------------- protected members
		/// <summary>the collision restrictor</summary>
		private readonly Collision _collision;

		//--------------- private member
		/// <summary>The number of points in the line</summary>
		private Int32 _bufferedCount;
		/// <summary>The defined size of the line</summary>
		private Int32 _bufferPoints = 1000;
		/// <summary>the linebuffer</summary>
		private Point[] _bufferedLine;
		/// <summary>the types of the buffer segments </summary>
		private Byte[] _bufferedLineTypes;
		/// <summary>The graphics of the buffered line</summary>
		private Graphics _bufferGraphics;
		/// <summary>the pen of the buffered line</summary>
		private Pen _bufferPen;
		/// <summary>Whether or not the buffer is in path mode</summary>
		private Boolean _inPath;

		/// <summary>
		/// the constructor for the buffered line
		/// </summary>
		/// <param name="collision">The collision restrictor or null</param>
		public BufferedLine(Collision collision)
		{
			// A null collision turns off all height tracing in LineTo and PathAppend.
			_collision = collision;
		}
		/// <summary>
		/// access to the collision object
		/// </summary>
		public Collision Collision { get { return _collision; } }

		/// <summary>
		/// Set the buffered Line into the path mode
		/// </summary>
		public void BeginPath()
		{
			// While in path mode, LineTo and MoveTo append to the path buffer and draw nothing
			// until ClosePath.
			_inPath = true;
		}
		/// <summary>
		/// Close and draw the path
		/// </summary>
		/// <param name="graphics">The graphics </param>
		/// <param name="brush">The brush</param>
		public void ClosePath(Graphics graphics, Brush brush)
		{
			if (_bufferedCount > 0)
			{
				//create a line and a set of line types
				Point[] line = new Point[_bufferedCount];
				Byte[] lineTypes = new byte[_bufferedCount];
				for (Int32 i = 0; i < _bufferedCount; i++)
				{
					line[i] = _bufferedLine[i];
					lineTypes[i] = (Byte)PathPointType.Line;
				}
				// The first point must be a Start type for GraphicsPath. Every later point is a
				// Line, including points that were appended as Start by MoveTo.
				lineTypes[0] = (Byte)PathPointType.Start;
				// fill in the path
				using (GraphicsPath gp = new GraphicsPath(line, lineTypes))
				{
					// Winding fill fills self-overlapping regions of the outline instead of
					// leaving alternate holes.
					gp.FillMode = FillMode.Winding;
					try
					{
						graphics.FillPath(brush, gp);
					}
					catch (OverflowException)
					{
						// the path is dropped
					}
				}
			}
			// The buffer is reset and path mode is left even when the path was empty or failed to
			// fill.
			_bufferedCount = 0;
			_inPath = false;
		}

		/// <summary>
		/// Flush the Buffered line, output it and empty it
		/// </summary>
		public void FlushLine()
		{
			if (_bufferedCount > 1)
			{
				// A full buffer is drawn, and its last point is kept as the new first point. This
				// lets the next segment continue from it without a gap.
				if (_bufferedCount == _bufferedLine.Length)
				{
					SafeDrawLines(_bufferedLine);
					_bufferedLine[0] = _bufferedLine[_bufferedCount - 1];
					_bufferedCount = 1;
				}
				else
				{
					// A buffer holding points but no pen is discarded without drawing.
					if (_bufferPen != null)
					{
						// Only the first _bufferedCount points are copied, because DrawLines would
						// otherwise connect stale points left in the array.
						Point[] validLine = GetValidPoints();
						SafeDrawLines(validLine);
					}
					_bufferedCount = 0;
				}
			}
			else
			{
				// A single point cannot form a segment, so it is dropped.
				_bufferedCount = 0;
			}
		}
		/// <summary>
		/// get the end point of the bufferedLine
		/// </summary>
		/// <returns>the end point that would be set with LineTo</returns>
		public Point GetCurrentPosition()
		{
			if (_bufferedCount != 0)
			{
				return _bufferedLine[_bufferedCount - 1];
			}
			// With an empty buffer, the origin is returned rather than a last drawn position.
			return new Point(0, 0);
		}
		/// <summary>
		/// Add a Line to a buffered line
		/// </summary>
		/// <param name="graphics">the Graphics context</param>
		/// <param name="pen">the pen with which to draw</param>
		/// <param name="endX">the endx position of the line</param>
		/// <param name="endY">the end y position of the line</param>
		public void LineTo(Graphics graphics, Pen pen, Int32 endX, Int32 endY)
		{
			if (_inPath)
			{
				PathAppend(endX, endY, PathPointType.Line);
				return;
			}
			// The graphics and pen are captured when fewer than two points are buffered, or when
			// either changes. A change of either after that flushes the old line first, then the
			// new point is appended to the kept start point.
			if (_bufferedCount > 1)
			{
				// the line is of non zero length anyway
				if ((graphics != _bufferGraphics) || (pen != _bufferPen))
				{
					Point lastPoint = _bufferedLine[_bufferedCount - 1];
					FlushLine();
					_bufferedLine[0] = lastPoint;
					_bufferedLineTypes[0] = (Byte)PathPointType.Line;
					_bufferedCount = 1;
					_bufferGraphics = graphics;
					_bufferPen = pen;
					if (_collision != null)
					{
						_collision.TraceHeight(lastPoint, new Point(endX, endY));
					}
				}
				else
				{
					// A repeat of the last point is skipped, so zero-length segments neither grow
					// the buffer nor trace collision height.
					if (endX == _bufferedLine[_bufferedCount - 1].X
								&& endY == _bufferedLine[_bufferedCount - 1].Y
								&& _bufferedLineTypes[_bufferedCount - 1] == (Byte)PathPointType.Line)
					{
						return;
					}
					// Collision is used to set the verticalMaxHeight so that other bar xes know where
					// to draw
					if (_collision != null)
					{
						_collision.TraceHeight(_bufferedLine[_bufferedCount - 1], new Point(endX, endY));
					}
				}
			}
			else
			{
				_bufferGraphics = graphics;
				_bufferPen = pen;
				if (_collision != null && _bufferedCount > 0)
				{
					_collision.TraceHeight(_bufferedLine[_bufferedCount - 1], new Point(endX, endY));
				}
			}
			// The buffer arrays are allocated only by MoveTo, so MoveTo must be called before the
			// first LineTo.
			_bufferedLine[_bufferedCount].X = endX;
			_bufferedLine[_bufferedCount].Y = endY;
			_bufferedLineTypes[_bufferedCount] = (Byte)PathPointType.Line;
			_bufferedCount++;

			// When the buffer fills, it is flushed rather than grown. FlushLine keeps the last
			// point, so the line continues.
			if (_bufferedCount >= _bufferPoints)
			{
				FlushLine();
			}
		}
		/// <summary>
		/// Move an existing buffered line to a point, stops the filling of an outline
		/// </summary>
		/// <param name="startX">the X position</param>
		/// <param name="startY">the Y position</param>
		public void MoveTo(Int32 startX, Int32 startY)
		{
			// The arrays are allocated lazily at _bufferPoints entries, which is 1000 unless a
			// path has grown them.
			if (_bufferedLine == null)
			{
				_bufferedLine = new Point[_bufferPoints];
				_bufferedLineTypes = new Byte[_bufferPoints];
			}

			if (_inPath)
			{
				PathAppend(startX, startY, PathPointType.Start);
				return;
			}
			// Any pending polyline is drawn before the new start point replaces it.
			FlushLine();
			_bufferedLine[0].X = startX;
			_bufferedLine[0].Y = startY;
			_bufferedCount = 1;
		}
		/// <summary>
		/// Add a segment to a path Buffer
		/// </summary>
		/// <param name="x">the X value of the segment</param>
		/// <param name="y">the X value of the segment</param>
		public void PathTo(Int32 x, Int32 y)
		{
			PathAppend(x, y, PathPointType.Line);
		}

		/// <summary>
		/// Return only the valid points in the buffers
		/// </summary>
		/// <returns>an array of valid points</returns>
		private Point[] GetValidPoints()
		{
			Point[] vLine = new Point[_bufferedCount];
			for (Int32 i = 0; i < _bufferedCount; ++i)
			{
				vLine[i] = _bufferedLine[i];
			}
			return vLine;
		}
		/// <summary>
		/// Add a point to the buffer
		/// </summary>
		/// <param name="x">The X location</param>
		/// <param name="y">The Y location</param>
		/// <param name="type">the Path type</param>
		private void PathAppend(Int32 x, Int32 y, PathPointType type)
		{
			_bufferedLine[_bufferedCount].X = x;
			_bufferedLine[_bufferedCount].Y = y;
			_bufferedLineTypes[_bufferedCount] = (Byte)type;
			// trace the height of the spectrum for collision management if it is one
			if (_collision != null
					&& _bufferedCount > 0
					&& type == PathPointType.Line)
			{
				_collision.TraceHeight(_bufferedLine[_bufferedCount - 1], _bufferedLine[_bufferedCount]);
			}
			_bufferedCount++;

			// A path must be filled as one shape, so the buffer grows by 50 points at a time
			// instead of being flushed. For example, it goes from 1000 to 1050.
			if (_bufferedCount >= _bufferPoints)
			{
				ReBufferLine(50);
			}
		}
		/// <summary>
		/// Expand a line buffer so that there are more points in it
		/// </summary>
		/// <param name="extend">the number number of extra points</param>
		private void ReBufferLine(Int32 extend)
		{
			// The old points and types are copied, so the path continues unchanged in the larger
			// buffer.
			_bufferPoints += extend;
			Point[] newBuffer = new Point[_bufferPoints];
			Byte[] newBufferTypes = new Byte[_bufferPoints];
			for (Int32 i = 0; i < _bufferedCount; i++)
			{
				newBuffer[i] = _bufferedLine[i];
				newBufferTypes[i] = _bufferedLineTypes[i];
			}
			_bufferedLine = newBuffer;
			_bufferedLineTypes = newBufferTypes;
		}
		/// <summary>
		/// Draw the lines, but check for range problems
		/// </summary>
		/// <param name="line"></param>
		private void SafeDrawLines(Point[] line)
		{
			// GDI+ raises OverflowException for coordinates out of its range; the whole line is
			// then skipped.
			try
			{
				_bufferGraphics.DrawLines(_bufferPen, line);
			}
			catch (OverflowException)
			{
				// ignore
			}
		}
	}
}
