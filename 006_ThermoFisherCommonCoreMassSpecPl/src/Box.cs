using System;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// This is the box that specified a peak analysis error
	/// </summary>
	public class Box<T> where T : IComparable
	{
		/// <summary>
		/// The left edge.
		/// </summary>
		public T Left { get; set; }

		/// <summary>
		/// The right edge.
		/// </summary>
		public T Right { get; set; }

		/// <summary>
		/// The top edge.
		/// </summary>
		public T Top { get; set; }

		/// <summary>
		/// The bottom edge.
		/// </summary>
		public T Bottom { get; set; }

		/// <summary>
		/// Client specific data.
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// Determine whether a point is in the box.
		/// </summary>
		/// <returns>
		/// True if the box contains the given point.
		/// </returns>
		public bool PointInBox(T x, T y)
		{
			return
					x.CompareTo(Left) >= 0
					&& x.CompareTo(Right) <= 0
					&& y.CompareTo(Top) >= 0
					&& y.CompareTo(Bottom) <= 0
									;
		}
	}
}
