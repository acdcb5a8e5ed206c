using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.BL.Processing.Interfaces.Attributes;
using Thermo.Magellan.MassSpec;
using Thermo.Magellan.Utilities;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// The factory provides all functionalities of a SpectrumFileReaderFactory. A new reader is created and
    /// opened for each spectrum file.
    /// </summary>
    [ProcessingNode("eac9c621-008b-452a-986d-0f1adfc4fa3f", Category = "Spectrum & Feature Retrieval",
        DisplayName = "ProSightPD Spectrum Selector", MainVersion = 1, MinorVersion = 3, Visible = true,
        Description = "Selects and retrieves the spectra for further processing.")]
    [ConnectionPointDataContract("IncomingSpectrumFiles", "http://thermo.magellan.com/owl/DataTypes/SpectrumFiles")]
    [ConnectionPointDataContract("OutgoingSpectra", "http://thermo.magellan.com/owl/DataTypes/MSnSpectra")]
    [ProcessingNodeConstraints(UsageConstraint = UsageConstraint.Single)]
    [LicenseFeature(Description = "ProSightPD with ReSpect license.", Feature = "ProSightPDHighMass_1_1", ShowIfNotAvailable = true)]
    [ProcessingNodeAppearance(ImageSmallSource = "ProSightPC_16x16.ico", ImageLargeSource = "ProSightPC_32x32.ico")]
    public class SpectrumFileReaderProcessingNode : ProcessingNode<MassSpectrumCollection>, IResultsSink<IList<SpectrumFile>>
    {
        #region Parameters

        [BooleanParameter(Category = "1. General Settings",
        DefaultValue = "true", Description = "http://research-group.example/", DisplayName = "Include Profile Data", IsAdvanced = true, IsHidden = false, Position = 1)]
        public BooleanParameter DataPointTypeParameter;

        [DoubleParameter(Category = "2. Spectrum Properties Filter",
        DefaultValue = "0.0", Description = "Lower RT Limit", DisplayName = "Lower RT Limit", MinimumValue = "0.0", Position = 2)]
        public DoubleParameter LowerRtLimit;

        [DoubleParameter(Category = "2. Spectrum Properties Filter",
        DefaultValue = "0.0", Description = "Upper RT Limit", DisplayName = "Upper RT Limit", MinimumValue = "0.0", Position = 3)]
        public DoubleParameter UpperRtLimit;

        #endregion Parameters
        
        /// <summary>
        /// Spectra are sent on in batches of this size, and any remainder is sent at the end of
        /// each file.
        /// </summary>
        private const int PackageSize = 250;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private int _failedFilesCount;
        /// <summary>
        /// Set to false once any file lacks the required data points; it is never reset, so one bad
        /// file adds an error message at the end of the whole run.
        /// </summary>
        private bool _spectraCorrectDataPoints = true;
        private int _totalFilesCount;
        private string _wrongDataPointsMessage = "";
        private readonly List<SpectrumFile> _mSpectrumFiles = new List<SpectrumFile>();

        /// <summary>
        /// Files can arrive in more than one call; they are collected here and read only when the
        /// parent node finishes.
        /// </summary>
        public void OnResultsSent(IProcessingNode sender, IList<SpectrumFile> result)
        {
            foreach (var spFile in result)
            {
                _mSpectrumFiles.Add(spFile);
            }
        }

        /// <summary>
        /// Method handling the workflow execution process. When Process is called, an instance is already been configured regarding it's parameters and configurable settings.
        /// This methods allows to provide additional or specialized instructions and functions for node execution.
        /// Subclasses are required to override this method  and describe how their nodes behave during the execution and processing phase. Normally this led to the usage of
        /// additional methods to enable the processing of the provided input results. Eventually these methods then call the <see cref="ProcessingNode.SendResults"/> method to pass
        /// their results down to all connected sink nodes. The workflow module is responsible to define the methods to be called.
        ///
        /// If the node is completed with is data processing it must raise the ProcessingFinished event by calling FireProcessingFinishedEvent. This
        /// is done to notify the workflow framework that the node is ready for execution/processing. With this event the framework
        /// is also notified wether the node processing was successful or aborted, canceled or otherwise faulted. 
        /// </summary>
        /// <param name="sender"> The object sending the event</param>
        /// <param name="eventArgs"> An ResultsEventArg to be processed</param>
        public override void OnParentNodeFinished(IProcessingNode sender, ResultsArguments eventArgs)
        {
            // Do for every SpectrumFile: 
            try
            {
                RetrieveAndSendSpectra();

                // This also holds when no files were received (0 >= 0). The DivideByZeroException
                // is only a signal to reach the all-files-failed handler below.
                if (_failedFilesCount >= _totalFilesCount)
                    throw new DivideByZeroException();
            }
            catch (DivideByZeroException)
            {
                SendAndLogErrorMessage("Error: All input files failed", true);
                throw;
            }
            catch (Exception ex)
            {
                SendAndLogErrorMessage("Error: " + ex.Message, true);
                throw;
            }

            if (_spectraCorrectDataPoints)
            {
                // Signal to observers that we are done processing
                FireProcessingFinishedEvent(new ResultsArguments("http://thermo.magellan.com/owl/DataTypes/MSnSpectra"));
                return;
            }

            // When data points were missing, an error is sent before the finished event is
            // raised.
            SendAndLogErrorMessage("Error: " + _wrongDataPointsMessage, true);
            FireProcessingFinishedEvent(new ResultsArguments("http://thermo.magellan.com/owl/DataTypes/MSnSpectra"));
        }

        /// <summary>
        /// Retrieves all spectra files and opens a reader for each file and starts to read the spectra from every given file. Every spectrum will be sent to the next node of the
        /// processing tree for processing.
        /// </summary>
        private void RetrieveAndSendSpectra()
        {
            var fileCounter = 1;

            _totalFilesCount = _mSpectrumFiles.Count;

            foreach (var fileEntry in _mSpectrumFiles)
            {
                var spectrumCounter = 0;

                // A new reader is opened for each file and disposed at the end of that file.
                using (var fileReader = ProcessingServices.SpectrumFileReaderFactory.CreateSpectrumFileReader(fileEntry.FullVirtualFileName))
                {
                    fileReader.Open(fileEntry.FullPhysicalFileName);
                    var chromatogram = fileReader.ReadChromatogram(ChroTraceType.BasePeak);
                    ProcessingServices.Get<ISpectrumFileProcessingService>(true).WriteChromatogram(this, fileEntry.SpectrumFileID, chromatogram);

                    // This holds the file's last spectrum number for now; it is replaced below
                    // with the number of spectra read. Add throws if the same file ID is seen
                    // twice.
                    ProcessingServices.WorkflowService.WorkflowSettings.FileSpectraCount.Add(fileEntry.SpectrumFileID,
                        fileReader.LastSpectrumNumber);

                    // When profile data is not wanted, the reader gives peak lists instead, which
                    // decides which data-point check below applies.
                    fileReader.TransformSpectraToPeakLists = !DataPointTypeParameter.Value;

                    var startRt = LowerRtLimit.Value;
                    var endRt = double.MaxValue;

                    // An upper limit of 0 means no upper limit.
                    if (UpperRtLimit.Value != 0)
                    {
                        endRt = UpperRtLimit.Value;
                    }

                    // On transform we only want to see real MS/MS peak list data. Can only be used for transformation into peak list.
                    fileReader.PercentBasePeakIntensityThresholdForPeakLists = 0.001;

                    var msg = string.Format(
                        "Reading from File {0} of {1}:{2} ({3} spectra total)",
                        fileCounter++,
                        _mSpectrumFiles.Count,
                        fileEntry.FullVirtualFileName,
                        fileReader.LastSpectrumNumber);

                    SendAndLogMessage(msg, true);
                    Log.DebugFormat("({0}-{1}) SampleSpectrumReader: {2}", WorkflowID, ProcessingNodeNumber, msg);

                    var rejectedCount = 0;
                    // spectrumArray holds the batch under construction; rejectedCount in fact
                    // counts the spectra sent.
                    var spectrumArray = new MassSpectrumCollection(PackageSize);

                    var filterObj = new SpectrumFilter();

                    foreach (var spectrum in fileReader.ReadFilteredSpectra(filterObj))
                    {

                        // MS2 spectra never keep profile points, whatever the profile setting is.
                        if(spectrum.ScanEvent.MSOrder == MSOrderType.Ms2) {
                            spectrum.ProfilePoints.Clear();
                        }

                        // Reading stops at the first MS1 spectrum that lacks the needed data form,
                        // and the file counts as failed. Batches already sent from this file stay
                        // sent.
                        if (spectrum.ScanEvent.MSOrder == MSOrderType.Ms && !fileReader.TransformSpectraToPeakLists && !spectrum.HasProfilePoints)
                        {
                            var path = fileEntry.FullPhysicalFileName.Split('\\');
                            _wrongDataPointsMessage = path[path.Length - 1] + " does not contain required profile points";
                            SendAndLogErrorMessage("Error: " + _wrongDataPointsMessage, true);
                            _failedFilesCount++;
                            _spectraCorrectDataPoints = false;
                            break;
                        }

                        if (spectrum.ScanEvent.MSOrder == MSOrderType.Ms && fileReader.TransformSpectraToPeakLists && !spectrum.HasPeakCentroids)
                        {
                            var path = fileEntry.FullPhysicalFileName.Split('\\');
                            _wrongDataPointsMessage = path[path.Length - 1] + " does not contain required peak centroids";
                            SendAndLogErrorMessage("Error: " + _wrongDataPointsMessage, true);
                            _failedFilesCount++;
                            _spectraCorrectDataPoints = false;
                            break;
                        }
                        
                        //Overriding charge state indicates that instrument parameters embedded in the output file say +23
                        //when we know that the user embedded different parameters. We will check vs. these values
                        var possibleChargeStates = new List<short> { 2, 3};

                        // Stamped before the RT checks, so it is set even on spectra that are then
                        // skipped.
                        spectrum.Header.SpectrumIdentifiers.First().FileID = fileEntry.ID;

                        if (spectrum.Header.SpectrumIdentifiers.First().RetentionTime < startRt)
                        {
                            continue;
                        }

                        // Breaking instead of skipping assumes spectra arrive in increasing
                        // retention time; later spectra of the file are not read.
                        if (spectrum.Header.SpectrumIdentifiers.First().RetentionTime > endRt)
                        {
                            break;
                        }

                        spectrum.Header.TotalIntensity = SpectrumHelper.RetrieveTotalIntensity(spectrum);

                        // This is the case for the LTQ XL 
                        spectrum.Precursor.Charge = possibleChargeStates[0];

                        if (spectrum.HasPrecursor)
                        {
                            // for the case that we have only the monoisotopic peak in the precursor peak list
                            // we use it as it it is. Otherwise we have to guess which charge was used.
                            spectrum.Precursor.SinglyChargedMass = CalculateSinglyChargedPrecursorMass2(spectrum);

                            // Spectra with no precursor are read and counted but never sent.
                            if (filterObj.IsMatching(spectrum))
                            {
                                spectrumArray.Add(spectrum);
                            }
                        }

                        if (spectrumArray.Count >= PackageSize)
                        {
                            SendResults(spectrumArray);
                            rejectedCount += spectrumArray.Count;
                            spectrumArray = new MassSpectrumCollection(PackageSize);
                        }

                        // RT-filtered spectra are not counted, since continue and break skip this
                        // line.
                        spectrumCounter++;
                    }
                    // Sends the last partial batch. A full batch can never remain here, because it
                    // is sent inside the loop.
                    if (spectrumArray.Count > 0 && spectrumArray.Count < PackageSize)
                    {
                        SendResults(spectrumArray);
                        rejectedCount += spectrumArray.Count;
                    }

                    if (_spectraCorrectDataPoints)
                    {
                        msg = string.Format("{0} spectra were sent", rejectedCount);
                        SendAndLogMessage(msg, true);

                        Log.Debug(msg);
                    }

                    // The stored count is the number of spectra read up to an RT break or failure,
                    // not the file's last spectrum number.
                    ProcessingServices.WorkflowService.WorkflowSettings.FileSpectraCount[fileEntry.SpectrumFileID] = spectrumCounter;
                }
            }
        }

        /// <summary>
        /// Calculates the singly charged precursor mass. The equation used (based on Thermo as the ground truth)
        /// is (M=0+N*1.0072649)/N, where N is the charge and M/Z is the positive charge mass.
        /// </summary>
        /// <param name="spectrum">Spectrum for which we calculate the singly charged precursor mass.</param>
        /// <returns>Singly charged precursor mass, or an empty mass when no precursor monoisotopic peaks are found.</returns>
        private static MassValue CalculateSinglyChargedPrecursorMass2(MassSpectrum spectrum)
        {
            // Charge 0 goes down the positive-mode branch. Without monoisotopic precursor peaks an
            // empty mass is returned.
            if (spectrum.Precursor.MonoisotopicPeakCentroids.Count > 0)
                return spectrum.Precursor.Charge >= 0
                    ? MolecularMassCalculator.ConvertChargedIonMass(
                        new MassValue(spectrum.Precursor.MonoisotopicPeakCentroids[0].Position), spectrum.Precursor.Charge,
                        1,
                        IonAdductType.Proton,
                        false) // Postive Ion Mode
                    : MolecularMassCalculator.ConvertChargedIonMass(
                        new MassValue(spectrum.Precursor.MonoisotopicPeakCentroids[0].Position), spectrum.Precursor.Charge,
                        -1,
                        IonAdductType.Proton,
                        false); // Negative Ion Mode

            return MassValue.Empty;
        }

        #region Constructor

        public SpectrumFileReaderProcessingNode()
        {

        }

        #endregion Constructor
    }
}
