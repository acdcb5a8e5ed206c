namespace ThermoFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// Structure containing the text and flags for one line of 
	/// text label information.
	/// </summary>
	public class TextLabelData
	{
		/// <summary>
		/// Gets or set text of the label line.
		/// </summary>
		public string				LabelText{ get; set;}
		/// <summary>
		/// Gets or sets whether the line of text will contain 'small text'
		/// </summary>
		public bool					HasSmallText{ get; set;}
		/// <summary>
		/// Gets or sets whether the line of text will contain 'symbol text'. (i.e. a chemical equation)
		/// </summary>
		public bool					IsFormula{ get; set;}

		/// <summary>
		/// Initializes a new instance of the TextLabelData class.
		/// </summary>
		/// <param name="text">The text and special characters required for the label.</param>
		public TextLabelData(string	text)
		{
			// Both flags are left false, so the text is drawn as plain text.
			LabelText= text;
		}

		/// <summary>
		/// Initializes a new instance of the TextLabelData class.
		/// </summary>
		/// <param name="text">The text and special characters required for the label.</param>
		/// <param name="formula">if set to <c>true</c> then [text] contains symbol text, as would be required to display a chemical reaction.</param>
		/// <param name="smallText">if set to <c>true</c> [if [text] contains subscript and superscript characters.</param>
		public TextLabelData(string	text, bool formula, bool smallText)	
		{
			// The formula and small-text flags select how the line is measured and drawn in the
			// enhanced-string layout.
			LabelText		= text;
			IsFormula		= formula; 
			HasSmallText	= smallText;
		}
	}
}
