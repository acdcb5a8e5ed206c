/*
 * Drives one conversion job between RAW, SRF, DTA and mzML/XML files using settings assigned
 * through properties. A caller sets ConversionType and the filenames or folders it needs, then
 * calls Convert. Convert first deals with an existing destination by asking on the console, then
 * builds one RAWFile, SRFFile or DTAFile object, copies the settings into it and starts the
 * matching export, import or copy. Status and progress events from those objects come back to two
 * handlers here, which print status text to the console unless UseUi is set. RAW-based jobs run on
 * a background thread when UseThread is true, so Convert can return before they finish.
 */
using System;
using System.IO;
using System.Threading;
using System.Timers;
using ThermoFisher.PSIFile;

namespace ThermoFisher.CreatePSIFile
{
    /// <summary>
    /// Many properties have private getters, so outside code can set them but only Convert reads
    /// them.
    /// </summary>
    internal class ConvertFile
	{
		/// <summary>
		/// Sets every setting to a neutral default: Unknown or Undefined enums, empty strings, scan
		/// range 0 to 0, and all flags off except UseThread, so RAW jobs run on a background thread
		/// unless the caller turns it off. RawFileFolder is not assigned here and stays null.
		/// </summary>
		public ConvertFile()
		{
			ChromatogramType = ChromatogramTypes.Unknown;
			ConversionType = ConversionTypes.Unknown;
			ExportScanType = ExportScanTypes.All;
			SpectralDataType = SpectralDataTypes.All;
			SrfDataType = SRFDataTypes.Unknown;
			XmlFormatType = XMLFormatTypes.Undefined;
			ContactEmail = string.Empty;
			ContactName = string.Empty;
            ContactOrganization = string.Empty;
			ContactUrl = string.Empty;
			CopiedSrfFile = string.Empty;
			Customer = string.Empty;
			DtaFolder = string.Empty;
			LsId = string.Empty;
			OutputFilename = string.Empty;
			RawFilename = string.Empty;
			Sample = string.Empty;
            SerialNumber = string.Empty;
			SrfFilename = string.Empty;
			XmlFilename = string.Empty;
			FirstScan = 0;
			LastScan = 0;
			AddBraroTecSection = false;
			ReplaceFile = false;
			ResetCustomerInformation = false;
			Selected = false;
			UseUi = false;
			UseThread = true;
			WritePreferredStream = false;
		}

		public bool AddBraroTecSection
		{
			private get;
			set;
		}

		public ChromatogramTypes ChromatogramType
		{
			private get;
			set;
		}

		public string ContactEmail
		{
			private get;
			set;
		}

		public string ContactName
		{
			private get;
			set;
		}

		public string ContactOrganization
		{
			private get;
			set;
		}

		public string ContactUrl
		{
			get;
			set;
		}

		public ConversionTypes ConversionType
		{
			get;
            set;
        }

		public string CopiedSrfFile
		{
			private get;
			set;
		}

		public string Customer
		{
			private get;
			set;
		}

		public string DtaFolder
		{
			get;
			set;
		}

		public ExportScanTypes ExportScanType
		{
			get;
			set;
		}

		/// <summary>
		/// FirstScan and LastScan are passed only to the RawToXml export.
		/// </summary>
		public int FirstScan
		{
			get;
			set;
		}

		public string SerialNumber
		{
            private get;
			set;
		}

		public int LastScan
		{
			get;
			set;
		}

		public string LsId
		{
			private get;
			set;
		}

		public string OutputFilename
		{
			get;
			set;
		}

		public string RawFilename
		{
			get;
			set;
		}

		/// <summary>
		/// Used as the DataFolder of the RawToSpectralData and CopyFilesInFolder jobs; no other
		/// branch reads it.
		/// </summary>
		public string RawFileFolder
		{
			get;
			set;
		}

		public bool ReplaceFile
		{
			private get;
			set;
		}

		public bool ResetCustomerInformation
		{
			private get;
			set;
		}

		public bool WritePreferredStream
		{
			private get;
			set;
		}

