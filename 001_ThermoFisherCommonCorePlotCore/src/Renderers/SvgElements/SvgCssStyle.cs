namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System;
	using System.Xml.Linq;

	/// <summary>Contains CSS style definition</summary>
	public sealed class SvgCssStyle : SvgElement, IEquatable<SvgCssStyle>
	{
		/// <summary>Returns null -- used for serialization only</summary>
		public override string ElementTypeCode
		{
			get
			{
				return null;
			}
		}

		/// <summary>Initializes a new instance of the <see cref="SvgCssStyle" /> class.</summary>
		public SvgCssStyle()
		{
		}

		/// <summary>Determines whether the specified CSS style is equal to this instance.</summary>
		/// <param name="other">The other instance to compare.</param>
		/// <returns>true if equal; otherwise, false.</returns>
		public bool Equals(SvgCssStyle other)
		{
			// Equality uses only Id and Style, compared as ordinal strings; a null argument is
			// never equal.
			return other != null && other.Id == Id && other.Style == Style;
		}

		/// <summary>Returns a hash code for this instance.</summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// Null members are skipped rather than hashed, so a style with both members null
			// hashes to 17. Instances that are equal always get the same hash.
			var hc = 17;
			if (Id != null)
				hc = hc * 1117 + Id.GetHashCode();
			if (Style != null)
				hc = hc * 1117 + Style.GetHashCode();

			return hc;
		}

		/// <summary>Initializes a new instance of the <see cref="SvgCssStyle" /> class.</summary>
		/// <param name="id">ID for this style</param>
		/// <param name="style">CSS style</param>
		public SvgCssStyle(string id, string style)
		{
			Id = id;
			Style = style;
		}

		/// <summary>Not supported -- used for serialization only</summary>
		/// <returns>Always <c>null</c></returns>
		public override XElement CreateSvgXElement()
		{
			// Styles have no element of their own, so callers get null back.
			return null;
		}

	}

}
