/*
 * Keeps only spectra with both high mass accuracy and high resolution, then deconvolutes each one
 * in parallel and rebuilds it as a list of singly charged peaks. Each spectrum gets its own
 * Xtractor, configured from the node parameters. Its centroids are packed into five-element double
 * arrays, deconvoluted, sorted by mass, shifted by one proton mass and wrapped in a new spectrum
 * with a cloned scan event, precursor and header. Results collect in a concurrent bag, and a
 * counter shared by all iterations drives progress reports every 100 spectra. Spectra that fail
 * deconvolution or yield no peaks are dropped, and the output is reordered by spectrum ID.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.BL.Processing.Interfaces.Attributes;
using Thermo.Magellan.MassSpec;
using ThermoFisher.CommonCore.Xtraction;

namespace TopDown.Thermo.Discoverer
{
    [ProcessingNode("7ded57f9-ef61-43d0-978d-09bf13822d56", Category = "Spectrum Processing",
        DisplayName = "Parallel Xtract", MainVersion = 2, MinorVersion = 4,
        Description = "Transform spectra to contain only singly charged ions")]
    [LegalInformation(LegalNotice = @"Protected by U.S. patents: 5,072,115; 5,130,538; 5;581;080
Portions of this were inspired be the THrASH algorithm described in: 
Horn, D. M.; Zubarev, R. A. & McLafferty, F. W., 
Automated reduction and interpretation of high resolution electrospray mass spectra of large molecules, 
Journal of the American Society for Mass Spectrometry, 2000, 11, 320-332")]
    [ConnectionPointDataContract("IncomingSpectra", "http://thermo.magellan.com/owl/DataTypes/MSnSpectra")]
    [ConnectionPointDataContract("OutgoingSpectra", "http://thermo.magellan.com/owl/DataTypes/MSnSpectra",
        DataTypeAttributes = new[] {
            "http://thermo.magellan.com/owl/DataTypes/Decharged",
            "http://thermo.magellan.com/owl/DataTypes/Deisotoped"})]

    public class ParallelXtractSpectrumProcessingNode : SpectrumProcessingNode
    {
        // Passed to the Xtractor through Convert.ToInt32, which rounds to the nearest integer with
        // ties to even, so 3.5 becomes 4 and 2.5 becomes 2.
        [DoubleParameter(Category = "1. Input Data", DisplayName = "S/N Threshold",
            Description = "The minimum S/N value for a peak to be processed.",
            DefaultValue = "3.0", MinimumValue = "0.0", Position = 1)]
        public DoubleParameter SignalToNoiseThreshold;

        [MassValueParameter(Category = "1. Input Data", DisplayName = "Lowest m/z",
            Description = "Lowest m/z value to be considered.", Subset = "Da",
            DefaultValue = "200.0 Da", MinimumValue = "0.0 Da", Position = 2)]
        public MassValueParameter StartMass;

        [MassValueParameter(Category = "1. Input Data", DisplayName = "Highest m/z",
            Description = "Highest m/z value to be considered.", Subset = "Da",
            DefaultValue = "2000.0 Da", MinimumValue = "0.0 Da", Position = 3)]
        public MassValueParameter EndMass;

        [IntegerParameter(Category = "1. Input Data", DisplayName = "Lowest Charge",
            Description = "The lowest charge to be considered (if set to 0 there will be no lower limit).",
            DefaultValue = "1", MinimumValue = "0", MaximumValue = "100", IsAdvanced = true, Position = 4)]
        public IntegerParameter BeginCharge;

        [IntegerParameter(Category = "1. Input Data", DisplayName = "Highest Charge",
            Description = "The highest charge to be considered (if set to 0 there will be no upper limit).",
            DefaultValue = "20", MinimumValue = "0", MaximumValue = "100", IsAdvanced = true, Position = 5)]
        public IntegerParameter EndCharge;

        // Not passed directly; ConvertFitFactor turns it into a maximum deviation of 100 - 100 *
        // fit, so the default 0.44 becomes 56.
        [DoubleParameter(Category = "1. Input Data", DisplayName = "Required Fitting Accuracy",
            Description = "The required accuracy for a pattern fit to be considered as valid.",
            DefaultValue = "0.44", MinimumValue = "0.0", MaximumValue = "1.0", IsAdvanced = true, Position = 6)]
        public DoubleParameter MinimumFit;

        // Scaled to a whole percentage before it reaches the Xtractor, so the default 0.25 becomes
        // a remainder threshold of 25.
        [DoubleParameter(Category = "1. Input Data", DisplayName = "Overlapping Remainder",
            Description = "Minimum relative remaining intensity of an pattern overlapped by another pattern to be considered.",
            DefaultValue = "0.25", MinimumValue = "0.0", MaximumValue = "1.0", IsAdvanced = true, Position = 7)]
        public DoubleParameter Remainder;

        [DoubleParameter(Category = "1. Input Data", DisplayName = "Resolution@400",
            Description = "Resolution at m/z 400 (automatically calculated for FT or Orbitrap data).",
            DefaultValue = "100000", MinimumValue = "7000", IsAdvanced = true, Position = 8)]
        public DoubleParameter Resolution400;

        [BooleanParameter(Category = "1. Input Data", DisplayName = "Try Charges",
            Description = "Decision wether or not to try through all charges",
            DefaultValue = "false", Position = 9, IsAdvanced = true, IsHidden = true)]
        public BooleanParameter TryCharges;

        [BooleanParameter(Category = "1. Input Data", DisplayName = "Fit Order",
            Description = "Try those Results with the highest Fit Factor first",
            DefaultValue = "false", Position = 10, IsAdvanced = true, IsHidden = true)]
        public BooleanParameter FitOrder;

        [IntegerParameter(Category = "1. Input Data", DisplayName = "Mix Flag",
            Description = "*** I DON'T KNOW ***",
            DefaultValue = "0", MinimumValue = "0", Position = 11, IsAdvanced = true, IsHidden = true)]
        public IntegerParameter MixFlag;

        // Handed to GetDeconvolutedSpectrum as its second argument when the deconvoluted peaks are
        // read back.
        [BooleanParameter(Category = "1. Input Data", DisplayName = "MonoIsotopic Mass Only",
            Description = "Remove isotopic pattern from spectrum.", DefaultValue = "true", Position = 12)]
        public BooleanParameter MonoIsotopicMassOnly;

        // The chosen label goes to ProteomeDiscovererUtility.GetParallelOptions, which builds the
        // ParallelOptions that bound the Parallel.ForEach below.
        [StringSelectionParameter(
            Category = "2. Multithreading Options",
            DisplayName = "Processing Thread Count",
            Description = "Number of threads to use for Xtract. High = n-1 total logical processors, Medium = n/2 total logical processors, Low 1 logical processor.",
            SelectionValues = new[] { "High", "Medium", "Low" },
            ValueRequired = true,
            Sorted = false,
            IsMultiSelect = false,
            DefaultValue = "High",
            Position = 13,
            IsAdvanced = true)]
        public SimpleSelectionParameter<string> MultithreadingOptionsParameter;

        // Returns a new collection that holds only the spectra that deconvoluted to at least one
        // peak, so the output can be shorter than the input.
        protected override MassSpectrumCollection ProcessSpectra(MassSpectrumCollection spectra)
        {
            ConcurrentBag<MassSpectrum> resultSpectra;
            try
            {
                // A spectrum is kept only if both traits are true; every other spectrum is counted
                // in the message below and then dropped.
                var inputSpectra = spectra.Where(s => s.Traits.IsHighMassAccuracy && s.Traits.IsHighResolution)
                    .ToList();

                // For example, with 10 input spectra and 7 kept, the logged text begins "(3) of 10
                // spectra rejected".
                if (inputSpectra.Count != spectra.Count)
                    SendAndLogMessage(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "({0}) of {1} spectra rejected, because they do not fit the high mass accuracy constraint",
                            spectra.Count - inputSpectra.Count, spectra.Count), true);

                // A ConcurrentBag is used because parallel iterations add to it at the same time;
                // it keeps no order, which is why the result is sorted at the end.
                resultSpectra = new ConcurrentBag<MassSpectrum>();
                var totalCount = inputSpectra.Count;
                var index = 0;
                var message = "Xtracting " + totalCount + " spectra";
                var parallelOptions = ProteomeDiscovererUtility.GetParallelOptions(MultithreadingOptionsParameter.Value);

                Parallel.ForEach(
                    inputSpectra,
                    parallelOptions,
                    inputSpectrum =>
                    {
                        // A new Xtractor per spectrum, so no deconvolution state is shared between
                        // parallel iterations.
                        var xtractor = CreateXtractorInstance();
                        var massList = new ArrayList();
                        foreach (var peak in inputSpectrum.PeakCentroids)
                        {
                            // Element layout is position, intensity, resolution, a noise level and
                            // a zero. The noise is intensity divided by S/N, so intensity 1000 at
                            // S/N 50 gives 20.
                            double[] item =
                            {
                                peak.Position, peak.Intensity, peak.Resolution, 1f/peak.SignalToNoise*peak.Intensity, 0
                            };
                            massList.Add(item);
                        }
                        xtractor.SetCentroidSpectrum(massList, SpectrumContentType.Profile);

                        try
                        {
                            // Deconvolute must run before GetDeconvolutedSpectrum, whose output
                            // replaces massList as the list of peaks to convert.
                            xtractor.Deconvolute();
                            massList = xtractor.GetDeconvolutedSpectrum(
                                SpectrumContentType.Centroid,
                                MonoIsotopicMassOnly.Value);
                        }
                        catch (Exception)
                        {
                            // After logging, the early return skips the counter increment, so a
                            // failed spectrum neither produces output nor advances progress.
                            WriteLogMessage(MessageLevel.Error,
                                            "Unable to deconvolute spectrum {0}",
                                            inputSpectrum.Header.ScanRange);
                            return;
                        }

                        // An empty deconvolution result adds no spectrum, but unlike a failure it
                        // still counts toward progress.
                        if (massList.Count > 0)
                        {
                            var resultSpectrum = new MassSpectrum();
                            // Ascending sort on the first element; the first and last peaks then
                            // hold the lowest and highest positions that the header range uses.
                            massList.Sort(new MassListComparer());

                            foreach (double[] item in massList)
                            {
                                // Each first element is shifted up by one proton mass to give its
                                // singly protonated position, and the second element becomes the
                                // intensity.
                                resultSpectrum.PeakCentroids.Add(
                                    new MassCentroid(item[0] + ProtonMass,
                                                     item[1],
                                                     1,
                                                     0,
                                                     0f));
                            }

                            // Clones keep the new spectrum from sharing objects with the input.
                            // The precursor charge is set to 1 to match the singly charged peaks.
                            resultSpectrum.ScanEvent = inputSpectrum.ScanEvent.Clone();
                            resultSpectrum.Precursor = inputSpectrum.Precursor.Clone();
                            resultSpectrum.Precursor.Charge = 1;
                            resultSpectrum.Header = inputSpectrum.Header.Clone();
                            // The range is padded by 5 percent on each side, so peaks from 1000 to
                            // 5000 give a range of 950 to 5250.
                            resultSpectrum.Header.LowPosition = 0.95 * resultSpectrum.PeakCentroids[0].Position;
                            resultSpectrum.Header.HighPosition = 1.05 * resultSpectrum.PeakCentroids[resultSpectrum.PeakCentroids.Count - 1].Position;
                            resultSpectrum.Header.Persisted = false;

                            // Base peak and total intensity are recomputed from the new peaks,
                            // because the cloned header still holds the input's values.
                            var basePeak = SpectrumHelper.FindBasePeak(resultSpectrum);
                            resultSpectrum.Header.BasePeakPosition = basePeak.Position;
                            resultSpectrum.Header.BasePeakIntensity = basePeak.Intensity;
                            resultSpectrum.Header.TotalIntensity =
                                SpectrumHelper.RetrieveTotalIntensity(resultSpectrum);

                            ProcessingServices.SpectrumProcessingService.InitializeSpectrum(this, resultSpectrum);
                            resultSpectra.Add(resultSpectrum);
                        }

                        // For example, with 250 spectra, progress is reported at 100 and 200 as
                        // 0.4 and 0.8.
                        if ((++index % 100) == 0)
                        {
                            ReportSingleStepProgress((double)index / totalCount, message);
                            ReportTotalProgressByInputFile(1, 1d);
                        }
                    });
            }
            catch (ThreadAbortException)
            {
                // Thread aborts are rethrown at once without logging; other exceptions are logged
                // with the node number before being rethrown.
                throw;
            }
            catch (Exception ex)
            {
                // Exceptions thrown in the loop body outside the inner try reach here wrapped in
                // an AggregateException by Parallel.ForEach.
                NodeLogger.Error(
                    string.Format(CultureInfo.CurrentCulture,
                        "The following exception is raised during the execution of Xtract({0}):",
                        ProcessingNodeNumber), ex);
                throw;
            }

            // Sorting by SpectrumID undoes the arbitrary completion order of the parallel loop.
            return new MassSpectrumCollection(resultSpectra.OrderBy(x => x.Header.SpectrumID));
        }

        // Lets the non-generic ArrayList.Sort order the five-element arrays by their first
        // element, which is the mass.
        private class MassListComparer : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                return Compare(x as double[], y as double[]);
            }

            private static int Compare(double[] x, double[] y)
            {
                return x[0].CompareTo(y[0]);
            }
        }

        // Builds a fresh Xtractor from the current parameter values. The S/N, remainder,
        // resolution and fit values are converted to integers, and the masses are given in u.
        private Xtractor CreateXtractorInstance()
        {
            return new Xtractor
            {
                Attributes = new XtractAttribute
                {
                    AveragineTableName = string.Empty,
                    ThresholdSN = Convert.ToInt32(SignalToNoiseThreshold.Value),
                    StartCharge = BeginCharge.Value,
                    EndCharge = EndCharge.Value,
                    TryCharges = TryCharges.Value,
                    RemainderThreshold = Convert.ToInt32(Remainder.Value*100),
                    ResolutionAt400 = Convert.ToInt32(Resolution400.Value),
                    MaxDeviation = ConvertFitFactor(MinimumFit.Value),
                    StartMass = StartMass.Value.MassInU,
                    EndMass = EndMass.Value.MassInU,
                    ResultFileName = null
                }
            };
        }

        // Computed once for the whole type and added to every deconvoluted mass to form the singly
        // charged position.
        private static readonly double ProtonMass = MolecularMassCalculator.CalculateMonoisotopicMass("H", 1, "");

        // Maps the fit range 0 to 1 onto the deviation range 100 to 0, so 0.0 gives 100, 0.44
        // gives 56 and 1.0 gives 0.
        private static int ConvertFitFactor(double fitFactor)
        {
            return Convert.ToInt32(100d - 100d*fitFactor);
        }
    }
}
