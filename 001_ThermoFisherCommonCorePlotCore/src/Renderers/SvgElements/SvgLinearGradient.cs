namespace ThermoFisher.CommonCore.PlotCore.Renderers.SvgElements
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Xml.Linq;

	/// <summary>Linear gradient description</summary>
	[DataContract]
	public class SvgLinearGradient : SvgElement
	{
		/// <summary>Gets the SVG type code for this instance (Linear Gradient)</summary>
		public override string ElementTypeCode
		{
			get
			{
				return "LG";
			}
		}

		/// <summary>The x-axis coordinate of the start of the gradient</summary>
		[DataMember(Order = 10)]
		[DefaultValue(null)]
		public string X1 {
			get
			{
				return _x1;
			}
			set
			{
				_x1 = value;
			}
		}
		/// <summary>
		/// The parameterless defaults run diagonally from 0%,0% to 100%,100%.
		/// </summary>
		private string _x1 = "0%";

		/// <summary>The y-axis coordinate of the start of the gradient.</summary>
		[DataMember(Order = 11)]
		[DefaultValue(null)]
		public string Y1 {
			get
			{
				return this._y1;
			}
			set
			{
				this._y1 = value;
			}
		}
		private string _y1 = "0%";

		/// <summary>The x-axis coordinate of the end of the gradient.</summary>
		[DataMember(Order = 12)]
		[DefaultValue(null)]
		public string X2 {
			get
			{
				return _x2;
			}
			set
			{
				_x2 = value;
			}
		}
		private string _x2 = "100%";

		/// <summary>The y-axis coordinate of the end of the gradient.</summary>
		[DataMember(Order = 13)]
		[DefaultValue(null)]
		public string Y2 {
			get
			{
				return _y2;
			}
			set
			{
				_y2 = value;
			}
		}
		private string _y2 = "100%";

		/// <summary>Gets the list of stops in the gradient</summary>
		[DataMember(Order = 99)]
		public List<SvgGradientStop> Stops
		{
			get
			{
				return _stops;
			}
		}
		private readonly List<SvgGradientStop> _stops = new List<SvgGradientStop>();

		/// <summary>Initializes a new instance of the <see cref="SvgLinearGradient" /> class.</summary>
		public SvgLinearGradient()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="SvgLinearGradient" /> class using an angle for the gradient</summary>
		/// <param name="id">ID for this element</param>
		/// <param name="angle">The angle of the gradient, measured in degrees.</param>
		/// <param name="stops">Stops to define the gradient</param>
		public SvgLinearGradient(string id, double angle, params SvgGradientStop[] stops)
		{
			Id = id;

			// Stops keep the order given, and passing no stops leaves the list empty.
			_stops.AddRange(stops);
			// Degrees are converted to radians, so 90 becomes π/2.
			var angleInRadians = Math.PI * angle / 180.0;

			var cosA = Math.Cos(angleInRadians);
			var sinA = Math.Sin(angleInRadians);
			// Dividing by the larger of |cos| and |sin| stretches the direction so its longer
			// component reaches 100%, which puts the end on the edge of the bounding box. At 30°:
			// cos 0.866 and sin 0.5 become 100 and 57.735.
			var max = Math.Max(Math.Abs(cosA), Math.Abs(sinA));
			// Rounding to 3 decimals removes floating residue: cos 90° is about 6e-17, which would
			// otherwise print in exponent form.
			cosA = Math.Round(100.0 * cosA / max, 3);
			sinA = Math.Round(100.0 * sinA / max, 3);
			// A negative component starts at the far edge and runs to 0. At 180° this gives
			// x1=100%, y1=0%, x2=0%, y2=0%, which runs right to left. At 90° the gradient runs
			// from y 0% to 100%, top to bottom. Invariant culture keeps '.' as the decimal
			// separator.
			_x1 = (cosA < 0.0 ? -cosA : 0.0).ToString(CultureInfo.InvariantCulture) + "%";
			_y1 = (sinA < 0.0 ? -sinA : 0.0).ToString(CultureInfo.InvariantCulture) + "%";
			_x2 = (cosA < 0.0 ? 0.0 : cosA).ToString(CultureInfo.InvariantCulture) + "%";
			_y2 = (sinA < 0.0 ? 0.0 : sinA).ToString(CultureInfo.InvariantCulture) + "%";
		}

		/// <summary>Returns a collection of attribute name/value pairs suitable for building the SVG element</summary>
		/// <param name="styleAttributesOnly">If <c>true</c> then only esthetic attributes&mdash;such as fill, stroke, etc.&mdash;will be included</param>
		/// <param name="clearStyleAttributes">If <c>true</c> then esthetic attributes will be set to <c>null</c> and not be returned in subsequent calls</param>
		/// <returns>Collection of attribute name/value pairs</returns>
		[SuppressMessage("Microsoft.Design", "CA1002:Validate arguments of public methods", MessageId = "0", Justification = "Not nullable in IL")]
		protected internal override IEnumerable<KeyValuePair<string, object>> GetAttributeValues(bool styleAttributesOnly, bool clearStyleAttributes = false)
		{
			// Id and style come first here, ahead of the coordinates, unlike the drawing elements.
			// A style-only request yields nothing from this class.
			foreach (var nvp in base.GetAttributeValues(styleAttributesOnly, clearStyleAttributes))
				yield return nvp;

			if (!styleAttributesOnly)
			{
				yield return new KeyValuePair<string, object>("x1", X1);
				yield return new KeyValuePair<string, object>("y1", Y1);
				yield return new KeyValuePair<string, object>("x2", X2);
				yield return new KeyValuePair<string, object>("y2", Y2);
			}
		}


		/// <summary>Creates an <see cref="XElement"/> instance representing the Svg element. It can then be merged with other XElement(s) to create a full SVG XML document.</summary>
		/// <returns>XElement type representing the Svg element</returns>
		public override XElement CreateSvgXElement()
		{
			var gradElem = CreateSvgXElement("linearGradient");
			foreach (var stop in Stops)
			{
				// Stops are written directly instead of through GetAttributeValues. Offset and
				// Color must be non-null, because XAttribute rejects null, and stop-opacity
				// appears only when Opacity is set.
				var stopElem = new XElement("stop", new XAttribute("offset", stop.Offset), new XAttribute("stop-color", stop.Color));
				if (stop.Opacity.HasValue)
					stopElem.Add(new XAttribute("stop-opacity", stop.Opacity));
				gradElem.Add(stopElem);
			}

			return gradElem;
		}
	}
}
