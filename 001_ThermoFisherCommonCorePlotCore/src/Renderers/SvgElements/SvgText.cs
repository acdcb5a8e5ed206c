namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>SVG Text drawing element</summary>
	[DataContract]
	public class SvgText : SvgTextElement
	{
		/// <summary>SVG element type</summary>
		public override string ElementTypeCode
		{
			get
			{
				// Code written to the serialized "Et" member to identify a text element.
				return "T";
			}
		}

		/// <summary>X-coordinate of the text start coordinate (based on text start alignment)</summary>
		[DataMember(Order = 20)]
		public double X { get; set; }

		/// <summary>Y-coordinate of the text start coordinate (based on text start alignment)</summary>
		[DataMember(Order = 21)]
		public double Y { get; set; }

		/// <summary>The string of text to be rendered</summary>
		[DataMember(Name = "t", Order = 22)]
		public string Text { get; set; }

		/// <summary>Optional list of spans that makes up the text element. Use this instead of the <see cref="Text"/> property for iso-style text elements</summary>
		[DataMember(Order = 999)]
		[DefaultValue(null)]
		public IList<SvgTextSpan> Children
		{
			// Children is get-only with an initializer, so it is always the same non-null list.
			get;
		} = new List<SvgTextSpan>();

		/// <summary>Returns a collection of attribute name/value pairs suitable for building the SVG element</summary>
		/// <param name="styleAttributesOnly">If <c>true</c> then only esthetic attributes&mdash;such as fill, stroke, etc.&mdash;will be included</param>
		/// <param name="clearStyleAttributes">If <c>true</c> then esthetic attributes will be set to <c>null</c> and not be returned in subsequent calls</param>
		/// <returns>Collection of attribute name/value pairs</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in il")]
		protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues(bool styleAttributesOnly, bool clearStyleAttributes = false)
		{
			// Only the position is an attribute; Text is written as element content.
			if (!styleAttributesOnly)
			{
				yield return new KeyValuePair<string, object>("x", X);
				yield return new KeyValuePair<string, object>("y", Y);
			}

			foreach (var nvp in base.GetAttributeValues(styleAttributesOnly, clearStyleAttributes))
				yield return nvp;
		}


		/// <summary>Returns a newly-built SVG element that represents this component</summary>
		/// <returns>SVG element representing this component</returns>
		public override XElement CreateSvgXElement()
		{
			var txtElem = CreateSvgXElement("text");
			// As soon as one span exists, Text is ignored entirely and the spans are rendered in
			// order. Without spans, Text becomes the element content and must be non-null, because
			// the XElement.Value setter rejects null.
			if (Children.Count > 0)
				txtElem.Add(Children.Select(c => c.CreateSvgXElement()).ToArray());
			else
				txtElem.Value = Text;

			return txtElem;
		}
	}
}
