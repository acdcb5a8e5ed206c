namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>SVG ClipPath drawing element</summary>
	[DataContract]
	public class SvgClipPath : SvgElement
	{
		/// <summary>Returns the SVG type name for this instance (Clip Path)</summary>
		public override string ElementTypeCode
		{
			get
			{
				// Code written to the serialized "Et" member to identify a clip path.
				return "CP";
			}
		}

		/// <summary>Gets the clip drawing element to be used for clipping this clip path definition</summary>
		[DataMember(Order = 10)]
		[DefaultValue(null)]
		public SvgDrawingElement Clip { get; set; }

		/// <summary>Initializes a new instance of the <see cref="SvgClipPath" /> class.</summary>
		public SvgClipPath()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="SvgClipPath" /> class.</summary>
		/// <param name="clip">Clipping drawing element</param>
		public SvgClipPath(SvgDrawingElement clip)
		{
			this.Clip = clip;
		}

		/// <summary>Creates an <see cref="XElement"/> instance representing the Svg element. It can then be merged with other XElement(s) to create a full SVG XML document.</summary>
		/// <returns>XElement type representing the Svg element</returns>
		public override XElement CreateSvgXElement()
		{
			// Only id and style are available here, because a clip path derives from SvgElement
			// and not from SvgDrawingElement.
			var clipElem = CreateSvgXElement("clipPath");
			// A null Clip yields an empty clipPath element instead of throwing.
			if (Clip != null)
				clipElem.Add(Clip.CreateSvgXElement());

			return clipElem;
		}
	}
}
