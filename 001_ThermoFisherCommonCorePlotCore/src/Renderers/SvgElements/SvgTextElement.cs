namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;

	/// <summary>Base class for all SVG elements that can have show text (Text and TextSpan)</summary>
	public abstract class SvgTextElement : SvgDrawingElement
	{
		/// <summary>Name of font to use for text</summary>
		[DataMember(Name = "font-family", Order = 30)]
		[DefaultValue(null)]
		public string FontFamily { get; set; }

		/// <summary>Size of font to use for text</summary>
		[DataMember(Name = "font-size", Order = 31)]
		[DefaultValue(null)]
		public string FontSize { get; set; }

		/// <summary>Font weight used when drawing the text (normal, bold, bolder, lighter)</summary>
		[DataMember(Name = "font-weight", Order = 32)]
		[DefaultValue(null)]
		public string FontWeight { get; set; }

		/// <summary>Font style to use when drawing point (normal, italic, or oblique)</summary>
		[DataMember(Name = "font-style", Order = 33)]
		[DefaultValue(null)]
		public string FontStyle { get; set; }

		/// <summary>Text alignment specification (start, middle, or end). Note that this is used as the text start coordinate rather than the text center point or end point</summary>
		[DataMember(Name = "text-anchor", Order = 34)]
		[DefaultValue(null)]
		public string TextAnchor { get; set; }

		/// <summary>Dominant baseline specification (auto, use-script, no-change, reset-size, ideographic, alphabetic, hanging, mathematical, central, middle, text-after-edge, text-before-edge</summary>
		[DataMember(Name = "dominant-baseline", Order = 35)]
		[DefaultValue(null)]
		public string DominantBaseline { get; set; }

		/// <summary>Text baseline shift specification (baseline, sub, super, &lt;percentage&gt;, &lt;length&gt;, inherit)</summary>
		[DataMember(Name = "baseline-shift", Order = 36)]
		[DefaultValue(null)]
		public string BaselineShift { get; set; }

		/// <summary>Indicates an initial shift (up or down) of a text element or spans within a text element</summary>
		[DataMember(Name = "dy", Order = 37)]
		[DefaultValue(null)]
		public string Dy { get; set; }

		/// <summary>Returns a collection of attribute name/value pairs suitable for building the SVG element</summary>
		/// <param name="styleAttributesOnly">If <c>true</c> then only esthetic attributes&mdash;such as fill, stroke, etc.&mdash;will be included</param>
		/// <param name="clearStyleAttributes">If <c>true</c> then esthetic attributes will be set to <c>null</c> and not be returned in subsequent calls</param>
		/// <returns>Collection of attribute name/value pairs</returns>
		[SuppressMessage("Microsoft.Design", "CA1002:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in IL")]
		protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues(bool styleAttributesOnly, bool clearStyleAttributes = false)
		{
			// Inherited attributes come first: class, id, style, then fill and stroke, then the
			// font attributes.
			foreach (var nvp in base.GetAttributeValues(styleAttributesOnly, clearStyleAttributes))
				yield return nvp;

			// Font attributes count as style. They are emitted in both modes, after the base paint
			// attributes.
			if (FontFamily != null)
				yield return new KeyValuePair<string, object>("font-family", FontFamily);
			if (FontSize != null)
				yield return new KeyValuePair<string, object>("font-size", FontSize);
			if (FontWeight != null)
				yield return new KeyValuePair<string, object>("font-weight", FontWeight);
			if (FontStyle != null)
				yield return new KeyValuePair<string, object>("font-style", FontStyle);
			if (TextAnchor != null)
				yield return new KeyValuePair<string, object>("text-anchor", TextAnchor);

			// Baseline and dy position the text rather than style it. They are emitted only for a
			// full element and are never cleared.
			if (!styleAttributesOnly)
			{
				if (DominantBaseline != null)
					yield return new KeyValuePair<string, object>("dominant-baseline", DominantBaseline);
				if (BaselineShift != null)
					yield return new KeyValuePair<string, object>("baseline-shift", BaselineShift);
				if (Dy != null)
					yield return new KeyValuePair<string, object>("dy", Dy);
			}
			// The base iterator has already finished and cleared its own paint values by this
			// point. A complete enumeration therefore leaves both the paint and the font
			// attributes null. A partial enumeration clears nothing.
			if (clearStyleAttributes)
			{
				FontFamily = null;
				FontSize = null;
				FontWeight = null;
				FontStyle = null;
				TextAnchor = null;
			}
		}

	}
}
