namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;

	/// <summary>Description of stop in SVG LinearGradient element</summary>
	[DataContract]
	public class SvgGradientStop
	{
		/// <summary>Each stop is of the form &quot;[p]%&quot; or &quot;[offset]&quot; where [p] is the percentage along the gradient vector at which the stop is specified.</summary>
		[DataMember(Order = 1)]
		public string Offset { get; set; }

		/// <summary>Specifies which color is at this point in the gradient. It can be any value expressed in the numbers and formats available for Svg color attribute</summary>
		[DataMember(Order = 2)]
		[DefaultValue(null)]
		public string Color { get; set; }

		/// <summary>Specifies the opacity of this gradient stop</summary>
		[DataMember(Order = 3)]
		[DefaultValue(null)]
		public double? Opacity { get; set; }

	}
}
