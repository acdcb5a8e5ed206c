namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>SVG rectangle drawing element</summary>
	[DataContract]
	public class SvgRectangle : SvgDrawingElement
	{
		/// <summary>SVG element type (rect)</summary>
		public override string ElementTypeCode
		{
			get
			{
				// Code written to the serialized "Et" member to identify a rectangle.
				return "R";
			}
		}

		/// <summary>X-coordinate of upper left corner of rectangle</summary>
		[DataMember(Order = 20)]
		public double X { get; set; }

		/// <summary>Y-coordinate of upper left corner of rectangle</summary>
		[DataMember(Order = 21)]
		public double Y { get; set; }

		/// <summary>Width of rectangle</summary>
		[DataMember(Name = "w", Order = 22)] // use short property name, since we use lots of rectangles with lots of properties in Svg plot files
		public double Width { get; set; }

		/// <summary>Height of rectangle</summary>
		[DataMember(Name = "h", Order = 23)]
		public double Height { get; set; }

		/// <summary>Initializes a new instance of the <see cref="SvgRectangle" /> class.</summary>
		public SvgRectangle()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="SvgRectangle" /> class.</summary>
		/// <param name="x">The x-coordinate of the upper left corner</param>
		/// <param name="y">The y-coordinate of the upper left corner</param>
		/// <param name="width">The width in pixels</param>
		/// <param name="height">The height in pixels</param>
		public SvgRectangle(double x, double y, double width, double height)
		{
			// Values are stored as given. SVG renders nothing for a zero width or height.
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		/// <summary>Returns a collection of attribute name/value pairs suitable for building the SVG element</summary>
		/// <param name="styleAttributesOnly">If <c>true</c> then only esthetic attributes&mdash;such as fill, stroke, etc.&mdash;will be included</param>
		/// <param name="clearStyleAttributes">If <c>true</c> then esthetic attributes will be set to <c>null</c> and not be returned in subsequent calls</param>
		/// <returns>Collection of attribute name/value pairs</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in il")]
		protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues(bool styleAttributesOnly, bool clearStyleAttributes = false)
		{
			// Serialization uses the short names "w" and "h", but the SVG attributes keep the full
			// names width and height. The two sets of names are independent and must not be
			// unified.
			if (!styleAttributesOnly)
			{
				yield return new KeyValuePair<string, object>("x", X);
				yield return new KeyValuePair<string, object>("y", Y);
				yield return new KeyValuePair<string, object>("width", Width);
				yield return new KeyValuePair<string, object>("height", Height);
			}

			// Inherited attributes follow the geometry, so the order is x, y, width, height, then
			// class, id, style and the paint attributes.
			foreach (var nvp in base.GetAttributeValues(styleAttributesOnly, clearStyleAttributes))
				yield return nvp;
		}


		/// <summary>Returns a newly-built SVG element that represents this component</summary>
		/// <returns>SVG element representing this component</returns>
		public override XElement CreateSvgXElement()
		{
			return CreateSvgXElement("rect");
		}
	}
}
