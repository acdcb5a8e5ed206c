/*
 * Converts scan data from an instrument file reader, or from a single in-memory spectrum, into an
 * mzML document and then into an indexed mzML file. ConvertToMzml drives one writer instance
 * through a fixed sequence of calls: root element, vocabulary list, file description, software
 * list, instrument configurations, data processing list, run, spectrum list with one spectrum per
 * readable scan, and an optional TIC chromatogram. Each public Write…Start method leaves an
 * element open that a later Write…End call must close, so callers have to keep this nesting order.
 * The unindexed result goes to a temporary file, and CreateIndexedMzml rewrites it into the target
 * path. That rewrite wraps the document in indexedmzML and records character offsets of spectrum
 * and chromatogram start tags. The only state carried between calls is the XmlWriter and a running
 * spectrum index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Threading.Tasks;
using TopDown;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDownProteomics.MassSpectrometry;
using System.Linq;
using TopDown.SpectralProcessing;
using InstrumentDataType = TopDown.InstrumentData.InstrumentDataType;


namespace TopDown.IO.Mzml
{
    /// <summary>
    /// MZML writer
    /// </summary>
    public sealed class MzmlWriter : IDisposable
    {
        /// <summary>
        /// Created once in the constructor around the caller's stream; every element and attribute
        /// in this class is written through it, and it is released in Dispose.
        /// </summary>
        private XmlWriter _writer;

        /// <summary>
        /// Zero-based value written as each spectrum's index attribute. It is incremented only
        /// after a spectrum is fully written, so skipped scans do not use up an index, and one
        /// instance should write exactly one spectrum list.
        /// </summary>
        private int _spectrumIndex = 0;

        /// <summary>
        /// Mzml Writer
        /// </summary>
        public MzmlWriter(Stream stream, Encoding encoding)
        {
            // Indentation is required, not cosmetic: CreateIndexedMzml finds start tags by reading
            // line by line and expects each one to begin on its own line. CloseOutput is left at
            // its default, so disposing this writer does not close the caller's stream.
            _writer = XmlWriter.Create(
                stream,
                new XmlWriterSettings
                {
                    Encoding = encoding,
                    Indent = true
                }
                );
        }

        /// <summary>
        /// Gets spectrum data with auto centroiding.
        /// </summary>
        private static async Task<IMzSpectrum> GetScanDataWithAutoCentroiding(IInstrumentDataFileReader fileReader, ICentroider centroider, int scanNumber, PeakDataType peakDataType)
        {
            // Profile requests go straight to the reader with no centroiding. For example, a scan
            // whose info says Profile, converted without ensureCentroid, comes back unchanged.
            if (peakDataType == PeakDataType.Profile)
            {
                return await fileReader.GetProfileScanData(scanNumber);
            }
            else if (peakDataType == PeakDataType.Centroid)
            {
                // A centroid request first asks the reader for its own centroid data and only
                // falls back to software centroiding when the reader raises
                // NoCentroidSpectrumException.
                try
                {
                    return await fileReader.GetCentroidScanData(scanNumber);
                }
                catch (NoCentroidSpectrumException)
                {
                    // The centroider is needed only on this fallback path, so a null centroider
                    // works for any scan the reader can supply as centroided data and fails only
                    // here.
                    if (centroider == null)
                    {
                        throw new TopDownException("Centroider is required to centroid profile data.");
                    }

                    // The profile data is read in full and handed to the centroider, which
                    // produces the returned spectrum. The result's peak type then matches the
                    // Centroid label the caller writes.
                    var profile = await fileReader.GetProfileScanData(scanNumber);
                    return centroider.CalculateCentroidData(profile);
                }
            }

            // Reached for any PeakDataType value other than Profile or Centroid, so an
            // unrecognised type stops the conversion rather than producing an unlabeled spectrum.
            throw new TopDownException($"Unknown peak type '{peakDataType}'.");
        }

        /// <summary>
        /// Converts data from single spectrum file to MZML file.
        /// </summary>
        /// <param name="spectrum">The spectrum to convert.</param>
        /// <param name="sourcePath">The source file path.</param>
        /// <param name="targetPath">The target file path.</param>
        /// <param name="ensureCentroid">Do not read profile data and perform peak detection algorithm on raw mz data to create centroid data.</param>
        /// <param name="compressionMode">The compression mode to use in conversion.</param>
        /// <param name="instrumentConfigurations">Mzml instrument configuration settings.</param>
        public static async Task ConvertSingleSpectrumToMzml(IMzSpectrum spectrum, string sourcePath, string targetPath, bool ensureCentroid, mzMLCompressionModes compressionMode, ICollection<MzmlInstrumentConfiguration> instrumentConfigurations)
        {
            IInstrumentDataFileReader fileReader;
            // The profile interface is checked first, so a spectrum implementing both interfaces
            // is wrapped as profile data. A spectrum implementing neither stops before any file is
            // created.
            if (spectrum is IProfileSpectrum)
                fileReader = new SingleSpectrumFileReader((IProfileSpectrum)spectrum, targetPath);
            else if (spectrum is ICentroidSpectrum)
                fileReader = new SingleSpectrumFileReader((ICentroidSpectrum)spectrum, targetPath);
            else throw new Exception("Unknown Spectrum Type!");

            // No centroider is passed. If ensureCentroid makes the code request centroid data and
            // the reader raises NoCentroidSpectrumException, the fallback throws. The default data
            // processing list holds only the TDmzMLWriter entry with the conversion term and no
            // peak-picking term. No chromatogram is written.
            await ConvertToMzml(fileReader, sourcePath, targetPath, null, GenerateDataProcessings(), ensureCentroid, compressionMode, false, instrumentConfigurations);
        }

        /// <summary>
        /// Converts data from file reader to MZML file.
        /// </summary>
        /// <param name="fileReader">The instrument data file reader.</param>
        /// <param name="sourcePath">The source file path.</param>
        /// <param name="targetPath">The target file path.</param>
        /// <param name="centroider">The centroider.</param>
        /// <param name="processingParameters">The processing parameters for each data processing ID methods.</param>
        /// <param name="ensureCentroid">Do not read profile data and perform peak detection algorithm on raw mz data to create centroid data.</param>
        /// <param name="compressionMode">The compression mode to use in conversion.</param>
        /// <param name="createChromatogram">Creates chromatogram in output file.</param>
        /// <param name="instrumentConfigurations">Mzml instrument configuration settings.</param>
        public static async Task ConvertToMzml(IInstrumentDataFileReader fileReader, string sourcePath, string targetPath, ICentroider centroider, bool ensureCentroid = false, mzMLCompressionModes compressionMode = mzMLCompressionModes.Gzip, bool createChromatogram = false, Dictionary<string, Dictionary<string, string>> processingParameters = null, ICollection<MzmlInstrumentConfiguration> instrumentConfigurations = null)
        {
            // ensureCentroid is forwarded as the peakPicking flag, which adds a "peak picking"
            // term to the final TDmzMLWriter entry. Each outer key of processingParameters becomes
            // its own dataProcessing entry ahead of it.
            var dataProcessings = GenerateDataProcessings(processingParameters, ensureCentroid);

            await ConvertToMzml(fileReader, sourcePath, targetPath, centroider, dataProcessings, ensureCentroid, compressionMode, createChromatogram, instrumentConfigurations);
        }

        /// <summary>
        /// Converts data from file reader to MZML file.
        /// </summary>
        /// <param name="fileReader">The instrument data file reader.</param>
        /// <param name="sourcePath">The source file path.</param>
        /// <param name="targetPath">The target file path.</param>
        /// <param name="centroider">The centroider.</param>
        /// <param name="dataProcessings">The processing parameters for each data processing IDs.</param>
        /// <param name="ensureCentroid">Do not read profile data and perform peak detection algorithm on raw mz data to create centroid data.</param>
        /// <param name="compressionMode">The compression mode to use in conversion.</param>
        /// <param name="createChromatogram">Creates chromatogram in output file.</param>
        /// <param name="instrumentConfigurations">Mzml instrument configuration settings.</param>
        public static async Task ConvertToMzml(IInstrumentDataFileReader fileReader, string sourcePath, string targetPath, ICentroider centroider, ICollection<DataProcessing> dataProcessings, bool ensureCentroid = false, mzMLCompressionModes compressionMode = mzMLCompressionModes.Gzip, bool createChromatogram = false, ICollection<MzmlInstrumentConfiguration> instrumentConfigurations = null)
        {
            FileInfo inputFileInfo;
            // A null or empty source path falls back to the name "unknown.raw". That gives the
            // mzML and run id "unknown", and the file location is that name resolved against the
            // current directory.
            if (sourcePath == null || string.IsNullOrEmpty(sourcePath))
            {
                inputFileInfo = new FileInfo("unknown.raw");
            }
            else
            {
                inputFileInfo = new FileInfo(sourcePath);
            }

            // Write into a temporary file.
            string tempFilePath = Path.GetTempFileName();

            // The acquisition date is only available from readers that implement the extended
            // interface. Otherwise it stays null and the run element is written without a
            // startTimeStamp.
            DateTime? dateAcquired = fileReader is IInstrumentDataFileReaderExtended ? await (fileReader as IInstrumentDataFileReaderExtended).GetDateAcquired() : null;

            // The stream and the writer are both closed at the end of these using blocks, before
            // CreateIndexedMzml opens the same temporary file for reading, so all buffered XML is
            // on disk by then.
            using (var stream = File.Create(tempFilePath))
            {
                // The temporary document is written as ASCII; the final indexed file is re-encoded
                // as UTF-8 with a byte-order mark by CreateIndexedMzml.
                using (var writer = new MzmlWriter(stream, Encoding.ASCII))
                {
                    // The source file name without its extension is reused as both the mzML id and
                    // the run id. For example, a source "C:\data\sample01.raw" yields "sample01".
                    var name = Path.GetFileNameWithoutExtension(inputFileInfo.FullName);
                    writer.WriteMzmlStartElement(name);
                    writer.WriteMzmlCVList();
                    writer.WriteMzmlFileDescription(inputFileInfo.FullName);
                    writer.WriteMzmlSoftwareList();
                    writer.WriteMzmlInstrumentConfigurationList(instrumentConfigurations);
                    writer.WriteMzmlDataProcessingList(dataProcessings);
                    writer.WriteMzmlRunStartElement(name, dateAcquired?.ToUniversalTime());
                    // The count comes from the inclusive scan range before any scan is read. For
                    // example, first scan 1 and last scan 250 give a count of 250.
                    writer.WriteMzmlSpectrumListStartElement(fileReader.LastScanNumber - fileReader.FirstScanNumber + 1);
                    // Scans are visited in ascending order, so the spectrum index values written
                    // by WriteMzmlSpectrum follow scan order.
                    for (int i = fileReader.FirstScanNumber; i <= fileReader.LastScanNumber; i++)
                    {
                        IScanInfo info = await fileReader.GetScanInfo(i);

                        // With ensureCentroid every scan is requested as centroid data regardless
                        // of how it was acquired. Otherwise the scan's own peak type decides
                        // whether profile or centroid data is read.
                        var peakDataType = PeakDataType.Centroid;
                        if (!ensureCentroid)
                        {
                            peakDataType = info.PeakDataType;
                        }

                        // Note: this could be reading a profile spectrum just to centroid it.
                        IMzSpectrum spec = await GetScanDataWithAutoCentroiding(fileReader, centroider, i, peakDataType);

                        // A scan with no data gets no spectrum element and does not advance the
                        // spectrum index.
                        if (spec != null)
                        {
                            // This id string is what CreateIndexedMzml later captures as the idRef
                            // of the spectrum offset. For example, scan 42 gets "controllerType=0
                            // controllerNumber=1 scan=42".
                            writer.WriteMzmlSpectrum($"controllerType=0 controllerNumber=1 scan={i}", spec, info, peakDataType, compressionMode);
                        }
                    }

                    // The spectrum list must be closed first because the chromatogram list is its
                    // sibling inside the still-open run element.
                    writer.WriteMzmlSpectrumListEndElement();

                    if (createChromatogram)
                    {
                        // Building the chromatogram reads every scan a second time through the
                        // same centroiding path, so it roughly doubles the reading work.
                        await writer.WriteChromatogram(fileReader, ensureCentroid, centroider);
                    }

                    // The run and then the root element must be closed in this order to finish the
                    // document before the writer is disposed.
                    writer.WriteMzmlRunEndElement();

                    writer.WriteMzmlEndElement();
                }
            }
            // Turns the finished temporary document into the indexed file at targetPath. The flag
            // decides whether a chromatogram index is emitted.
            CreateIndexedMzml(tempFilePath, targetPath, createChromatogram);

            // The temporary file is removed only after indexing returns; an exception anywhere
            // above propagates out of this method.
            File.Delete(tempFilePath);
        }

        /// <summary>
        /// Writes MZML start element.
        /// </summary>
        /// <param name="name">The name.</param>
        public void WriteMzmlStartElement(string name)
        {
            // Declares the mzML namespace as the default namespace. Child elements written later
            // without a namespace argument inherit it.
            WriteStartElement("mzML", "http://psi.hupo.org/ms/mzml");
            WriteAttributeString("id", name);
            // The version attribute is fixed and independent of the data being written.
            WriteAttributeString("version", "1.1.0");
            // Writing an attribute with the xsi prefix and namespace makes XmlWriter declare that
            // prefix on this root element.
            WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://psidev.info/files/ms/mzML/xsd/mzML1.1.0.xsd");
        }

        /// <summary>
        /// Writes MZML end element.
        /// </summary>
        public void WriteMzmlEndElement()
        {
            // Closes the root element opened by WriteMzmlStartElement; the run element must
            // already be closed.
            WriteEndElement();
        }

        /// <summary>
        /// Writes controlled vocab list of MZML.
        /// </summary>
        public void WriteMzmlCVList()
        {
            // The count is fixed at 2 to match the two cv entries written below.
            WriteStartElement("cvList");
            WriteAttributeString("count", "2");

            // The "MS" id is the cvRef that WriteCVParam puts on every cvParam, and that
            // WriteCvParam derives from "MS:"-prefixed accessions.
            WriteStartElement("cv");
            WriteAttributeString("id", "MS");
            WriteAttributeString("fullName", "Proteomics Standards Initiative Mass Spectrometry Ontology");
            WriteAttributeString("version", "3.7.3");
            WriteAttributeString("URL", "http://psidev.cvs.sourceforge.net/*checkout*/psidev/psi/psi-ms/mzML/controlledVocabulary/psi-ms.obo");
            WriteEndElement(); // cv

            // The "UO" id is the vocabulary named as unitCvRef wherever times are given in minutes
            // or arrays as dimensionless.
            WriteStartElement("cv");
            WriteAttributeString("id", "UO");
            WriteAttributeString("fullName", "Unit Ontology");
            WriteAttributeString("version", "18:03:2011");
            WriteAttributeString("URL", "http://obo.cvs.sourceforge.net/*checkout*/obo/obo/ontology/phenotype/unit.obo");
            WriteEndElement(); // cv

            WriteEndElement(); // cvList
        }

        /// <summary>
        /// Writes file description start element of MZML.
        /// </summary>
        /// <param name="name">The name.</param>
        public void WriteMzmlFileDescription(string name)
        {
            // The file content always declares the MS1 spectrum term, whatever levels the scans
            // actually contain.
            WriteStartElement("fileDescription");

            WriteStartElement("fileContent");

            // Terms without a value are written with an empty value attribute here, not omitted as
            // WriteCVParam does.
            WriteStartElement("cvParam");
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000579");
            WriteAttributeString("name", "MS1 spectrum");
            WriteAttributeString("value", "");

            WriteEndElement(); // cvParam

            WriteEndElement(); // fileContent

            // Exactly one source file is described, so the count is fixed at 1.
            WriteStartElement("sourceFileList");
            WriteAttributeString("count", "1");

            WriteStartElement("sourceFile");
            // "RAW1" must match the defaultSourceFileRef written by WriteMzmlRunStartElement.
            WriteAttributeString("id", "RAW1");
            // The name attribute gets only the file name part, while the location gets the path as
            // passed in. ConvertToMzml passes a full path.
            WriteAttributeString("name", Path.GetFileName(name));
            WriteAttributeString("location", name);

            // These two fixed terms describe the native id format and the source file format,
            // independent of the actual reader.
            WriteStartElement("cvParam");
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000768");
            WriteAttributeString("name", "Thermo nativeID format");
            WriteAttributeString("value", "");

            WriteEndElement(); // cvParam

            WriteStartElement("cvParam");
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000563");
            WriteAttributeString("name", "Thermo RAW format");
            WriteAttributeString("value", "");

            WriteEndElement(); // cvParam

            WriteEndElement(); // sourceFile

            WriteEndElement(); // sourceFileList

            WriteEndElement(); // fileDescription
        }

        /// <summary>
        /// Writes software list element of MZML.
        /// </summary>
        public void WriteMzmlSoftwareList()
        {
            // The count is fixed at 2 to match the two software elements written below.
            WriteStartElement("softwareList");
            WriteAttributeString("count", "2");

            // A fixed acquisition software entry is always listed, whatever reader supplied the
            // data.
            WriteStartElement("software");
            WriteAttributeString("id", "Xcalibur");
            WriteAttributeString("version", "2.7.0");

            WriteStartElement("cvParam");
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000532");
            WriteAttributeString("name", "Xcalibur");
            WriteAttributeString("value", "");

            WriteEndElement(); // cvParam

            WriteEndElement(); // software

            // The "TDMzML" id is the softwareRef that GenerateDataProcessings gives every
            // processing method, so it must stay in step with that method.
            WriteStartElement("software");
            WriteAttributeString("id", "TDMzML");
            WriteAttributeString("version", "1.0.0");

            WriteStartElement("cvParam");
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000615");
            WriteAttributeString("name", "TDMzML");
            WriteAttributeString("value", "");

            WriteEndElement(); // cvParam

            WriteEndElement(); // software

            WriteEndElement(); // softwareList
        }

        /// <summary>
        /// Writes instrument configuration list element of MZML.
        /// </summary>
        public void WriteMzmlInstrumentConfigurationList(ICollection<MzmlInstrumentConfiguration> instrumentConfigurations = null)
        {
            // Supplied configurations are written with 1-based ids in enumeration order. A null
            // collection writes three built-in defaults instead.
            if (instrumentConfigurations != null)
            {
                WriteStartElement("instrumentConfigurationList");
                // The count comes from the collection itself, so an empty collection writes an
                // empty list with count 0.
                WriteAttributeString("count", $"{instrumentConfigurations.Count}");

                // The ids are IC1, IC2, … by position. Spectra still reference "IC" plus the
                // integer value of their DetectionType, so a scan points at a supplied
                // configuration only when that integer equals the configuration's position.
                int index = 1;
                foreach (MzmlInstrumentConfiguration config in instrumentConfigurations)
                {
                    WriteStartElement("instrumentConfiguration");
                    WriteAttributeString("id", $"IC{index}");

                    // Base parameters are written directly under instrumentConfiguration, ahead of
                    // any component list.
                    if (config.BaseParameters != null)
                    {
                        WriteCvParams(config.BaseParameters);
                    }

                    // A component list is written only when at least one of source, analyzer or
                    // detector parameters is present.
                    if (config.SourceParameters != null || config.AnalyzerParameters != null || config.DetectorParameters != null)
                    {
                        int count = 0;

                        if (config.SourceParameters != null)
                        {
                            count++;
                        }
                        if (config.AnalyzerParameters != null)
                        {
                            count++;
                        }
                        if (config.DetectorParameters != null)
                        {
                            count++;
                        }

                        // The count is the number of non-null component parameter lists, counted
                        // above, so it always matches the components written below.
                        WriteStartElement("componentList");
                        WriteAttributeString("count", $"{count}");

                        // The order numbers run consecutively over the components actually
                        // present. For example, with only analyzer and detector parameters, the
                        // analyzer gets order 1 and the detector order 2.
                        int order = 1;
                        if (config.SourceParameters != null)
                        {
                            WriteStartElement("source");
                            WriteAttributeString("order", $"{order++}");

                            WriteCvParams(config.SourceParameters);

                            WriteEndElement();
                        }
                        if (config.AnalyzerParameters != null)
                        {
                            WriteStartElement("analyzer");
                            WriteAttributeString("order", $"{order++}");

                            WriteCvParams(config.AnalyzerParameters);

                            WriteEndElement();
                        }
                        if (config.DetectorParameters != null)
                        {
                            WriteStartElement("detector");
                            WriteAttributeString("order", $"{order++}");

                            WriteCvParams(config.DetectorParameters);

                            WriteEndElement();
                        }

                        // Closes componentList.
                        WriteEndElement();
                    }


                    // Closes this instrumentConfiguration.
                    WriteEndElement();

                    index++;
                }

                WriteEndElement();
            }
            else
            {
                // Write a default configuration for Thermo.
                WriteStartElement("instrumentConfigurationList");
                // The count is fixed at 3 to match the three default configurations written below.
                WriteAttributeString("count", "3");

                // Each default id is "IC" plus the DetectionType's integer value, which is the
                // same scheme used by the run's default reference and by each scan's
                // instrumentConfigurationRef.
                WriteMzmlInstrumentConfiguration(DetectionType.FourierTransform, "MS:1000079", "fourier transform ion cyclotron resonance mass spectrometer");
                WriteMzmlInstrumentConfiguration(DetectionType.TimeOfFlight, "MS:1000084", "time-of-flight");
                WriteMzmlInstrumentConfiguration(DetectionType.IonTrap, "MS:1000083", "radial ejection linear ion trap");

                WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the parameters in list order through WriteCvParam; callers check the list for
        /// null first.
        /// </summary>
        private void WriteCvParams(IList<MzmlCvParameter> cvParams)
        {
            foreach (MzmlCvParameter cvParam in cvParams)
            {
                WriteCvParam(cvParam);
            }
        }

        /// <summary>
        /// Write CV parameter element.
        /// </summary>
        /// <param name="cvParam">The CV parameter.</param>
        public void WriteCvParam(MzmlCvParameter cvParam)
        {
            // Unlike WriteCVParam, this overload derives the cvRef from the accession and always
            // writes all four attributes, substituting empty strings for nulls.
            WriteStartElement("cvParam");

            // cvRef takes the vocabulary prefix of the accession; accession takes the accession.
            WriteAttributeString("cvRef", cvParam.Accession?.Split(':')[0] ?? "");
            // For example, accession "MS:1000031" gives cvRef "MS". An accession without a colon
            // yields the whole accession as cvRef, and a null accession yields empty cvRef and
            // accession.
            WriteAttributeString("accession", cvParam.Accession ?? "");
            WriteAttributeString("name", cvParam.Name ?? "");
            WriteAttributeString("value", cvParam.Value ?? "");

            WriteEndElement();
        }

        /// <summary>
        /// Writes one default configuration holding a single analyzer component. The order is fixed
        /// at 2 even though it is the only component.
        /// </summary>
        private void WriteMzmlInstrumentConfiguration(DetectionType detectionType, string accession, string name)
        {
            WriteStartElement("instrumentConfiguration");
            // The id is built from the enum's integer value, so reordering or renumbering
            // DetectionType changes the ids that spectra and the run refer to.
            WriteAttributeString("id", "IC" + ((int)detectionType).ToString());

            WriteStartElement("componentList");
            WriteAttributeString("count", "1");

            WriteStartElement("analyzer");
            WriteAttributeString("order", "2");

            WriteCVParam(accession, name);

            WriteEndElement(); // analyzer

            WriteEndElement(); // componentList

            WriteEndElement(); // instrumentConfiguration
        }

        /// <summary>
        /// Writes data processing list element of MZML.
        /// </summary>
        /// <param name="processingParameters">Parameters for each processing ID.</param>
        public void WriteMzmlDataProcessingList(Dictionary<string, Dictionary<string, string>> processingParameters = null)
        {
            // This public overload never adds the peak-picking term; it only turns the optional
            // dictionary into entries and writes them.
            var dataProcessings = GenerateDataProcessings(processingParameters);
            WriteMzmlDataProcessingList(dataProcessings);
        }

        /// <summary>
        /// Same as the public overload, but lets the caller request the peak-picking term on the
        /// final TDmzMLWriter entry.
        /// </summary>
        private void WriteMzmlDataProcessingList(Dictionary<string, Dictionary<string, string>> processingParameters = null, bool peakPicking = false)
        {
            ICollection<DataProcessing> dataProcessings = GenerateDataProcessings(processingParameters, peakPicking);
            WriteMzmlDataProcessingList(dataProcessings);
        }

        /// <summary>
        /// Builds the dataProcessing entries in dictionary order, then always appends the
        /// TDmzMLWriter entry last. For example, {"Deconv": {"tol": "5"}} gives two entries:
        /// "Deconv" with userParam tol=5, then "TDmzMLWriter".
        /// </summary>
        private static ICollection<DataProcessing> GenerateDataProcessings(Dictionary<string, Dictionary<string, string>> processingParameters = null, bool peakPicking = false)
        {
            var dataProcessings = new List<DataProcessing>();

            // With a null dictionary the result holds only the TDmzMLWriter entry.
            if (processingParameters != null)
            {
                foreach (KeyValuePair<string, Dictionary<string, string>> pair in processingParameters)
                {
                    var parameters = new List<MzmlParameter>();
                    foreach (KeyValuePair<string, string> pair2 in pair.Value)
                    {
                        // Every inner key/value pair becomes a user parameter; no
                        // controlled-vocabulary terms are produced from caller input.
                        parameters.Add(new MzmlUserParameter(pair2.Key, pair2.Value));
                    }

                    var processingMethods = new List<ProcessingMethod>();
                    // Each caller entry gets exactly one processing method attributed to the
                    // TDMzML software.
                    processingMethods.Add(new ProcessingMethod("TDMzML", parameters));

                    dataProcessings.Add(new DataProcessing(pair.Key, processingMethods));
                }
            }

            // The writer's own entry always carries the conversion term; the peak-picking term
            // follows it only when requested.
            var parameters2 = new List<MzmlParameter>();
            parameters2.Add(new MzmlCvParameter("MS:1000544", "Conversion to mzML"));
            if (peakPicking)
            {
                parameters2.Add(new MzmlCvParameter("MS:1000035", "peak picking"));
            }

            var processingMethods2 = new List<ProcessingMethod>();
            processingMethods2.Add(new ProcessingMethod("TDMzML", parameters2));

            // "TDmzMLWriter" is the id that the spectrum list, every spectrum and the chromatogram
            // list reference as their data processing.
            dataProcessings.Add(new DataProcessing("TDmzMLWriter", processingMethods2));

            return dataProcessings;
        }

        /// <summary>
        /// Writes data processing list element of MZML.
        /// </summary>
        /// <param name="dataProcessings">The data processing information.</param>
        public void WriteMzmlDataProcessingList(ICollection<DataProcessing> dataProcessings)
        {
            // Writes every entry and its processing methods. Parameters that are neither
            // controlled-vocabulary nor user parameters are skipped silently.
            WriteStartElement("dataProcessingList");
            // The count is the collection count. With a null collection the nullable count
            // is null, so the count attribute is written as an empty string.
            WriteAttributeString("count", $"{dataProcessings?.Count}");

            // The order counter is shared by all entries and is not reset per dataProcessing. For
            // example, two entries with one method each get orders 0 and 1.
            int dataProcessingMethodIndex = 0;

            if (dataProcessings != null)
            {
                foreach (DataProcessing dataProcessing in dataProcessings)
                {
                    WriteStartElement("dataProcessing");
                    WriteAttributeString("id", dataProcessing.Id);

                    // Each processing method becomes one processingMethod element containing its
                    // parameters in list order.
                    foreach (ProcessingMethod processingMethod in dataProcessing.ProcessingMethods)
                    {
                        WriteStartElement("processingMethod");
                        WriteAttributeString("order", $"{dataProcessingMethodIndex++}");
                        WriteAttributeString("softwareRef", processingMethod.SoftwareRef);

                        foreach (MzmlParameter parameter in processingMethod.MzmlParameters)
                        {
                            // Both recognised parameter kinds delegate to their own Write method,
                            // passing this writer.
                            if (parameter is MzmlCvParameter)
                            {
                                parameter.Write(this);
                            }
                            else if (parameter is MzmlUserParameter)
                            {
                                parameter.Write(this);
                            }
                        }

                        WriteEndElement(); // processingMethod
                    }

                    WriteEndElement(); // dataProcessing
                }
            }

            WriteEndElement(); // dataProcessingList
        }

        /// <summary>
        /// Writes run start element of MZML.
        /// </summary>
        /// <param name="name">The name.</param>
        public void WriteMzmlRunStartElement(string name, DateTime? dateAquired = null)
        {
            // Opens the run element; it stays open across the spectrum and chromatogram lists
            // until WriteMzmlRunEndElement.
            WriteStartElement("run");
            WriteAttributeString("id", name);
            // The timestamp attribute is omitted entirely when no acquisition date is known.
            if (dateAquired.HasValue)
            {
                // The round-trip "o" format keeps full precision. ConvertToMzml passes a UTC
                // value, so the text ends in "Z".
                WriteAttributeString("startTimeStamp", dateAquired.Value.ToString("o", CultureInfo.InvariantCulture));
            }
            // Points at the FourierTransform default id, the same one
            // WriteMzmlInstrumentConfigurationList writes when no configurations are supplied.
            WriteAttributeString("defaultInstrumentConfigurationRef", "IC" + ((int)(DetectionType.FourierTransform)).ToString());
            WriteAttributeString("defaultSourceFileRef", "RAW1");
        }

        /// <summary>
        /// Writes run end element of MZML.
        /// </summary>
        public void WriteMzmlRunEndElement()
        {
            WriteEndElement();
        }

        /// <summary>
        /// Writes spectrum list start element of MZML.
        /// </summary>
        /// <param name="totalSpectaCount">Spectra count.</param>
        public void WriteMzmlSpectrumListStartElement(int totalSpectaCount)
        {
            // Opens the spectrum list; WriteMzmlSpectrumListEndElement must close it before the
            // chromatogram list or run end is written.
            WriteStartElement("spectrumList");
            WriteAttributeString("count", totalSpectaCount.ToString(CultureInfo.InvariantCulture));
            WriteAttributeString("defaultDataProcessingRef", "TDmzMLWriter");
        }

        /// <summary>
        /// Writes spectrum list end element of MZML.
        /// </summary>
        public void WriteMzmlSpectrumListEndElement()
        {
            WriteEndElement();
        }

        /// <summary>
        /// Writes chromatogram to file.
        /// </summary>
        /// <param name="fileReader">The file reader.</param>
        /// <param name="ensureCentroid">Do not read profile data and perform peak detection algorithm on raw mz data to create centroid data.</param>
        /// <param name="centroider">The centroider to be used.</param>
        public async Task WriteChromatogram(IInstrumentDataFileReader fileReader, bool ensureCentroid, ICentroider centroider)
        {
            // All three arrays are sized by the last scan number and filled at position scan
            // number minus one. For example, scans 1 to 100 fill slots 0 to 99, and any slot
            // without a scan or with no data stays zero.
            double[] TICs = new double[fileReader.LastScanNumber];
            double[] RetTimes = new double[fileReader.LastScanNumber];
            long[] MSLevels = new long[fileReader.LastScanNumber];

            // Scans are read with the same peak type choice and centroiding fallback as the
            // spectrum pass, so each TIC value matches the data written for that scan.
            for (int i = fileReader.FirstScanNumber; i <= fileReader.LastScanNumber; i++)
            {
                IScanInfo info = await fileReader.GetScanInfo(i);

                var peakDataType = PeakDataType.Centroid;
                if (!ensureCentroid)
                {
                    peakDataType = info.PeakDataType;
                }

                IMzSpectrum spec = await GetScanDataWithAutoCentroiding(fileReader, centroider, i, peakDataType);

                // A scan with no data leaves its TIC, retention time and level at zero instead of
                // being dropped, so all three arrays keep one slot per position.
                if (spec != null)
                {
                    // The total ion current for a scan is the plain sum of its intensities.
                    TICs[i - 1] = spec.GetIntensity().Sum();
                    MSLevels[i - 1] = info.Level;
                    // A missing retention time stops the chromatogram with an exception that
                    // carries the scan number, because the time array has no other value to use.
                    RetTimes[i - 1] = info.RetentionTime ?? throw new InvalidScanException(i, "Retention time is required.");
                }
            }

            // A single chromatogram with id "TIC" and index 0 is written, which is why the count
            // is fixed at 1.
            WriteStartElement("chromatogramList");
            WriteAttributeString("count", "1");
            WriteAttributeString("defaultDataProcessingRef", "TDmzMLWriter");
            WriteStartElement("chromatogram");
            WriteAttributeString("index", "0");
            WriteAttributeString("id", "TIC");
            // The array length is the array size, which equals the last scan number rather than
            // the number of scans read.
            WriteAttributeString("defaultArrayLength", $"{TICs.Length}");
            WriteCVParam("MS:1000235", "total ion current chromatogram", "");
            WriteStartElement("binaryDataArrayList");
            // The count is fixed at 3 for the time, intensity and ms level arrays written below.
            WriteAttributeString("count", "3");



            //encode ret time
            string encodedRetTime = Convert.ToBase64String(Utility.ConvertToByteArray(RetTimes));
            // The arrays are written uncompressed. encodedLength is the Base64 text length: for
            // example, 100 doubles are 800 bytes and encode to 4 × ceil(800 / 3) = 1068
            // characters.
            WriteStartElement("binaryDataArray");
            WriteAttributeString("encodedLength", encodedRetTime.Length.ToString(CultureInfo.InvariantCulture));
            WriteCVParam("MS:1000523", "64-bit float");
            WriteCVParam("MS:1000576", "no compression");
            // Retention times are labeled in minutes through the UO vocabulary.
            WriteCVParam("MS:1000595", "time array", "", "UO", "UO:0000031", "minute");
            WriteElementString("binary", encodedRetTime);
            WriteEndElement();

            //encode TIC
            string encodedTIC = Convert.ToBase64String(Utility.ConvertToByteArray(TICs));
            WriteStartElement("binaryDataArray");
            WriteAttributeString("encodedLength", encodedTIC.Length.ToString(CultureInfo.InvariantCulture));
            WriteCVParam("MS:1000523", "64-bit float");
            WriteCVParam("MS:1000576", "no compression");
            // TIC values are labeled with a detector-count unit from the MS vocabulary.
            WriteCVParam("MS:1000515", "intensity array", "", "MS", "MS:1000131", "number of detector counts");
            WriteElementString("binary", encodedTIC);
            WriteEndElement();

            //Encode MSLevel
            string encodedMSLevel = Convert.ToBase64String(Utility.ConvertToByteArray(MSLevels));
            WriteStartElement("binaryDataArray");
            // Only this array states arrayLength, which equals the other two because all three
            // share the same size.
            WriteAttributeString("arrayLength", MSLevels.Length.ToString());
            WriteAttributeString("encodedLength", encodedMSLevel.Length.ToString());
            WriteCVParam("MS:1000522", "64-bit integer");
            WriteCVParam("MS:1000576", "no compression");
            // MS levels have no standard array term, so they go in a non-standard array named "ms
            // level" through the value attribute, stored as 64-bit integers.
            WriteCVParam("MS:1000786", "non-standard data array", "ms level", "UO", "UO:0000186", "dimensionless unit");
            WriteElementString("binary", encodedMSLevel);
            WriteEndElement();

            WriteEndElement(); //end binaryDataArrayList

            WriteEndElement(); //end chromatogram
            WriteEndElement(); //end chromatogramList

        }



        /// <summary>
        /// Writes spectrum in MZML format.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The spectrum data.</param>
        /// <param name="info">The scan info.</param>
        /// <param name="peakDataType">The peak data type.</param>
        /// <param name="compressionMode">The compression mode to use in conversion.</param>
        public void WriteMzmlSpectrum(string id, IMzSpectrum data, IScanInfo info, PeakDataType peakDataType, mzMLCompressionModes compressionMode = mzMLCompressionModes.Gzip)
        {
            // Writes one complete spectrum element: metadata terms, one scan, optional precursors
            // and the binary arrays. It then advances the running index.
            WriteStartElement("spectrum");
            WriteAttributeString("id", id);
            // The index comes from the writer's own counter, not from the scan number, so it stays
            // contiguous even when scans are skipped.
            WriteAttributeString("index", _spectrumIndex.ToString(CultureInfo.InvariantCulture));
            // defaultArrayLength is the spectrum's point count. WriteMzmlSpectrumData writes
            // arrayLength only for arrays whose length differs from it.
            WriteAttributeString("defaultArrayLength", data.Length.ToString(CultureInfo.InvariantCulture));
            WriteAttributeString("dataProcessingRef", "TDmzMLWriter");

            // Any level above 1 is labeled MSn; level 1 and anything lower is labeled MS1.
            if (info.Level > 1)
            {
                WriteCVParam("MS:1000580", "MSn spectrum");
            }
            else
            {
                WriteCVParam("MS:1000579", "MS1 spectrum");
            }
            WriteCVParam("MS:1000511", "ms level", info.Level.ToString(CultureInfo.InvariantCulture));

            // Only the two known peak types get a term; any other value writes neither.
            if (peakDataType == PeakDataType.Profile)
            {
                WriteCVParam("MS:1000128", "profile spectrum");
            }
            else if (peakDataType == PeakDataType.Centroid)
            {
                WriteCVParam("MS:1000127", "centroid spectrum");
            }

            // The observed m/z range comes from the spectrum data's first and last m/z, not from
            // the scan window, and is formatted with the invariant culture.
            WriteCVParam("MS:1000528", "lowest observed m/z", data.FirstMz.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
            WriteCVParam("MS:1000527", "highest observed m/z", data.LastMz.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");

            WriteStartElement("scanList");
            WriteAttributeString("count", "1");
            WriteStartElement("scan");
            // An Unknown detection type writes no reference, so the run's default configuration
            // applies to that scan.
            if (info.DetectionType != DetectionType.Unknown)
            {
                WriteAttributeString("instrumentConfigurationRef", "IC" + ((int)info.DetectionType).ToString());
            }

            // This check runs after the spectrum, scanList and scan elements are open. The
            // exception ends the conversion with the document unfinished.
            if (!info.RetentionTime.HasValue)
            {
                throw new TopDownException($"Scan number {info.ScanNumber} retention time is null.");
            }

            // The scan start time is labeled in minutes.
            WriteCVParam("MS:1000016", "scan start time", info.RetentionTime.Value.ToString(CultureInfo.InvariantCulture), "UO", "UO:0000031", "minute");

            // The scan window is written when at least one bound is known, and each bound is
            // written only if present.
            if (info.StartMz != null || info.EndMz != null)
            {
                WriteStartElement("scanWindowList");
                WriteAttributeString("count", "1");
                WriteStartElement("scanWindow");
                if (info.StartMz != null) WriteCVParam("MS:1000501", "scan window lower limit", info.StartMz.Value.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000501", "m/z");
                if (info.EndMz != null) WriteCVParam("MS:1000500", "scan window upper limit", info.EndMz.Value.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000500", "m/z");
                WriteEndElement(); // scanWindow
                WriteEndElement(); // scanWindowList
            }

            WriteEndElement(); // scan

            WriteEndElement(); // scanList

            // Write precursor information.
            if (info.Level != 1 && info.Precursors != null)
            {
                // The count is the precursor collection's size, and each precursor becomes one
                // element. This block runs only when the level is not 1 and the precursors are
                // non-null.
                WriteStartElement("precursorList");
                WriteAttributeString("count", info.Precursors.Count.ToString(CultureInfo.InvariantCulture));
                foreach (IScanPrecursor precursor in info.Precursors)
                {
                    WriteStartElement("precursor");

                    WriteStartElement("isolationWindow");
                    WriteCVParam("MS:1000828", "isolation window lower offset", precursor.IsolationWindowLowerOffset.ToString(CultureInfo.InvariantCulture));
                    WriteCVParam("MS:1000829", "isolation window upper offset", precursor.IsolationWindowUpperOffset.ToString(CultureInfo.InvariantCulture));
                    WriteEndElement(); //isolationWindow

                    WriteStartElement("selectedIonList");
                    WriteAttributeString("count", "1");
                    WriteStartElement("selectedIon");
                    WriteCVParam("MS:1000744", "selected ion m/z", precursor.TargetMz.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
                    WriteEndElement(); // selectedIon
                    WriteEndElement(); // selectedIonList

                    // The activation element is always written, even if neither a recognised
                    // method nor a collision energy is available.
                    WriteStartElement("activation");
                    // The method id is compared exactly and case-sensitively. An id such as "cid"
                    // or any other unrecognised value adds no dissociation term.
                    if (precursor.FragmentationMethodId == "CID")
                    {
                        WriteCVParam("MS:1000133", "collision-induced dissociation");
                    }
                    else if (precursor.FragmentationMethodId == "ETD")
                    {
                        WriteCVParam("MS:1000598", "electron transfer dissociation");
                    }
                    else if (precursor.FragmentationMethodId == "ECD")
                    {
                        WriteCVParam("MS:1000250", "electron capture dissociation");
                    }
                    else if (precursor.FragmentationMethodId == "HCD")
                    {
                        WriteCVParam("MS:1000422", "high-energy collision-induced dissociation");
                    }
                    // The collision energy is added independently of the method, so it can appear
                    // with or without a dissociation term.
                    if (precursor.CollisionEnergy != null)
                    {
                        WriteCVParam("MS:1000045", "collision energy", precursor.CollisionEnergy.Value.ToString(CultureInfo.InvariantCulture));
                    }
                    WriteEndElement(); // activation
                    WriteEndElement(); // precursor
                }

                WriteEndElement(); // precursorList
            }

            // Write spectrum data.
            WriteMzmlSpectrumData(data, compressionMode);

            WriteEndElement(); // spectrum

            // The index advances only after the spectrum element is closed, so an exception above
            // leaves it unchanged.
            _spectrumIndex++;
        }

        /// <summary>
        /// Writes spectrum data.
        /// </summary>
        /// <param name="data">The spectrum data.</param>
        /// <param name="compressionMode">The compression mode to use in conversion.</param>
        public void WriteMzmlSpectrumData(IMzSpectrum data, mzMLCompressionModes compressionMode)
        {
            // The encoding and compression of each array are decided by the utility from the
            // requested mode. This method only describes and writes what it returns.
            IBinarySpectrum binSpec = BinarySpectrumUtility.CreateBinarySpectrum(data, compressionMode);

            WriteStartElement("binaryDataArrayList");
            // The list count is taken from the returned arrays, so it matches however many arrays
            // the utility produced.
            WriteAttributeString("count", binSpec.DataArrays.Count.ToString(CultureInfo.InvariantCulture));

            foreach (IBinarySpectrumDataArray dataArray in binSpec.DataArrays)
            {
                WriteStartElement("binaryDataArray");
                // The data is already in its final compressed form. Here it is only Base64
                // encoded, and encodedLength is the length of that text.
                string encodedData = Convert.ToBase64String(dataArray.Data);
                WriteAttributeString("encodedLength", encodedData.Length.ToString(CultureInfo.InvariantCulture));

                // arrayLength is written only when an array's length differs from the spectrum's
                // point count, which is the defaultArrayLength on the spectrum element.
                if (dataArray.ArrayLength != data.Length)
                {
                    WriteAttributeString("arrayLength", dataArray.ArrayLength.ToString());
                }

                // Write binary data type.
                if (dataArray.BinaryDataType == BinaryDataType.Float32)
                {
                    // Only 32-bit and 64-bit float types are mapped; any other binary type writes
                    // no type term.
                    WriteCVParam("MS:1000521", "32-bit float");
                }
                else if (dataArray.BinaryDataType == BinaryDataType.Float64)
                {
                    WriteCVParam("MS:1000523", "64-bit float");
                }

                // Write binary data compression type.
                if (dataArray.CompressionType == BinaryDataCompressionType.NoCompression)
                {
                    // Each compression type maps to one fixed term; an unmapped type writes none.
                    WriteCVParam("MS:1000576", "no compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.Zlib)
                {
                    WriteCVParam("MS:1000574", "zlib compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.NumpressLinear)
                {
                    WriteCVParam("MS:1002312", "MS-Numpress linear prediction compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.NumpressPic)
                {
                    WriteCVParam("MS:1002313", "MS-Numpress positive integer compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.NumpressSlof)
                {
                    WriteCVParam("MS:1002314", "MS-Numpress short logged float compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.ZlibNumpressLinear)
                {
                    WriteCVParam("MS:1002746", "MS-Numpress linear prediction compression followed by zlib compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.ZlibNumpressPic)
                {
                    WriteCVParam("MS:1002747", "MS-Numpress positive integer compression followed by zlib compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.ZlibNumpressSlof)
                {
                    WriteCVParam("MS:1002748", "MS-Numpress short logged float compression followed by zlib compression");
                }

                // Write binary data array type.
                if (dataArray.DataArrayType == DataArrayType.Mz)
                {
                    // Each array kind gets its term, and m/z-like and intensity-like arrays also
                    // get a unit. An unmapped kind writes no array-type term.
                    WriteCVParam("MS:1000514", "m/z array", "", "MS", "MS:1000040", "m/z");
                }
                else if (dataArray.DataArrayType == DataArrayType.Intensity)
                {
                    WriteCVParam("MS:1000515", "intensity array", "", "MS", "MS:1000131", "number of counts");
                }
                else if (dataArray.DataArrayType == DataArrayType.Noise)
                {
                    WriteCVParam("MS:1002742", "noise array");
                }
                else if (dataArray.DataArrayType == DataArrayType.Baseline)
                {
                    WriteCVParam("MS:1002530", "baseline array");
                }
                else if (dataArray.DataArrayType == DataArrayType.Resolution)
                {
                    WriteCVParam("MS:1002529", "resolution array");
                }
                else if (dataArray.DataArrayType == DataArrayType.SampledNoiseMz)
                {
                    WriteCVParam("MS:1002743", "sampled noise m/z array", "", "MS", "MS:1000040", "m/z");
                }
                else if (dataArray.DataArrayType == DataArrayType.SampledNoiseIntensity)
                {
                    WriteCVParam("MS:1002744", "sampled noise intensity array", "", "MS", "MS:1000131", "number of counts");
                }
                else if (dataArray.DataArrayType == DataArrayType.SampledNoiseBaseline)
                {
                    WriteCVParam("MS:1002745", "sampled noise baseline array");
                }

                // The Base64 text is written as the element's content, after all cvParams of this
                // array.
                WriteElementString("binary", encodedData);

                WriteEndElement(); // binaryDataArray
            }

            WriteEndElement(); // binaryDataArrayList
        }

        /// <summary>
        /// Writes user parameters element of MZML.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void WriteUserParam(string name, string value)
        {
            // Writes a name/value pair outside the controlled vocabularies.
            WriteStartElement("userParam");
            WriteAttributeString("name", name);

            // A null value omits the attribute, while an empty string is written as an empty value
            // attribute.
            if (value != null)
            {
                WriteAttributeString("value", value);
            }

            WriteEndElement(); // userParam
        }

        /// <summary>
        /// Writes CV parameters element of MZML.
        /// </summary>
        /// <param name="accession">The accession.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="unitRef">The unit reference.</param>
        /// <param name="unitAccession">The unit accession.</param>
        /// <param name="unitName">The unit name.</param>
        public void WriteCVParam(string accession, string name, string value = null, string unitRef = null, string unitAccession = null, string unitName = null)
        {
            // Every cvParam from this overload is attributed to the MS vocabulary; unit
            // vocabularies are named only through unitCvRef.
            WriteStartElement("cvParam");
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", accession);
            WriteAttributeString("name", name);

            // A null value omits the attribute, while an empty string, as the chromatogram passes,
            // writes value="".
            if (value != null)
            {
                WriteAttributeString("value", value);
            }

            // Unit attributes are written only when a unit vocabulary is named. The unit accession
            // and unit name are then each optional.
            if (!string.IsNullOrEmpty(unitRef))
            {
                WriteAttributeString("unitCvRef", unitRef);
                if (unitAccession != null)
                {
                    WriteAttributeString("unitAccession", unitAccession);
                }
                if (unitName != null)
                {
                    WriteAttributeString("unitName", unitName);
                }
            }

            WriteEndElement(); // cvParam
        }

        #region Core XmlWriter methods
        /// <summary>
        /// The wrappers in this region route every write to the single underlying XmlWriter, so
        /// element and attribute order here is the exact output order.
        /// </summary>
        private void WriteAttributeString(string localName, string value)
        {
            _writer.WriteAttributeString(localName, value);
        }

        private void WriteAttributeString(string prefix, string localName, string ns, string value)
        {
            _writer.WriteAttributeString(prefix, localName, ns, value);
        }

        private void WriteStartElement(string localName)
        {
            _writer.WriteStartElement(localName);
        }

        private void WriteStartElement(string localName, string ns)
        {
            _writer.WriteStartElement(localName, ns);
        }

        private void WriteElementString(string localName, string value)
        {
            _writer.WriteElementString(localName, value);
        }

        private void WriteEndElement()
        {
            _writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Creates indexed mzML file for fast random file access by third-party programs.
        /// </summary>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="targetFilePath">The target file path.</param>
        /// <param name="createChromatogram">Creates chromatogram in output file.</param>
        public static void CreateIndexedMzml(string sourceFilePath, string targetFilePath, bool createChromatogram = false)
        {
            // Read mzml file and obtain the spectrum offsets.

            string tempFilePath = Path.GetTempFileName();

            // The byte-order mark is part of both files written below. Its preamble length, 3
            // bytes for UTF-8, is added back when offsets are measured.
            UTF8Encoding utf8YesBOM = new UTF8Encoding(true);

            // The first pass copies the source document unchanged into a temporary indexedmzML
            // wrapper with an empty indexList. This gives the offset scan a file whose text
            // matches what the final pass writes.
            using (var sourceStream = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = XmlReader.Create(sourceStream))
                {
                    using (var tempStream = new FileStream(tempFilePath, FileMode.Create))
                    {
                        // Uses the same settings as the final pass so that indentation, and
                        // therefore every offset, comes out the same in both files.
                        using (var writer = XmlWriter.Create(tempStream, new XmlWriterSettings { Encoding = utf8YesBOM, Indent = true }))
                        {
                            writer.WriteStartDocument();
                            writer.WriteStartElement("indexedmzML", "http://psi.hupo.org/ms/mzml");
                            writer.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://psi.hupo.org/ms/mzml http://psidev.info/files/ms/mzML/xsd/mzML1.1.1_idx.xsd");
                            // MoveToContent skips the XML declaration so that WriteNode copies the
                            // mzML element and its whole subtree.
                            reader.MoveToContent();
                            writer.WriteNode(reader, false);

                            // An empty indexList placeholder is written so the offset scan can
                            // find where the index will start in the final file.
                            writer.WriteStartElement("indexList"); // indexList
                            writer.WriteAttributeString("count", "1");
                            writer.WriteEndElement(); // indexList

                            writer.WriteEndElement(); // mzML
                        }
                    }
                }
            }

            // The keys are element ids and the values are offsets. Add throws on a repeated id, so
            // spectrum ids must be unique within the file.
            Dictionary<string, long> spectrumOffsets = new Dictionary<string, long>();
            Dictionary<string, long> chromatogramOffsets = new Dictionary<string, long>();

            // Stays 0 if no indexList start tag is found.
            long indexListPosition = 0;

            // Obtain spectrum offsets.
            {
                // The second pass reads the temporary indexed copy character by character and
                // records where spectrum, chromatogram and indexList start tags begin.
                using (FileStream fs = new FileStream(tempFilePath, FileMode.Open))
                {
                    using (StreamReader file = new StreamReader(fs))
                    {
                        using (var sr = new TrackingTextReader(file))
                        {
                            while (true)
                            {
                                // A negative result marks the end of the file and ends the scan.
                                int c = sr.Read();

                                if (c < 0)
                                {
                                    break;
                                }
                                else if ((char)c == '<')
                                {
                                    // Offsets are taken from the temporary indexed copy, not the
                                    // final target file. The final file is rewritten through a
                                    // second XmlWriter, so the byte positions only hold if both
                                    // passes produce identical text up to each element. Position
                                    // minus one points back at the '<' that was just consumed,
                                    // and the preamble length adds back the byte-order mark that
                                    // the StreamReader skips.
                                    long pos = sr.Position - 1 + utf8YesBOM.GetPreamble().Length;
                                    // The rest of the line after '<' is read at once. This relies
                                    // on indented output starting each start tag on its own line,
                                    // and a closing tag gives a line starting with '/', which
                                    // matches nothing.
                                    string line = sr.ReadLine();
                                    // "spectrumList" also starts with "spectrum", but its line has
                                    // no id attribute, so the regex fails and nothing is recorded
                                    // for it.
                                    if (line != null && line.StartsWith("spectrum"))
                                    {
                                        Match m = Regex.Match(line, "id\\=\"(.*?)\"");
                                        if (m.Success)
                                        {
                                            // The captured group is the text between the quotes of
                                            // the first id attribute. For example,
                                            // id="controllerType=0 controllerNumber=1 scan=7"
                                            // records that whole string. For example, Position
                                            // 1200 after consuming '<' gives offset 1199 + 3 =
                                            // 1202.
                                            spectrumOffsets.Add(m.Groups[1].Value, pos);
                                        }
                                    }
                                    // The same approach records chromatogram start tags;
                                    // "chromatogramList" has no id attribute and is skipped by the
                                    // regex.
                                    if (line != null && line.StartsWith("chromatogram"))
                                    {
                                        Match m = Regex.Match(line, "id\\=\"(.*?)\"");
                                        if (m.Success)
                                        {
                                            chromatogramOffsets.Add(m.Groups[1].Value, pos);
                                        }
                                    }
                                    else if (line != null && line.StartsWith("indexList"))
                                    {
                                        // The placeholder indexList from the first pass supplies
                                        // this offset, which the final file reports as
                                        // indexListOffset.
                                        indexListPosition = pos;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Create index.

            using (var reader = XmlReader.Create(tempFilePath))
            {
                // The third pass writes the target file. It copies the same mzML content again and
                // replaces the empty placeholder with the real index.
                using (var targetStream = new FileStream(targetFilePath, FileMode.Create))
                {
                    using (var writer = XmlWriter.Create(targetStream, new XmlWriterSettings { Encoding = utf8YesBOM, Indent = true }))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("indexedmzML", "http://psi.hupo.org/ms/mzml");
                        writer.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://psi.hupo.org/ms/mzml http://psidev.info/files/ms/mzML/xsd/mzML1.1.1_idx.xsd");
                        reader.MoveToContent();
                        // ReadToFollowing moves past the temporary indexedmzML wrapper to the
                        // inner mzML element, so only mzML is copied and the wrapper is not nested
                        // twice.
                        reader.ReadToFollowing("mzML");
                        writer.WriteNode(reader, false);

                        writer.WriteStartElement("indexList"); // indexList
                        // The index count is 2 when a chromatogram index follows the spectrum
                        // index, otherwise 1.
                        if (createChromatogram)
                        {
                            writer.WriteAttributeString("count", "2");
                        }
                        else
                        {
                            writer.WriteAttributeString("count", "1");
                        }

                        writer.WriteStartElement("index"); // index
                        writer.WriteAttributeString("name", "spectrum");
                        // Offsets are written in the order their start tags were found, which is
                        // document order for this dictionary built only by Add.
                        foreach (var pair in spectrumOffsets)
                        {
                            writer.WriteStartElement("offset"); // offset
                            writer.WriteAttributeString("idRef", pair.Key);
                            writer.WriteValue(pair.Value);
                            writer.WriteEndElement(); // offset
                        }
                        writer.WriteEndElement(); // index

                        if (createChromatogram)
                        {
                            writer.WriteStartElement("index");
                            writer.WriteAttributeString("name", "chromatogram");
                            foreach (var pair in chromatogramOffsets)
                            {
                                writer.WriteStartElement("offset"); // offset
                                writer.WriteAttributeString("idRef", pair.Key);
                                writer.WriteValue(pair.Value);
                                writer.WriteEndElement(); // offset
                            }
                            writer.WriteEndElement(); // index
                        }

                        writer.WriteEndElement(); // indexList

                        // Points at the indexList start tag as measured in the temporary copy.
                        writer.WriteElementString("indexListOffset", indexListPosition.ToString(CultureInfo.InvariantCulture));

                        writer.WriteEndElement(); // indexedmzML
                    }
                }
            }

            // Only the temporary copy made here is deleted; the source file passed in is left for
            // the caller.
            File.Delete(tempFilePath);
        }

        /// <summary>
        /// Flushes whatever is in the buffer to the underlying streams and also flushes the underlying stream.
        /// </summary>
        public void Flush()
        {
            // Flushes the XmlWriter's buffer into the caller's stream without closing either.
            _writer?.Flush();
        }

        /// <summary>
        /// Releases all resources used by this class.
        /// </summary>
        public void Dispose()
        {
            // Releases the XmlWriter; the caller's stream stays open because CloseOutput was left
            // at its default.
            _writer?.Dispose();
        }
    }
}
