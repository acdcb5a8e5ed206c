namespace ThermoFisher.PSIFile
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Holds one instrument configuration written to the XML files: the instrument, its source,
	/// analyzer and detectors, each with its ontology accession.
	/// </summary>
	public class InstrumentComponent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InstrumentComponent"/> class.
		/// </summary>
		public InstrumentComponent()
		{
			// Every text starts empty, because the writer tests the lengths before writing a
			// source, analyzer or detector.
			this.Analyzer = String.Empty;
			this.AnalyzerAccession = String.Empty;
			this.Instrument = String.Empty;
			this.InstrumentAccession = String.Empty;
			this.InstrumentId = String.Empty;
			this.Ionization = String.Empty;
			this.IonizationAccession = String.Empty;
			this.SerialNumber = String.Empty;
			this.Source = String.Empty;
			this.SourceAccession = String.Empty;
			this.AnalyzerCount = 0;
			this.ComponentCount = 0;
			this.Detectors = new List<Detector>();
		}

		/// <summary>
		/// Returns or sets the analyzer's name.
		/// </summary>
		public string Analyzer { get; set; }

		/// <summary>
		/// Returns or sets the analyzer's accession.
		/// </summary>
		public string AnalyzerAccession { get; set; }

		/// <summary>
		/// Returns or sets how many analyzer entries are written.
		/// </summary>
		public int AnalyzerCount { get; set; }

		/// <summary>
		/// Returns or sets the count written on the component list.
		/// </summary>
		public int ComponentCount { get; set; }

		/// <summary>
		/// Returns the detectors of this configuration.
		/// </summary>
		public List<Detector> Detectors { get; private set; }

		/// <summary>
		/// Returns or sets the instrument's name.
		/// </summary>
		public string Instrument { get; set; }

		/// <summary>
		/// Returns or sets the instrument's accession.
		/// </summary>
		public string InstrumentAccession { get; set; }

		/// <summary>
		/// Returns or sets the identifier of the configuration (spaces become underscores in the
		/// XML id).
		/// </summary>
		public string InstrumentId { get; set; }

		/// <summary>
		/// Returns or sets the ionization's name.
		/// </summary>
		public string Ionization { get; set; }

		/// <summary>
		/// Returns or sets the ionization's accession.
		/// </summary>
		public string IonizationAccession { get; set; }

		/// <summary>
		/// Returns or sets the instrument's serial number.
		/// </summary>
		public string SerialNumber { get; set; }

		/// <summary>
		/// Returns or sets the source's name.
		/// </summary>
		public string Source { get; set; }

		/// <summary>
		/// Returns or sets the source's accession.
		/// </summary>
		public string SourceAccession { get; set; }
	}
}
