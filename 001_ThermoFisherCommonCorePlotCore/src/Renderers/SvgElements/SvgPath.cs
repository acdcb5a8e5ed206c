namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>Arbitrary Path drawing element</summary>
	[DataContract]
	public class SvgPath : SvgDrawingElement
	{
		/// <summary>SVG element type (Path)</summary>
		public override string ElementTypeCode
		{
			get
			{
				// Code written to the serialized "Et" member to identify a path.
				return "P";
			}
		}

		/// <summary>String describing the shape to be drawn.</summary>
		[DataMember(Name = "d", Order = 99)]
		public string Data { get; set; }

		/// <summary>Returns a collection of attribute name/value pairs suitable for building the SVG element</summary>
		/// <param name="styleAttributesOnly">If <c>true</c> then only esthetic attributes&mdash;such as fill, stroke, etc.&mdash;will be included</param>
		/// <param name="clearStyleAttributes">If <c>true</c> then esthetic attributes will be set to <c>null</c> and not be returned in subsequent calls</param>
		/// <returns>Collection of attribute name/value pairs</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in IL")]
		protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues(bool styleAttributesOnly, bool clearStyleAttributes = false)
		{
			// The "d" attribute is emitted for every full element, so Data must be non-null before
			// building, because XAttribute rejects null.
			if (!styleAttributesOnly)
				yield return new KeyValuePair<string, object>("d", this.Data);

			// "d" is the first attribute even though it is the last of this class's serialized
			// members.
			foreach (var nvp in base.GetAttributeValues(styleAttributesOnly, clearStyleAttributes))
				yield return nvp;
		}


		/// <summary>Returns a newly-built SVG element that represents this component</summary>
		/// <returns>SVG element representing this component</returns>
		public override XElement CreateSvgXElement()
		{
			return CreateSvgXElement("path");
		}
	}
}
