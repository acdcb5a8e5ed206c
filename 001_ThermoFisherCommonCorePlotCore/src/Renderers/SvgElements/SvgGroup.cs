namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>SVG Group drawing element</summary>
	[DataContract]
	public class SvgGroup : SvgDrawingElement
	{
		/// <summary>SVG element type--Group (G)</summary>
		public override string ElementTypeCode
		{
			get
			{
				return "G";
			}
		}

		/// <summary>Gets the list of drawing elements that comprise this array</summary>
		[DataMember(Order = 999)]
		[DefaultValue(null)]
		public IList<SvgDrawingElement> Children
		{
			get
			{
				return _children;
			}
		}
		/// <summary>
		/// Children always returns this same list instance; callers add to it, and it is never
		/// replaced.
		/// </summary>
		private readonly List<SvgDrawingElement> _children = new List<SvgDrawingElement>();

		/// <summary>Creates an <see cref="XElement"/> instance representing the Svg element. It can then be merged with other XElement(s) to create a full SVG XML document.</summary>
		/// <returns>XElement type representing the Svg element</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in il")]
		public override XElement CreateSvgXElement()
		{
			var groupElem = CreateSvgXElement("g");
			// Children are rendered in list order after the group's own attributes, so later
			// children paint over earlier ones. A null entry in the list throws.
			groupElem.Add(_children.Select(c => c.CreateSvgXElement()).ToArray());

			return groupElem;
		}
	}
}
