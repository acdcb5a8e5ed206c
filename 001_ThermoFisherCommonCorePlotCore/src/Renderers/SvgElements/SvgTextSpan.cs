namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>SVG TextSpan drawing element</summary>
	[DataContract]
	public class SvgTextSpan : SvgTextElement
	{
		/// <summary>The string of text to be rendered in this span</summary>
		[DataMember(Name = "t", Order = 20)]
		public string Text { get; set; }

		/// <summary>Returns the SVG type name for this instance (Text)</summary>
		public override string ElementTypeCode
		{
			get
			{
				// Code written to the serialized "Et" member to identify a text span.
				return "TS";
			}
		}

		/// <summary>Returns a newly-built SVG element that represents this component</summary>
		/// <returns>SVG element representing this component</returns>
		public override XElement CreateSvgXElement()
		{
			var spanElem = CreateSvgXElement("tspan");
			// Text replaces the content and must be non-null, because the XElement.Value setter
			// rejects null. A span has no position of its own, only inherited and font attributes.
			spanElem.Value = Text;

			return spanElem;
		}
	}
}
