namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>SVG line drawing element</summary>
	[DataContract]
	public class SvgLine : SvgDrawingElement
	{
		/// <summary>SVG element type (line)</summary>
		public override string ElementTypeCode
		{
			get
			{
				// Code written to the serialized "Et" member to identify a line.
				return "L";
			}
		}

		/// <summary>X-coordinate of the start point</summary>
		[DataMember(Order = 20)]
		public double X1 { get; set; }

		/// <summary>Y-coordinate of the start point</summary>
		[DataMember(Order = 21)]
		public double Y1 { get; set; }

		/// <summary>X-coordinate of the end point</summary>
		[DataMember(Order = 22)]
		public double X2 { get; set; }

		/// <summary>Y-coordinate of the end point</summary>
		[DataMember(Order = 23)]
		public double Y2 { get; set; }

		/// <summary>Initializes a new instance of the <see cref="SvgLine" /> class.</summary>
		public SvgLine()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="SvgLine" /> class.</summary>
		/// <param name="x1">X-coordinate of the start point</param>
		/// <param name="y1">Y-coordinate of the start point</param>
		/// <param name="x2">X-coordinate of the end point</param>
		/// <param name="y2">Y-coordinate of the end point</param>
		public SvgLine(double x1, double y1, double x2, double y2)
		{
			// Values are stored as given, with no range checks.
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		/// <summary>Returns a collection of attribute name/value pairs suitable for building the SVG element</summary>
		/// <param name="styleAttributesOnly">If <c>true</c> then only esthetic attributes&mdash;such as fill, stroke, etc.&mdash;will be included</param>
		/// <param name="clearStyleAttributes">If <c>true</c> then esthetic attributes will be set to <c>null</c> and not be returned in subsequent calls</param>
		/// <returns>Collection of attribute name/value pairs</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in IL")]
		protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues(bool styleAttributesOnly, bool clearStyleAttributes = false)
		{
			// All four coordinates are always emitted for a full element. A zero-length line,
			// where the start equals the end, is written out as given.
			if (!styleAttributesOnly)
			{
				yield return new KeyValuePair<string, object>("x1", X1);
				yield return new KeyValuePair<string, object>("y1", Y1);
				yield return new KeyValuePair<string, object>("x2", X2);
				yield return new KeyValuePair<string, object>("y2", Y2);
			}

			// Inherited attributes follow the coordinates, so the order is x1, y1, x2, y2, then
			// class, id, style and the paint attributes.
			foreach (var nvp in base.GetAttributeValues(styleAttributesOnly, clearStyleAttributes))
				yield return nvp;
		}


		/// <summary>Returns a newly-built SVG element that represents this component</summary>
		/// <returns>SVG element representing this component</returns>
		public override XElement CreateSvgXElement()
		{
			return CreateSvgXElement("line");
		}

	}
}