		public string Sample
		{
			private get;
			set;
		}

		public bool Selected
		{
			get;
			set;
		}

		public SpectralDataTypes SpectralDataType
		{
			get;
			set;
		}

		public SRFDataTypes SrfDataType
		{
			private get;
			set;
		}

		public string SrfFilename
		{
			get;
			set;
		}

		public bool UseThread
		{
			private get;
			set;
		}

		/// <summary>
		/// Controls both the overwrite prompts and whether status text is printed to the console.
		/// </summary>
		public bool UseUi
		{
			private get;
			set;
		}

		public string XmlFilename
		{
			get;
			set;
		}

		public XMLFormatTypes XmlFormatType
		{
			private get;
            set;
        }

		/// <summary>
		/// Runs in two phases: a check on the destination of the chosen conversion, which may
		/// return early, then a dispatch that performs the conversion. SrfToParams,
		/// RawToSpectralData, CopyRawFile and CopyFilesInFolder have no check and go straight to
		/// the dispatch; an Unknown type matches no branch and does nothing.
		/// </summary>
		public void Convert()
		{
			// Determine if the output file exists
			if (ConversionType == ConversionTypes.RawToXml || ConversionType == ConversionTypes.SrfToXml || ConversionType == ConversionTypes.XmlToMsLevel)
			{
				// Only the XML file is checked here, including for XmlToMsLevel, whose dispatch
				// passes both DtaFolder and XmlFilename.
				if (File.Exists(XmlFilename))
				{
					// When ReplaceFile is true, the existing file is left in place with no prompt
					// and the conversion goes ahead. The same holds when UseUi is true, since that
					// branch is empty.
					if (!ReplaceFile)
					{
						if (!UseUi)
						{
                            Console.Write(@"The mzML file already exists, do you want to replace it (yes|no)? ");
                            var answer = Console.ReadLine();
                            // Any answer beginning with y or Y counts as yes, for example "yes",
                            // "Y" or "yeah". Anything else, an empty line, or null at end of input
                            // returns without converting.
                            if (answer != null && (answer.StartsWith("y") ||
						                       answer.StartsWith("Y")))
							{
								try
								{
									File.Delete(XmlFilename);
								}
								catch (IOException)
								{
                                    // Only IOException is caught; a failed delete ends Convert so
                                    // no conversion starts.
                                    Console.Write(@"Unable to delete the mzML file, it may be in use by another program!");
									return;
								}
							}
							else
							{
								return;
							}
						}
						else
						{
						}
					}
				}
			}
			else if (ConversionType == ConversionTypes.XmlToSrf)
			{
				// Same prompt-and-delete rule as the XML check, applied to SrfFilename, the
				// destination of an XML-to-SRF import.
				if (File.Exists(SrfFilename))
				{
					if (!ReplaceFile)
					{
						if (!UseUi)
						{
                            Console.Write(@"The SRF file already exists, do you want to replace it (yes|no)? ");
                            var answer = Console.ReadLine();
                            if (answer != null && (answer.StartsWith("y") ||
						                       answer.StartsWith("Y")))
							{
								try
								{
									File.Delete(SrfFilename);
								}
								catch (IOException)
								{
                                    Console.Write(@"Unable to delete the SRF file, it may be in use by another program!");
									return;
								}
							}
							else
							{
								return;
							}
						}
						else
						{
						}
					}
				}
			}
			else if (ConversionType == ConversionTypes.XmlToRaw)
			{
				// Same rule again for RawFilename, the destination of an XML-to-RAW import.
				if (File.Exists(RawFilename))
				{
					if (!ReplaceFile)
					{
						if (!UseUi)
						{
                            Console.Write(@"The RAW file already exists, do you want to replace it (yes|no)? ");
                            var answer = Console.ReadLine();
                            if (answer != null && (answer.StartsWith("y") ||
						                       answer.StartsWith("Y")))
							{
								try
								{
									File.Delete(RawFilename);
								}
								catch (IOException)
								{
                                    Console.Write(@"Unable to delete the RAW file, it may be in use by another program!");
									return;
								}
							}
							else
							{
								return;
							}
						}
						else
						{
						}
					}
				}
			}
			else if (ConversionType == ConversionTypes.XmlToDta)
			{
				if (Directory.Exists(DtaFolder))
				{
					if (!ReplaceFile)
					{
						if (!UseUi)
						{
                            Console.Write(@"The DTA folder already exists, do you want to replace it (yes|no)? ");
                            var answer = Console.ReadLine();
                            if (answer != null && (answer.StartsWith("y") ||
						                       answer.StartsWith("Y")))
							{
								// Deletes the folder with all its contents. No catch surrounds
								// this call, so an exception from it leaves Convert.
								Directory.Delete(DtaFolder, true);
							}
							else
							{
								return;
							}
						}
						else
						{
						}
					}
				}
			}
			else if (ConversionType == ConversionTypes.SrfToSrf)
			{
				// Same rule applied to CopiedSrfFile, the destination of an SRF copy.
				if (File.Exists(CopiedSrfFile))
				{
					if (!ReplaceFile)
					{
						if (!UseUi)
						{
                            Console.Write(@"The SRF file already exists, do you want to replace it (yes|no)? ");
                            var answer = Console.ReadLine();
                            if (answer != null && (answer.StartsWith("y") ||
						                       answer.StartsWith("Y")))
							{
								try
								{
									File.Delete(CopiedSrfFile);
								}
								catch (IOException)
								{
                                    Console.Write(@"Unable to delete the SRF file, it may be in use by another program!");
									return;
								}
							}
							else
							{
								return;
							}
						}
						else
						{
						}
					}
				}
			}

			if (ConversionType == ConversionTypes.RawToXml)
			{
				// The scan range and the chromatogram, data type and scan selections go only to
				// this RAW export.
				var rawFile = new RAWFile
				              {
				              	AddBraroTecSection = AddBraroTecSection,
				              	FirstScan = FirstScan,
				              	LastScan = LastScan,
				              	OutputFilename = XmlFilename,
				              	RawFilename = RawFilename,
				              	SelectedChromatogram = ChromatogramType,
				              	SelectedDataTypes = SpectralDataType,
				              	SelectedScans = ExportScanType
				              };

				// Contact details flow from the new RAWFile into this object, not the other way
				// round. They stay on this instance, so a later SRF or DTA conversion with the
				// same object passes them on.
				ContactEmail = rawFile.EMail;
				LsId = rawFile.LSId;
				ContactOrganization = rawFile.Organization;
				ContactUrl = rawFile.Url;
				ContactName = rawFile.UserName;


				// Subscribed before the export starts, so events raised during the export reach
				// the handlers below.
				rawFile.UpdateLabelHandler += UpdateStatusControl;
				rawFile.UpdateProgressHandler += UpdateProgressBarControl;

				try
				{
					if (UseThread)
					{
						var fileThread = new Thread(rawFile.ExportPsiFile)
						                 {
						                 	IsBackground = true
						                 };
                        fileThread.Start();

						// Spins until the thread leaves the Unstarted state, then Convert returns
						// while the export continues. Because IsBackground is true, the thread
						// does not keep the process alive once all foreground threads end.
						while (fileThread.ThreadState == System.Threading.ThreadState.Unstarted)
						{
						}
					}
					else
					{
						rawFile.ExportPsiFile();
					}
				}
				catch (Exception f)
				{
                    Console.WriteLine(@"A problem has occurred while processing the RAW file - " + f.StackTrace);
				}
			}
			else if (ConversionType == ConversionTypes.SrfToXml)
			{
				// SRF and DTA jobs always run synchronously on the calling thread with no
				// try/catch, so their exceptions propagate out of Convert.
				var srfFile = new SRFFile
				              {
				              	EMail = ContactEmail,
				              	LSId = LsId,
				              	Organization = ContactOrganization,
				              	Url = ContactUrl,
				              	UserName = ContactName
				              };
				srfFile.UpdateLabelHandler += UpdateStatusControl;
				srfFile.UpdateProgressHandler += UpdateProgressBarControl;
				srfFile.ExportPsiFile(SrfFilename, XmlFilename, XmlFormatType);
			}
			else if (ConversionType == ConversionTypes.XmlToMsLevel)
			{
				// Gets the same contact details as the SRF export, taken from this object's
				// properties.
				var dtaFile = new DTAFile
				              {
				              	EMail = ContactEmail,
				              	LSId = LsId,
				              	Organization = ContactOrganization,
				              	Url = ContactUrl,
				              	UserName = ContactName
				              };
				dtaFile.UpdateLabelHandler += UpdateStatusControl;
				dtaFile.UpdateProgressHandler += UpdateProgressBarControl;
				dtaFile.ExportDtaFiles(DtaFolder, XmlFilename, XmlFormatType);
			}
			else if (ConversionType == ConversionTypes.XmlToDta)
			{
				var dtaFile = new DTAFile
				              {
				              	EMail = ContactEmail,
				              	LSId = LsId,
				              	Organization = ContactOrganization,
				              	Url = ContactUrl,
				              	UserName = ContactName
				              };
				dtaFile.UpdateLabelHandler += UpdateStatusControl;
				dtaFile.UpdateProgressHandler += UpdateProgressBarControl;
				dtaFile.ImportDtaFiles(DtaFolder, XmlFilename, XmlFormatType);
			}
			else if (ConversionType == ConversionTypes.XmlToRaw)
			{
				// The XML import gets only source, destination and format; contact and scan
				// settings are not passed.
				var rawFile = new RAWFile
				              {
				              	RawFilename = RawFilename,
				              	PsiFilename = XmlFilename,
				              	XmlFormatType = XmlFormatType
				              };

				rawFile.UpdateLabelHandler += UpdateStatusControl;
				rawFile.UpdateProgressHandler += UpdateProgressBarControl;
				try
				{
					if (UseThread)
					{
						var fileThread = new Thread(rawFile.ImportmzML)
						                 {
						                 	IsBackground = true
						                 };
                        fileThread.Start();

						while (fileThread.ThreadState == System.Threading.ThreadState.Unstarted)
						{
						}
					}
					else
					{
						rawFile.ImportmzML();
					}
				}
				catch (Exception f)
				{
                    Console.WriteLine(@"A problem has occurred while processing the XML file - " + f.StackTrace);
				}
			}
			else if (ConversionType == ConversionTypes.XmlToSrf)
			{
				// Built without contact details, unlike the SRF export branch.
				var srfFile = new SRFFile();
				srfFile.UpdateLabelHandler += UpdateStatusControl;
				srfFile.UpdateProgressHandler += UpdateProgressBarControl;
				srfFile.ImportmzML(SrfFilename, XmlFilename, XmlFormatType);
			}
			else if (ConversionType == ConversionTypes.SrfToSrf)
			{
				var srfFile = new SRFFile();
				// SrfDataType is passed along with both paths. No event handlers are attached, so
				// this job prints no status text.
				srfFile.CopyFile(SrfFilename, CopiedSrfFile, SrfDataType);
			}
			else if (ConversionType == ConversionTypes.SrfToParams)
			{
				var srfFile = new SRFFile();
				// Reads only SrfFilename; no destination check or event handler is involved.
				srfFile.WriteParamsFile(SrfFilename);
			}
			else if (ConversionType == ConversionTypes.RawToSpectralData)
			{
				// Works on a folder rather than one file, and forces all data types and all scans
				// regardless of SpectralDataType and ExportScanType.
				var rawFileFolder = new RAWFile
				                    {
				                    	AddBraroTecSection = AddBraroTecSection,
				                    	DataFolder = RawFileFolder,
				                    	SelectedChromatogram = ChromatogramType,
				                    	SelectedDataTypes = SpectralDataTypes.All,
				                    	SelectedScans = ExportScanTypes.All
				                    };
				rawFileFolder.UpdateLabelHandler += UpdateStatusControl;
				rawFileFolder.UpdateProgressHandler += UpdateProgressBarControl;

				try
				{
					if (UseThread)
					{
						var fileThread = new Thread(rawFileFolder.ExportPsiFiles)
						                 {
						                 	IsBackground = true
						                 };
                        fileThread.Start();

						while (fileThread.ThreadState == System.Threading.ThreadState.Unstarted)
						{
						}
					}
					else
					{
						rawFileFolder.ExportPsiFiles();
					}
				}
				catch (Exception f)
				{
                    Console.WriteLine(@"A problem has occurred while processing the RAW file - " + f.StackTrace);
				}
			}
			else if (ConversionType == ConversionTypes.CopyRawFile)
			{
				// Customer, SerialNumber and the reset and preferred-stream flags go only to this
				// job and the folder copy below.
				var rawFile = new RAWFile
				              {
				              	Customer = Customer,
				              	OutputFilename = OutputFilename,
				              	RawFilename = RawFilename,
				              	ResetCustomerInformation = ResetCustomerInformation,
				              	SelectedDataTypes = SpectralDataTypes.All,
				              	SerialNumber = SerialNumber,
				              	WritePreferredStream = WritePreferredStream
				              };
				rawFile.UpdateLabelHandler += UpdateStatusControl;
				rawFile.UpdateProgressHandler += UpdateProgressBarControl;
				try
				{
					if (UseThread)
					{
						var fileThread = new Thread(rawFile.CopyRawFile)
						                 {
						                 	IsBackground = true
						                 };
                        fileThread.Start();

						while (fileThread.ThreadState == System.Threading.ThreadState.Unstarted)
						{
						}
					}
					else
					{
						rawFile.CopyRawFile();
					}
				}
				catch (Exception f)
				{
                    Console.WriteLine(@"A problem has occurred while processing the RAW file - " + f.StackTrace);
				}
			}
			else if (ConversionType == ConversionTypes.CopyFilesInFolder)
			{
				// Same settings as the single-file copy, but with RawFileFolder instead of
				// RawFilename and no OutputFilename.
				var rawFile = new RAWFile
				              {
				              	Customer = Customer,
				              	DataFolder = RawFileFolder,
				              	ResetCustomerInformation = ResetCustomerInformation,
				              	SelectedDataTypes = SpectralDataTypes.All,
				              	SerialNumber = SerialNumber,
				              	WritePreferredStream = WritePreferredStream
				              };
				rawFile.UpdateLabelHandler += UpdateStatusControl;
				rawFile.UpdateProgressHandler += UpdateProgressBarControl;
				try
				{
					if (UseThread)
					{
						var fileThread = new Thread(rawFile.CopyAllRawFiles)
						                 {
						                 	IsBackground = true
						                 };
                        fileThread.Start();

						while (fileThread.ThreadState == System.Threading.ThreadState.Unstarted)
						{
						}
					}
					else
					{
						rawFile.CopyAllRawFiles();
					}
				}
				catch (Exception f)
				{
                    Console.WriteLine(@"A problem has occurred while processing the RAW file - " + f.StackTrace);
				}
			}
		}

		/// <summary>
		/// Matches the System.Timers ElapsedEventHandler signature; its body does nothing.
		/// </summary>
		private void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			try
			{
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Receives progress events from the conversion objects. It checks for a percentage from 0
		/// to 100 and for the value 999 separately, but neither branch does anything, so no
		/// progress is shown. The try/catch keeps any exception from reaching the object that
		/// raised the event.
		/// </summary>
		private void UpdateProgressBarControl(object sender, PercentEventArgs e)
		{
			try
			{
				if (e._percent >= 0 &&
				    e._percent <= 100)
				{
				}
				else if (e._percent == 999)
				{
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Prints each non-empty status message on its own line when UseUi is false; null or empty
		/// text is ignored, and with UseUi true nothing is printed.
		/// </summary>
		private void UpdateStatusControl(object sender, LabelEventArgs e)
		{
			try
			{
				if (!string.IsNullOrEmpty(e._text))
				{
					if (UseUi)
					{
					}
					else
					{
						Console.WriteLine(e._text);
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
