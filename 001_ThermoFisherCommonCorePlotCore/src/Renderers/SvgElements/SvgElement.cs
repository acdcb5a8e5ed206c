namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>Base class for all SVG elements--both drawing and definition</summary>
	[DataContract]
	public abstract class SvgElement
	{
		/// <summary>Code to indicate the type of SVG drawing element group</summary>
		[DataMember(Name = "Et", Order = 0)]
		[DefaultValue(null)]
		public abstract string ElementTypeCode { get; }

		/// <summary>The unique ID of this element. Use lower-case letters, underscore, and digits 0..9  Case sensitive.</summary>
		[DataMember(Order = 1)]
		[DefaultValue(null)]
		public string Id { get; set; }

		/// <summary>CSS style applied to shape</summary>
		[DataMember(Order = 3)]
		[DefaultValue(null)]
		public string Style { get; set; }

		/// <summary>Creates an <see cref="System.Xml.Linq.XElement"/> instance representing the Svg element. It can then be merged with other XElement(s) to create a full SVG XML document.</summary>
		/// <returns>XElement type representing the Svg element</returns>
		public abstract XElement CreateSvgXElement();

		/// <summary>Returns a collection of attribute name/value pairs suitable for building the SVG element</summary>
		/// <param name="styleAttributesOnly">If <c>true</c> then only esthetic attributes&mdash;such as fill, stroke, etc.&mdash;will be included</param>
		/// <param name="clearStyleAttributes">If <c>true</c> then esthetic attributes will be set to <c>null</c> and not be returned in subsequent calls</param>
		/// <returns>Collection of attribute name/value pairs</returns>
		[SuppressMessage("Microsoft.Design", "CA1002:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in IL")]
		protected internal virtual IEnumerable<KeyValuePair<string, object>> GetAttributeValues(bool styleAttributesOnly, bool clearStyleAttributes = false)
		{
			// Id and style count as structural here, so a style-only enumeration yields nothing
			// from this level, not even Style.
			if (!styleAttributesOnly)
			{
				if (Id != null)
					yield return new KeyValuePair<string, object>("id", Id);
				if (Style != null)
					yield return new KeyValuePair<string, object>("style", Style);
			}
		}

		/// <summary>Creates a new SVG element with the specified name and uses <see cref="GetAttributeValues"/> to create the set of attributes</summary>
		/// <param name="name">Name of the SVG element</param>
		/// <returns>New element loaded with the attribute values</returns>
		protected XElement CreateSvgXElement(string name)
		{
			// This always asks for the full set without clearing. ToArray runs the iterator to the
			// end, so any clearing step in an override would still run. Every yielded value must
			// be non-null, because XAttribute rejects null. Names must be unique, because XElement
			// rejects duplicate attributes. XAttribute formats doubles with XmlConvert, so 0.5 is
			// written as "0.5" in any culture.
			var attrs = GetAttributeValues(false).Select(kvp => new XAttribute((XName)kvp.Key, kvp.Value)).ToArray();
			return new XElement(name, attrs);
		}
	}
}
