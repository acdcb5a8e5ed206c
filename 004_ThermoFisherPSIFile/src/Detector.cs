namespace ThermoFisher.PSIFile
{
	using System;

	/// <summary>
	/// Holds the detector information used in the XML files.
	/// </summary>
	public class Detector
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Detector"/> class.
		/// </summary>
		public Detector()
		{
			// Both fields start empty so that writing them as XML attributes never meets a null
			// value.
			this.Name = String.Empty;
			this.Accession = String.Empty;
		}

		/// <summary>
		/// Returns or sets the detector's name. 
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Returns or sets the detector's accession. 
		/// </summary>
		public string Accession { get; set; }
	}
}
