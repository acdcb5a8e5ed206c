namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;

	/// <summary>Base class for all drawing elements</summary>
	[DataContract]
	public abstract class SvgDrawingElement : SvgElement
	{
		/// <summary>Class name used to "style" this element</summary>
		[DataMember(Name = "Cl", Order = 2)]
		[DefaultValue(null)]
		public string Class { get; set; }

		/// <summary>Color string used to fill the shape</summary>
		[DataMember(Order = 4)]
		[DefaultValue(null)]
		public string Fill { get; set; }

		/// <summary>Color string used to stroke (outline)  the shape</summary>
		[DataMember(Order = 5)]
		[DefaultValue(null)]
		public string Stroke { get; set; }

		/// <summary>Stroke width to use to stroke the shape</summary>
		[DataMember(Name = "stroke-width", Order = 6)]
		[DefaultValue(null)]
		public double? StrokeWidth { get; set; }

		/// <summary>String containing the list of stroke widths and spaces for dash/gap strokes</summary>
		[DataMember(Name = "stroke-dasharray", Order = 7)]
		[DefaultValue(null)]
		public string StrokeDashArray { get; set; }

		/// <summary>Number of units used as the starting offset for the dash/gap array</summary>
		[DataMember(Name = "stroke-dashoffset", Order = 8)]
		[DefaultValue(null)]
		public double? StrokeDashOffset { get; set; }

		/// <summary>Name of transform to apply to this shape</summary>
		[DataMember(Order = 9)]
		[DefaultValue(null)]
		public string Transform { get; set; }

		/// <summary>ClipPath name to use when rendering this shape</summary>
		[DataMember(Name = "clip-path", Order = 10)]
		[DefaultValue(null)]
		public string ClipPath { get; set; }

		/// <summary>Returns a collection of attribute name/value pairs suitable for building the SVG element</summary>
		/// <param name="styleAttributesOnly">If <c>true</c> then only esthetic attributes&mdash;such as fill, stroke, etc.&mdash;will be included</param>
		/// <param name="clearStyleAttributes">If <c>true</c> then esthetic attributes will be set to <c>null</c> and not be returned in subsequent calls</param>
		/// <returns>Collection of attribute name/value pairs</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in IL")]
		protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues(bool styleAttributesOnly, bool clearStyleAttributes = false)
		{
			// Class is structural, so it is emitted only for a full element. It comes before the
			// id and style that the base yields.
			if (!styleAttributesOnly && Class != null)
				yield return new KeyValuePair<string, object>("class", Class);
			foreach (var nvp in base.GetAttributeValues(styleAttributesOnly, clearStyleAttributes))
				yield return nvp;
			// Paint attributes are emitted in both modes; only null values are skipped.
			if (Fill != null)
				yield return new KeyValuePair<string, object>("fill", Fill);
			if (Stroke != null)
				yield return new KeyValuePair<string, object>("stroke", Stroke);
			if (StrokeWidth != null)
				yield return new KeyValuePair<string, object>("stroke-width", StrokeWidth);
			// An empty dash array is dropped as well as a null one.
			if (!string.IsNullOrEmpty(StrokeDashArray))
				yield return new KeyValuePair<string, object>("stroke-dasharray", StrokeDashArray);
			// A zero offset is dropped as well as null, since SVG already treats the dash offset
			// as 0.
			if (StrokeDashOffset != null && StrokeDashOffset.Value != 0.0)
				yield return new KeyValuePair<string, object>("stroke-dashoffset", StrokeDashOffset);
			// Transform and clip-path place the shape rather than paint it, so a style-only
			// request leaves them out.
			if (!styleAttributesOnly)
			{
				if (Transform != null)
					yield return new KeyValuePair<string, object>("transform", Transform);
				if (ClipPath != null)
					yield return new KeyValuePair<string, object>("clip-path", ClipPath);
			}

			// This runs only when the caller enumerates to the end. It runs after every value has
			// been yielded, so the paint values are returned once before they are cleared. Class,
			// Transform and ClipPath are never cleared.
			if (clearStyleAttributes)
			{
				Fill = null;
				Stroke = null;
				StrokeWidth = null;
				StrokeDashArray = null;
				StrokeDashOffset = null;
			}
		}


		/// <summary>Default internal constructor for base class</summary>
		protected SvgDrawingElement()
		{
		}
	}
}
