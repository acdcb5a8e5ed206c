using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using ThermoFisher.UnifiedSearchFile;

namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Converts between a folder of DTA files and an mzML file. A DTA file holds one MS/MS peak
    /// list: a first line with the singly protonated precursor mass (MH+) and the charge, then one
    /// "mass intensity" line per peak. Its name is "base.firstScan.lastScan.charge.dta".
    /// </summary>
    public class DTAFile : FileBase
    {
        /// <summary>
        /// The mass of a proton, used to turn MH+ into m/z and back
        /// </summary>
        private const double ProtonMass = 1.007276;

        /// <summary>
        /// Initialises a new instance of the <see cref="DTAFile"/> class
        /// </summary>
        public DTAFile()
        {
        }

        /// <summary>
        /// An event handler for updating the main label
        /// </summary>
        public event UpdateLabelEventHandler UpdateLabelHandler;

        /// <summary>
        /// An event handler for updating the percent of the progress bar
        /// </summary>
        public event UpdateProgressEventHandler UpdateProgressHandler;

        /// <summary>
        /// Writes all DTA files of a folder into one mzML file. Spectra of the same scans that
        /// only differ in charge (for example the +2 and +3 copies of one scan) become one
        /// spectrum with both charge states.
        /// </summary>
        /// <param name="dtaFolder">The folder holding the DTA files</param>
        /// <param name="psiFilename">The mzML file to write</param>
        /// <param name="formatType">The XML format; mzML is the only one written</param>
        public void ExportDtaFiles(string dtaFolder, string psiFilename, XMLFormatTypes formatType)
        {
            if (!Directory.Exists(dtaFolder))
            {
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The DTA folder {0} couldn't be found", dtaFolder), -1);
                return;
            }

            string[] files = Directory.GetFiles(dtaFolder, "*.dta");
            if (files.Length == 0)
            {
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The folder {0} has no DTA files", dtaFolder), -1);
                return;
            }

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Reading {0} DTA files, please wait...", files.Length), 0);

            List<Dta> spectra = new List<Dta>();
            foreach (string file in files)
            {
                Dta dta = new Dta(5);
                if (dta.ReadDtaFile(file))
                {
                    dta.Charge = dta.Header.Charge;
                    spectra.Add(dta);
                }
                else
                {
                    this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The DTA file {0} has no peaks and was skipped", file), -1);
                }
            }

            this.WritemzML(psiFilename, spectra, Path.GetFileName(dtaFolder.TrimEnd('\\', '/')),
                Path.GetFullPath(dtaFolder), "MS:1000613", "DTA format");
        }

        /// <summary>
        /// Writes the MS/MS spectra of an mzML file into a folder as DTA files, one file per
        /// precursor charge. A spectrum without a known charge is written for charges 2 and 3.
        /// </summary>
        /// <param name="dtaFolder">The folder to write the DTA files into (made when missing)</param>
        /// <param name="psiFilename">The mzML file to read</param>
        /// <param name="formatType">The XML format; mzML is the only one read</param>
        public void ImportDtaFiles(string dtaFolder, string psiFilename, XMLFormatTypes formatType)
        {
            List<Dta> spectra = this.ReadmzML(psiFilename);
            if (spectra == null)
            {
                return;
            }

            Directory.CreateDirectory(dtaFolder);

            // The DTA names start with the mzML file name without its extension
            SRFHeader header = new SRFHeader();
            char[] name = Path.GetFileName(psiFilename).ToCharArray();
            Array.Copy(name, header.AnalysisFile, Math.Min(name.Length, header.AnalysisFile.Length));

            int count = 0;
            foreach (Dta dta in spectra)
            {
                dta.SaveDtaFile(Path.Combine(dtaFolder, dta.Filename(header)));
                count++;
                this.UpdateStatus("skip", 100 * count / spectra.Count);
            }

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Wrote {0} DTA files to {1}", count, dtaFolder), -1);
        }

        /// <summary>
        /// Reads the MS/MS spectra (ms level 2 and up, with a selected ion) of an mzML file. Each
        /// charge state of a spectrum gives one Dta, with its MH+ mass worked out from the
        /// selected ion m/z. Returns null when the file cannot be read.
        /// </summary>
        /// <param name="psiFilename">The mzML file to read</param>
        /// <returns>The spectra, in file order</returns>
        internal List<Dta> ReadmzML(string psiFilename)
        {
            if (!File.Exists(psiFilename))
            {
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The specified file {0} couldn't be found", psiFilename), -1);
                return null;
            }

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Reading the mzML file {0}, please wait...", psiFilename), 0);

            List<Dta> spectra = new List<Dta>();

            // Values of the spectrum being read
            int scanNumber = 0;
            int msLevel = 0;
            int spectrumIndex = 0;
            short activation = -1;
            double selectedMz = 0;
            float precursorIntensity = 0;
            List<short> charges = new List<short>();
            double[] masses = null;
            double[] intensities = null;

            // Values of the binary array being read
            bool inPrecursor = false;
            bool is32Bit = false;
            bool isZlib = false;
            int arrayKind = 0;

            try
            {
                using (XmlReader reader = XmlReader.Create(psiFilename, new XmlReaderSettings { IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Ignore }))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "spectrum":
                                    scanNumber = ScanNumberFromId(reader.GetAttribute("id"), spectrumIndex + 1);
                                    spectrumIndex++;
                                    msLevel = 0;
                                    activation = -1;
                                    selectedMz = 0;
                                    precursorIntensity = 0;
                                    charges = new List<short>();
                                    masses = null;
                                    intensities = null;
                                    break;
                                case "precursor":
                                    inPrecursor = true;
                                    break;
                                case "binaryDataArray":
                                    is32Bit = false;
                                    isZlib = false;
                                    arrayKind = 0;
                                    break;
                                case "cvParam":
                                    string accession = reader.GetAttribute("accession");
                                    string value = reader.GetAttribute("value");
                                    switch (accession)
                                    {
                                        case "MS:1000511": // ms level
                                            msLevel = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                                            break;
                                        case "MS:1000744": // selected ion m/z
                                            selectedMz = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                            break;
                                        case "MS:1000041": // charge state
                                            charges.Add(Convert.ToInt16(value, CultureInfo.InvariantCulture));
                                            break;
                                        case "MS:1000042": // peak intensity of the selected ion
                                            if (inPrecursor)
                                            {
                                                precursorIntensity = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "MS:1000133": // collision-induced dissociation
                                            activation = 0;
                                            break;
                                        case "MS:1000435": // photodissociation
                                            activation = 1;
                                            break;
                                        case "MS:1000250": // electron capture dissociation
                                            activation = 2;
                                            break;
                                        case "MS:1000599": // pulsed q dissociation
                                            activation = 3;
                                            break;
                                        case "MS:1000598": // electron transfer dissociation
                                            activation = 4;
                                            break;
                                        case "MS:1000422": // beam-type collision-induced dissociation
                                            activation = 5;
                                            break;
                                        case "MS:1000521": // 32-bit float
                                            is32Bit = true;
                                            break;
                                        case "MS:1000523": // 64-bit float
                                            is32Bit = false;
                                            break;
                                        case "MS:1000574": // zlib compression
                                            isZlib = true;
                                            break;
                                        case "MS:1000514": // m/z array
                                            arrayKind = 1;
                                            break;
                                        case "MS:1000515": // intensity array
                                            arrayKind = 2;
                                            break;
                                    }
                                    break;
                                case "binary":
                                    if (arrayKind != 0)
                                    {
                                        double[] values = DecodeBinary(reader.ReadElementContentAsString(), is32Bit, isZlib);
                                        if (arrayKind == 1)
                                        {
                                            masses = values;
                                        }
                                        else
                                        {
                                            intensities = values;
                                        }
                                    }
                                    break;
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (reader.LocalName == "precursor")
                            {
                                inPrecursor = false;
                            }
                            else if (reader.LocalName == "spectrum")
                            {
                                if (msLevel >= 2 && selectedMz > 0 && masses != null && intensities != null)
                                {
                                    // Without a known charge both +2 and +3 are offered
                                    if (charges.Count == 0)
                                    {
                                        charges.Add(2);
                                        charges.Add(3);
                                    }

                                    foreach (short charge in charges)
                                    {
                                        Dta dta = new Dta(5);
                                        dta.Header.Mass = (selectedMz * charge) - ((charge - 1) * ProtonMass);
                                        dta.Header.Charge = charge;
                                        dta.Header.MSn = (short)msLevel;
                                        dta.Header.ActivationType = activation;
                                        dta.Header.Intensity = precursorIntensity;
                                        int points = Math.Min(masses.Length, intensities.Length);
                                        for (int i = 0; i < points; i++)
                                        {
                                            dta.Peaks.Add(new DtaPeak { Mass = (float)masses[i], Intensity = (float)intensities[i] });
                                        }

                                        dta.Header.Peaks = dta.Peaks.Count;
                                        dta.Charge = charge;
                                        dta.ScanNumber1 = scanNumber;
                                        dta.ScanNumber2 = scanNumber;
                                        spectra.Add(dta);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (XmlException e)
            {
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The mzML file {0} could not be read - {1}", psiFilename, e.Message), -1);
                return null;
            }

            if (spectra.Count == 0)
            {
                this.UpdateStatus("The mzML file doesn't contain any MS/MS spectra", -1);
            }

            return spectra;
        }

        /// <summary>
        /// Writes peak lists as the MS/MS spectra of an mzML file. The spectra are ordered by
        /// scan, and entries of the same scans become one spectrum listing each charge.
        /// </summary>
        /// <param name="psiFilename">The mzML file to write</param>
        /// <param name="spectra">The peak lists</param>
        /// <param name="sourceName">The name of the source file or folder</param>
        /// <param name="sourceLocation">The folder of the source</param>
        /// <param name="formatAccession">The PSI-MS accession of the source file format</param>
        /// <param name="formatName">The PSI-MS name of the source file format</param>
        internal void WritemzML(string psiFilename, List<Dta> spectra, string sourceName, string sourceLocation,
                                string formatAccession, string formatName)
        {
            // One group per scan range; its first entry gives the peaks and the m/z
            List<List<Dta>> groups = spectra.OrderBy(d => d.ScanNumber1).ThenBy(d => d.ScanNumber2).ThenBy(d => d.Charge)
                .GroupBy(d => new { d.ScanNumber1, d.ScanNumber2 })
                .Select(g => g.ToList()).ToList();

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Exporting {0} spectra to the mzML file, please wait...", groups.Count), -1);

            using (XmlTextWriter xmlFile = new XmlTextWriter(psiFilename, new UTF8Encoding(false)))
            {
                xmlFile.Formatting = Formatting.Indented;
                xmlFile.Indentation = 1;
                xmlFile.IndentChar = '\t';

                this.WriteXmlHeader(xmlFile, this.LSId);

                xmlFile.WriteStartElement("fileDescription");
                xmlFile.WriteStartElement("fileContent");
                this.AddCvParam(xmlFile, "MS", "MS:1000580", "MSn spectrum", "");
                xmlFile.WriteEndElement();
                xmlFile.WriteStartElement("sourceFileList");
                xmlFile.WriteAttributeString("count", "1");
                xmlFile.WriteStartElement("sourceFile");
                xmlFile.WriteAttributeString("id", "SF1");
                xmlFile.WriteAttributeString("name", sourceName);
                xmlFile.WriteAttributeString("location", "file:///" + this.ConvertToURI(sourceLocation));
                this.AddCvParam(xmlFile, "MS", formatAccession, formatName, "");
                this.AddCvParam(xmlFile, "MS", "MS:1000776", "scan number only nativeID format", "");
                xmlFile.WriteEndElement();
                xmlFile.WriteEndElement();
                this.AddContactSection(xmlFile);
                xmlFile.WriteEndElement();

                this.AddSoftwareSection(xmlFile);

                xmlFile.WriteStartElement("instrumentConfigurationList");
                xmlFile.WriteAttributeString("count", "1");
                xmlFile.WriteStartElement("instrumentConfiguration");
                xmlFile.WriteAttributeString("id", "IC1");
                this.AddCvParam(xmlFile, "MS", "MS:1000031", "instrument model", "");
                xmlFile.WriteEndElement();
                xmlFile.WriteEndElement();

                xmlFile.WriteStartElement("dataProcessingList");
                xmlFile.WriteAttributeString("count", "2");
                this.AddDataProcessingXcaliburSection(xmlFile, 1);
                this.AddDataProcessingPsiFileSection(xmlFile, 2);
                xmlFile.WriteEndElement();

                xmlFile.WriteStartElement("run");
                xmlFile.WriteAttributeString("id", "Exp01");
                xmlFile.WriteAttributeString("defaultInstrumentConfigurationRef", "IC1");
                xmlFile.WriteAttributeString("defaultSourceFileRef", "SF1");
                xmlFile.WriteAttributeString("startTimeStamp", ConvertToDate(DateTime.Now));

                xmlFile.WriteStartElement("spectrumList");
                xmlFile.WriteAttributeString("count", groups.Count.ToString());
                xmlFile.WriteAttributeString("defaultDataProcessingRef", "CreatePSIFileProcessing");

                int index = 0;
                foreach (List<Dta> group in groups)
                {
                    Dta dta = group[0];
                    int points = dta.Peaks.Count;
                    double[] masses = new double[points];
                    double[] intensities = new double[points];
                    double tic = 0;
                    for (int i = 0; i < points; i++)
                    {
                        masses[i] = dta.Peaks[i].Mass;
                        intensities[i] = dta.Peaks[i].Intensity;
                        tic += intensities[i];
                    }

                    int charge = Math.Max(1, (int)dta.Header.Charge);
                    double selectedMz = (dta.Header.Mass + ((charge - 1) * ProtonMass)) / charge;
                    int msLevel = dta.Header.MSn >= 2 ? dta.Header.MSn : 2;

                    xmlFile.WriteStartElement("spectrum");
                    xmlFile.WriteAttributeString("index", index.ToString());
                    xmlFile.WriteAttributeString("id", "scan=" + dta.ScanNumber1);
                    xmlFile.WriteAttributeString("defaultArrayLength", points.ToString());
                    this.AddCvParam(xmlFile, "MS", "MS:1000511", "ms level", msLevel.ToString());
                    this.AddCvParam(xmlFile, "MS", "MS:1000580", "MSn spectrum", "");
                    this.AddCvParam(xmlFile, "MS", "MS:1000127", "centroid spectrum", "");
                    this.AddCvParam(xmlFile, "MS", "MS:1000285", "total ion current", tic.ToString("F2", CultureInfo.InvariantCulture));

                    xmlFile.WriteStartElement("scanList");
                    xmlFile.WriteAttributeString("count", "1");
                    this.AddCvParam(xmlFile, "MS", "MS:1000795", "no combination", "");
                    xmlFile.WriteStartElement("scan");
                    xmlFile.WriteEndElement();
                    xmlFile.WriteEndElement();

                    xmlFile.WriteStartElement("precursorList");
                    xmlFile.WriteAttributeString("count", "1");
                    xmlFile.WriteStartElement("precursor");
                    xmlFile.WriteStartElement("selectedIonList");
                    xmlFile.WriteAttributeString("count", "1");
                    xmlFile.WriteStartElement("selectedIon");
                    this.AddExtendedCvParam(xmlFile, "MS", "MS:1000744", "selected ion m/z",
                        selectedMz.ToString("F6", CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
                    foreach (Dta entry in group)
                    {
                        this.AddCvParam(xmlFile, "MS", "MS:1000041", "charge state", entry.Header.Charge.ToString());
                    }

                    if (dta.Header.Intensity > 0)
                    {
                        this.AddCvParam(xmlFile, "MS", "MS:1000042", "peak intensity",
                            dta.Header.Intensity.ToString("F2", CultureInfo.InvariantCulture));
                    }

                    xmlFile.WriteEndElement();
                    xmlFile.WriteEndElement();

                    // A DTA file does not say how the ions were broken; unknown activation is
                    // written as collision-induced dissociation
                    xmlFile.WriteStartElement("activation");
                    switch (dta.Header.ActivationType)
                    {
                        case 1:
                            this.AddCvParam(xmlFile, "MS", "MS:1000435", "photodissociation", "");
                            break;
                        case 2:
                            this.AddCvParam(xmlFile, "MS", "MS:1000250", "electron capture dissociation", "");
                            break;
                        case 3:
                            this.AddCvParam(xmlFile, "MS", "MS:1000599", "pulsed q dissociation", "");
                            break;
                        case 4:
                            this.AddCvParam(xmlFile, "MS", "MS:1000598", "electron transfer dissociation", "");
                            break;
                        case 5:
                            this.AddCvParam(xmlFile, "MS", "MS:1000422", "beam-type collision-induced dissociation", "");
                            break;
                        default:
                            this.AddCvParam(xmlFile, "MS", "MS:1000133", "collision-induced dissociation", "");
                            break;
                    }

                    xmlFile.WriteEndElement();
                    xmlFile.WriteEndElement();
                    xmlFile.WriteEndElement();

                    string massText = FileBase.ConvertToBase64String(masses);
                    string intensityText = FileBase.ConvertToBase64String(intensities);
                    xmlFile.WriteStartElement("binaryDataArrayList");
                    xmlFile.WriteAttributeString("count", "2");
                    this.AddMassBinarySection(xmlFile, points, massText.Length, massText);
                    this.AddIntensityBinarySection(xmlFile, points, intensityText.Length, intensityText);
                    xmlFile.WriteEndElement();

                    xmlFile.WriteEndElement();

                    index++;
                    this.UpdateStatus("skip", 100 * index / groups.Count);
                }

                // spectrumList, run and mzML
                xmlFile.WriteEndElement();
                xmlFile.WriteEndElement();
                xmlFile.WriteEndElement();
                xmlFile.WriteEndDocument();
            }

            this.UpdateStatus("Finished converting the file!", 100);
        }

        /// <summary>
        /// Takes the scan number from a native id such as "scan=12" or "controllerType=0
        /// controllerNumber=1 scan=12"; without one the fallback is used.
        /// </summary>
        private static int ScanNumberFromId(string id, int fallback)
        {
            if (!string.IsNullOrEmpty(id))
            {
                foreach (string part in id.Split(' '))
                {
                    int scan;
                    if (part.StartsWith("scan=") && int.TryParse(part.Substring(5), NumberStyles.Integer, CultureInfo.InvariantCulture, out scan))
                    {
                        return scan;
                    }
                }
            }

            return fallback;
        }

        /// <summary>
        /// Decodes a base64 binary array of little-endian 32 or 64-bit floats, optionally zlib
        /// compressed.
        /// </summary>
        private static double[] DecodeBinary(string text, bool is32Bit, bool isZlib)
        {
            byte[] bytes = Convert.FromBase64String(text.Trim());
            if (isZlib && bytes.Length > 2)
            {
                // The zlib stream is a 2-byte header, deflate data and a checksum
                using (MemoryStream input = new MemoryStream(bytes, 2, bytes.Length - 2))
                using (DeflateStream deflate = new DeflateStream(input, CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    deflate.CopyTo(output);
                    bytes = output.ToArray();
                }
            }

            int size = is32Bit ? 4 : 8;
            double[] values = new double[bytes.Length / size];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = is32Bit ? BitConverter.ToSingle(bytes, i * size) : BitConverter.ToDouble(bytes, i * size);
            }

            return values;
        }

        /// <summary>
        /// Sends the status text and progress to the listeners; "skip" sends progress only and a
        /// negative percent sends the text only.
        /// </summary>
        internal void UpdateStatus(string message, int percent)
        {
            if (this.UpdateLabelHandler != null && !string.IsNullOrEmpty(message) && message != "skip")
            {
                this.UpdateLabelHandler(this, new LabelEventArgs(message));
            }

            if (this.UpdateProgressHandler != null && percent >= 0)
            {
                this.UpdateProgressHandler(this, new PercentEventArgs(percent));
            }
        }
    }
}
