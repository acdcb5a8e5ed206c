namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>SVG ellipse drawing element</summary>
	[DataContract]
	public class SvgEllipse : SvgDrawingElement
	{
		/// <summary>SVG element type (ellipse)</summary>
		public override string ElementTypeCode
		{
			get
			{
				// Code written to the serialized "Et" member to identify an ellipse.
				return "E";
			}
		}

		/// <summary>X-coordinate of center of ellipse</summary>
		[DataMember(Name = "cx", Order = 20)]
		public double CenterX { get; set; }

		/// <summary>Y-coordinate of center of ellipse</summary>
		[DataMember(Name = "cy", Order = 21)]
		public double CenterY { get; set; }

		/// <summary>X-axis radius of ellipse</summary>
		[DataMember(Name = "rx", Order = 22)]
		public double RadiusX { get; set; }

		/// <summary>Y-axis radius of ellipse</summary>
		[DataMember(Name = "ry", Order = 23)]
		public double RadiusY { get; set; }

		/// <summary>Returns a collection of attribute name/value pairs suitable for building the SVG element</summary>
		/// <param name="styleAttributesOnly">If <c>true</c> then only esthetic attributes&mdash;such as fill, stroke, etc.&mdash;will be included</param>
		/// <param name="clearStyleAttributes">If <c>true</c> then esthetic attributes will be set to <c>null</c> and not be returned in subsequent calls</param>
		/// <returns>Collection of attribute name/value pairs</returns>
		[SuppressMessage("Microsoft.Design", "CA1002:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in IL")]
		protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues(bool styleAttributesOnly, bool clearStyleAttributes = false)
		{
			// Geometry is emitted only for a full element, and always, even when a radius is zero,
			// because these are non-nullable doubles.
			if (!styleAttributesOnly)
			{
				yield return new KeyValuePair<string, object>("cx", CenterX);
				yield return new KeyValuePair<string, object>("cy", CenterY);
				yield return new KeyValuePair<string, object>("rx", RadiusX);
				yield return new KeyValuePair<string, object>("ry", RadiusY);
			}

			// Inherited attributes follow the geometry, so the order is cx, cy, rx, ry, then
			// class, id, style and the paint attributes.
			foreach (var nvp in base.GetAttributeValues(styleAttributesOnly, clearStyleAttributes))
				yield return nvp;
		}


		/// <summary>Returns a newly-built SVG element that represents this component</summary>
		/// <returns>SVG element representing this component</returns>
		public override XElement CreateSvgXElement()
		{
			return CreateSvgXElement("ellipse");
		}

	}
}
