/*
 * Turns incoming batches of MS1 and MS2 spectra into deconvoluted MS2 spectra ready for search,
 * with fragment and precursor peaks stored as singly protonated masses. Each batch from the parent
 * node is added to the spectra held over from earlier batches. The whole set is regrouped into
 * precursor targets by m/z and retention-time tolerance. Each target's fragment scans are
 * averaged, deconvoluted with the Xtractor and paired with precursor masses that a subclass
 * deconvolutes. Spectra that pass the data-reduction filters are sent on, one per precursor mass
 * when partitioning is on. Spectra at or after the grouper's returned scan number are kept for the
 * next batch, and they are processed a final time when the parent finishes.
 */
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using Thermo.Magellan.Utilities;

namespace TopDown.Thermo.Discoverer
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using TopDown.Deconvolution;
    using TopDown.InstrumentData;
    using TopDown.SequenceTag;
    using TopDown.Thermo.ProteinDeconvolution;
    using TopDown.Tools;
    using ThermoFisher.CommonCore.Xtraction;

    /// <summary>
    /// Abstract base: subclasses decide how precursor spectra are deconvoluted and which mass type
    /// the precursor filter uses, while fragment handling, grouping, filtering and sending are done
    /// here.
    /// </summary>
    [ProcessingNodeAppearance(ImageSmallSource = "ProSightPC_16x16.ico", ImageLargeSource = "ProSightPC_32x32.ico")]
    public abstract class CrawlerNodeBase : ProcessingNode<MassSpectrumCollection>, IResultsSink<MassSpectrumCollection>, IResultsObserver
    {
        #region FIELDS
        #region Chromatographic Parameters

        /// <summary>
        /// Passed with the retention-time tolerance to the precursor grouper on every batch, where
        /// they decide which scans form one target.
        /// </summary>
        [DoubleParameter(Category = "1. Chromatographic Parameters", DefaultValue = ".2", Description = "Set precursor m/z tolerance.", DisplayName = "Precursor m/z Tolerance", IsAdvanced = false, IsHidden = false, Position = 1)]
        public DoubleParameter MzTolerance;

        /// <summary>
        /// Given to the grouper as it stands, in minutes.
        /// </summary>
        [DoubleParameter(Category = "1. Chromatographic Parameters", DefaultValue = ".5", Description = "Set retention time tolerance in minutes.", DisplayName = "Max. RT Difference[min]", IsAdvanced = false, IsHidden = false, Position = 2)]
        public DoubleParameter RetentionTimeToleranceInMin;

        #endregion
        #region Fragmentation Xtract Parameters

        /// <summary>
        /// This and the following fragmentation settings are copied into a new XtractAttribute by
        /// GetFragmentXtractAttributes once per processed batch.
        /// </summary>
        [DoubleParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "3.0", Description = "The minimum S/N value for a peak to be processed.", DisplayName = "S/N Threshold", MinimumValue = "0.0", Position = 31)]
        public DoubleParameter FragmentationSignalToNoiseThreshold;

        [MassValueParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "200.0 Da", Description = "Lowest m/z value to be considered.", DisplayName = "Lowest m/z", MinimumValue = "0.0 Da", Position = 32, Subset = "Da")]
        public MassValueParameter FragmentationStartMass;

        [MassValueParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "2000.0 Da", Description = "Highest m/z value to be considered.", DisplayName = "Highest m/z", MinimumValue = "0.0 Da", Position = 33, Subset = "Da")]
        public MassValueParameter FragmentationEndMass;

        [IntegerParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "1", Description = "The lowest charge to be considered (if set to 0 there will be no lower limit).", DisplayName = "Lowest Charge", IsAdvanced = true, MaximumValue = "99", MinimumValue = "1", Position = 34)]
        public IntegerParameter FragmentationBeginCharge;

        [IntegerParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "50", Description = "The highest charge to be considered (if set to 0 there will be no upper limit).", DisplayName = "Highest Charge", IsAdvanced = true, MaximumValue = "100", MinimumValue = "2", Position = 35)]
        public IntegerParameter FragmentationEndCharge;

        /// <summary>
        /// Converted by GetMaxDeviation into the Xtract MaxDeviation percentage, so the default
        /// 0.44 becomes 56.
        /// </summary>
        [DoubleParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "0.44", Description = "The required accuracy for a pattern fit to be considered as valid.", DisplayName = "Required Fitting Accuracy", IsAdvanced = true, MaximumValue = "1.0", MinimumValue = "0.0", Position = 36)]
        public DoubleParameter FragmentationMinimumFit;

        /// <summary>
        /// Scaled to a whole percent for RemainderThreshold, so 0.25 becomes 25.
        /// </summary>
        [DoubleParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "0.25", Description = "Minimum relative remaining intensity of an pattern overlapped by another pattern to be considered.", DisplayName = "Overlapping Remainder", IsAdvanced = true, MaximumValue = "1.0", MinimumValue = "0.0", Position = 37)]
        public DoubleParameter FragmentationRemainder;

        /// <summary>
        /// Converted to an integer for ResolutionAt400.
        /// </summary>
        [DoubleParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "100000", Description = "Resolution at m/z 400 (not needed for LTQ-FT data formats).", DisplayName = "Resolution@400", MinimumValue = "7000", Position = 38)]
        public DoubleParameter FragmentationResolution400;

        /// <summary>
        /// Copied into the TryCharges attribute.
        /// </summary>
        [BooleanParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "false", Description = "Decision whether or not to try all charges.", DisplayName = "Try Charges", IsAdvanced = true, IsHidden = true, Position = 39)]
        public BooleanParameter FragmentationTryCharges;

        [BooleanParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "false", Description = "Try those Results with the highest Fit Factor first.", DisplayName = "Fit Order", IsAdvanced = true, IsHidden = true, Position = 40)]
        public BooleanParameter FragmentationFitOrder;

        /// <summary>
        /// Passed to the Xtractor's result call for fragment spectra as the monoIsotopicMassOnly
        /// flag.
        /// </summary>
        [BooleanParameter(Category = "3. Fragmentation Xtract Parameters", DefaultValue = "true", Description = "Remove isotopic pattern from spectrum.", DisplayName = "MonoIsotopic Mass Only", IsHidden = true)]
        public BooleanParameter MonoIsotopicMassOnly;

        #endregion
        #region Multithreading Options

        /// <summary>
        /// Turned into ParallelOptions by GetParallelOptions; when these allow a parallelism of
        /// one, targets are processed in a plain loop instead of Parallel.ForEach.
        /// </summary>
        [StringSelectionParameter(Category = "4. Multithreading Options", DisplayName = "Processing Thread Count", Description = "Number of threads to use for Xtract. High = n-1 total logical processors, Medium = n/2 total logical processors, Low 1 logical processor.", SelectionValues = new[] { "High", "Medium", "Low" }, ValueRequired = true, Sorted = false, IsMultiSelect = false, DefaultValue = "High", Position = 41, IsAdvanced = true)]
        public SimpleSelectionParameter<string> MultithreadingOptionsParameter;

        #endregion
        #region Noise Reduction Parameters

        /// <summary>
        /// Decides only whether fragment masses returned by Xtract go through FilterInferredMasses;
        /// the target filter in ShouldAddMassSpectrum uses the noise-reduction values whatever this
        /// switch says.
        /// </summary>
        [BooleanParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "true", Description = "Filter xtract inferred masses.", DisplayName = "Implement Noise Reduction", IsAdvanced = true, IsHidden = false, Position = 42)]
        public BooleanParameter ImplementNoiseReduction;

        /// <summary>
        /// This and the following noise-reduction values are bundled by GetDataReductionParameters
        /// into a new DataReductionParameters object each time one is needed.
        /// </summary>
        [IntegerParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "1", Description = "Minimum Precursor Charge State", DisplayName = "Only consider precursors whose charge states are above this threshold.", IsAdvanced = true, IsHidden = true, Position = 43)]
        public IntegerParameter NoiseReductionMinimumPrecursorChargeState;

        [DoubleParameter(Category = "5. Noise Reduction Parameters", DefaultValue = ".5", DisplayName = "Relative Multiple Precursor Threshold", Description = "Only consider precursors whose intensities are above this percent of the intensity of the most intense precursor in the experiment.", MaximumValue = "1.0", MinimumValue = "0.0", IsAdvanced = true, IsHidden = false, Position = 44)]
        public DoubleParameter NoiseReductionMinimumMultiplexing;

        [IntegerParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "100", DisplayName = "Absolute Minimum Fragment Intensity", Description = "Only consider fragments whose intensity is above this this threshold.", IsAdvanced = true, IsHidden = false, Position = 45)]
        public IntegerParameter NoiseReductionAbsoluteMinimumFragmentIntensity;

        [BooleanParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "true", Description = "Remove Low MZ Interferences", DisplayName = "Remove Low MZ Interferences", IsAdvanced = true, IsHidden = true, Position = 46)]
        public BooleanParameter NoiseReductionRemoveLowMzInterferences;

        [IntegerParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "100", DisplayName = "Window Size Below", Description = "Used with Fragments Per Window Size Below parameter to determine the maximum number of fragments for a given m/z window below 2000 m/z. Window Size Below determines the m/z window size. Fragments Per Window Size Below determines the maximum number of fragments by intensity to keep within that window. The rest are removed.", IsAdvanced = true, IsHidden = false, Position = 47)]
        public IntegerParameter NoiseReductionWindowSizeSmall;

        [IntegerParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "100", DisplayName = "Window Size Large", Description = "Used with Fragments Per Window Size Above parameter to determine the maximum number of fragments for a given m/z window Above 2000 m/z. Window Size Above determines the m/z window size. Fragments Per Window Size Above determines the maximum number of fragments by intensity to keep within that window. The rest are removed.", IsAdvanced = true, IsHidden = false, Position = 48)]
        public IntegerParameter NoiseReductionWindowSizeLarge;

        [IntegerParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "3", DisplayName = "Fragments Per Window Size Below", Description = "Used with Window Size Below parameter to determine the maximum number of fragments for a given m/z window below 2000 m/z. Window Size Below determines the m/z window size. Fragments Per Window Size Below determines the maximum number of fragments in that window. The most intense xtract fragments are kept. The rest are removed.", IsAdvanced = true, IsHidden = false, Position = 49)]
        public IntegerParameter NoiseReductionTopNSmall;

        [IntegerParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "5", DisplayName = "Fragments Per Window Size Above", Description = "Used with Window Size Above parameter to determine the maximum number of fragments for a given m/z window above 2000 m/z. Window Size Above determines the m/z window size. Fragments Per Window Size Above determines the maximum number of fragments in that window. The most intense xtract fragments are kept. The rest are removed.", IsAdvanced = true, IsHidden = false, Position = 50)]
        public IntegerParameter NoiseReductionTopNLarge;

        [IntegerParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "4", DisplayName = "Minimum Fragment Count", Description = "Only consider experiments with at least this number of fragments. Experiments with fewer fragments are not searched.", IsAdvanced = true, IsHidden = false, Position = 51)]
        public IntegerParameter NoiseReductionMinimumFragmentCount;

        [IntegerParameter(Category = "5. Noise Reduction Parameters", DefaultValue = "3", DisplayName = "Number of Precursors Per Experiment", Description = "Maximum number of precursors for a given experiment. If more that maximum are returned from Xtract, lower intensity precursors will not be considered.", IsAdvanced = true, IsHidden = false, Position = 52)]
        public IntegerParameter NoiseReductionNPrecursorCount;

        #endregion
        #region Experiment Partition Parameters

        /// <summary>
        /// When true, FinalizeMassSpectrumAndAddToCollectionForSearch emits one cloned spectrum per
        /// precursor monoisotopic mass instead of one spectrum carrying all of them.
        /// </summary>
        [BooleanParameter(Category = "6. Experiment Partition Parameters", DefaultValue = "true", DisplayName = "Partition Experiments by Precursor", Description = "Decision whether or not to create an experiment for every precursor.", IsAdvanced = true, IsHidden = false, Position = 53)]
        public BooleanParameter ShouldPartition;

        #endregion
        /// <summary>
        /// Set once a spectrum of that MS order is seen and never reset, so AreMs1Ms2Present checks
        /// every batch so far, not only the current one.
        /// </summary>
        private bool _ms1Present;
        private bool _ms2Present;
        /// <summary>
        /// Set only while the first batch is handled; when true, precursor deconvolution is
        /// skipped, results are sent with a warning and the final pass in OnParentNodeFinished does
        /// not run.
        /// </summary>
        private bool _singleProtein;

        /// <summary>
        /// Both factors multiply centroid positions: a lowest peak at 1000 and a highest at 20000
        /// give header bounds of 950 and 19000.
        /// </summary>
        private const double _massSpectrumHeaderLowPositionPadding = 0.95;
        private const double _massSpectrumHeaderHighPositionPadding = 0.95;

        /// <summary>
        /// Proton mass in daltons, added to each neutral deconvoluted mass so that peaks are stored
        /// as singly protonated positions.
        /// </summary>
        private const double _proton = 1.007276466;

        #endregion

        #region CONSTRUCTORS

        protected CrawlerNodeBase()
        { }

        #endregion

        /// <summary>
        /// Receives each batch from the parent node, processes it together with held-over spectra
        /// and passes the result to AreMs1Ms2Present for sending. Any exception is logged as an
        /// error and rethrown.
        /// </summary>
        public void OnResultsSent(IProcessingNode sender, MassSpectrumCollection spectra)
        {
            // A first batch holding exactly one spectrum marks the run as single-protein.
            if (spectra.Count == 1 && _firstBatch)
            {
                _singleProtein = true;
            }

            if (spectra.Count == 2 && _firstBatch)
            {
                // Two first-batch spectra that share their first scan number count as one scan,
                // and only the first of them is processed.
                if (spectra[0].Header.ScanNumbers[0] == spectra[1].Header.ScanNumbers[0])
                {
                    _singleProtein = true;
                    spectra = new MassSpectrumCollection {spectra[0]};
                }
            }
            // Cleared after the checks above, so later batches of one or two spectra never switch
            // the mode.
            _firstBatch = false;
            try
            {
                // An empty batch is neither processed nor sent.
                if (spectra.Count > 0)
                {
                    var spectrumCollection = ProcessSpectra(spectra, false);
                    AreMs1Ms2Present(spectrumCollection);
                }
            }
            catch (Exception err)
            {
                SendAndLogErrorMessage("Error: " + err.Message, true);
                throw;
            }
        }


        /// <summary>
        /// Runs after the parent's last batch: the spectra still held back are processed once more
        /// with isFinal set to true. In single-protein mode this pass is skipped.
        /// </summary>
        public override void OnParentNodeFinished(IProcessingNode sender, ResultsArguments eventArgs)
        {
            if (!_singleProtein)
            {
                try
                {
                    if (allSpectraSent.Count > 0)
                    {
                        var lastBatch = new MassSpectrumCollection();
                        lastBatch.AddRange(allSpectraSent);
                        var spectrumCollection = ProcessSpectra(lastBatch, true);
                        AreMs1Ms2Present(spectrumCollection);
                    }
                }
                catch (Exception err)
                {
                    SendAndLogErrorMessage("Error: " + err.Message, true);
                    throw;
                }
            }
            // The finished event is fired in both modes, even when nothing was left to process.
            FireProcessingFinishedEvent(new ResultsArguments(new[] { "http://thermo.magellan.com/owl/DataTypes/MSnSpectra" }));

        }

        /// <summary>
        /// Spectra carried between batches: ProcessSpectra appends each new batch here, and
        /// SaveSpectraForNextGrouping trims it to spectra at or after the scan number the grouper
        /// returned.
        /// </summary>
        private readonly ICollection<MassSpectrum> allSpectraSent = new Collection<MassSpectrum>();
        /// <summary>
        /// Scan number returned by the previous grouping call and handed to the next one; it is
        /// Int32.MaxValue before the first grouping.
        /// </summary>
        private int _firstMs1ScanNumber = Int32.MaxValue;
        private bool _firstBatch = true;

        /// <summary>
        /// Builds a reader over all held spectra, groups them into targets, trims the held set for
        /// the next call, then deconvolutes every target. The output is sorted by spectrum ID
        /// because the parallel build returns spectra in no fixed order.
        /// </summary>
        private MassSpectrumCollection ProcessSpectra(MassSpectrumCollection spectra, bool isFinal)
        {

            var reader = new SpectrumInstrumentDataFileReader();
            foreach (var massSpectrum in spectra)
            {
                // Once both flags are set, the MS order checks are skipped for the remaining
                // spectra.
                if (!_ms1Present || !_ms2Present)
                {
                    if (massSpectrum.ScanEvent.MSOrder == MSOrderType.Ms)
                    {
                        _ms1Present = true;
                    }

                    if (massSpectrum.ScanEvent.MSOrder == MSOrderType.Ms2)
                    {
                        _ms2Present = true;
                    }
                }
                allSpectraSent.Add(massSpectrum);
            }

            // The reader receives the full held set, leftovers plus this batch, not only the new
            // spectra.
            reader.AddSpectra(allSpectraSent);
            var dataFile = DataFile.CreateFromFileReader("Crawler Input", "Crawler Input", "Crawler", reader);

            // Item1 holds the targets; Item2 is the scan number stored for the next call and used
            // as the cut-off for held spectra.
            var targetsAndLastMs1ScanNumber = new PrecursorGrouperMultipleBatches().GetPrecursorGroups(reader, dataFile, MzTolerance.Value, RetentionTimeToleranceInMin.Value, firstSpectra, isFinal, _firstMs1ScanNumber);

            var targets = targetsAndLastMs1ScanNumber.Item1.OrderBy(p => p.Id).ToList();
            _firstMs1ScanNumber = targetsAndLastMs1ScanNumber.Item2;

            // Runs after grouping and replaces the contents of allSpectraSent with the spectra at
            // or after the returned scan number.
            SaveSpectraForNextGrouping(allSpectraSent, targetsAndLastMs1ScanNumber.Item2);

            // One attribute object per batch, shared by all targets of that batch.
            var fragmentationAttributes = GetFragmentXtractAttributes();

            var spectrumCollection = BuildSpectrumCollection(targets, reader, fragmentationAttributes);
            reader = null;

            // Sorting restores a fixed order, since the ConcurrentBag returned below keeps none.
            var orderedCollection = spectrumCollection.OrderBy(x => x.Header.SpectrumID);

            return new MassSpectrumCollection(orderedCollection);
        }

        private bool firstSpectra = true;

        /// <summary>
        /// Deconvolutes every target into spectra and drops any spectrum left without peak
        /// centroids. A ConcurrentBag collects the results because the parallel branch adds from
        /// several threads at once.
        /// </summary>
        private ConcurrentBag<MassSpectrum> BuildSpectrumCollection(List<Target> targets, SpectrumInstrumentDataFileReader reader, XtractAttribute fragmentationAttributes)
        {
            var options = ProteomeDiscovererUtility.GetParallelOptions(MultithreadingOptionsParameter.Value);
            var spectrumCollection = new ConcurrentBag<MassSpectrum>();

            var message = "cRAWling " + targets.Count + " targets";
            var done = 0;
            if (options.MaxDegreeOfParallelism == 1)
            {
                for (var i = 0; i < targets.Count; i++)
                {
                    foreach (var spectrum in CreateMassSpectrumCollection(targets[i], reader, fragmentationAttributes))
                    {
                        if (spectrum.PeakCentroids.Count == 0)
                        {
                            continue;
                        }
                        spectrumCollection.Add(spectrum);
                    }
                    // Progress is reported on every tenth completed target; with 35 targets the
                    // reports give 10/35, 20/35 and 30/35, about 0.29, 0.57 and 0.86.
                    if (++done % 10 == 0)
                    {
                        ReportSingleStepProgress((double)done / targets.Count, message);
                    }
                }
            }
            else
            {
                var reader2 = reader;
                // Each target is handled on its own, sharing only the reader, the attributes and
                // the result bag.
                Parallel.ForEach(targets, options, target =>
                {
                    foreach (var spectrum in CreateMassSpectrumCollection(target, reader2, fragmentationAttributes))
                    {
                        if (spectrum.PeakCentroids.Count == 0)
                        {
                            continue;
                        }
                        spectrumCollection.Add(spectrum);
                    }
                    if (++done % 10 == 0)
                    {
                        ReportSingleStepProgress((double)done / targets.Count, message);
                    }

                });
            }
            reader = null;

            return spectrumCollection;
        }

        /// <summary>
        /// For each MS2 group of the target, builds one spectrum from averaged, deconvoluted
        /// fragments, adds precursor masses and finalizes it; finalizing may add zero, one or
        /// several spectra to the collection.
        /// </summary>
        private Collection<MassSpectrum> CreateMassSpectrumCollection(Target target, SpectrumInstrumentDataFileReader reader, XtractAttribute fragmentationAttributes)
        {
            var collection = new Collection<MassSpectrum>();

            // One averager serves both fragment and precursor averaging within this target.
            var averager = new DiscovererAverager(5);

            foreach (var fragmentSpectrum in target.GetSpectraByLevel(2))
            {
                var massSpectrum = new MassSpectrum();

                ProcessFragments(massSpectrum, averager, reader, fragmentSpectrum, fragmentationAttributes, _proton);
                // A spectrum with no fragment masses is added as it is and skips the precursor and
                // finalize steps, which read its first and last centroid; BuildSpectrumCollection
                // then drops it.
                if (massSpectrum.PeakCentroids.Count == 0)
                {
                    collection.Add(massSpectrum);
                    continue;
                }

                // Both reads return the spectrum at the first scan index of the fragment group; it
                // supplies the isolation mass and is passed on as firstSpectrum.
                var isolationMassSpectrum = reader.GetSpectrum(fragmentSpectrum.ScanHeaders.First().ScanIndex);
                var firstMS1 = reader.GetSpectrum(fragmentSpectrum.ScanHeaders.First().ScanIndex);

                ProcessPrecursors(massSpectrum, averager, reader, fragmentSpectrum, target, firstMS1, _proton);

                FinalizeMassSpectrumAndAddToCollectionForSearch(massSpectrum, fragmentSpectrum, isolationMassSpectrum.ScanEvent.IsolationMass, collection, reader);
            }
            return collection;
        }

        /// <summary>
        /// Averages the centroid data of all scans in the fragment group and deconvolutes it. Each
        /// mass is stored as a charge-1 centroid at mass plus proton, in ascending mass order,
        /// which the finalize step needs for its low and high bounds. A neutral mass of 10000.0,
        /// for example, becomes a centroid at 10001.007276466.
        /// </summary>
        private void ProcessFragments(MassSpectrum massSpectrum, IAverager averager, SpectrumInstrumentDataFileReader reader, ISpectrumSummary fragmentSpectrum, XtractAttribute fragmentationAttributes, double proton)
        {
            var fragmentSpectrumData = averager.AverageCentroid(reader, fragmentSpectrum.ScanHeaders.Select(x => x.ScanIndex));

            var deconvolutedFragmentMasses = GetDeconvolutedFragmentMasses(fragmentSpectrumData, fragmentationAttributes);

            foreach (var inferredMass in deconvolutedFragmentMasses.OrderBy(i => i.Mass))
            {
                massSpectrum.PeakCentroids.Add(new MassCentroid(inferredMass.Mass + proton, inferredMass.Intensity, 1));
            }

            // Identifiers of every contributing scan are copied onto the new header, so the
            // averaged spectrum lists all its source scans.
            foreach (var spectrumIdentifier in fragmentSpectrum.ScanHeaders.Select(x => x.ScanIndex).Select(index => reader.GetSpectrum(index).Header.SpectrumIdentifiers))
            {
                foreach (var spectrumIdentifierElement in spectrumIdentifier)
                {
                    massSpectrum.Header.SpectrumIdentifiers.Add(spectrumIdentifierElement);
                }
            }
        }

        /// <summary>
        /// Copies the precursor and scan event from the first fragment scan. It then replaces the
        /// precursor's monoisotopic centroids with deconvoluted MS1 masses, most intense first,
        /// each stored as mass plus proton.
        /// </summary>
        private void ProcessPrecursors(MassSpectrum massSpectrum, IAverager averager, SpectrumInstrumentDataFileReader reader, ISpectrumSummary fragmentSpectrum, Target target, MassSpectrum firstSpectrum, double proton)
        {
            ISpectrumSummary precursorSummary = new SpectrumSummary();
            var isolationMassSpectrum = reader.GetSpectrum(fragmentSpectrum.ScanHeaders.First().ScanIndex);

            massSpectrum.Precursor = isolationMassSpectrum.Precursor.Clone();
            massSpectrum.ScanEvent = isolationMassSpectrum.ScanEvent.Clone();

            // Cleared so that copied instrument centroids never mix with deconvoluted masses.
            massSpectrum.Precursor.MonoisotopicPeakCentroids.Clear();

            if (!_singleProtein)
            {
                // Single needs the target to carry exactly one MS1 summary and throws otherwise.
                precursorSummary = target.GetSpectraByLevel(1).Single();

                var deconvolutedPrecursorMasses = GetDeconvolutedPrecursorMasses(reader, precursorSummary, firstSpectrum, averager);

                foreach (var inferredMass in deconvolutedPrecursorMasses.OrderByDescending(o => o.Intensity))
                {
                    massSpectrum.Precursor.MonoisotopicPeakCentroids.Add(new MassCentroid(inferredMass.Mass + proton, inferredMass.Intensity, 1));
                }
            }

            // Falls back to the instrument's singly charged precursor mass when deconvolution gave
            // nothing or was skipped in single-protein mode; after this the precursor holds at
            // least one centroid.
            if (massSpectrum.Precursor.MonoisotopicPeakCentroids.Count == 0)
            {
                var massCentroid = new MassCentroid { Position = isolationMassSpectrum.Precursor.SinglyChargedMass.Mass };
                massSpectrum.Precursor.MonoisotopicPeakCentroids.Add(massCentroid);
            }

            // Adds identifiers of the precursor scans, skipping any scan index already listed
            // among the precursor header's scan numbers.
            foreach (var scanIndex in precursorSummary.ScanHeaders.Select(x => x.ScanIndex))
            {
                foreach (var spectrumIdentifierElement in reader.GetSpectrum(scanIndex).Header.SpectrumIdentifiers)
                {
                    if (!massSpectrum.Precursor.Header.ScanNumbers.Contains(scanIndex))
                    {
                        massSpectrum.Precursor.Header.SpectrumIdentifiers.Add(spectrumIdentifierElement);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the header, activation and isolation fields, then keeps the spectrum only if it
        /// passes the target filter, has a precursor and has at least one precursor mass. With
        /// partitioning, one clone per precursor mass is added. Without it, the spectrum itself is
        /// added, with its first precursor mass as the singly charged mass.
        /// </summary>
        private void FinalizeMassSpectrumAndAddToCollectionForSearch(MassSpectrum massSpectrum, ISpectrumSummary fragmentSpectrum, double isolationMass, Collection<MassSpectrum> massSpectrumCollection, SpectrumInstrumentDataFileReader reader)
        {
            // A fragmentation method name that is not recognised throws here.
            massSpectrum.ScanEvent.ActivationTypes = ConvertToActivationType(fragmentSpectrum.FragmentationMethodId);
            massSpectrum.Precursor.Charge = (massSpectrum.Precursor.InstrumentDeterminedCharge);
            // Low and high bounds come from the first and last centroids, which ProcessFragments
            // sorted by mass; a spectrum without centroids would throw here.
            massSpectrum.Header.LowPosition = _massSpectrumHeaderLowPositionPadding * massSpectrum.PeakCentroids[0].Position;
            massSpectrum.Header.HighPosition = _massSpectrumHeaderHighPositionPadding * massSpectrum.PeakCentroids[massSpectrum.PeakCentroids.Count - 1].Position;
            massSpectrum.Header.Persisted = false;

            var basePeak = SpectrumHelper.FindBasePeak(massSpectrum);

            massSpectrum.Header.BasePeakPosition = basePeak.Position;
            massSpectrum.Header.BasePeakIntensity = basePeak.Intensity;
            massSpectrum.Header.TotalIntensity = SpectrumHelper.RetrieveTotalIntensity(massSpectrum);
            massSpectrum.ScanEvent.IsolationMass = isolationMass;

            if (ShouldAddMassSpectrum(massSpectrum) && massSpectrum.HasPrecursor && massSpectrum.Precursor.MonoisotopicPeakCentroids.Count != 0)
            {

                if (ShouldPartition.Value)
                {
                    foreach (var massCentroid in massSpectrum.Precursor.MonoisotopicPeakCentroids)
                    {
                        // Charge is precursor mass over precursor base-peak m/z: a centroid at
                        // 10001.007276466 with a base peak at 1001.007276466 gives 10001.007276466
                        // / 1000.0 = 10.001, within 0.01 of 10, so the charge becomes 10.
                        double calcz = ConvertMassMZToCharge(massCentroid.Position, massSpectrum.Precursor.Header.BasePeakPosition);
                        if (Math.Abs(calcz - Math.Round(calcz)) <= 0.01)
                        {
                            // Set on the source spectrum before cloning, so the clone inherits it;
                            // a result that is not near a whole number leaves the previous charge
                            // in place.
                            massSpectrum.Precursor.Charge = (short)Math.Round(calcz);
                        }
                        // Each clone keeps only its own precursor centroid; its singly charged
                        // mass and intensity are set from that centroid after InitializeSpectrum
                        // runs.
                        MassSpectrum tempMassSpectrum = massSpectrum.Clone();

                        tempMassSpectrum.Precursor.MonoisotopicPeakCentroids.Clear();
                        tempMassSpectrum.Precursor.MonoisotopicPeakCentroids.Add(massCentroid);
                        ProcessingServices.SpectrumProcessingService.InitializeSpectrum(this, tempMassSpectrum);
                        tempMassSpectrum.Precursor.SinglyChargedMass = new MassValue(massCentroid.Position);
                        tempMassSpectrum.Precursor.Intensity = massCentroid.Intensity;

                        if (_singleProtein)
                        {
                            massSpectrum.ScanEvent.MassAnalyzer = massSpectrum.ScanEvent.MassAnalyzer;

                        }
                        else
                        {
                            massSpectrum.ScanEvent.MassAnalyzer = (reader.GetSpectrum(fragmentSpectrum.ScanHeaders.First().ScanIndex)).Precursor.ScanEvent.MassAnalyzer;
                        }
                        massSpectrumCollection.Add(tempMassSpectrum);
                    }
                }
                else
                {
                    // Total intensity is recomputed, and the first precursor centroid becomes the
                    // singly charged mass. That centroid is the most intense deconvoluted mass
                    // unless the fallback mass was used.
                    massSpectrum.Header.TotalIntensity = SpectrumHelper.RetrieveTotalIntensity(massSpectrum);
                    massSpectrum.Precursor.SinglyChargedMass = new MassValue(massSpectrum.Precursor.MonoisotopicPeakCentroids.First().Position);
                    ProcessingServices.SpectrumProcessingService.InitializeSpectrum(this, massSpectrum);

                    if (_singleProtein)
                    {
                        massSpectrum.ScanEvent.MassAnalyzer = massSpectrum.ScanEvent.MassAnalyzer;
                    }
                    else
                    {
                        massSpectrum.ScanEvent.MassAnalyzer = (reader.GetSpectrum(fragmentSpectrum.ScanHeaders.First().ScanIndex)).Precursor.ScanEvent.MassAnalyzer;
                    }


                    massSpectrumCollection.Add(massSpectrum);
                }
            }
        }

        /// <summary>
        /// Divides a mass by the m/z minus one proton; for example, 20000 at m/z 2001.007276466
        /// gives 20000 / 2000.0 = 10.0.
        /// </summary>
        private double ConvertMassMZToCharge(double mass, double mz)
        {
            return mass / (mz - _proton);
        }

        /// <summary>
        /// Returns the target unchanged when it passes the data-reduction filters and null when it
        /// does not; exceptions are written to the console and rethrown.
        /// </summary>
        private Target FilterTarget(Target target, DataReductionParameters parameters)
        {
            try
            {
                var massSpectrumFilter = new InstrumentDataReduction(parameters);

                var dummyTarget = Target.CreateDummyTarget(target.Id, target.Mz);

                dummyTarget.Comment = target.Comment;

                return massSpectrumFilter.TargetPassesFilters(target) ? target : null;
            }
            catch (Exception err)
            {
                Console.WriteLine("ERROR2: {0}", err.Message);
                throw;
            }
        }

        /// <summary>
        /// Sets a profile TOF resolution distribution on the batch-wide attributes and runs Xtract
        /// on fragment data, with noise reduction only when it is enabled.
        /// </summary>
        private IEnumerable<InferredMass> GetDeconvolutedFragmentMasses(ICentroidSpectrum fragmentSpectrumData, XtractAttribute fragmentationAttributes)
        {
            var dataReductionParameters = GetDataReductionParameters();
            fragmentationAttributes.ResolutionDistribution = ResolutionDistribution.ProfileTof;

            return RunXtract(fragmentSpectrumData, fragmentationAttributes, false, false, ImplementNoiseReduction.Value, dataReductionParameters, MonoIsotopicMassOnly.Value);
        }

        /// <summary>
        /// Converts each centroid into a five-value row (m/z, intensity, resolution, noise,
        /// baseline) for the Xtractor, deconvolutes, and reads each result row back as mass then
        /// intensity. When noise reduction is requested, the list is filtered as precursors or
        /// fragments.
        /// </summary>
        protected ICollection<InferredMass> RunXtract(ICentroidSpectrum data, XtractAttribute attributes,
                                                    bool isPrecursor, bool usingReSpect, bool implementNoiseReduction, DataReductionParameters dataReductionParameters,
                                                    bool monoIsotopicMassOnly = true)
        {
            var spectrumData = data.GetFullCentroidData();

            var xtData = new ArrayList();

            for (var i = 0; i < spectrumData.Length; ++i)
            {
                var peak = new[] { spectrumData.Mz[i], spectrumData.Intensity[i], spectrumData.Resolution[i], spectrumData.Noise[i], spectrumData.Baseline[i] };
                xtData.Add(peak);
            }

            var dcXtract = new ThermoFisher.CommonCore.Xtraction.Xtractor { Attributes = attributes };
            dcXtract.SetCentroidSpectrum(xtData, SpectrumContentType.Precursor);
            dcXtract.Deconvolute();
            var results = dcXtract.GetDeconvolutedSpectrum(SpectrumContentType.Label, monoIsotopicMassOnly);


            var masses = new Collection<InferredMass>();

            foreach (double[] xtMass in results)
            {
                var inferredMass = new InferredMass { Mass = xtMass[0], Intensity = xtMass[1] };
                masses.Add(inferredMass);
            }

            return implementNoiseReduction ? FilterInferredMasses(masses, isPrecursor, usingReSpect, dataReductionParameters) : masses;
        }

        /// <summary>
        /// The collection passed in is also the return value; the filter calls get it directly and
        /// give back no result of their own. Precursors use the subclass's mass type, and fragments
        /// always use monoisotopic.
        /// </summary>
        protected ICollection<InferredMass> FilterInferredMasses(ICollection<InferredMass> inferredMasses, bool isPrecursor, bool usingReSpect, DataReductionParameters dataReductionParameters)
        {

            var massSpectrumFilter = new InstrumentDataReduction(dataReductionParameters);

            try
            {
                if (isPrecursor)
                {
                    massSpectrumFilter.FilterPrecursors(inferredMasses, GetPrecursorMassType());
                }
                else
                {
                    massSpectrumFilter.FilterFragments(inferredMasses, MassType.Monoisotopic);
                }
                return inferredMasses;
            }
            catch (Exception err)
            {
                Console.WriteLine("ERROR2: {0}", err.Message);
                throw;
            }
        }

        /// <summary>
        /// Maps a confidence label to its percentage; any label other than the four listed, null
        /// included, yields 95.
        /// </summary>
        protected int GetNoiseReduction(string noiseReduction)
        {
            if (noiseReduction == "50% Confidence")
            {
                return 50;
            }
            if (noiseReduction == "68% Confidence")
            {
                return 68;
            }
            if (noiseReduction == "95% Confidence")
            {
                return 95;
            }
            return noiseReduction == "99% Confidence" ? 99 : 95;
        }

        /// <summary>
        /// Maps a charge carrier to its symbol; any value other than the three listed falls back to
        /// "H".
        /// </summary>
        protected string GetChargeCarrier(ChargeCarrier chargeCarrier)
        {
            switch (chargeCarrier)
            {
                case ChargeCarrier.HPlus:
                    return "H";
                case ChargeCarrier.TwoHPlus:
                    return "2H";
                case ChargeCarrier.NaPlus:
                    return "Na";
                default:
                    return "H";
            }
        }


        /// <summary>
        /// Supplied by each subclass and called once per MS2 group outside single-protein mode,
        /// with the target's MS1 summary, the first fragment scan and the shared averager; the
        /// neutral masses it returns get a proton added.
        /// </summary>
        protected abstract IEnumerable<InferredMass> GetDeconvolutedPrecursorMasses(IInstrumentDataFileReader fileReader,
                                                                                    ISpectrumSummary precursorSpectrum,
                                                                                    MassSpectrum firstSpectrum,
                                                                                    IAverager averager);

        /// <summary>
        /// Turns a fit fraction into a percentage deviation: 0.44 gives 100 - 44 = 56, and 1.0
        /// gives 0.
        /// </summary>
        protected int GetMaxDeviation(double minimumFit)
        {
            return Convert.ToInt32(100.0 - (100.0 * minimumFit));
        }

        /// <summary>
        /// Mass type used when precursor masses are filtered.
        /// </summary>
        protected abstract MassType GetPrecursorMassType();

        /// <summary>
        /// Builds a new parameter object from the current noise-reduction settings on each call.
        /// </summary>
        protected DataReductionParameters GetDataReductionParameters()
        {
            return new DataReductionParameters
            {
                MinimumPrecursorChargeState = NoiseReductionMinimumPrecursorChargeState.Value,
                MinimumMultiplexing = NoiseReductionMinimumMultiplexing.Value,
                AbsoluteMinimumFragmentIntensity = NoiseReductionAbsoluteMinimumFragmentIntensity.Value,
                RemoveLowMZInterferences = NoiseReductionRemoveLowMzInterferences.Value,
                WindowSizeSmall = NoiseReductionWindowSizeSmall.Value,
                WindowSizeLarge = NoiseReductionWindowSizeLarge.Value,
                TopNSmall = NoiseReductionTopNSmall.Value,
                TopNLarge = NoiseReductionTopNLarge.Value,
                MinimumFragmentCount = NoiseReductionMinimumFragmentCount.Value,
                MaxNumberPrecursorCuttoff = NoiseReductionNPrecursorCount.Value
            };
        }
        /// <summary>
        /// Keeps the held spectra whose first identifier's scan number is at or above the cut-off.
        /// Spectra are gathered first because the source passed in is allSpectraSent itself, which
        /// is cleared before refilling. A spectrum with no identifiers makes First throw.
        /// </summary>
        private void SaveSpectraForNextGrouping(ICollection<MassSpectrum> currentSpectraSent, int firstScanNumber)
        {
            ICollection<MassSpectrum> spectraToKeep = new Collection<MassSpectrum>();
            foreach (var spectrum in currentSpectraSent)
            {
                if (spectrum.Header.SpectrumIdentifiers.First().ScanNumber >= firstScanNumber)
                {
                    spectraToKeep.Add(spectrum);
                }
            }

            allSpectraSent.Clear();
            allSpectraSent.AddRange(spectraToKeep);
        }



        /// <summary>
        /// Decides whether a processed batch is sent: single-protein results always are, after a
        /// warning. Otherwise a batch is sent only once both MS1 and MS2 spectra have been seen,
        /// and before that it is dropped with a warning.
        /// </summary>
        private void AreMs1Ms2Present(MassSpectrumCollection spectra)
        {
            if (_singleProtein)
            {
                SendAndLogWarningMessage("Warning search only contained single MS2 scan");
                SendResults(spectra);
                return;
            }

            if (!_ms1Present || !_ms2Present)
            {
                SendAndLogWarningMessage("Batch did not contain both MS1 and MS2 data");

                return;
            }


            SendResults(spectra);
        }

        /// <summary>
        /// Builds fragment Xtract settings from the node parameters; charge, mass range and
        /// resolution come straight from them, while remainder and minimum fit are converted to
        /// whole percentages.
        /// </summary>
        private XtractAttribute GetFragmentXtractAttributes()
        {
            return new XtractAttribute
            {
                AveragineTableName = string.Empty,
                ThresholdSN = Convert.ToDouble(FragmentationSignalToNoiseThreshold.Value),
                StartCharge = FragmentationBeginCharge.Value,
                EndCharge = FragmentationEndCharge.Value,
                TryCharges = FragmentationTryCharges.Value,
                RemainderThreshold = Convert.ToInt32(FragmentationRemainder.Value * 100.0),
                ResolutionAt400 = Convert.ToInt32(FragmentationResolution400.Value),
                MaxDeviation = GetMaxDeviation(FragmentationMinimumFit.Value),
                StartMass = FragmentationStartMass.Value.MassInU,
                EndMass = FragmentationEndMass.Value.MassInU,
                ResultFileName = null
            };
        }

        /// <summary>
        /// Matches names exactly and case-sensitively; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static ActivationTypes ConvertToActivationType(string fragmentationMethod)
        {
            switch (fragmentationMethod)
            {
                case "CID":
                    return ActivationTypes.CID;
                case "ECD":
                    return ActivationTypes.ECD;
                case "ETD":
                    return ActivationTypes.ETD;
                case "HCD":
                    return ActivationTypes.HCD;
                case "EThcD":
                    return ActivationTypes.EThcD;
                default:
                    throw new ArgumentOutOfRangeException("fragmentationMethod");
            }
        }

        /// <summary>
        /// Wraps the spectrum in a target and applies the noise-reduction filters to it, so true
        /// means the filter accepted the spectrum.
        /// </summary>
        private bool ShouldAddMassSpectrum(MassSpectrum massSpectrum)
        {
            var parameters = GetDataReductionParameters();
            var pdTarget = ProteomeDiscovererUtility.CreateTarget(massSpectrum, "Auto", false);

            var filteredTarget = FilterTarget(pdTarget, parameters);
            if (filteredTarget != null)
            {
                return true;
            }

            return false;
        }
    }
}
