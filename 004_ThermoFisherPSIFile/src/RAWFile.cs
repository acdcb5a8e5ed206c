/*
 * Converts between Thermo RAW files and PSI mzML XML using the CommonCore reader and writer
 * libraries. Export opens a RAW file into the shared reader field, selects a device and fills the
 * per-file fields, then WritemzML streams the header sections, the chosen spectra and an optional
 * chromatogram. Import reads an mzML text file several times: once for sample details, once
 * through ReadmzML to gather distinct scan events, then again through ReadmzML to write each
 * spectrum into a new RAW file. Copying replays one RAW file's headers, logs, tune data and scans
 * into a fresh file. Every path shares the reader and writer fields, so calls on one instance must
 * not overlap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using ThermoFisher.CommonCore.RawFileWriter;

namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Each public operation opens its own reader and, where it writes, its own file writer and
    /// device writer, and keeps them in the fields below so the private helpers can reach them.
    /// Those fields only mean something while that call is running; the next operation replaces
    /// them. Status text and progress leave the class only through UpdateStatus, which is called
    /// with -1 for text-only updates and with the message "skip" for progress-only updates.
    /// </summary>
    public class RAWFile : FileBase
    {
        /// <summary>
        /// Number of the instrument of interest (MS will be 1 and UV and PDA will be 1)
        /// </summary>
        private readonly int _controllerNumber;
        /// <summary>
        /// GUID for the instrument configuration to bind the PSI file entries together
        /// </summary>
        private readonly string _instrumentId;

        /// <summary>
        /// Description of the sample put in the comment field
        /// </summary>
        private readonly string _sampleDesc;
        /// <summary>
        /// The RAW file being read
        /// </summary>
        private IRawDataPlus _rawfileReader;
        /// <summary>
        /// The new RAW file being written out
        /// </summary>
        private IRawFileWriter _rawfileWriter;
        /// <summary>
        /// The IMassSpecDeviceWriter for converting the RAW back to native format with mzML data
        /// </summary>
        private IMassSpecDeviceWriter _deviceWriter;
        /// <summary>
        /// The IFilterParser for converting the mzML into native format for Thermo RAW files
        /// </summary>
        private IFilterParser _filterParser;
        /// <summary>
        /// An instance of the ScanEventHelper object for writing to the RAW file
        /// </summary>
        private ScanEventHelper _eventHelper;
        /// <summary>
        /// Information on the instrument
        /// </summary>
        private InstrumentConfiguration _instrument;
        /// <summary>
        /// A flag used to check whether it is essential to use the mass list as the precursor mass
        /// </summary>
        private  bool _checkForAccuratePrecursor;
        /// <summary>
        /// The complete filename
        /// </summary>
        private string _completeFilename;
        /// <summary>
        /// The filename
        /// </summary>
        private string _filename;
        /// <summary>
        /// The reference to an instrument in the mzML output file
        /// </summary>
        private string _instrumentRef;
        /// <summary>
        /// The path of the raw file
        /// </summary>
        private string _path;
        /// <summary>
        /// The name of the sample
        /// </summary>
        private string _sampleId;
        /// <summary>
        /// The startTimeStamp
        /// </summary>
        private string _timeStamp;
        /// <summary>
        /// A flag used to check whether the scan data is SRM scan data
        /// </summary>
        private bool _containsSrmData;
        /// <summary>
        /// The resolution of the instrument
        /// </summary>
        private double _resolution;

        /// <summary>
        /// Initialises a new instance of the <see cref="RAWFile"/> class
        /// </summary>
        public RAWFile()
        {
            // Per-file text fields start empty. ExportPsiFile and ExportPsiFiles overwrite the
            // file name, path, sample id and time stamp from each RAW file before WritemzML writes
            // them out, so nothing from a previous export needs clearing first.
            this._completeFilename = string.Empty;
            this._filename = string.Empty;
            this._instrumentId = string.Empty;
            // This default survives only when WritemzML finds no instrument components. Otherwise
            // it is replaced by the id of the last component written, and the run element and
            // every scan element then reference that id.
            this._instrumentRef = "ThermoInstrument";
            this._path = string.Empty;
            this._sampleDesc = string.Empty;
            this._sampleId = string.Empty;
            this._timeStamp = string.Empty;
            this._resolution = 0;
            // Controller number 1 is passed to every SelectInstrument call in this class. As a
            // result, only the first MS, UV or PDA controller of a file is ever read, copied or
            // exported.
            this._controllerNumber = 1;
            // WritemzML clears this flag at its start and then takes it from the instrument
            // configuration it builds. While it is set, every MSn precursor mass is passed through
            // GetAccuratePrecursorMass, whatever the scan's analyzer.
            this._checkForAccuratePrecursor = false;
            // Only WritemzML ever sets this flag, and only to true, when the filter text of scan 1
            // contains "SRM". It then selects the SRM spectrum term instead of the MSn term in the
            // fileContent section.
            this._containsSrmData = false;

            // When both scan limits are 0, ExportPsiFile exports from the run's first spectrum to
            // its last. Any other pair is used exactly as given and is not compared with the
            // file's actual range.
            this.FirstScan = 0;
            this.LastScan = 0;

            // Several option properties have private getters. Callers can set them, but only this
            // class reads them back, when it writes the sample row, the Thermo section or the
            // copied scans.
            this.AddThermoScientificSection = false;
            this.Customer = string.Empty;
            this.DataFolder = string.Empty;
            this.GenerateSpectrumIndex = false;
            this.OutputFilename = string.Empty;
            this.PsiFilename = string.Empty;
            this.RawFilename = string.Empty;
            this.ResetCustomerInformation = false;
            // The defaults ask for a TIC chromatogram and for all scan types. SelectedDataTypes
            // decides which device the copy and export paths select. Only the UV and PDA values
            // pick a device other than MS.
            this.SelectedChromatogram = ChromatogramTypes.TicChromatogram;
            this.SelectedDataTypes = SpectralDataTypes.AllSpectralData;
            this.SelectedScans = ExportScanTypes.AllScans;
            this.SerialNumber = string.Empty;
            this.WritePreferredStream = false;
            this.XmlFormatType = XMLFormatTypes.NoFormat;

            // WritemzML creates a new InstrumentConfiguration for every export. This instance is
            // therefore only what the field holds before the first export runs.
            this._instrument = new InstrumentConfiguration();
        }
        /// <summary>
        /// An event handler for updating the main label
        /// </summary>
        public event UpdateLabelEventHandler UpdateLabelHandler;
        /// <summary>
        /// An event handler for updating the percent of the progress bar
        /// </summary>
        public event UpdateProgressEventHandler UpdateProgressHandler;
        #region Export options
        /// <summary>
        /// Gets or sets the first scan
        /// </summary>
        public int FirstScan { get; set; }
        /// <summary>
        /// Gets or sets the last scan
        /// </summary>
        public int LastScan { get; set; }
        #endregion
        #region Create RAW file
        /// <summary>
        /// Gets or sets the company/person to put in the contact section of the XML file
        /// </summary>
        public string Customer { private get; set; }
        /// <summary>
        /// Gets or sets the full folder path to the folder containing the raw files to export
        /// </summary>
        public string DataFolder { get; set; }
        /// <summary>
        /// Gets or sets a flag on whether to add the scan headers into mzML as custom XML
        /// </summary>
        public bool AddThermoScientificSection { private get; set; }
        /// <summary>
        /// Gets a flag on whether to generate an index at the end of the file for all scans in the file
        /// </summary>
        public bool GenerateSpectrumIndex { get; }
        /// <summary>
        /// Gets or sets the full folder path and file name of the RAW file to write into
        /// </summary>
        public string OutputFilename { get; set; }
        /// <summary>
        /// Gets or sets the full folder path and file name of the PSI file to be read
        /// </summary>
        public string PsiFilename { get; set; }
        /// <summary>
        /// Gets or sets the full folder path and file name of the RAW file to be read
        /// </summary>
        public string RawFilename { get; set; }
        /// <summary>
        /// Gets or sets a flag on whether to reset the user name and sample name to nothing
        /// </summary>
        public bool ResetCustomerInformation { private get; set; }
        /// <summary>
        /// Gets or sets the type of chromatogram to export
        /// </summary>
        public ChromatogramTypes SelectedChromatogram { get; set; }
        /// <summary>
        /// Gets or sets the type of spectra to export
        /// </summary>
        public SpectralDataTypes SelectedDataTypes { get; set; }
        /// <summary>
        /// Gets or sets the type of scans to export
        /// </summary>
        public ExportScanTypes SelectedScans { get; set; }
        /// <summary>
        /// Gets or sets the serial number of the original instrument to add to the new RAW file
        /// </summary>
        public string SerialNumber { private get; set; }
        /// <summary>
        /// Gets or sets a flag on whether to write the Preferred Stream or Profile Stream scan
        /// </summary>
        public bool WritePreferredStream { private get; set; }
        /// <summary>
        /// Gets or sets the type of XML formatting to use 
        /// </summary>
        public XMLFormatTypes XmlFormatType { private get; set; }
        #endregion
        #region Read RAW file
        /// <summary>
        /// Gets a list a instruments in the RAW file
        /// </summary>
        /// <param name="filename">RAW file to read</param>
        /// <returns>A list of InstrumentInfo objects</returns>
        public List<InstrumentInfo> CheckRawFile(string filename)
        {
            // The result lists only the devices whose type is not None and whose first and last
            // spectrum are both non-negative. A reader error, a file that is still being acquired,
            // or a file with no instruments returns the list empty.
            List<InstrumentInfo> list = new List<InstrumentInfo>();
            list.Clear();

            // The new reader replaces whatever the shared field held before. CheckRawFile disposes
            // it only after the device loop has completed.
            _rawfileReader = RawFileReaderAdapter.FileFactory(filename);
            if (_rawfileReader.IsError || _rawfileReader.InAcquisition)
            {
                return list;
            }

            int instrumentCount = _rawfileReader.InstrumentCount;
            if (instrumentCount == 0)
            {
                return list;
            }

            // GetInstrumentType gives the type of device index i. SelectInstrument then picks
            // controller number 1 of that type, so the run header read below belongs to the first
            // controller of that type.
            for (int i = 0; i < instrumentCount; i++)
            {
                InstrumentInfo instrumentInfo = new InstrumentInfo();
                instrumentInfo.DeviceType = _rawfileReader.GetInstrumentType(i);
                _rawfileReader.SelectInstrument(instrumentInfo.DeviceType, _controllerNumber);

                if (instrumentInfo.DeviceType != Device.None)
                {
                    instrumentInfo.FirstScan = _rawfileReader.RunHeader.FirstSpectrum;
                    instrumentInfo.LastScan = _rawfileReader.RunHeader.LastSpectrum;
                    instrumentInfo.Active = true;

                    // A negative first or last spectrum is taken to mean the device has no scans.
                    // Such a device is left out of the list even though Active was set to true
                    // just above.
                    if (instrumentInfo.FirstScan > -1 && instrumentInfo.LastScan > -1)
                    {
                        list.Add(instrumentInfo);
                    }
                }
            }
            _rawfileReader.Dispose();

            return list;
        }
        #endregion
        #region Create RAW file methods

        /// <summary>
        /// This method is used to copy all RAW files in a folder
        /// </summary>
        public void CopyAllRawFiles()
        {
            // Find all the RAW files
            DirectoryInfo directory = new DirectoryInfo(this.DataFolder);
            // Only the files in this one folder that match *.raw are copied; subfolders are not
            // searched. When nothing matches, the method returns before it changes the current
            // directory.
            FileInfo[] files = directory.GetFiles("*.raw");
            if (files.Length == 0)
            {
                // No RAW files
                return;
            }

            // The process-wide current directory is changed because each copy below receives a
            // bare file name, which is then resolved relative to this directory. The change
            // affects the whole process and stays in place after the method returns. _path is set
            // so that AddInstrumentMethod writes its temporary method file into the same folder.
            Directory.SetCurrentDirectory(this.DataFolder);
            this._path = this.DataFolder;

            foreach (FileInfo file in files)
            {
                // Copies made by an earlier run carry this suffix and are skipped. Running the
                // method twice on the same folder therefore does not produce copies of copies.
                if (file.Name.EndsWith("_output.RAW"))
                {
                    continue;
                }

                // Set the output filename to the same except _Output at the end
                string filename = Path.ChangeExtension(file.Name, string.Empty);
                // Path.ChangeExtension with an empty extension leaves a trailing dot, which
                // TrimEnd removes. For example, "Run1.raw" becomes "Run1.", then "Run1", and
                // finally "Run1_output.RAW". The result keeps no folder and lands in the current
                // directory set above.
                filename = filename.TrimEnd('.');
                filename += "_output.RAW";

                // Copy the original file to the new file 
                this.CopyRawFile(file.Name, filename, this.SelectedDataTypes);
            }
        }

        /// <summary>
        /// This method is used to copy the selected RAW file
        /// </summary>
        public void CopyRawFile()
        {
            // The output name defaults to OutputFilename. _path takes the input file's folder, so
            // AddInstrumentMethod writes its temporary method file beside the source RAW file.
            string filename = this.OutputFilename;
            this._path = Path.GetDirectoryName(this.RawFilename);

            // An empty or null OutputFilename falls back to the input path with "_output.RAW" in
            // place of the extension. Because the full input path is kept, "Data\Run1.raw" gives
            // "Data\Run1_output.RAW", next to the original file.
            if (string.IsNullOrEmpty(this.OutputFilename))
            {
                // Set the output filename to the same except _Output at the end
                filename = Path.ChangeExtension(this.RawFilename, string.Empty);
                filename = filename.TrimEnd('.');
                filename += "_output.RAW";
            }

            this.CopyRawFile(this.RawFilename, filename, this.SelectedDataTypes);
        }

        /// <summary>
        /// This method is used to copy a RAW file
        /// </summary>
        /// <param name="inputFilename">The input filename to be copied</param>
        /// <param name="outputFilename">The output filename to be copied to</param>
        /// <param name="spectralDataType">The type of spectral data to be written into the new RAW file</param>
        public void CopyRawFile(string inputFilename, string outputFilename, SpectralDataTypes spectralDataType)
        {
            // The input is opened before any output exists. If the reader reports an error or the
            // file is still being acquired, the copy stops before the output path is touched.
            // Percent -1 means only the status label changes.
            _rawfileReader = RawFileReaderAdapter.FileFactory(inputFilename);
            if (_rawfileReader.IsError || _rawfileReader.InAcquisition)
            {
                this.UpdateStatus("The RAW file has an error condition or is still being acquired", -1);
                return;
            }

            // Every later read in this method uses the device selected here, including the run
            // header, the logs, the tune data and the scans copied below. All data is written
            // through a mass spec device writer, whichever device is chosen.
            switch (spectralDataType)
            {
                case SpectralDataTypes.UVSpectralData:
                    // UV data
                    _rawfileReader.SelectInstrument(Device.UV, _controllerNumber);
                    break;
                case SpectralDataTypes.PDASpectralData:
                    // PDA data
                    _rawfileReader.SelectInstrument(Device.Pda, _controllerNumber);
                    break;
                default:
                    // All other data
                    _rawfileReader.SelectInstrument(Device.MS, _controllerNumber);
                    break;
            }

            try
            {
                // We are allowed to have only one raw file with a given name open
                if (File.Exists(outputFilename))
                {
                    // Any file already at the output path is deleted before the writer is created.
                    // An exception from the delete or from the writer factory lands in the catch
                    // below, which reports the stack trace and disposes the reader.
                    File.Delete(outputFilename);
                }

                // The writer is created for the output name with its flag set to true. IsError is
                // checked separately below, so a writer that was created but reports an error also
                // stops the copy before any header is written.
                this._rawfileWriter = RawFileWriterFactory.GetRawFileWriter(outputFilename, true);

                this.UpdateStatus("Creating the new RAW file - " + outputFilename + ", please wait...", -1);
            }
            catch (Exception e)
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'RawFileWriterFactory.GetRawFileWriter(string, Boolean)' is unsupported on: 'ios'
                this.UpdateStatus("Unable to create the RAW file - " + e.StackTrace, -1);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'RawFileWriterFactory.GetRawFileWriter(string, Boolean)' is unsupported on: 'ios'
                _rawfileReader.Dispose();
                // The null-conditional call is needed because the factory can throw before the
                // field was ever assigned, in which case the field is still null.
                _rawfileWriter?.Dispose();
                return;
            }

            if (_rawfileWriter.IsError)
            {
                this.UpdateStatus("Problem accessing the new RAW file", -1);
                _rawfileReader.Dispose();
                _rawfileWriter.Dispose();
                return;
            }

            // Set the new file header to the same as the old file header except for the file type
            // and the dates
            FileHeader fileHeader = new FileHeader
            {
                CreationDate = DateTime.Now,
                FileType = FileType.RawFile,
                ModifiedDate = DateTime.Now,
                Revision = 66,
                WhoCreatedId = _rawfileReader.FileHeader.WhoCreatedId,
                WhoModifiedId = _rawfileReader.FileHeader.WhoModifiedId
            };

            // Only the dates and the file type are new in this header. The creator id and modifier
            // id are carried over from the source file's header.
            this._rawfileWriter.UpdateFileHeader(fileHeader);

            // Set the file name and info to the same as the old file
            SampleInformation sampleInformation = _rawfileReader.SampleInformation;
            // When ResetCustomerInformation is set, the sample id and sample name are blanked.
            // Every other field of the source sequence row, such as vial and comment, is passed to
            // the writer unchanged.
            sampleInformation.SampleId = this.ResetCustomerInformation ? string.Empty : sampleInformation.SampleId;
            sampleInformation.SampleName = this.ResetCustomerInformation ? string.Empty : sampleInformation.SampleName;

            this._rawfileWriter.UpdateSequenceRow(sampleInformation);

            // Add the instrument method back to the new RAW file
            this.AddInstrumentMethod();

            // The header, the sequence row and the instrument method are saved before a device
            // writer is opened on the same file name. After CreateMassSpecWriter, the writer's
            // view is refreshed and the file is saved again. The same save-and-refresh pair
            // follows PrepareForRun.
            _rawfileWriter.SaveRawFile(true);

            try
            {
                // Set up the output
                _deviceWriter = DeviceWriterFactory.CreateMassSpecWriter(outputFilename);
                _rawfileWriter.RefreshViewOfFile();
                _rawfileWriter.SaveRawFile(true);
            }
            catch (Exception e)
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'DeviceWriterFactory.CreateMassSpecWriter(string)' is unsupported on: 'ios'
                this.UpdateStatus("Problem creating the virtual instrument for the RAW file - " + e.StackTrace, -1);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'DeviceWriterFactory.CreateMassSpecWriter(string)' is unsupported on: 'ios'
                _rawfileReader.Dispose();
                _rawfileWriter.Dispose();
                return;
            }

            // Create the needed data structures and then write out all headers before any data
            InstrumentData instrumentData = _rawfileReader.GetInstrumentData();
            instrumentData.SerialNumber = _rawfileReader.GetInstrumentData().SerialNumber;

            // The status log, trailer extra and tune header layouts are copied from the source.
            // The values copied later are object arrays taken straight from the source, so they
            // line up with the same fields they had there.
            MassSpecGenericHeaders headers = new MassSpecGenericHeaders
            {
                StatusLogHeader = _rawfileReader.GetStatusLogHeaderInformation().ToArray(),
                TrailerExtraHeader = _rawfileReader.GetTrailerExtraHeaderInformation().ToArray(),
                TuneHeader = _rawfileReader.GetTuneDataHeaderInformation().ToArray()
            };

            // A positive expected run time is kept. Otherwise the source run's end time is used,
            // so ExpectedRunTime 0 with EndTime 60.5 gives 60.5. Mass resolution, filter mass
            // precision and both comments are copied unchanged.
            MassSpecRunHeaderInfo passHeaderInfo = new MassSpecRunHeaderInfo
            {
                ExpectedRunTime = _rawfileReader.RunHeaderEx.ExpectedRunTime > 0 ? _rawfileReader.RunHeaderEx.ExpectedRunTime : _rawfileReader.RunHeaderEx.EndTime,
                MassResolution = _rawfileReader.RunHeaderEx.MassResolution,
                Precision = _rawfileReader.RunHeaderEx.FilterMassPrecision,
                Comment1 = _rawfileReader.RunHeaderEx.Comment1,
                Comment2 = _rawfileReader.RunHeaderEx.Comment2
            };

            // Create the scan events and add them to the device
            IScanEvent[] eventList = _rawfileReader.GetScanEvents(_rawfileReader.RunHeader.FirstSpectrum,
                _rawfileReader.RunHeader.LastSpectrum).ToArray();
            // The source's scan events from the first to the last spectrum are added as one
            // segment. The scans written below carry ScanEventNumber -1 rather than an index into
            // this event table.
            ScanEventsBuilder eventsBuilder = new ScanEventsBuilder();
            eventsBuilder.AddSegment(eventList);

            try
            {
                // Prepare for the run
                bool result = _deviceWriter.PrepareForRun(instrumentData, headers, passHeaderInfo, eventsBuilder);
                // Only an exception from PrepareForRun aborts the copy. The file is then saved and
                // refreshed before anything else is written. The later writes follow a fixed
                // order: status log, error log, tune data, then scans.
                _rawfileWriter.SaveRawFile(true);
                _rawfileWriter.RefreshViewOfFile();
                this.UpdateStatus("Updating the RAW file...", -1);
            }
            catch (Exception e)
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.PrepareForRun(IInstrumentDataAccess, IMassSpecGenericHeaders, IMassSpecRunHeaderInfo, IScanEvents)' is unsupported on: 'ios'
                this.UpdateStatus("Problem preparing the RAW file - " + e.StackTrace, -1);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.PrepareForRun(IInstrumentDataAccess, IMassSpecGenericHeaders, IMassSpecRunHeaderInfo, IScanEvents)' is unsupported on: 'ios'
                _rawfileReader.Dispose();
                _rawfileWriter.Dispose();
                return;
            }

            // Check to see if the RAW file has Status Log entries -  AGC, Pressure, TEMPS, etc
            for (int i = 0; i < _rawfileReader.RunHeaderEx.StatusLogCount; i++)
            {
                IStatusLogEntry logEntry = _rawfileReader.GetStatusLogEntry(i);
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteStatusLog(double, object[])' is unsupported on: 'ios'
                // Each status log entry keeps its original time. Its values are cast to the object
                // array whose layout the copied status log header defines.
                _deviceWriter.WriteStatusLog(logEntry.Time, (object[])logEntry.Values);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteStatusLog(double, object[])' is unsupported on: 'ios'
            }

            // Check to see if the RAW file has error log entries
            for (int i = 0; i < _rawfileReader.RunHeaderEx.ErrorLogCount; i++)
            {
                IErrorLogEntry errLogEntry = _rawfileReader.GetErrorLogItem(i);
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteErrorLog(float, string)' is unsupported on: 'ios'
                // Error log times are narrowed from double to float to fit WriteErrorLog's
                // parameter; the message text is copied unchanged.
                _deviceWriter.WriteErrorLog((float)errLogEntry.RetentionTime, errLogEntry.Message);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteErrorLog(float, string)' is unsupported on: 'ios'
            }

            // Copy the tune data to the new device
            for (int i = 0; i < _rawfileReader.RunHeaderEx.TuneDataCount; i++)
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteTuneData(object[])' is unsupported on: 'ios'
                // Tune data blocks are copied in index order. Unlike the logs, they carry no time,
                // only the values laid out by the copied tune header.
                _deviceWriter.WriteTuneData((object[])_rawfileReader.GetTuneDataValues(i));
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteTuneData(object[])' is unsupported on: 'ios'
            }

            // Now get all data from the RAW file and write it to the new RAW file. The user has selected to output 
            // all data in the RAW file
            this.UpdateStatus("Reading the spectra from the original RAW file...", -1);
            // Every scan of the selected device's run is copied, whatever FirstScan and LastScan
            // hold. For each scan, the index may be rebuilt, the scan is read, centroid or
            // preferred-stream data is chosen, and then the scan data is written, followed by its
            // trailer extra values.
            for (int i = _rawfileReader.RunHeader.FirstSpectrum; i <= _rawfileReader.RunHeader.LastSpectrum; i++)
            {
                //Get all the scan information from the original file
                ScanStatistics statistic = _rawfileReader.GetScanStatsForScanNumber(i);
                // The statistics fetched above drive the rewrite below. ProfileSpectrum,
                // ProfileSpectrumType2 and ProfileSpectrumType3 packets get a new index marked
                // LowResolutionSpectrum; base peak, mass range, start time, TIC and packet count
                // are kept. FtProfile packets are handled separately.
                IScanEvent scanEvent = _rawfileReader.GetScanEventForScanNumber(i);

                // Do not write out any profile spectra or any old spectra
                if (!(statistic.SpectrumPacketType != SpectrumPacketType.ProfileSpectrum &&
                    statistic.SpectrumPacketType != SpectrumPacketType.ProfileSpectrumType2) ||
                    statistic.SpectrumPacketType == SpectrumPacketType.ProfileSpectrumType3)
                {
                    // Change the scan index to a Centroid scan array
                    statistic = this.CreateScanIndex(i, statistic.BasePeakMass, statistic.BasePeakIntensity,
                                                     statistic.LowMass,
                                                     statistic.HighMass, statistic.StartTime, statistic.TIC,
                                                     statistic.PacketCount, SpectrumPacketType.LowResolutionSpectrum);
                }
                else if (statistic.SpectrumPacketType == SpectrumPacketType.FtProfile)
                {
                    // An FtProfile scan keeps its profile index when the preferred stream is
                    // written. Otherwise its index is rebuilt as FtCentroid, to match the centroid
                    // data that replaces the profile points further down.
                    if (this.WritePreferredStream == false)
                    {
                        // Change the scan index to a Centroid scan array
                        statistic = this.CreateScanIndex(i, statistic.BasePeakMass, statistic.BasePeakIntensity,
                                                         statistic.LowMass,
                                                         statistic.HighMass, statistic.StartTime, statistic.TIC,
                                                         statistic.PacketCount, SpectrumPacketType.FtCentroid);
                    }
                }

                // This is important so as not to go out of range in the scan array
                if (statistic.ScanEventNumber != -1)
                {
                    // Indexes rebuilt by CreateScanIndex already hold -1. This line therefore only
                    // changes statistics that were taken unchanged from the source.
                    statistic.ScanEventNumber = -1;
                }

                // Get the scan data
                Scan scan;
                try
                {
                    scan = Scan.FromFile(_rawfileReader, i);
                }
                catch (Exception e)
                {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.Dispose()' is unsupported on: 'ios'
                    // A failure to read any single scan ends the whole copy. The device writer is
                    // disposed, the file is saved with false, and both reader and writer are
                    // disposed before returning.
                    this.UpdateStatus("An error occurred wile getting scan" + i + " " + e.StackTrace, -1);
                    _deviceWriter.Dispose();
                    _rawfileWriter.SaveRawFile(false);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.Dispose()' is unsupported on: 'ios'
                    _rawfileReader.Dispose();
                    _rawfileWriter.Dispose();

                    return;
                }

                // Trailer extra values are read before the scan is written and are written
                // straight after it, so each trailer record follows its own scan.
                object[] trailerExtraValues = _rawfileReader.GetTrailerExtraValues(i);

                // Set to centroids if there are centroids 
                if ((WritePreferredStream == false) && scan.HasCentroidStream)
                {
                    // Unless the preferred stream is wanted, a scan that has a centroid stream has
                    // its segmented data replaced by that stream, and its profile points are not
                    // written. Scans without a centroid stream keep their segmented data as read.
                    scan.SegmentedScan = scan.CentroidScan.ToSegmentedScan();
                }

                MsInstrumentData data;
                // Advanced packet data, including frequencies and noise, is copied only for FT
                // scans when the preferred stream is written. Every other scan writes its centroid
                // stream and segmented scan together with the possibly rebuilt statistics.
                if ((statistic.SpectrumPacketType == SpectrumPacketType.FtProfile ||
                    statistic.SpectrumPacketType == SpectrumPacketType.FtCentroid) && (WritePreferredStream))
                {
                    // Get any Advanced Packet data
                    IAdvancedPacketData packetData = _rawfileReader.GetAdvancedPacketData(i);
                    // Create an MS instrument data object
                    data = new MsInstrumentData
                    {
                        CentroidData = packetData.CentroidData,
                        EventData = scanEvent,
                        Frequencies = packetData.Frequencies,
                        NoiseData = packetData.NoiseData,
                        ScanData = scan.SegmentedScan,
                        StatisticsData = statistic
                    };
                }
                else
                {
                    // Create an MS instrument data object
                    data = new MsInstrumentData
                    {
                        CentroidData = scan.CentroidScan,
                        EventData = scanEvent,
                        ScanData = scan.SegmentedScan,
                        StatisticsData = statistic
                    };
                }

                try
                {
                    // Write out the data for this scan to the new RAW file
                    if (!_deviceWriter.WriteInstData(data))
                    {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteInstData(IMsInstrumentData)' is unsupported on: 'ios'
                        // When WriteInstData returns false, the writer's error message is reported
                        // and the loop moves on, still writing this scan's trailer values. Only an
                        // exception stops the copy.
                        this.UpdateStatus(string.Format("An error {0} occurred while writing to the virtual instrument for scan {1}", this._deviceWriter.ErrorMessage, i), -1);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteInstData(IMsInstrumentData)' is unsupported on: 'ios'
                    }

                    // Lastly write out the trailer extra data
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteTrailerExtraData(object[])' is unsupported on: 'ios'
                    _deviceWriter.WriteTrailerExtraData(trailerExtraValues);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteTrailerExtraData(object[])' is unsupported on: 'ios'
                }
                catch (Exception e)
                {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.Dispose()' is unsupported on: 'ios'
                    // An exception from either write ends the copy in the same way as a failed
                    // scan read. The writer's last error message and the stack trace go into the
                    // status text.
                    this.UpdateStatus(string.Format("An error {0} occurred while writing to the virtual instrument for scan {1}- {2}", _deviceWriter.ErrorMessage, i, e.StackTrace), -1);

                    _deviceWriter.Dispose();
                    _rawfileWriter.SaveRawFile(false);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.Dispose()' is unsupported on: 'ios'
                    _rawfileReader.Dispose();
                    _rawfileWriter.Dispose();

                    return;
                }

                // Progress is the scan number as a share of the last spectrum number, using
                // integer division. For example, scan 250 of a run ending at 1000 reports 25. The
                // "skip" message changes only the progress bar.
                this.UpdateStatus("skip", 100 * i / _rawfileReader.RunHeader.LastSpectrum);
            }

            // On success, the device writer is disposed before the final SaveRawFile(false), and
            // the file writer is disposed only after that save.
            _deviceWriter.Dispose();
            _rawfileWriter.SaveRawFile(false);

            _rawfileWriter.Dispose();
            _rawfileReader.Dispose();

            // The value 999 is passed through unchanged. UpdateStatus forwards any non-negative
            // percent to the progress listener, whatever its size.
            this.UpdateStatus("The original RAW file has been copied to a new file!", 999);
        }
        #endregion
        #region Read RAW file methods

        /// <summary>
        /// Gets the details from the RAW file in the GUI
        /// </summary>
        public void ExportPsiFile()
        {
            // Uses the export properties, so FirstScan and LastScan both at 0 export the whole
            // run. OutputFilename is the path of the mzML file that is written.
            this.ExportPsiFile(this.RawFilename, this.OutputFilename, this.SelectedScans,
                               this.SelectedDataTypes, this.SelectedChromatogram, this.FirstScan, this.LastScan);
        }

        /// <summary>
        /// Gets the details from the RAW file
        /// </summary>
        /// <param name="rawFilename">RAW file to read</param>
        /// <param name="psiFilename">XML file to export</param>
        /// <param name="scanType">Type of scan to export</param>
        /// <param name="spectralDataType">Type of spectral data to export</param>
        /// <param name="chromatogramType">Type of Chromatogram to export</param>
        /// <param name="firstScan">First scan to export</param>
        /// <param name="lastScan">Last scan to export</param>
        public void ExportPsiFile(string rawFilename, string psiFilename, ExportScanTypes scanType,
                                  SpectralDataTypes spectralDataType, ChromatogramTypes chromatogramType, int firstScan, int lastScan)
        {
            // Unlike CopyRawFile, an unreadable file or one still being acquired is skipped
            // silently, without any status message.
            _rawfileReader = RawFileReaderAdapter.FileFactory(rawFilename);
            if (_rawfileReader.IsError || _rawfileReader.InAcquisition)
            {
                return;
            }

            // The device chosen here supplies the mass resolution and the scan range read below.
            // WritemzML selects devices again itself, both for the instrument configuration and
            // for the spectra.
            switch (spectralDataType)
            {
                case SpectralDataTypes.UVSpectralData:
                    // UV data
                    _rawfileReader.SelectInstrument(Device.UV, _controllerNumber);
                    break;
                case SpectralDataTypes.PDASpectralData:
                    // PDA data
                    _rawfileReader.SelectInstrument(Device.Pda, _controllerNumber);
                    break;
                default:
                    // All other data
                   _rawfileReader.SelectInstrument(Device.MS, _controllerNumber);
                    break;
            }

            // The file name and folder come from the reader's own file name, made absolute, rather
            // than from the argument. _path later becomes the sourceFile location in the mzML.
            this._completeFilename = Path.GetFullPath(_rawfileReader.FileName);
            this._filename = Path.GetFileName(this._completeFilename);
            this._path = Path.GetDirectoryName(this._completeFilename);
            this._resolution = _rawfileReader.RunHeader.MassResolution;
            // The file's sample id is the default. A non-empty Sample value from the base class
            // replaces it just below.
            this._sampleId = _rawfileReader.SampleInformation.SampleId;

            // A user name set on the base class overrides the file's creator.
            this.UserName = this.UserName.Length > 0 ? this.UserName : _rawfileReader.FileHeader.WhoCreatedId;

            // A non-empty Sample set before the call overrides the file's sample id in the
            // exported document.
            if (this.Sample.Length > 0)
            {
                this._sampleId = this.Sample;
            }

            // When neither a preset user name nor the file header's creator id yields any text,
            // the reader's CreatorId is used as the last fallback.
            if (this.UserName.Length == 0)
            {
                this.UserName = _rawfileReader.CreatorId;
            }

            // _timeStamp becomes the run's startTimeStamp attribute. ConvertToDate formats the
            // file's creation date for it.
            this._timeStamp = ConvertToDate(_rawfileReader.CreationDate);

            // Only the pair (0, 0) is replaced by the run's full range. Any other pair, such as
            // (10, 50), is passed to WritemzML exactly as given.
            if (firstScan == 0 && lastScan == 0)
            {
                firstScan = _rawfileReader.RunHeader.FirstSpectrum;
                lastScan = _rawfileReader.RunHeader.LastSpectrum;
            }

            // The mzML is written as UTF-16 through Encoding.Unicode and overwrites any existing
            // file at psiFilename. The XML writer indents each nested element by one tab.
            StreamWriter sWriter = new StreamWriter(psiFilename, false, Encoding.Unicode);
            using (XmlTextWriter xmlFile = new XmlTextWriter(sWriter))
            {
                xmlFile.Formatting = Formatting.Indented;
                xmlFile.Indentation = 1;
                xmlFile.IndentChar = '\t';

                // WritemzML needs the reader to stay open while it writes. The reader is therefore
                // disposed only after the XML writer has been flushed and closed.
                this.WritemzML(xmlFile, scanType, spectralDataType, chromatogramType, firstScan, lastScan);

                xmlFile.Flush();
                xmlFile.Close();
            }
            sWriter.Close();

            _rawfileReader.Dispose();
        }

        /// <summary>
        /// Gets the details from the RAW file in the GUI
        /// </summary>
        public void ExportPsiFiles()
        {
            // Batch form of ExportPsiFile, driven by the folder and selection properties.
            // FirstScan and LastScan are not used here, because every file is exported over its
            // full range.
            this.ExportPsiFiles(this.DataFolder, this.SelectedScans, this.SelectedDataTypes, this.SelectedChromatogram);
        }

        /// <summary>
        /// Gets the details from the RAW file in the GUI
        /// </summary>
        /// <param name="folder">Path to raw files to export</param>
        /// <param name="scanType">Type of scan to export</param>
        /// <param name="spectralDataType">Type of spectral data to export</param>
        /// <param name="chromatogramType">Type of Chromatogram to export</param>
        public void ExportPsiFiles(string folder, ExportScanTypes scanType,
                                   SpectralDataTypes spectralDataType, ChromatogramTypes chromatogramType)
        {
            // Each .raw file in the folder gets its own mzML beside it, named by swapping the
            // extension, so Run1.raw gives Run1.mzML. Files that fail to open or are still being
            // acquired are skipped without a message.
            DirectoryInfo directory = new DirectoryInfo(folder);
            FileInfo[] files = directory.GetFiles("*.raw");
            if (files.Length == 0)
            {
                return;
            }

            foreach (FileInfo file in files)
            {
                _rawfileReader = RawFileReaderAdapter.FileFactory(file.FullName);
                if (_rawfileReader.IsError || _rawfileReader.InAcquisition)
                {
                    continue;
                }

                // Unlike ExportPsiFile, this method always selects the MS device here, whatever
                // data type was requested. WritemzML reselects UV or PDA itself when either is
                // asked for.
                _rawfileReader.SelectInstrument(Device.MS, _controllerNumber);

                this._completeFilename = Path.GetFullPath(_rawfileReader.FileName);
                this._filename = Path.GetFileName(this._completeFilename);
                this._path = Path.GetDirectoryName(this._completeFilename);
                this._resolution = _rawfileReader.RunHeader.MassResolution;
                this._sampleId = _rawfileReader.SampleInformation.SampleId;
                // The user name is taken from each file's creator id on every pass of the loop. A
                // UserName set before the call is therefore replaced, and a file with an empty
                // creator id falls back to CreatorId below.
                this.UserName = _rawfileReader. FileHeader.WhoCreatedId;

                if (this.Sample.Length > 0)
                {
                    this._sampleId = this.Sample;
                }

                if (this.UserName.Length == 0)
                {
                    this.UserName = _rawfileReader.CreatorId;
                }

                this._timeStamp = ConvertToDate(_rawfileReader.CreationDate);

                // The output path is the input path with its extension replaced by .mzML, and an
                // existing file with that name is overwritten.
                string psiFilename = Path.ChangeExtension(file.FullName, ".mzML");
                StreamWriter sWriter = new StreamWriter(psiFilename, false, Encoding.Unicode);
                using (XmlTextWriter xmlFile = new XmlTextWriter(sWriter))
                {
                    xmlFile.Formatting = Formatting.Indented;
                    xmlFile.Indentation = 1;
                    xmlFile.IndentChar = '\t';

                    // Each file is exported over its full spectrum range for the selected device.
                    // The shared fields set above are overwritten for each file before WritemzML
                    // reads them.
                    this.WritemzML(xmlFile, scanType, spectralDataType, chromatogramType, _rawfileReader.RunHeader.FirstSpectrum,
                        _rawfileReader.RunHeader.LastSpectrum);

                    xmlFile.Flush();
                    xmlFile.Close();
                }
                sWriter.Close();

                _rawfileReader.Dispose();
            }
        }
       
        /// <summary>
        /// This method is used to get the scan range of the RAW file
        /// </summary>
        /// <param name="filename">The RAW file to be read</param>
        /// <param name="firstScan">The first scan in the RAW file</param>
        /// <param name="lastScan">The last scan in the RAW file</param>
        public void GetScanRange(string filename, out int firstScan, out int lastScan)
        {
            // Both outputs are 0 when the file cannot be read or is still being acquired. That is
            // the same pair ExportPsiFile treats as "the whole run".
            firstScan = 0;
            lastScan = 0;
            _rawfileReader = RawFileReaderAdapter.FileFactory(filename);
            if (_rawfileReader.IsError || _rawfileReader.InAcquisition)
            {
                return;
            }

            // The range always belongs to MS controller 1, even when the caller later exports UV
            // or PDA data.
            _rawfileReader.SelectInstrument(Device.MS, _controllerNumber);

            // Get the scan starting and ending times
            firstScan = _rawfileReader.RunHeader.FirstSpectrum;
            lastScan = _rawfileReader.RunHeader.LastSpectrum;

            _rawfileReader.Dispose();
        }

        /// <summary>
        /// This method is used to import a PSI file in mzML format.  Please note that this method is a simple import 
        /// for scanning in XML format and creating the Thermo RAW file.  PSI data is only partially represented in the 
        /// resulting RAW file.
        /// </summary>
        /// <param name="rawFilename">The new RAW file to be created</param>
        /// <param name="psiFilename">The PSI file to be read</param>
        /// <param name="formatType">The XML formatting selected by the user</param>
        public void ImportmzML(string rawFilename, string psiFilename, XMLFormatTypes formatType)
        {
            // A missing file or an I/O failure while opening ends the import with a message. After
            // that, the same StreamReader is rewound and read several times, and it stays open
            // until the writing pass is done.
            StreamReader xmlFile;
            try
            {
                xmlFile = File.OpenText(psiFilename);
            }
            catch (FileNotFoundException)
            {
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The specified file {0} couldn't be found",
                    psiFilename), -1);
                return;
            }
            catch (IOException)
            {
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "A problem has occured with the file {0}",
                    psiFilename), -1);
                return;
            }
            
            // Percent 0 resets the progress bar at the start of the import. Later progress comes
            // from ReadmzML's writing pass.
            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Converting the mzML file {0} to a RAW file, please wait...", psiFilename), 0);

            // Parse out the XML to get the information needed to create the valid RAW file
            // Optional XML code that only stores Thermo specific information 
            SampleType sampleType = SampleType.Unknown;

            // These sample details are filled by the first two text passes and otherwise stay
            // empty. A file without them still produces a sequence row, with empty text fields and
            // the fixed comment below.
            string comment = string.Empty;
            string path = string.Empty;
            string sampleId = string.Empty;
            string sampleName = string.Empty;
            string vial = string.Empty;
            string volume = string.Empty;
            // There are five user text slots. They are filled from the userText1 to userText5
            // attributes of a <values line when the file has one.
            string[] userKeys = { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };

            string xmlString;
            // First pass: lines are read until one contains "</sampleList>". Each line containing
            // "<sample " gives the id, name and type. When there are several such lines the last
            // one wins, and without the closing tag the whole file is read.
            while ((xmlString = xmlFile.ReadLine()) != null)
            {
                // blank lines between records
                if (xmlString.Length > 0)
                {
                    if (xmlString.Contains("</sampleList>"))
                    {
                        break;
                    }

                    if (xmlString.Contains("<sample "))
                    {
                        sampleId = this.ExtractValue(xmlString, "id=");
                        sampleName = this.ExtractValue(xmlString, "name=");
                        string type = this.ExtractValue(xmlString, "type=");
                        // Only the exact texts Unknown, Blank, QC and Program change sampleType.
                        // Any other text keeps the value from an earlier sample line, or the
                        // Unknown default.
                        if (type == "Unknown")
                        {
                            sampleType = SampleType.Unknown;
                        }
                        else if (type == "Blank")
                        {
                            sampleType = SampleType.Blank;
                        }
                        else if (type == "QC")
                        {
                            sampleType = SampleType.QC;
                        }
                        else if (type == "Program")
                        {
                            sampleType = SampleType.Program;
                        }
                    }
                }
            }

            // The StreamReader's buffer must be discarded before the base stream is rewound.
            // Seeking alone would leave already-buffered lines to be returned first.
            xmlFile.DiscardBufferedData();
            xmlFile.BaseStream.Seek(0, SeekOrigin.Begin);

            // Second pass: lines are read up to "</ThermoScientificParameters>". Vial, volume,
            // comment and path come from sample lines, and the user texts come from a <values
            // line. Again the last matching line wins, and without the closing tag the file is
            // read to its end.
            while ((xmlString = xmlFile.ReadLine()) != null)
            {
                // blank lines between records
                if (xmlString.Length > 0)
                {
                    if (xmlString.Contains("</ThermoScientificParameters>"))
                    {
                        break;
                    }

                    if (xmlString.Contains("<sample "))
                    {
                        vial = this.ExtractValue(xmlString, "vial=");
                        volume = this.ExtractValue(xmlString, "volume=");
                        comment = this.ExtractValue(xmlString, "comment=");
                        path = this.ExtractValue(xmlString, "path=");
                    }

                    if (xmlString.Contains("<values "))
                    {
                        userKeys[0] = this.ExtractValue(xmlString, "userText1=");
                        userKeys[1] = this.ExtractValue(xmlString, "userText2=");
                        userKeys[2] = this.ExtractValue(xmlString, "userText3=");
                        userKeys[3] = this.ExtractValue(xmlString, "userText4=");
                        userKeys[4] = this.ExtractValue(xmlString, "userText5=");
                    }
                }
            }

            try
            {
                // Create the RAW file
                this._rawfileWriter = RawFileWriterFactory.GetRawFileWriter(rawFilename, true);
            }
            catch (Exception e)
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'RawFileWriterFactory.GetRawFileWriter(string, Boolean)' is unsupported on: 'ios'
                this.UpdateStatus("Unable to create the RAW file - " + e.StackTrace, -1);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'RawFileWriterFactory.GetRawFileWriter(string, Boolean)' is unsupported on: 'ios'
                _rawfileWriter?.Dispose();
                return;
            }

            // If the new writer reports an error, it is disposed and nothing is written. The else
            // branch holds every step of the conversion.
            if (_rawfileWriter.IsError)
            {
                this.UpdateStatus("Problem accessing the new RAW file", -1);
                _rawfileWriter.Dispose();
            }
            else
            {
                // Define the RAW file creation 
                FileHeader fileHeader = new FileHeader
                {
                    CreationDate = DateTime.Now,
                    FileType = FileType.RawFile,
                    ModifiedDate = DateTime.Now,
                    Revision = 66,
                    WhoCreatedId = this.UserName,
                    WhoModifiedId = this.UserName
                };

                // The creator and modifier ids come from the base class UserName. This method does
                // not fill UserName from the mzML.
                this._rawfileWriter.UpdateFileHeader(fileHeader);

                // Set the file name and info to the same
                SampleInformation sampleInformation = new SampleInformation
                {
                    RawFileName = this._rawfileWriter.RawFileName,
                    RowNumber = 1,
                    Comment = string.IsNullOrEmpty(comment) ? "RAW File converted from an mzML file" : comment,
                    InjectionVolume = string.IsNullOrEmpty(volume) ? 0 : Convert.ToDouble(volume, CultureInfo.InvariantCulture),
                    Path = path,
                    SampleId = sampleId,
                    SampleName = sampleName,
                    SampleType = sampleType,
                    UserText = userKeys,
                    Vial = vial
                };

                // The row uses row number 1 and the writer's own file name. A missing comment
                // becomes a fixed conversion note, and a missing volume becomes 0. A volume text
                // such as "5.5" is parsed with the invariant culture, so a dot is the decimal
                // separator whatever the machine's locale.
                this._rawfileWriter.UpdateSequenceRow(sampleInformation);

                // As in CopyRawFile, the header and sequence row are saved before a device writer
                // is opened on the same file name.
                _rawfileWriter.SaveRawFile(true);

                try
                {
                    // Create the output device
                    _deviceWriter = DeviceWriterFactory.CreateMassSpecWriter(rawFilename);

                    _rawfileWriter.RefreshViewOfFile();
                    _rawfileWriter.SaveRawFile(true);
                }
                catch (Exception e)
                {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'DeviceWriterFactory.CreateMassSpecWriter(string)' is unsupported on: 'ios'
                    this.UpdateStatus("Problem creating the virtual instrument for the RAW file - " + e.StackTrace, -1);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'DeviceWriterFactory.CreateMassSpecWriter(string)' is unsupported on: 'ios'
                    _rawfileWriter.Dispose();
                    return;
                }

                // Set up the different parts of the RAW file
                InstrumentData instrumentData = new InstrumentData
                {
                    ChannelLabels = new[] { "Empty" },
                    SoftwareVersion = "0.0",
                    HardwareVersion = "0.0",
                    SerialNumber = string.Empty,
                    Name = "None",
                    Model = "None",
                    Units = DataUnits.None,
                    IsValid = true,
                    AxisLabelX = "X-Axis",
                    AxisLabelY = "Y-Axis"
                };

                // The trailer extra layout has a single "Charge State:" field of type LONG. The
                // status log and tune headers each hold one default HeaderItem, since nothing from
                // the mzML fills them.
                IHeaderItem[] trailerExtraHeader = new IHeaderItem[1];
                trailerExtraHeader[0] = new HeaderItem("Charge State:", GenericDataTypes.LONG, 0, false);

                MassSpecGenericHeaders headers = new MassSpecGenericHeaders
                {
                    StatusLogHeader = new IHeaderItem[1],
                    TrailerExtraHeader = new IHeaderItem[1],
                    TuneHeader = new IHeaderItem[1]
                };
                headers.StatusLogHeader[0] = new HeaderItem();
                headers.TrailerExtraHeader = trailerExtraHeader;
                headers.TuneHeader[0] = new HeaderItem();

                // The run header takes fixed values rather than anything read from the mzML.
                // Comment1 records that the file was created from mzML.
                MassSpecRunHeaderInfo passHeaderInfo = new MassSpecRunHeaderInfo
                {
                    // These are unknown at this point
                    ExpectedRunTime = 1,
                    MassResolution = 0.5,
                    Precision = 2,
                    Comment1 = "RAW file created from mzML file",
                    Comment2 = string.Empty
                };

                // Determine the number of spectra in the mzML file
                xmlFile.DiscardBufferedData();
                // Third pass: ReadmzML with writeData false walks the whole file. It returns one
                // event per distinct filter or scan description, or null when the version is
                // unsupported or the spectrum list is empty.
                xmlFile.BaseStream.Seek(0, SeekOrigin.Begin);

                // Active filter parser to convert mzML text into a scan filter
                this._filterParser = FilterParserFactory.CreateFilterParser();
                // Filter strings read from the mzML are parsed with mass precision 4. This parser
                // serves both the event-collecting pass and the event built for each scan in the
                // writing pass.
                this._filterParser.MassPrecision = 4;

                // Create the scan Event objects
                List<IScanEvent> listEvents = this.ReadmzML(xmlFile, false);

                // Create the scan events and add them to the device
                ScanEventsBuilder eventsBuilder = null;

                // With no events, eventsBuilder stays null and is passed to PrepareForRun as it
                // is. Otherwise all events go into one segment, in the order in which their first
                // spectrum appeared.
                if (listEvents != null && listEvents.Count != 0)
                {
                    eventsBuilder = new ScanEventsBuilder();
                    var eventList = listEvents.ToArray();
                    eventsBuilder.AddSegment(eventList);
                }

                try
                {
                    // Prepare for the run
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.PrepareForRun(IInstrumentDataAccess, IMassSpecGenericHeaders, IMassSpecRunHeaderInfo, IScanEvents)' is unsupported on: 'ios'
                    _deviceWriter.PrepareForRun(instrumentData, headers, passHeaderInfo, eventsBuilder);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.PrepareForRun(IInstrumentDataAccess, IMassSpecGenericHeaders, IMassSpecRunHeaderInfo, IScanEvents)' is unsupported on: 'ios'
                    // An exception from PrepareForRun ends the import with a message. Otherwise
                    // the file is saved and refreshed before any scan is written.
                    _rawfileWriter.SaveRawFile(true);
                    _rawfileWriter.RefreshViewOfFile();
                }
                catch (Exception e)
                {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.PrepareForRun(IInstrumentDataAccess, IMassSpecGenericHeaders, IMassSpecRunHeaderInfo, IScanEvents)' is unsupported on: 'ios'
                    this.UpdateStatus("Problem preparing the RAW file - " + e.StackTrace, -1);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.PrepareForRun(IInstrumentDataAccess, IMassSpecGenericHeaders, IMassSpecRunHeaderInfo, IScanEvents)' is unsupported on: 'ios'
                    _rawfileWriter.Dispose();
                    return;
                }

                // Reread mzML file to get scan information
                xmlFile.DiscardBufferedData();
                // Fourth pass: the stream is rewound once more, and ReadmzML with writeData true
                // writes each spectrum in file order. Its returned list is not needed here.
                xmlFile.BaseStream.Seek(0, SeekOrigin.Begin);
                this.ReadmzML(xmlFile, true, listEvents);

                // The XML reader is closed only after the writing pass. The device writer is
                // disposed before the final SaveRawFile(false), and the file writer last, in the
                // same order CopyRawFile uses.
                xmlFile.Close();

                _deviceWriter.Dispose();
                _rawfileWriter.SaveRawFile(false);
                _rawfileWriter.Dispose();

                this.UpdateStatus(string.Format("Finished writing the RAW file"), -1);
            }
        }

        /// <summary>
        /// Gets the Mzml from the GUI
        /// </summary>
        public void ImportmzML()
        {
            // Uses RawFilename as the RAW file to create and PsiFilename as the mzML to read. This
            // is the reverse of the export methods, where RawFilename is the file that is read.
            this.ImportmzML(this.RawFilename, this.PsiFilename, this.XmlFormatType);
        }
        #endregion
        /// <summary>
        /// Adds the instrument method from the file being read by the raw file reader
        /// </summary>
        private void AddInstrumentMethod()
        {
            // The method text is exported to tempMethod.txt in the source folder and read back by
            // the writer. The folder must be writable, and an existing file of that name is
            // overwritten.
            string[] instrumentNames = _rawfileReader.GetAllInstrumentNamesFromInstrumentMethod();
            string[] instrumentFriendlyNames = _rawfileReader.GetAllInstrumentFriendlyNamesFromInstrumentMethod();
            // When _path is empty, Path.Combine yields the bare name "tempMethod.txt", which is
            // resolved against the current directory.
            string filepath = Path.Combine(this._path, "tempMethod.txt");

            _rawfileReader.ExportInstrumentMethod(filepath, true);
            // The writer reads the method text from this file, so the export above must finish
            // first. The temporary file is left in place afterwards.
            _rawfileWriter.StoreInstrumentMethod(filepath, instrumentNames, instrumentFriendlyNames, true);
        }

        /// <summary>
        /// Checks if the RAW file is an FTMS instrument configuration
        /// </summary>
        /// <returns>true if the instrument is FTMS</returns>
        private bool ContainsFTMS()
        {
            // Scans are checked from the first to the last spectrum, and the search stops at the
            // first filter whose text contains "FTMS". A file with an early FT scan therefore
            // returns quickly, while a file without one has every filter read.
            for (int scanNumber = _rawfileReader.RunHeader.FirstSpectrum; scanNumber <= _rawfileReader.RunHeader.LastSpectrum; scanNumber++)
            {
                IScanFilter filter = _rawfileReader.GetFilterForScanNumber(scanNumber);
                string text = filter.ToString();
                if (text.Contains("FTMS"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method is used to extract the accurate precursor mass from the file
        /// </summary>
        /// <param name="scanNumber">The scan number to be checked</param>
        /// <param name="precursorMass">The precursor mass to check within a tolerance</param>
        /// <returns>Returns an accurate precursor mass</returns>
        private double GetAccuratePrecursorMass(int scanNumber, double precursorMass)
        {
            // Determine whether we should get the original accurate mass
            LogEntry extraData = _rawfileReader.GetTrailerExtraInformation(scanNumber);
            // Without any trailer extra data, the precursor mass from the filter is returned
            // unchanged.
            if (extraData == null)
            {
                return precursorMass;
            }

            double monoisotopicMass = 0;
            int chargeState = 0;
            int masterIndex = 0;
            int scanEvent = 0;

            // Labels are matched by their exact text. Fields that are absent stay 0, so a missing
            // charge gives a tolerance of 5, and a missing monoisotopic value leads back to the
            // filter mass below.
            for (int i = 0; i < extraData.Length; i++)
            {
                if (extraData.Labels[i] == "Monoisotopic M/Z:")
                {
                    monoisotopicMass = System.Convert.ToDouble(extraData.Values[i]);
                }
                else if (extraData.Labels[i] == "Charge State:")
                {
                    chargeState = System.Convert.ToInt32(extraData.Values[i]);
                }
                else if (extraData.Labels[i] == "Master Index:")
                {
                    masterIndex = System.Convert.ToInt32(extraData.Values[i]);
                }
                else if (extraData.Labels[i] == "Scan Event:")
                {
                    scanEvent = System.Convert.ToInt32(extraData.Values[i]);
                }
            }

            double massTolerance;
            // The tolerance is 5 divided by the charge: 2.5 for charge 2 and about 1.67 for charge
            // 3. With no charge it is 5.
            if (chargeState > 0)
            {
                massTolerance = (5.0 / chargeState);
            }
            else
            {
                massTolerance = 5;
            }

            // When the monoisotopic value lies outside the tolerance, it is still returned, unless
            // it is 0. For example, filter mass 500.2, monoisotopic 510.3 and charge 2 give a gap
            // of 10.1, above 2.5, so 510.3 is returned. With no monoisotopic value, 500.2 is
            // returned.
            if (Math.Abs(monoisotopicMass - precursorMass) > massTolerance)
            {
                if (monoisotopicMass == 0)
                {
                    return precursorMass;
                }

                return monoisotopicMass;
            }

            // Within tolerance, the monoisotopic value is the default result. The search below may
            // replace it with a measured peak from an earlier scan.
            double returnValue = monoisotopicMass;

            // If we are here we need to have the original mass list
            // Move back to the master scan
            if (scanEvent > 0)
            {
                // When the trailer gives a scan event number, earlier scans are walked downward to
                // a lower bound built from the scan event, the master index and the run's first
                // spectrum. scanIndex stays 0 when no scan is chosen.
                int scanIndex = 0;

                // We are going to check the reactions with the FT instrument
                for (int lowestScan = Math.Max(scanNumber - scanEvent + masterIndex, _rawfileReader.RunHeader.FirstSpectrum), previousScan = scanNumber - 1;
                    previousScan >= lowestScan; previousScan--)
                {
                    ScanStatistics stats = _rawfileReader.GetScanStatsForScanNumber(previousScan);
                    IScanEvent evnt = _rawfileReader.GetScanEventForScanNumber(previousScan);

                    if ((evnt.ScanMode == ScanModeType.SIM || evnt.ScanMode == ScanModeType.Zoom) &&
                        evnt.MassAnalyzer == MassAnalyzerType.MassAnalyzerFTMS)
                    {
                        if (stats.LowMass > precursorMass && stats.HighMass > precursorMass)
                        {
                            scanIndex = previousScan;
                            break;
                        }
                    }

                    // Reaching the master index scan ends the walk with that scan chosen, even
                    // when it is not an FTMS SIM or Zoom scan.
                    if (previousScan == masterIndex)
                    {
                        scanIndex = previousScan;
                        break;
                    }
                }

                // The chosen scan's centroid stream is searched for a peak near the monoisotopic
                // value. When no scan was chosen, that value is returned unchanged.
                if (scanIndex > 0)
                {
                    CentroidStream centroidStream = _rawfileReader.GetCentroidStream(scanIndex, false);

                    // An empty centroid stream keeps the monoisotopic value as the result.
                    if (centroidStream.Length > 0)
                    {
                        // Binary search the array for the specified mass value
                        double massMin = monoisotopicMass - 4 * (monoisotopicMass * 7.5e-6);
                        // The window is 4 × 7.5 parts per million on each side, 30 ppm in all. For
                        // a monoisotopic value of 1000.0 it runs from 999.97 to 1000.03.
                        double massMax = monoisotopicMass + 4 * (monoisotopicMass * 7.5e-6);

                        // The loop is a lower-bound binary search for the first peak not below
                        // massMin, relying on the centroid masses being in ascending order. For
                        // masses 999.90, 999.98, 1000.02 and 1000.10 with massMin 999.97, it
                        // probes index 2, then 1, then 0, and ends with indx 1.
                        int indx = 0;
                        int indxOriginal = 0;
                        int indxEnd = centroidStream.Length;

                        while (indxEnd > 0)
                        {
                            int half = indxEnd >> 1;

                            indxOriginal = indx + half;

                            // indxEnd counts the candidates still left from indx onward. A probe
                            // below massMin moves indx past it and removes half plus one
                            // candidates; otherwise the upper half is dropped. The loop ends when
                            // no candidate is left.
                            if (centroidStream.Masses[indxOriginal] < massMin)
                            {
                                indx = indxOriginal;
                                indx++;
                                indxEnd = indxEnd - half - 1;
                            }
                            else
                            {
                                indxEnd = half;
                            }
                        }

                        // indx equal to Length means no peak reaches massMin, and the submitted
                        // precursor mass is kept. The upper bound is tested against the peak at
                        // indx.
                        if (indx == centroidStream.Length || centroidStream.Masses[indx] > massMax)
                        {
                            returnValue = precursorMass;
                        }
                        else
                        {
                            // In the example, 999.98 is within 1000.03, so the measured peak mass
                            // replaces the monoisotopic value as the result.
                            returnValue = centroidStream.Masses[indx];
                        }
                    }
                }

            }

            return returnValue;
        }

        /// <summary>
        /// Gets the charge state of the precursor from the trailer extra data
        /// </summary>
        /// <param name="scanNumber">The scan number to be checked</param>
        /// <returns>The charge state or 0 if none was found</returns>
        private int GetChargeState(int scanNumber)
        {
            // Only the first "Charge State:" label counts. A missing trailer or label gives 0,
            // which WritemzML turns into the candidate charges 2 and 3.
            LogEntry extraData = _rawfileReader.GetTrailerExtraInformation(scanNumber);

            if (extraData == null)
            {
                return 0;
            }

            int chargeState = 0;

            for (int i = 0; i < extraData.Length; i++)
            {
                if (extraData.Labels[i] == "Charge State:")
                {
                    chargeState = System.Convert.ToInt32(extraData.Values[i]);
                    break;
                }
            }

            return chargeState;
        }

        /// <summary>
        /// Gets the filename from the complete path (with or without the path)
        /// </summary>
        /// <param name="path">The path of the folder and file</param>
        /// <param name="parseValue">Flag to determine whether to get just the filename</param>
        /// <returns>The filename, or the path when it isn't parsed</returns>
        private string GetFilename(string path, bool parseValue)
        {
            // Only backslashes separate parts and empty parts are dropped, so "Data\Run1.raw" and
            // "Data\Run1.raw\" both give "Run1.raw". A name without any backslash comes back
            // whole.
            if (!parseValue || string.IsNullOrEmpty(path))
            {
                return path;
            }

            string[] text = path.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
            return text.Last();
        }

        /// <summary>
        /// This method is used to read the mzML file to get the scan event information and then the scan information to write into the new RAW file
        /// </summary>
        /// <param name="xmlFile">The XML mzML file to be read</param>
        /// <param name="writeData">Flag to show whether to write the data read to the new RAW file</param>
        /// <param name="listEvents">A list of the scan events read previously</param>
        /// <returns>The scan events list found in the mzML file</returns>
        private List<IScanEvent> ReadmzML(StreamReader xmlFile, bool writeData, List<IScanEvent> listEvents = null)
        {
            // Make sure that the XML file is valid and in mzML format
            double psiVersion = 0;
            // sPsiExtraction is the attribute prefix that holds the scan number in each spectrum
            // line. Its value depends on the mzML version found below.
            string sPsiExtraction = string.Empty;

            string xmlString;
            // Lines are skipped up to the first one containing "<mzML". That same line must also
            // hold the version attribute, because no other line is searched for it.
            while ((xmlString = xmlFile.ReadLine()) != null)
            {
                // blank lines between records
                if (!string.IsNullOrEmpty(xmlString))
                {
                    if (xmlString.Contains("<mzML"))
                    {
                        break;
                    }
                }
            }

            bool valid = false;
            if (xmlString != null && xmlString.Contains("<mzML"))
            {
                string version = this.ExtractValue(xmlString, "version=");

                if (version.Length > 0)
                {
                    // The version text is matched by prefix. Versions starting "0.99" or "1.0"
                    // read scan numbers from scanNumber=, and "1.1" from scan=. Any other version,
                    // or no <mzML line at all, ends the read with null.
                    if (version.StartsWith("0.99"))
                    {
                        psiVersion = 1;
                        valid = true;
                        sPsiExtraction = "scanNumber=";
                    }
                    else if (version.StartsWith("1.0"))
                    {
                        psiVersion = 1.0;
                        valid = true;
                        sPsiExtraction = "scanNumber=";
                    }
                    else if (version.StartsWith("1.1"))
                    {
                        psiVersion = 1.1;
                        valid = true;
                        sPsiExtraction = "scan=";
                    }
                }
            }

            if (!valid)
            {
                this.UpdateStatus(
                    string.Format(CultureInfo.CurrentCulture,
                        string.Format(CultureInfo.CurrentCulture, "The supplied mzML file is an unsupported version - {0:F2}\n", psiVersion)), -1);
                return null;
            }

            // Parse until we'll get to the sourcefiles
            while ((xmlString = xmlFile.ReadLine()) != null)
            {
                // blank lines between records
                if (!string.IsNullOrEmpty(xmlString))
                {
                    // The source file list is skipped line by line up to its closing tag. A file
                    // with no source file list has the rest of its stream read by this loop, so
                    // the spectrum search below finds nothing and the method returns null.
                    if (xmlString.Contains("<sourceFileList"))
                    {
                        // Read source list
                        while ((xmlString = xmlFile.ReadLine()) != null)
                        {
                            if (xmlString.Contains("</sourceFileList"))
                            {
                                break;
                            }
                        }
                    }

                    if (xmlString.Contains("</sourceFileList"))
                    {
                        break;
                    }
                }
            }

            int numSpectra = 0;
            // Ionization defaults to Any and is taken from the instrument configuration list when
            // the file has one. The spectrum list search starts after that list.
            IonizationModeType ionization = IonizationModeType.Any;

            while ((xmlString = xmlFile.ReadLine()) != null)
            {
                // blank lines between records
                if (!string.IsNullOrEmpty(xmlString))
                {
                    if (xmlString.Contains("<instrumentConfigurationList"))
                    {
                        while ((xmlString = xmlFile.ReadLine()) != null)
                        {
                            if (xmlString.Contains("</instrumentConfigurationList"))
                            {
                                break;
                            }

                            // Accessions are matched as substrings, and each match overwrites
                            // ionization, so the last matching line in the list wins. For example,
                            // a line with MS:1000057 followed later by one with MS:1000398 gives
                            // NanoSpray.
                            if (xmlString.Contains("MS:1000057"))
                            {
                                ionization = IonizationModeType.ElectroSpray;
                            }
                            else if (xmlString.Contains("MS:1000069"))
                            {
                                ionization = IonizationModeType.ThermoSpray;
                            }
                            else if (xmlString.Contains("MS:1000070"))
                            {
                                ionization = IonizationModeType.AtmosphericPressureChemicalIonization;
                            }
                            else if (xmlString.Contains("MS:1000071"))
                            {
                                ionization = IonizationModeType.ChemicalIonization;
                            }
                            else if (xmlString.Contains("MS:1000074"))
                            {
                                ionization = IonizationModeType.FastAtomBombardment;
                            }
                            else if (xmlString.Contains("MS:1000075"))
                            {
                                ionization = IonizationModeType.MatrixAssistedLaserDesorptionIonization;
                            }
                            else if (xmlString.Contains("MS:1000389"))
                            {
                                ionization = IonizationModeType.ElectronImpact;
                            }
                            else if (xmlString.Contains("MS:1000398"))
                            {
                                ionization = IonizationModeType.NanoSpray;
                            }
                        }
                    }

                    // The spectrum list's count attribute is the total used for the empty check
                    // and for the writing pass's progress. Reading stops at that line, so the
                    // spectrum loop starts just after it; a line without a count keeps the search
                    // going.
                    if (xmlString.Contains("<spectrumList"))
                    {
                        string value = this.ExtractValue(xmlString, "count=");

                        if (value.Length > 0)
                        {
                            numSpectra = System.Convert.ToInt32(value);
                            break;
                        }
                    }
                }
            }

            // A count of 0, or no spectrumList line at all, ends the read with null. ImportmzML is
            // then left with no scan events.
            if (numSpectra == 0)
            {
                this.UpdateStatus("The mzML file doesn't contain a spectra to write to the RAW file", -1);
                return null;
            }

            // Read mass and intensity floating point values based on size of array
            byte[] bytesMass = null;
            // The decoded bytes are kept here until the closing spectrum tag turns them into
            // number arrays.
            byte[] bytesIntensity = null;
            byte[] bytesNoise = null;
            byte[] bytesResolution = null;
            byte[] bytesCharge = null;

            // Set default values
            ActivationType activationType = ActivationType.CollisionInducedDissociation;
            // Activation starts as collision-induced dissociation with energy 35. Only the filter,
            // precursor mass, mass range and array length are reset when a spectrum starts. The
            // other values keep their defaults, or whatever an earlier spectrum set, until a line
            // in the current spectrum changes them.
            double normalCollisionEnergy = 35;
            double scanStartTime = 0;
            double precursorMass = 0;
            double highMass = 0;
            double lowMass = 0;
            int arrayBitSize = 0;
            int arrayDataSize = 0;
            int arrayLength = 0;
            int msStage = 0;
            int scanNumber = 0;
            int spectrumCount = 0;
            bool isPositive = true;
            string scanFilter = string.Empty;

            var eventsList = new List<IScanEvent>();

            while ((xmlString = xmlFile.ReadLine()) != null)
            {
                // blank lines between records
                if (xmlString.Length > 0)
                {
                    // A "<spectrum " line starts a new record. Its scan number comes from the
                    // version's attribute prefix, and its default array length from
                    // defaultArrayLength, which a later binaryDataArray's arrayLength overrides.
                    if (xmlString.Contains("<spectrum "))
                    {
                        //  Reset the scan filter
                        scanFilter = string.Empty;
                        precursorMass = 0;
                        lowMass = 0;
                        highMass = 0;

                        string value = this.ExtractValue(xmlString, sPsiExtraction);

                        if (value.Length > 0)
                        {
                            scanNumber = System.Convert.ToInt32(value);
                        }

                        // Get the array length
                        arrayLength = 0;

                        value = this.ExtractValue(xmlString, "defaultArrayLength=");
                        if (value.Length > 0)
                        {
                            arrayLength = System.Convert.ToInt32(value);
                        }
                    }
                    else if (xmlString.Contains("<cvParam "))
                    {
                        // Only cvParam lines outside the nested blocks below reach this branch, so
                        // ms level and polarity come from the spectrum's own parameters. msStage
                        // is cleared before reading, so an ms level line without a value leaves 0.
                        if (xmlString.Contains("MS:1000511")) // ms level - only in MS
                        {
                            msStage = 0;

                            string value = this.ExtractValue(xmlString, "value=");
                            if (value.Length > 0)
                            {
                                msStage = System.Convert.ToInt32(value);
                            }
                        }

                        if (xmlString.Contains("MS:1000129")) // negative scan - only in MS
                        {
                            isPositive = false;
                        }

                        if (xmlString.Contains("MS:1000130")) // positive scan - only in MS
                        {
                            isPositive = true;
                        }
                    }
                    else if (xmlString.Contains("<activation"))
                    {
                        // The activation block is read up to its closing tag. Each line holding
                        // one of the listed accessions overwrites activationType, so the last
                        // match in the block is kept. MS:1000421 and MS:1000422 both map to
                        // HigherEnergyCollisionalDissociation.
                        while ((xmlString = xmlFile.ReadLine()) != null)
                        {
                            if (xmlString.Contains("</activation"))
                            {
                                break;
                            }

                            // Determine the first instance of activation type for this scan (there could be more than 1)
                            if (xmlString.Contains("MS:1000133")) // collision-induced dissociation - only in MS
                            {
                                activationType = ActivationType.CollisionInducedDissociation;
                            }
                            else if (xmlString.Contains("MS:1000435")) // photo-induced dissociation - only in MS
                            {
                                activationType = ActivationType.MultiPhotonDissociation;
                            }
                            else if (xmlString.Contains("MS:1000250")) // electron-capture dissociation  - only in MS
                            {
                                activationType = ActivationType.ElectronCaptureDissociation;
                            }
                            else if (xmlString.Contains("MS:1000599")) // pulsed-q dissociation - only in MS
                            {
                                activationType = ActivationType.PQD;
                            }
                            else if (xmlString.Contains("MS:1000598")) // electron-transfer dissociation - only in MS
                            {
                                activationType = ActivationType.ElectronTransferDissociation;
                            }
                            else if (xmlString.Contains("MS:1000421") || xmlString.Contains("MS:1000422"))
                            {
                                activationType = ActivationType.HigherEnergyCollisionalDissociation;
                            }
                        }
                    }
                    else if (xmlString.Contains("<precursorList"))
                    {
                        // Inside the precursor list, the selected ion m/z becomes precursorMass
                        // and the collision energy replaces normalCollisionEnergy; both are parsed
                        // with the invariant culture. Every line up to the closing tag, nested
                        // elements included, is consumed by this loop.
                        while ((xmlString = xmlFile.ReadLine()) != null)
                        {
                            if (xmlString.Contains("</precursorList"))
                            {
                                break;
                            }

                            if (xmlString.Contains("MS:1000744")) // selected ion m/z - only in MS
                            {
                                string value = this.ExtractValue(xmlString, "value=");

                                if (value.Length > 0)
                                {
                                    precursorMass = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                }
                            }
                            if (xmlString.Contains("MS:1000041")) // charge state - only in MS
                            {
                                string value = this.ExtractValue(xmlString, "value=");

                                if (value.Length > 0)
                                {
                                    int chargeState = System.Convert.ToInt32(value);
                                }
                            }

                            if (xmlString.Contains("MS:1000045")) // MS:1000045 = collision energy, eV - only in MS
                            {
                                string value = this.ExtractValue(xmlString, "value=");

                                // Set this value on the "special" collision energy if specified (takes the place of a NCE value)
                                if (value.Length > 0)
                                {
                                    normalCollisionEnergy = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                    else if (xmlString.Contains("<scan"))
                    {
                        // Because "<scan" also matches scanList, scanWindowList and scanWindow
                        // lines, this loop starts at the first of them and stops at the first line
                        // containing "</scan". That can be the close of a scan window, in which
                        // case a later "<scanWindow" line re-enters this branch on the next outer
                        // pass.
                        while ((xmlString = xmlFile.ReadLine()) != null)
                        {
                            if (xmlString.Contains("</scan"))
                            {
                                break;
                            }

                            if (xmlString.Contains("MS:1000512")) // MS:filter string - only in MS
                            {
                                scanFilter = this.ExtractValue(xmlString, "value=");
                            }

                            if (xmlString.Contains("MS:1000129")) // negative scan - only in MS
                            {
                                isPositive = false;
                            }

                            if (xmlString.Contains("MS:1000130")) // positive scan - only in MS
                            {
                                isPositive = true;
                            }

                            // The scan window lower and upper limits are stored in lowMass
                            // and highMass. These become the low/high mass of the scan
                            // index and the event range below.
                            if (xmlString.Contains("MS:1000501")) // scan m/z lower limit - only in MS
                            {
                                string value = this.ExtractValue(xmlString, "value=");
                                if (value.Length > 0)
                                {
                                    lowMass = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                }
                            }

                            if (xmlString.Contains("MS:1000500")) // scan m/z upper limit - only in MS
                            {
                                string value = this.ExtractValue(xmlString, "value=");
                                if (value.Length > 0)
                                {
                                    highMass = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                }
                            }

                            // The start time is taken as the bare number in the value attribute,
                            // with no unit conversion, and becomes the scan index's start time.
                            if (xmlString.Contains("MS:1000016")) // scan start time - only in MS
                            {
                                string value = this.ExtractValue(xmlString, "value=");

                                if (value.Length > 0)
                                {
                                    scanStartTime = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                }
                            }
                        }

                    }
                    else if (xmlString.Contains("<binaryDataArray "))
                    {
                        DataType dataType = DataType.NoData;

                        // A binaryDataArray's arrayLength overrides the spectrum's
                        // defaultArrayLength. The last binary array of a spectrum therefore sets
                        // the length used when all of its arrays are converted.
                        string value = this.ExtractValue(xmlString, "arrayLength=");
                        if (value.Length > 0)
                        {
                            arrayLength = System.Convert.ToInt32(value);
                        }

                        value = this.ExtractValue(xmlString, "encodedLength=");
                        if (value.Length > 0)
                        {
                            arrayDataSize = System.Convert.ToInt32(value);
                        }

                        while ((xmlString = xmlFile.ReadLine()) != null)
                        {
                            if (xmlString.Contains("</binaryDataArray"))
                            {
                                break;
                            }

                            // Precision is read for each binary array but stored in one variable.
                            // The array read last therefore decides whether the spectrum's arrays
                            // are decoded as 32-bit or 64-bit values.
                            if (xmlString.Contains("MS:1000521")) // Float32 bit data type
                            {
                                arrayBitSize = 32;
                            }

                            if (xmlString.Contains("MS:1000523"))
                            {
                                // Float64 bit data type
                                arrayBitSize = 64;
                            }

                            if (xmlString.Contains("MS:1000514")) // mass data type - only in MS
                            {
                                dataType = DataType.MassData;
                            }

                            if (xmlString.Contains("MS:1000515")) // Intensity data type - only in MS
                            {
                                dataType = DataType.IntensityData;
                            }

                            if (xmlString.Contains("MS:1000517")) // NoiseData data type - only in MS
                            {
                                dataType = DataType.NoiseData;
                            }

                            if (xmlString.Contains("MS:1002529")) // ResolutionData data type - only in MS
                            {
                                dataType = DataType.ResolutionData;
                            }

                            if (xmlString.Contains("MS:1000516")) // ChargeData data type - only in MS
                            {
                                dataType = DataType.ChargeData;
                            }

                            // The <binary> text is Base64-decoded into the byte array that matches
                            // the data type found earlier in the same binaryDataArray. An array
                            // without a recognised type line stays NoData and its text is ignored.
                            if (xmlString.Contains("<binary>"))
                            {
                                value = this.ExtractBinaryData(xmlString);

                                if (dataType == DataType.MassData)
                                {
                                    bytesMass = Convert.FromBase64String(value);
                                }
                                else if (dataType == DataType.IntensityData)
                                {
                                    bytesIntensity = Convert.FromBase64String(value);
                                }
                                else if (dataType == DataType.ResolutionData)
                                {
                                    bytesResolution = Convert.FromBase64String(value);
                                }
                                else if (dataType == DataType.NoiseData)
                                {
                                    bytesNoise = Convert.FromBase64String(value);
                                }
                                else if (dataType == DataType.ChargeData)
                                {
                                    bytesCharge = Convert.FromBase64String(value);
                                }
                            }
                        }
                    }
                    else if (xmlString.Contains("</spectrum>"))
                    {
                        // Convert the array
                        spectrumCount++;

                        // The closing spectrum tag converts the collected bytes. Every output
                        // array has arrayLength entries, and optional arrays that were not filled
                        // stay filled with zeros.
                        double[] masses = new double[arrayLength];
                        double[] intensities = new double[arrayLength];
                        double[] noises = new double[arrayLength];
                        double[] resolutions = new double[arrayLength];
                        double[] charges = new double[arrayLength];
                        LabelPeak[] labelPeaks = new LabelPeak[arrayLength];

                        double basePeakIntensity = 0;
                        double basePeakMass = 0;
                        double tic = 0;

                        // On the 32-bit path only masses and intensities are converted. The noise,
                        // resolution and charge arrays are used only on the 64-bit path.
                        if (arrayBitSize == 32)
                        {
                            float[] floatMass = FileBase.ConvertToFloat(bytesMass, arrayLength);
                            float[] floatIntensity = FileBase.ConvertToFloat(bytesIntensity, arrayLength);

                            // Without a scan window from the scan block, the range is taken from
                            // the first and last masses, which assumes ascending order. For
                            // example, masses from 150.1 up to 1999.8 give a range of 150.1 to
                            // 1999.8.
                            if (lowMass <= 0 && highMass <= 0)
                            {
                                lowMass = floatMass[0];
                                highMass = floatMass[arrayLength - 1];
                            }

                            //write to the spectra
                            for (int i = 0; i < arrayLength; i++)
                            {
                                // The base peak uses a strict greater-than, so the first of
                                // several equal maxima wins. Intensities 5, 9 and 9 at masses 100,
                                // 200 and 300 give a base peak of 200 at 9 and a TIC of 23.
                                if (floatIntensity[i] > basePeakIntensity)
                                {
                                    basePeakMass = floatMass[i];
                                    basePeakIntensity = floatIntensity[i];
                                }

                                tic += floatIntensity[i];

                                if (labelPeaks[i] == null)
                                {
                                    labelPeaks[i] = new LabelPeak();
                                }

                                masses[i] = floatMass[i];
                                intensities[i] = floatIntensity[i];

                                labelPeaks[i].Mass = floatMass[i];
                                labelPeaks[i].Intensity = floatIntensity[i];
                            }
                        }
                        else if (arrayBitSize == 64)
                        {
                            double[] doubleMass = FileBase.ConvertToDouble(bytesMass, arrayLength);
                            double[] doubleIntensity = FileBase.ConvertToDouble(bytesIntensity, arrayLength);
                            double[] doubleResolution = null;
                            double[] doubleNoise = null;
                            int[] intCharge = null;

                            if (bytesCharge != null)
                            {
                                intCharge = FileBase.ConvertToInt(bytesCharge, arrayLength);
                            }

                            if (bytesNoise != null)
                            {
                                doubleNoise = FileBase.ConvertToDouble(bytesNoise, arrayLength);
                            }

                            if (bytesResolution != null)
                            {
                                doubleResolution = FileBase.ConvertToDouble(bytesResolution, arrayLength);
                            }

                            if (lowMass <= 0 && highMass <= 0)
                            {
                                lowMass = doubleMass[0];
                                highMass = doubleMass[arrayLength - 1];
                            }

                            //write to the spectra
                            for (int i = 0; i < arrayLength; i++)
                            {
                                if (doubleIntensity[i] > basePeakIntensity)
                                {
                                    basePeakMass = doubleMass[i];
                                    basePeakIntensity = doubleIntensity[i];
                                }

                                tic += doubleIntensity[i];

                                if (labelPeaks[i] == null)
                                {
                                    labelPeaks[i] = new LabelPeak();
                                }

                                masses[i] = doubleMass[i];
                                intensities[i] = doubleIntensity[i];

                                labelPeaks[i].Mass = doubleMass[i];
                                // The label peak's intensity is narrowed to float on this path,
                                // while the intensities array keeps the double values.
                                labelPeaks[i].Intensity = (float)doubleIntensity[i];

                                // Optional data arrays
                                if (intCharge != null)
                                {
                                    charges[i] = intCharge[i];
                                    labelPeaks[i].Charge = intCharge[i];
                                }

                                if (doubleNoise != null)
                                {
                                    noises[i] = doubleNoise[i];
                                    labelPeaks[i].Noise = doubleNoise[i];
                                }

                                if (doubleResolution != null)
                                {
                                    resolutions[i] = doubleResolution[i];
                                    labelPeaks[i].Resolution = doubleResolution[i];
                                }
                            }
                        }

                        // The writing pass builds a centroid-only scan and a scan index marked
                        // FtCentroid, picks an event, and writes the data. The collecting pass in
                        // the else branch only adds the spectrum's event to eventsList when no
                        // existing event matches it.
                        if (writeData)
                        {
                            // Now write the scans and the scan events - first the scans
                            // Create the centroid data arrays and then the Scan Statistics
                            Scan scan = new Scan
                            {
                                CentroidScan = new CentroidStream(),
                                PreferCentroids = true
                            };

                            scan.CentroidScan.Masses = new double[arrayLength];
                            scan.CentroidScan.Intensities = new double[arrayLength];
                            scan.CentroidScan.Baselines = new double[arrayLength];
                            scan.CentroidScan.Charges = new double[arrayLength];
                            scan.CentroidScan.Noises = new double[arrayLength];
                            scan.CentroidScan.Flags = new PeakOptions[arrayLength];
                            scan.CentroidScan.Resolutions = new double[arrayLength];
                            // Length is set so that the centroid stream reports the same peak
                            // count as the arrays assigned below.
                            scan.CentroidScan.Length = arrayLength;

                            scan.CentroidScan.Masses = masses;
                            scan.CentroidScan.Intensities = intensities;
                            scan.CentroidScan.Charges = charges;
                            scan.CentroidScan.Noises = noises;
                            scan.CentroidScan.Resolutions = resolutions;

                            scan.CentroidScan.ScanNumber = scanNumber;

                            // Label peaks carry the same masses and intensities, plus any optional
                            // values. The centroid stream's segmented form becomes the scan data,
                            // so the segmented and centroid data written hold the same peaks.
                            scan.CentroidScan.SetLabelPeaks(labelPeaks);
                            scan.CentroidScan.RefreshBaseDetails();
                            scan.SegmentedScan = scan.CentroidScan.ToSegmentedScan();

                            // The scan index takes the spectrum's scan number, base peak, TIC and
                            // mass range computed above, with the peak count as its packet count.
                            // For example, 120 peaks give PacketCount 120.
                            ScanStatistics statistic1 = CreateScanIndex(scanNumber, basePeakMass, basePeakIntensity, lowMass,
                                                         highMass, scanStartTime, tic,
                                                         arrayLength, SpectrumPacketType.FtCentroid);

                            ScanEventBuilder eventBuilder;
                            // A filter string from the mzML is parsed into the event. Without one,
                            // the event is built from the mass range, activation, ionization, MS
                            // level, precursor mass and energy gathered for this spectrum.
                            if (scanFilter.Length > 0)
                            {
                                IScanFilter filter = this._filterParser.GetFilterFromString(scanFilter);
                                eventBuilder = new ScanEventBuilder(filter);
                            }
                            else
                            {
                                Range range = new Range
                                {
                                    Low = lowMass,
                                    High = highMass
                                };

                                eventBuilder = CreateScanEvent(range, activationType, ionization,
                                                               msStage, -1, precursorMass, normalCollisionEnergy,
                                                               isPositive);
                            }

                            // A failed write is reported as a label message only, and the loop
                            // goes on with the next spectrum. This pass writes no trailer extra
                            // data.
                            if (eventBuilder != null)
                            {
                                MsInstrumentData data = new MsInstrumentData
                                {
                                    CentroidData = scan.CentroidScan,
                                    EventData = eventBuilder,
                                    ScanData = scan.SegmentedScan,
                                    StatisticsData = statistic1
                                };

                                // Write out the data for this scan to the new RAW file
                                if (!_deviceWriter.WriteInstData(data))
                                {
                                    this.UpdateStatus("An error occurred while writing to the virtual instrument", -1);
                                }
                            }

                            // Progress counts the spectra closed so far against the declared
                            // count. For example, the 30th spectrum of 120 reports 25.
                            this.UpdateStatus("skip", 100 * spectrumCount / numSpectra);
                        }
                        else
                        {
                            // Check to see if the scan filter matches any existing scans
                            // Now write the scans and the scan events - first the scan filters
                            ScanEventBuilder scanEvent;
                            IScanFilter filter = null;
                            if (scanFilter.Length > 0)
                            {
                                filter = this._filterParser.GetFilterFromString(scanFilter);
                                scanEvent = new ScanEventBuilder(filter);
                            }
                            else
                            {
                                Range range = new Range
                                {
                                    Low = lowMass,
                                    High = highMass
                                };

                                scanEvent = CreateScanEvent(range, activationType, ionization,
                                                               msStage, -1, precursorMass, normalCollisionEnergy,
                                                               isPositive);

                            }

                            // Now go through the list to see if there is something matching
                            bool bFound = false;
                            // An event without a filter matches an existing one when the MS order,
                            // polarity, ionization mode, mass range count and first mass range
                            // agree; precursor mass and activation are not compared. An event with
                            // a filter is matched by testing each existing event against that
                            // filter at mass precision 4.
                            foreach (IScanEvent evnt in eventsList)
                            {
                                if (filter == null)
                                {
                                    // Compare the two scan events
                                    if (evnt.MSOrder == scanEvent.MSOrder &&
                                        evnt.Polarity == scanEvent.Polarity &&
                                        evnt.IonizationMode == scanEvent.IonizationMode &&
                                        evnt.MassRangeCount == scanEvent.MassRangeCount &&
                                        evnt.GetMassRange(0) == scanEvent.GetMassRange(0))
                                    {
                                        bFound = true;
                                        break;
                                    }
                                    continue;
                                }

                                // A new helper is built for each candidate event, so the field
                                // only ever holds the helper created last.
                                _eventHelper = ScanEventHelper.ScanEventHelperFactory(evnt, -1);
                                if (_eventHelper.TestScanAgainstFilter(new ScanFilterHelper(filter, true, 4)))
                                {
                                    bFound = true;
                                    break;
                                }
                            }

                            // Not found so add it to the scan events list
                            if (!bFound)
                            {
                                // Events are added in the order of their first appearance, and
                                // that becomes the segment order given to PrepareForRun.
                                eventsList.Add(scanEvent);
                            }
                        }
                    }
                }
            }

            // In the writing pass nothing is added, so this returns an empty list, which
            // ImportmzML ignores. The collecting pass returns its distinct events.
            return eventsList;
        }

        /// <summary>
        /// This method writes the selected scans and chromatogram of the RAW file in mzML format
        /// </summary>
        /// <param name="xmlFile">The XML file to write into</param>
        /// <param name="scanType">Type of scan to export</param>
        /// <param name="spectralDataType">Type of spectral data to export</param>
        /// <param name="chromatogramType">Type of Chromatogram to export</param>
        /// <param name="firstScan">First scan to export</param>
        /// <param name="lastScan">Last scan to export</param>
        /// <returns>True when the file has been written</returns>
        protected bool WritemzML(XmlTextWriter xmlFile, ExportScanTypes scanType, SpectralDataTypes spectralDataType,
                                 ChromatogramTypes chromatogramType, int firstScan, int lastScan)
        {
            // The flag is cleared first so that a previous export cannot carry over into this one.
            // It is set again from the instrument configuration built below.
            this._checkForAccuratePrecursor = false;
            this.UpdateStatus("Converting the file, please wait...", 0);

            Detector pdaDetector = null;
            Detector uvDetector = null;

            // For PDA or UV data, a detector entry is prepared and the device is selected briefly.
            // MS is then selected for the instrument configuration, and the requested device is
            // selected again before any spectra are read.
            if (spectralDataType == SpectralDataTypes.PDASpectralData)
            {
                _rawfileReader.SelectInstrument(Device.Pda, _controllerNumber);
                pdaDetector = new Detector { Name = "photo diode array", Accession = "MS:1000621" };
            }

            if (spectralDataType == SpectralDataTypes.UVSpectralData)
            {
                _rawfileReader.SelectInstrument(Device.UV, _controllerNumber);
                uvDetector = new Detector { Name = "uv", Accession = "MS:1000621" };
            }

            // The instrument configuration is taken from the MS device
            _rawfileReader.SelectInstrument(Device.MS, _controllerNumber);

            // Both the ionization mode and the SRM flag come from the filter of scan 1 alone.
            IScanFilter filter = _rawfileReader.GetFilterForScanNumber(1);
            string filterText = filter.ToString();
            if (filterText.Contains("SRM"))
            {
                this._containsSrmData = true;
            }

            this._instrument = new InstrumentConfiguration();
            // The ionization mode maps to the ionization and source terms of the instrument
            // configuration. MatrixAssistedLaserDesorptionIonization sets no source. Modes without
            // a case of their own get the electrospray terms only when the instrument model is
            // empty.
            switch (filter.IonizationMode)
            {
                case IonizationModeType.ElectronImpact:
                    this._instrument.Ionization = "electron ionization";
                    this._instrument.IonizationAccession = "MS:1000389";
                    this._instrument.Source = "jet separator";
                    this._instrument.SourceAccession = "MS:1000061";
                    break;
                case IonizationModeType.ChemicalIonization:
                    this._instrument.Ionization = "chemical ionization";
                    this._instrument.IonizationAccession = "MS:1000071";
                    this._instrument.Source = "jet separator";
                    this._instrument.SourceAccession = "MS:1000061";
                    break;
                case IonizationModeType.FastAtomBombardment:
                    this._instrument.Ionization = "fast atom bombardment ionization";
                    this._instrument.IonizationAccession = "MS:1000074";
                    this._instrument.Source = "continuous flow fast atom bombardment";
                    this._instrument.SourceAccession = "MS:1000055";
                    break;
                case IonizationModeType.ElectroSpray:
                    this._instrument.Ionization = "electrospray ionization";
                    this._instrument.IonizationAccession = "MS:1000073";
                    this._instrument.Source = "electrospray inlet";
                    this._instrument.SourceAccession = "MS:1000057";
                    break;
                case IonizationModeType.AtmosphericPressureChemicalIonization:
                    this._instrument.Ionization = "atmospheric pressure chemical ionization";
                    this._instrument.IonizationAccession = "MS:1000070";
                    this._instrument.Source = "electrospray inlet";
                    this._instrument.SourceAccession = "MS:1000057";
                    break;
                case IonizationModeType.NanoSpray:
                    this._instrument.Ionization = "electrospray ionization";
                    this._instrument.IonizationAccession = "MS:1000073";
                    this._instrument.Source = "nanoelectrospray";
                    this._instrument.SourceAccession = "MS:1000398";
                    break;
                case IonizationModeType.ThermoSpray:
                    this._instrument.Ionization = "atmospheric pressure chemical ionization";
                    this._instrument.IonizationAccession = "MS:1000070";
                    this._instrument.Source = "thermospray inlet";
                    this._instrument.SourceAccession = "MS:1000069";
                    break;
                case IonizationModeType.MatrixAssistedLaserDesorptionIonization:
                    this._instrument.Ionization = "matrix-assisted laser desorption ionization";
                    this._instrument.IonizationAccession = "MS:1000075";
                    break;
                case IonizationModeType.Any:
                    this._instrument.Ionization = "electrospray ionization";
                    this._instrument.IonizationAccession = "MS:1000073";
                    this._instrument.Source = "electrospray inlet";
                    this._instrument.SourceAccession = "MS:1000057";
                    break;
                default:
                    if (_rawfileReader.GetInstrumentData().Model == string.Empty)
                    {
                        this._instrument.Ionization = "electrospray ionization";
                        this._instrument.IonizationAccession = "MS:1000073";
                        this._instrument.Source = "electrospray inlet";
                        this._instrument.SourceAccession = "MS:1000057";
                    }
                    break;
            }

            this._instrument.DetectorPda = pdaDetector;
            this._instrument.DetectorUv = uvDetector;

            // An LTQ may be a hybrid instrument with an FT analyzer
            bool containsFtms = false;
            if (_rawfileReader.GetInstrumentData().Model == "LTQ")
            {
                containsFtms = this.ContainsFTMS();
            }

            // The instrument list is built from the MS device's model, name and serial number
            // together with the FTMS finding above. Its CheckForAccuratePrecursor then decides
            // whether precursor masses are refined.
            this._instrument.BuildInstrumentList(_rawfileReader.GetInstrumentData().Model, _rawfileReader.GetInstrumentData().Name,
                                                 _rawfileReader.GetInstrumentData().SerialNumber, containsFtms);
            this._checkForAccuratePrecursor = this._instrument.CheckForAccuratePrecursor;

            // The requested UV or PDA device is selected again here, because the spectrum loops
            // below read whichever device is current.
            if (spectralDataType == SpectralDataTypes.PDASpectralData)
            {
                _rawfileReader.SelectInstrument(Device.Pda, _controllerNumber);
            }
            else if (spectralDataType == SpectralDataTypes.UVSpectralData)
            {
                _rawfileReader.SelectInstrument(Device.UV, _controllerNumber);
            }

            // Count the scans to export and find the highest MS order
            int maxMsOrder = 0;
            int scanCount = 0;
            // scanCount has to be known before any spectrum is written, because it becomes the
            // spectrumList count attribute. MsnScans counts MS2 and higher, MsScans counts only
            // MS1, and other scan types count every scan. maxMsOrder tracks the highest order over
            // every scan in range, not only the counted ones.
            for (int scanNumber = firstScan; scanNumber <= lastScan; scanNumber++)
            {
                if (spectralDataType == SpectralDataTypes.MsSpectralData)
                {
                    filter = _rawfileReader.GetFilterForScanNumber(scanNumber);
                    if (scanType == ExportScanTypes.MsnScans)
                    {
                        if (filter.MSOrder >= MSOrderType.Ms2)
                        {
                            scanCount++;
                        }
                    }
                    else if (scanType == ExportScanTypes.MsScans)
                    {
                        if (filter.MSOrder == MSOrderType.Ms)
                        {
                            scanCount++;
                        }
                    }
                    else
                    {
                        scanCount++;
                    }

                    if ((int)filter.MSOrder > maxMsOrder)
                    {
                        maxMsOrder = (int)filter.MSOrder;
                    }
                }
                else
                {
                    scanCount++;
                }
            }

            // WriteXmlHeader starts the document using the base class LSId. Everything written
            // after it is nested inside the element it leaves open.
            this.WriteXmlHeader(xmlFile, this.LSId);

            // File description
            xmlFile.WriteStartElement("fileDescription");
            xmlFile.WriteStartElement("fileContent");
            // fileContent names the kinds of spectra: MS1 for MsScans, SRM or MSn for MsnScans
            // depending on the scan 1 SRM flag, both kinds for any other scan type, and absorption
            // spectra for non-MS data.
            if (spectralDataType == SpectralDataTypes.MsSpectralData)
            {
                if (scanType == ExportScanTypes.MsScans)
                {
                    this.AddCvParam(xmlFile, "MS", "MS:1000579", "MS1 spectrum", "");
                }
                else if (scanType == ExportScanTypes.MsnScans)
                {
                    if (this._containsSrmData)
                    {
                        this.AddCvParam(xmlFile, "MS", "MS:1000583", "SRM spectrum", "");
                    }
                    else
                    {
                        this.AddCvParam(xmlFile, "MS", "MS:1000580", "MSn spectrum", "");
                    }
                }
                else
                {
                    this.AddCvParam(xmlFile, "MS", "MS:1000579", "MS1 spectrum", "");
                    if (this._containsSrmData)
                    {
                        this.AddCvParam(xmlFile, "MS", "MS:1000583", "SRM spectrum", "");
                    }
                    else
                    {
                        this.AddCvParam(xmlFile, "MS", "MS:1000580", "MSn spectrum", "");
                    }
                }
            }
            else
            {
                this.AddCvParam(xmlFile, "MS", "MS:1000806", "absorption spectrum", "");
            }
            xmlFile.WriteEndElement();

            xmlFile.WriteStartElement("sourceFileList");
            xmlFile.WriteAttributeString("count", "1");
            xmlFile.WriteStartElement("sourceFile");
            xmlFile.WriteAttributeString("id", "SF1");
            xmlFile.WriteAttributeString("name", this._filename);
            // The location is the source folder as a file URI, built from _path by ConvertToURI;
            // the file name itself goes in the name attribute.
            xmlFile.WriteAttributeString("location", "file:///" + this.ConvertToURI(this._path));
            this.AddCvParam(xmlFile, "MS", "MS:1000563", "Thermo RAW format", "");
            this.AddCvParam(xmlFile, "MS", "MS:1000569", "SHA-1", "");
            this.AddCvParam(xmlFile, "MS", "MS:1000768", "Thermo nativeID format", "");
            xmlFile.WriteEndElement();
            xmlFile.WriteEndElement();

            // The contact section is written inside fileDescription, which is closed on the next
            // line.
            this.AddContactSection(xmlFile);
            xmlFile.WriteEndElement();

            // Parameter groups shared by the spectra
            xmlFile.WriteStartElement("referenceableParamGroupList");
            // The parameter groups set the ms level for each MS order. MsScans writes only the MS1
            // group. MsnScans writes one group for each order from 2 to maxMsOrder, so maxMsOrder
            // 3 gives count 2 with CommonMS2SpectrumParams and CommonMS3SpectrumParams. Other scan
            // types write the MS1 group followed by the same MSn groups.
            if (spectralDataType == SpectralDataTypes.MsSpectralData)
            {
                if (scanType == ExportScanTypes.MsScans)
                {
                    xmlFile.WriteAttributeString("count", "1");
                    xmlFile.WriteStartElement("referenceableParamGroup");
                    xmlFile.WriteAttributeString("id", "CommonMS1SpectrumParams");
                    this.AddCvParam(xmlFile, "MS", "MS:1000511", "ms level", "1");
                    xmlFile.WriteEndElement();
                    xmlFile.WriteEndElement();
                }
                else if (scanType == ExportScanTypes.MsnScans)
                {
                    xmlFile.WriteAttributeString("count", string.Format("{0}", maxMsOrder - 1));
                    for (int msOrder = 2; msOrder <= maxMsOrder; msOrder++)
                    {
                        string groupId = "CommonMS" + msOrder + "SpectrumParams";
                        xmlFile.WriteStartElement("referenceableParamGroup");
                        xmlFile.WriteAttributeString("id", groupId);
                        this.AddCvParam(xmlFile, "MS", "MS:1000511", "ms level", msOrder.ToString());
                        xmlFile.WriteEndElement();
                    }
                    xmlFile.WriteEndElement();
                }
                else
                {
                    xmlFile.WriteAttributeString("count", "2");
                    xmlFile.WriteStartElement("referenceableParamGroup");
                    xmlFile.WriteAttributeString("id", "CommonMS1SpectrumParams");
                    this.AddCvParam(xmlFile, "MS", "MS:1000511", "ms level", "1");
                    xmlFile.WriteEndElement();
                    for (int msOrder = 2; msOrder <= maxMsOrder; msOrder++)
                    {
                        string groupId = "CommonMS" + msOrder + "SpectrumParams";
                        xmlFile.WriteStartElement("referenceableParamGroup");
                        xmlFile.WriteAttributeString("id", groupId);
                        this.AddCvParam(xmlFile, "MS", "MS:1000511", "ms level", msOrder.ToString());
                        xmlFile.WriteEndElement();
                    }
                    xmlFile.WriteEndElement();
                }
            }
            else
            {
                // Non-MS data shares one group that marks absorption and profile spectra, and
                // every absorption spectrum written below references it.
                xmlFile.WriteAttributeString("count", "1");
                xmlFile.WriteStartElement("referenceableParamGroup");
                xmlFile.WriteAttributeString("id", "CommonPDASpectrumParams");
                this.AddCvParam(xmlFile, "MS", "MS:1000806", "absorption spectrum", "");
                this.AddCvParam(xmlFile, "MS", "MS:1000128", "profile spectrum", "");
                xmlFile.WriteEndElement();
                xmlFile.WriteEndElement();
            }

            // The sample section, the optional Thermo section and the software section are written
            // in this fixed order, between the parameter groups and the instrument configurations.
            this.AddSampleSection(xmlFile, _rawfileReader.SampleInformation);

            if (this.AddThermoScientificSection)
            {
                this.AddThermoScientficSection(xmlFile, _rawfileReader.SampleInformation);
            }

            this.AddSoftwareSection(xmlFile);

            // Instrument configurations
            if (this._instrument.Instrument.Count > 0)
            {
                // Each instrument component becomes one configuration whose id has spaces replaced
                // by underscores, so "Model A" becomes "Model_A". The last id written is the one
                // the run and every scan reference.
                xmlFile.WriteStartElement("instrumentConfigurationList");
                xmlFile.WriteAttributeString("count", this._instrument.Instrument.Count.ToString());
                foreach (InstrumentComponent component in this._instrument.Instrument)
                {
                    // order numbers the source, the analyzers and the detectors one after another
                    // within a configuration. For example, a source, two analyzers and one
                    // detector get orders 1, 2, 3 and 4.
                    int order = 0;
                    this._instrumentRef = component.InstrumentId;
                    this._instrumentRef = this._instrumentRef.Replace(" ", "_");

                    xmlFile.WriteStartElement("instrumentConfiguration");
                    xmlFile.WriteAttributeString("id", this._instrumentRef);
                    this.AddCvParam(xmlFile, "MS", component.InstrumentAccession, component.Instrument, "");
                    this.AddCvParam(xmlFile, "MS", "MS:1000529", "instrument serial number", component.SerialNumber);

                    xmlFile.WriteStartElement("componentList");
                    xmlFile.WriteAttributeString("count", component.ComponentCount.ToString());

                    // A source element is written only when both its name and its accession are
                    // non-empty. An analyzer element is repeated AnalyzerCount times with the same
                    // term.
                    if (component.Source.Length > 0 && component.SourceAccession.Length > 0)
                    {
                        order++;
                        xmlFile.WriteStartElement("source");
                        xmlFile.WriteAttributeString("order", order.ToString());
                        if (component.IonizationAccession.Length > 1)
                        {
                            this.AddCvParam(xmlFile, "MS", component.IonizationAccession, component.Ionization, "");
                        }

                        if (component.SourceAccession.Length > 1)
                        {
                            this.AddCvParam(xmlFile, "MS", component.SourceAccession, component.Source, "");
                        }
                        xmlFile.WriteEndElement();
                    }

                    if (component.Analyzer.Length > 0 && component.AnalyzerAccession.Length > 0)
                    {
                        for (int i = 0; i < component.AnalyzerCount; i++)
                        {
                            order++;
                            xmlFile.WriteStartElement("analyzer");
                            xmlFile.WriteAttributeString("order", order.ToString());
                            this.AddCvParam(xmlFile, "MS", component.AnalyzerAccession, component.Analyzer, "");
                            xmlFile.WriteEndElement();
                        }
                    }

                    foreach (Detector detector in component.Detectors)
                    {
                        if (detector.Name.Length > 0 && detector.Accession.Length > 0)
                        {
                            order++;
                            xmlFile.WriteStartElement("detector");
                            xmlFile.WriteAttributeString("order", order.ToString());
                            this.AddCvParam(xmlFile, "MS", detector.Accession, detector.Name, "");
                            xmlFile.WriteEndElement();
                        }
                    }
                    xmlFile.WriteEndElement();

                    xmlFile.WriteStartElement("softwareRef");
                    xmlFile.WriteAttributeString("ref", "Xcalibur");
                    xmlFile.WriteEndElement();
                    xmlFile.WriteEndElement();
                }
                xmlFile.WriteEndElement();
            }

            // Two data processing entries are written, with index 1 for the acquisition software
            // section and index 2 for this converter.
            xmlFile.WriteStartElement("dataProcessingList");
            xmlFile.WriteAttributeString("count", "2");
            this.AddDataProcessingXcaliburSection(xmlFile, 1);
            this.AddDataProcessingPsiFileSection(xmlFile, 2);
            xmlFile.WriteEndElement();

            // The run with all spectra
            xmlFile.WriteStartElement("run");
            // The run ties the spectra to the sample "Sample1", the source file "SF1" and the
            // current _instrumentRef, and stamps them with the file's creation time.
            xmlFile.WriteAttributeString("id", "Exp01");
            xmlFile.WriteAttributeString("defaultInstrumentConfigurationRef", this._instrumentRef);
            xmlFile.WriteAttributeString("sampleRef", "Sample1");
            xmlFile.WriteAttributeString("defaultSourceFileRef", "SF1");
            xmlFile.WriteAttributeString("startTimeStamp", this._timeStamp);

            xmlFile.WriteStartElement("spectrumList");
            xmlFile.WriteAttributeString("count", scanCount.ToString());
            xmlFile.WriteAttributeString("defaultDataProcessingRef", "CreatePSIFileProcessing");

            // With scanCount 0 the spectrum loop does not run, leaving an empty spectrumList with
            // count 0.
            if (scanCount > 0)
            {
                this.UpdateStatus(string.Format("\nExporting {0} scans to the mzML file, please wait...", scanCount), -1);

                int spectrumIndex = 0;
                // Each scan in range has its event, filter and statistics fetched first, even when
                // it is not exported, because the filter decides whether it is.
                for (int scanNumber = firstScan; scanNumber <= lastScan; scanNumber++)
                {
                    IScanEvent scanEvent = _rawfileReader.GetScanEventForScanNumber(scanNumber);
                    IScanFilter scanFilter = _rawfileReader.GetFilterForScanNumber(scanNumber);
                    ScanStatistics statistics = _rawfileReader.GetScanStatsForScanNumber(scanNumber);

                    bool exportScan;
                    // This repeats the counting rule above exactly. If one changes without the
                    // other, the count attribute stops matching the spectra written.
                    if (spectralDataType == SpectralDataTypes.MsSpectralData)
                    {
                        exportScan = false;
                        if (scanType == ExportScanTypes.MsnScans)
                        {
                            if (scanFilter.MSOrder >= MSOrderType.Ms2)
                            {
                                exportScan = true;
                            }
                        }
                        else if (scanType == ExportScanTypes.MsScans)
                        {
                            if (scanFilter.MSOrder == MSOrderType.Ms)
                            {
                                exportScan = true;
                            }
                        }
                        else
                        {
                            exportScan = true;
                        }
                    }
                    else
                    {
                        exportScan = true;
                    }

                    if (exportScan)
                    {
                        List<double> energies = new List<double>();
                        List<double> precursorMasses = new List<double>();
                        string filterString = string.Empty;
                        string activationName = string.Empty;
                        string activationAccession = string.Empty;
                        int chargeState = 0;
                        int msOrder = 0;
                        bool isPositive = true;
                        bool isProfile = false;

                        if (scanFilter != null)
                        {
                            filterString = scanFilter.ToString();
                        }

                        // Profile is read from the filter's ScanData. A null filter leaves the
                        // spectrum marked as centroid.
                        if (scanFilter != null && scanFilter.ScanData == ScanDataType.Profile)
                        {
                            isProfile = true;
                        }

                        if (spectralDataType == SpectralDataTypes.MsSpectralData)
                        {
                            if (scanFilter != null)
                            {
                                // The filter's MSOrder is used as an integer MS level, and any
                                // level of 2 or above is treated as MSn.
                                msOrder = (int)scanFilter.MSOrder;
                                if (scanFilter.Polarity == PolarityType.Negative)
                                {
                                    isPositive = false;
                                }
                            }

                            if (msOrder >= 2)
                            {
                                // Activation is read for the last precursor stage only, at index
                                // msOrder - 2, which is index 1 for an MS3 scan. Any, or a type
                                // that is not listed, leaves both the name and the accession
                                // empty.
                                switch (scanFilter.GetActivation(msOrder - 2))
                                {
                                    case ActivationType.Any:
                                        activationName = string.Empty;
                                        activationAccession = string.Empty;
                                        break;
                                    case ActivationType.CollisionInducedDissociation:
                                        activationName = "collision-induced dissociation";
                                        activationAccession = "MS:1000133";
                                        break;
                                    case ActivationType.MultiPhotonDissociation:
                                        activationName = "photo dissociation";
                                        activationAccession = "MS:1000435";
                                        break;
                                    case ActivationType.ElectronCaptureDissociation:
                                        activationName = "electron capture dissociation";
                                        activationAccession = "MS:1000250";
                                        break;
                                    case ActivationType.PQD:
                                        activationName = "pulsed q dissociation";
                                        activationAccession = "MS:1000599";
                                        break;
                                    case ActivationType.ElectronTransferDissociation:
                                        activationName = "electron transfer dissociation";
                                        activationAccession = "MS:1000598";
                                        break;
                                    case ActivationType.HigherEnergyCollisionalDissociation:
                                        activationName = "beam-type collision-induced dissociation";
                                        activationAccession = "MS:1000422";
                                        break;
                                }
                            }

                            if (msOrder >= 2)
                            {
                                // One energy and one precursor mass are collected per stage, at
                                // indexes 0 to msOrder - 2, so an MS3 scan gives two of each.
                                // Precursor masses are refined when the instrument asks for it or
                                // when the scan's analyzer is FTMS.
                                for (int stage = 2; stage <= msOrder; stage++)
                                {
                                    double energy = scanFilter.GetEnergy(stage - 2);
                                    double precursorMass = scanFilter.GetMass(stage - 2);
                                    if (this._checkForAccuratePrecursor || scanEvent.MassAnalyzer == MassAnalyzerType.MassAnalyzerFTMS)
                                    {
                                        precursorMass = this.GetAccuratePrecursorMass(scanNumber, precursorMass);
                                    }

                                    energies.Add(energy);
                                    precursorMasses.Add(precursorMass);
                                }
                            }

                            // The charge comes from this scan's trailer extra data and applies to
                            // every precursor stage written below.
                            chargeState = this.GetChargeState(scanNumber);
                        }

                        if (spectralDataType == SpectralDataTypes.MsSpectralData)
                        {
                            double[] masses = null;
                            double[] intensities = null;
                            double[] noises = null;
                            double[] resolutions = null;
                            int[] charges = null;
                            int arrayLength = 0;

                            // FTMS scans export their centroid stream with noise, resolution and
                            // charge arrays. Other analyzers export the segmented scan's positions
                            // and intensities only, leaving the optional arrays null so that they
                            // are not written.
                            if (scanEvent.MassAnalyzer == MassAnalyzerType.MassAnalyzerFTMS)
                            {
                                // Use the centroid stream of FT scans
                                CentroidStream centroidStream = _rawfileReader.GetCentroidStream(scanNumber, false);
                                if (centroidStream.Length > 0)
                                {
                                    arrayLength = centroidStream.Length;
                                    masses = new double[arrayLength];
                                    intensities = new double[arrayLength];
                                    noises = new double[arrayLength];
                                    resolutions = new double[arrayLength];
                                    charges = new int[arrayLength];
                                    for (int i = 0; i < arrayLength; i++)
                                    {
                                        masses[i] = centroidStream.Masses[i];
                                        intensities[i] = centroidStream.Intensities[i];
                                        noises[i] = centroidStream.Noises[i];
                                        resolutions[i] = centroidStream.Resolutions[i];
                                        // Charges are stored as doubles in the centroid stream and
                                        // truncated to int here, so 2.0 becomes 2.
                                        charges[i] = (int)centroidStream.Charges[i];
                                    }
                                }
                            }
                            else
                            {
                                SegmentedScan segmentedScan = _rawfileReader.GetSegmentedScanFromScanNumber(scanNumber, statistics);
                                // An empty segmented scan leaves masses null. The spectrum is then
                                // written with defaultArrayLength 0 and no binaryDataArrayList.
                                if (segmentedScan.Positions.Length != 0)
                                {
                                    arrayLength = segmentedScan.Positions.Length;
                                    masses = new double[arrayLength];
                                    intensities = new double[arrayLength];
                                    for (int i = 0; i < arrayLength; i++)
                                    {
                                        masses[i] = segmentedScan.Positions[i];
                                        intensities[i] = segmentedScan.Intensities[i];
                                    }
                                }
                            }

                            xmlFile.WriteStartElement("spectrum");
                            // The index is spectrumIndex plus 1, so the first exported spectrum
                            // has index 1. The id follows the controllerType, controllerNumber and
                            // scan pattern, for example "controllerType=MS controllerNumber=1
                            // scan=42".
                            xmlFile.WriteAttributeString("index", string.Format("{0}", spectrumIndex + 1));
                            xmlFile.WriteAttributeString("id", string.Format("controllerType={0} controllerNumber={1} scan={2}", "MS",
                                                                             this._controllerNumber.ToString(), scanNumber.ToString()));
                            xmlFile.WriteAttributeString("defaultArrayLength", arrayLength.ToString());

                            // MSn spectra reference the CommonMS2SpectrumParams group. The ms
                            // level written after the group reference carries each scan's actual
                            // order.
                            if (msOrder >= 2)
                            {
                                xmlFile.WriteStartElement("referenceableParamGroupRef");
                                xmlFile.WriteAttributeString("ref", "CommonMS2SpectrumParams");
                                xmlFile.WriteEndElement();
                                this.AddCvParam(xmlFile, "MS", "MS:1000580", "MSn spectrum", "");
                            }
                            else
                            {
                                xmlFile.WriteStartElement("referenceableParamGroupRef");
                                xmlFile.WriteAttributeString("ref", "CommonMS1SpectrumParams");
                                xmlFile.WriteEndElement();
                                this.AddCvParam(xmlFile, "MS", "MS:1000579", "MS1 spectrum", "");
                            }

                            this.AddCvParam(xmlFile, "MS", "MS:1000511", "ms level", msOrder.ToString());

                            if (isPositive)
                            {
                                this.AddCvParam(xmlFile, "MS", "MS:1000130", "positive scan", "");
                            }
                            else
                            {
                                this.AddCvParam(xmlFile, "MS", "MS:1000129", "negative scan", "");
                            }

                            if (isProfile)
                            {
                                this.AddCvParam(xmlFile, "MS", "MS:1000128", "profile spectrum", "");
                            }
                            else
                            {
                                this.AddCvParam(xmlFile, "MS", "MS:1000127", "centroid spectrum", "");
                            }

                            // The observed mass range, base peak and TIC come from the scan
                            // statistics rather than from the exported arrays. They are formatted
                            // with the invariant culture, using six decimals for m/z and two for
                            // intensities, so 445.12 becomes "445.120000".
                            this.AddExtendedCvParam(xmlFile, "MS", "MS:1000528", "lowest observed m/z", statistics.LowMass.ToString("F6", CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
                            this.AddExtendedCvParam(xmlFile, "MS", "MS:1000527", "highest observed m/z", statistics.HighMass.ToString("F6", CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
                            this.AddExtendedCvParam(xmlFile, "MS", "MS:1000504", "base peak m/z", statistics.BasePeakMass.ToString("F6", CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
                            this.AddExtendedCvParam(xmlFile, "MS", "MS:1000505", "base peak intensity", statistics.BasePeakIntensity.ToString("F2", CultureInfo.InvariantCulture), "MS", "MS:1000131", "number of counts");
                            this.AddCvParam(xmlFile, "MS", "MS:1000285", "total ion current", statistics.TIC.ToString("F2", CultureInfo.InvariantCulture));

                            // Each spectrum holds one scan with no combination. That scan
                            // references the current _instrumentRef and carries the start time in
                            // minutes and the full filter text.
                            xmlFile.WriteStartElement("scanList");
                            xmlFile.WriteAttributeString("count", "1");
                            this.AddCvParam(xmlFile, "MS", "MS:1000795", "no combination", "");
                            xmlFile.WriteStartElement("scan");
                            xmlFile.WriteAttributeString("instrumentConfigurationRef", this._instrumentRef);
                            this.AddExtendedCvParam(xmlFile, "MS", "MS:1000016", "scan start time", statistics.StartTime.ToString("F6", CultureInfo.InvariantCulture), "UO", "UO:0000031", "minute");
                            this.AddCvParam(xmlFile, "MS", "MS:1000512", "filter string", filterString);

                            xmlFile.WriteStartElement("scanWindowList");
                            // One scan window is written per mass range of the filter, with its
                            // low and high limits given to six decimals.
                            xmlFile.WriteAttributeString("count", scanFilter.MassRangeCount.ToString());
                            for (int i = 0; i < scanFilter.MassRangeCount; i++)
                            {
                                xmlFile.WriteStartElement("scanWindow");
                                this.AddExtendedCvParam(xmlFile, "MS", "MS:1000501", "scan window lower limit", scanFilter.GetMassRange(i).Low.ToString("F6", CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
                                this.AddExtendedCvParam(xmlFile, "MS", "MS:1000500", "scan window upper limit", scanFilter.GetMassRange(i).High.ToString("F6", CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
                                xmlFile.WriteEndElement();
                            }
                            // These three calls close scanWindowList, scan and scanList, in that
                            // order.
                            xmlFile.WriteEndElement();
                            xmlFile.WriteEndElement();
                            xmlFile.WriteEndElement();

                            // The precursorList count is msOrder - 1. With a known charge, each
                            // precursor lists that charge alone; otherwise each lists the
                            // candidates 2 and 3. Every precursor carries the activation found
                            // above for the last stage.
                            if (msOrder >= 2)
                            {
                                xmlFile.WriteStartElement("precursorList");
                                xmlFile.WriteAttributeString("count", string.Format("{0}", msOrder - 1));
                                for (int stage = 2; stage <= msOrder; stage++)
                                {
                                    if (chargeState > 0)
                                    {
                                        this.AddPrecursorSection(xmlFile, precursorMasses[stage - 2], energies[stage - 2],
                                                                 new List<int> { chargeState }, activationAccession, activationName);
                                    }
                                    else
                                    {
                                        this.AddPrecursorSection(xmlFile, precursorMasses[stage - 2], energies[stage - 2],
                                                                 new List<int> { 2, 3 }, activationAccession, activationName);
                                    }
                                }
                                xmlFile.WriteEndElement();
                            }

                            // Masses and intensities are always written first; noise, resolution
                            // and charge arrays follow only on the FTMS path. The two end calls
                            // close binaryDataArrayList and then the spectrum, while the else
                            // branch closes the spectrum alone.
                            if (masses != null && intensities != null)
                            {
                                string massText = FileBase.ConvertToBase64String(masses);
                                string intensityText = FileBase.ConvertToBase64String(intensities);

                                xmlFile.WriteStartElement("binaryDataArrayList");
                                xmlFile.WriteAttributeString("count", "2");
                                this.AddMassBinarySection(xmlFile, arrayLength, massText.Length, massText);
                                this.AddIntensityBinarySection(xmlFile, arrayLength, intensityText.Length, intensityText);

                                if (noises != null)
                                {
                                    string noiseText = FileBase.ConvertToBase64String(noises);
                                    this.AddNoiseBinarySection(xmlFile, arrayLength, noiseText.Length, noiseText);
                                }

                                if (resolutions != null)
                                {
                                    string resolutionText = FileBase.ConvertToBase64String(resolutions);
                                    this.AddResolutionBinarySection(xmlFile, arrayLength, resolutionText.Length, resolutionText);
                                }

                                if (charges != null)
                                {
                                    string chargeText = FileBase.ConvertToBase64String(charges);
                                    this.AddChargeBinarySection(xmlFile, arrayLength, chargeText.Length, chargeText);
                                }

                                xmlFile.WriteEndElement();
                                xmlFile.WriteEndElement();
                            }
                            else
                            {
                                xmlFile.WriteEndElement();
                            }
                        }
                        else
                        {
                            // Absorption spectra
                            SegmentedScan segmentedScan = _rawfileReader.GetSegmentedScanFromScanNumber(scanNumber, statistics);
                            // An absorption spectrum is written only when its segmented scan has
                            // points; an empty scan writes nothing for this scan number.
                            if (segmentedScan.Positions.Length != 0)
                            {
                                int arrayLength = segmentedScan.Positions.Length;
                                double[] wavelengths = new double[arrayLength];
                                double[] intensities = new double[arrayLength];
                                for (int i = 0; i < arrayLength; i++)
                                {
                                    wavelengths[i] = segmentedScan.Positions[i];
                                    intensities[i] = segmentedScan.Intensities[i];
                                }

                                // Absorption spectra use controllerType PDA in their id, and carry
                                // their wavelength range from the scan statistics in nanometers.
                                xmlFile.WriteStartElement("spectrum");
                                xmlFile.WriteAttributeString("index", string.Format("{0}", spectrumIndex + 1));
                                xmlFile.WriteAttributeString("id", string.Format("controllerType={0} controllerNumber={1} scan={2}", "PDA",
                                                                                 this._controllerNumber.ToString(), scanNumber.ToString()));
                                xmlFile.WriteAttributeString("defaultArrayLength", arrayLength.ToString());

                                xmlFile.WriteStartElement("referenceableParamGroupRef");
                                xmlFile.WriteAttributeString("ref", "CommonPDASpectrumParams");
                                xmlFile.WriteEndElement();

                                this.AddCvParam(xmlFile, "MS", "MS:1000806", "absorption spectrum", "");
                                this.AddCvParam(xmlFile, "MS", "MS:1000128", "profile spectrum", "");
                                this.AddCvParam(xmlFile, "MS", "MS:1000285", "total ion current", statistics.TIC.ToString("F2", CultureInfo.InvariantCulture));
                                this.AddExtendedCvParam(xmlFile, "MS", "MS:1000619", "lowest observed wavelength", statistics.ShortWavelength.ToString("F6", CultureInfo.InvariantCulture), "UO", "UO:0000018", "nanometer");
                                this.AddExtendedCvParam(xmlFile, "MS", "MS:1000618", "highest observed wavelength", statistics.LongWavelength.ToString("F6", CultureInfo.InvariantCulture), "UO", "UO:0000018", "nanometer");

                                xmlFile.WriteStartElement("scanList");
                                xmlFile.WriteAttributeString("count", "1");
                                this.AddCvParam(xmlFile, "MS", "MS:1000795", "no combination", "");
                                xmlFile.WriteStartElement("scan");
                                xmlFile.WriteAttributeString("InstrumentConfigurationRef", this._instrumentRef);
                                this.AddExtendedCvParam(xmlFile, "MS", "MS:1000016", "scan start time", statistics.StartTime.ToString("F6", CultureInfo.InvariantCulture), "UO", "UO:0000031", "minute");
                                xmlFile.WriteEndElement();
                                xmlFile.WriteEndElement();

                                if (wavelengths != null && intensities != null)
                                {
                                    xmlFile.WriteStartElement("binaryDataArrayList");
                                    xmlFile.WriteAttributeString("count", "2");
                                    string wavelengthText = FileBase.ConvertToBase64String(wavelengths);
                                    string intensityText = FileBase.ConvertToBase64String(intensities);
                                    this.AddWavelengthBinarySection(xmlFile, arrayLength, wavelengthText.Length, wavelengthText);
                                    this.AddIntensityBinarySection(xmlFile, arrayLength, intensityText.Length, intensityText);
                                    xmlFile.WriteEndElement();
                                }
                                xmlFile.WriteEndElement();
                            }
                        }

                        // spectrumIndex advances once for every scan that passes the export test,
                        // so MS scans that are left out do not count toward the index values.
                        spectrumIndex++;
                    }

                    // Progress covers every scan in range, whether exported or not. For scans 1 to
                    // 100, scan 50 reports 100 × 49 / 100 = 49.
                    this.UpdateStatus("skip", 100 * (scanNumber - firstScan) / (lastScan - firstScan + 1));
                }
            }

            // This closes the spectrumList, which has to end before the chromatogramList opens
            // inside the same run.
            xmlFile.WriteEndElement();

            // Chromatogram
            if (chromatogramType > ChromatogramTypes.NoChromatogram)
            {
                // Any chromatogram type above NoChromatogram is exported. BasePeakChromatogram
                // gives a base peak trace, and every other type gives a TIC trace, over the same
                // scan range as the spectra.
                ChromatogramTraceSettings settings = chromatogramType == ChromatogramTypes.BasePeakChromatogram
                    ? new ChromatogramTraceSettings(TraceType.BasePeak)
                    : new ChromatogramTraceSettings(TraceType.TIC);

                // Only one trace setting is passed, so signals[0] below is the only chromatogram.
                // Default MassOptions are used.
                IChromatogramData chromatogramData = _rawfileReader.GetChromatogramData(new IChromatogramSettings[] { settings },
                                                                                        firstScan, lastScan, new MassOptions());
                if (chromatogramData != null)
                {
                    ChromatogramSignal[] signals = ChromatogramSignal.FromChromatogramData(chromatogramData);
                    int length = signals[0].Length;
                    double[] times = new double[length];
                    double[] intensities = new double[length];
                    for (int i = 0; i < length; i++)
                    {
                        times[i] = signals[0].Times[i];
                        intensities[i] = signals[0].Intensities[i];
                    }

                    // The chromatogram list always holds one chromatogram, with index 0. It is
                    // followed by a time array in minutes and an intensity array, both as
                    // uncompressed 64-bit floats.
                    xmlFile.WriteStartElement("chromatogramList");
                    xmlFile.WriteAttributeString("count", "1");

                    if (chromatogramType == ChromatogramTypes.BasePeakChromatogram)
                    {
                        xmlFile.WriteStartElement("chromatogram");
                        xmlFile.WriteAttributeString("index", "0");
                        xmlFile.WriteAttributeString("id", "BasePeak");
                        xmlFile.WriteAttributeString("defaultArrayLength", length.ToString());
                        this.AddCvParam(xmlFile, "MS", "MS:1000628", "basepeak chromatogram", "");
                    }
                    else
                    {
                        xmlFile.WriteStartElement("chromatogram");
                        xmlFile.WriteAttributeString("index", "0");
                        xmlFile.WriteAttributeString("id", "TIC");
                        xmlFile.WriteAttributeString("defaultArrayLength", length.ToString());
                        this.AddCvParam(xmlFile, "MS", "MS:1000235", "total ion current chromatogram", "");
                    }

                    xmlFile.WriteStartElement("binaryDataArrayList");
                    xmlFile.WriteAttributeString("count", "2");

                    string timeText = FileBase.ConvertToBase64String(times);
                    xmlFile.WriteStartElement("binaryDataArray");
                    xmlFile.WriteAttributeString("arrayLength", length.ToString());
                    xmlFile.WriteAttributeString("encodedLength", timeText.Length.ToString());
                    this.AddCvParam(xmlFile, "MS", "MS:1000523", "64-bit float", "");
                    this.AddCvParam(xmlFile, "MS", "MS:1000576", "no compression", "");
                    this.AddExtendedCvParam(xmlFile, "MS", "MS:1000595", "time array", string.Empty, "MS", "MS:1000031", "minute");
                    xmlFile.WriteElementString("binary", timeText);
                    xmlFile.WriteEndElement();

                    string intensityText = FileBase.ConvertToBase64String(intensities);
                    xmlFile.WriteStartElement("binaryDataArray");
                    xmlFile.WriteAttributeString("arrayLength", length.ToString());
                    xmlFile.WriteAttributeString("encodedLength", intensityText.Length.ToString());
                    this.AddCvParam(xmlFile, "MS", "MS:1000523", "64-bit float", "");
                    this.AddCvParam(xmlFile, "MS", "MS:1000576", "no compression", "");
                    this.AddExtendedCvParam(xmlFile, "MS", "MS:1000515", "intensity array", string.Empty, "MS", "MS:1000131", "number of counts");
                    xmlFile.WriteElementString("binary", intensityText);
                    xmlFile.WriteEndElement();

                    // These three calls close binaryDataArrayList, chromatogram and
                    // chromatogramList.
                    xmlFile.WriteEndElement();
                    xmlFile.WriteEndElement();
                    xmlFile.WriteEndElement();
                }
            }

            // This closes the run and then the element opened by WriteXmlHeader. The spectrumList
            // was closed above.
            xmlFile.WriteEndElement();
            xmlFile.WriteEndElement();

            // Percent 100 fills the progress bar. The method returns true on every path that does
            // not throw.
            this.UpdateStatus("Finished converting the file!", 100);
            return true;
        }

        /// <summary>
        /// This method creates the list of scan events to write to the RAW file
        /// </summary>
        /// <param name="range">The low and high mass range of the scan event</param>
        /// <param name="activationType">The type of activation the fragmentation used (CID, ETD, etc)</param>
        /// <param name="ionizationType">The type of ionization the instrument is using</param>
        /// <param name="order">The order of MS/MS the spectrum is</param>
        /// <param name="index">An index number for the type of scan - NOT USED</param>
        /// <param name="precursorMass">The precursor mass the scan can have</param>
        /// <param name="energy">The collision energy used to fragment the ions</param>
        /// <param name="isPositive">Whether the scan was done in positive ion mode</param>
        /// <returns>Returns the instance of the builder for the scan event</returns>
        private ScanEventBuilder CreateScanEvent(Range range, ActivationType activationType, IonizationModeType ionizationType,
                                                 int order, int index, double precursorMass, double energy, bool isPositive)
        {
            // Every event built here is a custom, centroid, full-scan FTMS event with accurate
            // mass and higher-energy CID turned off, covering the given mass range. Only the MS
            // order, polarity, ionization and the optional reaction vary between events.
            ScanEventBuilder eventBuilder = new ScanEventBuilder();
            ActivationType[] activationTypes = new[] { activationType };

            // Mimic the mzML file, meaning that all the scans will be in the proper order and MSX will be satisfied
            // Create the scan event and make sure it is created in a pattern that MSX will accept
            eventBuilder.IsCustom = true;
            // The order is cast straight to MSOrderType, so the caller's ms level, for example 2,
            // becomes the MS order with that integer value.
            eventBuilder.MSOrder = (MSOrderType)order;
            eventBuilder.Polarity = isPositive ? PolarityType.Positive : PolarityType.Negative;
            eventBuilder.AccurateMass = EventAccurateMass.Off;
            eventBuilder.HigherEnergyCiD = TriState.Off;
            eventBuilder.IonizationMode = ionizationType;
            eventBuilder.MassAnalyzer = MassAnalyzerType.MassAnalyzerFTMS;
            eventBuilder.ScanData = ScanDataType.Centroid;
            // ScanTypeIndex takes the index argument, which both callers in ReadmzML pass as -1.
            eventBuilder.ScanTypeIndex = index;
            eventBuilder.ScanMode = ScanModeType.Full;
            eventBuilder.AddMassRange(range);
            // A reaction is added only when a precursor mass is known, using the given activation
            // and energy with isolation width 0. MS1 spectra, whose precursorMass stays 0,
            // therefore get no reaction.
            if (precursorMass > 0)
            {
                List<IReaction> reactionsList = new List<IReaction>
                        {
                            new MsReaction
                            {
                                ActivationType = activationType,
                                CollisionEnergy = energy,
                                IsolationWidth = 0,
                                PrecursorMass = precursorMass
                            }
                        };
                MsStage stage = new MsStage(reactionsList);
                eventBuilder.AddMsStage(stage);
            }

            return eventBuilder;
        }

        /// <summary>
        /// This method creates an instance of the scan index for use in the RAW file
        /// </summary>
        /// <param name="scanNumber">The scan numer of the scan events</param>
        /// <param name="basePeakMass">The base peak mass to write to the RAW file</param>
        /// <param name="basePeakIntensity">The base peak intensity to write to the RAV file</param>
        /// <param name="lowMass">The lowest mass found from Xcalibur</param>
        /// <param name="highMass">The highest mass found from Xcalibur</param>
        /// <param name="time">The start time of the scan</param>
        /// <param name="tic">The total ion current for the scan</param>
        /// <param name="packets">The number of packets for the scan</param>
        /// <param name="packetType">The type of scan - profile, centroid, etc.</param>
        /// <returns>The instance of the scan index statistics</returns>
        private ScanStatistics CreateScanIndex(int scanNumber, double basePeakMass, double basePeakIntensity,
                                               double lowMass, double highMass, double time, double tic, int packets,
                                               SpectrumPacketType packetType)
        {
            // Create scan index - header information coming from the original scan index
            ScanStatistics stats = new ScanStatistics
            {
                BasePeakIntensity = basePeakIntensity,
                BasePeakMass = basePeakMass,
                HighMass = highMass,
                LowMass = lowMass,
                PacketCount = packets,
                PacketType = (int)packetType,
                ScanEventNumber = -1,
                ScanNumber = scanNumber,
                StartTime = time,
                TIC = tic,
                IsCentroidScan = true
            };

            // Every index built here is flagged as centroid and has ScanEventNumber -1, whatever
            // packet type is passed. The indexes rebuilt by CopyRawFile and the new ones from
            // ReadmzML share those two values.
            return stats;
        }

        /// <summary>
        /// This method creates the trailer extra data required for each scan in the RAW file
        /// </summary>
        /// <param name="scanSegment">The segment number of the scan event list</param>
        /// <param name="scanEvent">The event number for the selected scan event</param>
        /// <param name="charge">The charge of the precursor</param>
        private void CreateTrailerExtraData(int scanSegment, int scanEvent, short charge)
        {
            // The buffer holds 4 bytes of segment, 4 of event and 2 of charge, 10 bytes in all, in
            // the machine byte order that BitConverter uses. i keeps running across the three
            // copies, so each value follows straight after the previous one.
            int i = 0;
            int size = 10;
            byte[] scanParams = new byte[size];

            // Scan segment
            byte[] array = BitConverter.GetBytes(scanSegment);
            foreach (var b in array)
            {
                scanParams[i] = b;
                i++;
            }

            // and Scan event
            array = BitConverter.GetBytes(scanEvent);
            foreach (var b in array)
            {
                scanParams[i] = b;
                i++;
            }

            // and charge
            array = BitConverter.GetBytes(charge);
            foreach (var b in array)
            {
                scanParams[i] = b;
                i++;
            }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteTrailerExtraData(object[])' is unsupported on: 'ios'
            // A failed write only raises a label message; the method still returns normally.
            if (!_deviceWriter.WriteTrailerExtraData(scanParams))
            {
                // Since we don't really care here we don't write an error out
                this.UpdateStatus("Problem writing the trailer extra data", -1);
            }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMassSpecDeviceWriter.WriteTrailerExtraData(object[])' is unsupported on: 'ios'
        }

        /// <summary>
        /// Update the UI threadsafe
        /// </summary>
        /// <param name="message">The message to update</param>
        /// <param name="percent">The percent to update</param>
        private void UpdateStatus(string message, int percent)
        {
            // A message is raised only when it is non-empty and not "skip". Passing "skip" is how
            // a caller sends a percent without changing the label.
            if (this.UpdateLabelHandler != null)
            {
                if (!string.IsNullOrEmpty(message) && message != "skip")
                {
                    this.UpdateLabelHandler?.Invoke(this, new LabelEventArgs(message));
                }
            }

            if (this.UpdateProgressHandler != null)
            {
                // Negative percents are not forwarded, so -1 gives a label-only update. Any
                // non-negative value, including 999 from CopyRawFile, reaches the progress
                // listener unchanged.
                if (percent >= 0)
                {
                    this.UpdateProgressHandler?.Invoke(this, new PercentEventArgs(percent));
                }
            }
        }
    }
}
