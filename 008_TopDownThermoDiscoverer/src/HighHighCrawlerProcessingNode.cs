/*
 * Turns an isolated precursor into deconvoluted, monoisotopic precursor masses for the cRAWler
 * pipeline. GetDeconvolutedPrecursorMasses reads the isolation window from the first spectrum's
 * scan event, builds Xtract settings from the precursor parameters below via
 * GetPrecursorAttributes, averages the centroids of every precursor scan, and hands the result to
 * RunXtract. GetPrecursorMassType states that these masses are monoisotopic.
 */
using System;
using System.Collections.Generic;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using Thermo.Magellan.BL.Data;
using System.Linq;
using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.Thermo.ProteinDeconvolution;
using Thermo.Magellan.BL.Data.Constants;
using Thermo.Magellan.BL.Processing;
using ThermoFisher.CommonCore.Xtraction;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// A processing node to process spectra.
    /// </summary>
    [LicenseFeature("ProSightPDBase_1_1", Description = "ProSightPD Base license.", ShowIfNotAvailable = true)]
    [ProcessingNode("e62feab4-59b1-41a5-ae20-2197d0198062", "Spectrum Processing",
        "ProSightPD Top Down High/High cRAWler", "Process spectra for search", true, MainVersion = 2, MinorVersion = 4)]
    [LegalInformation(LegalNotice="Protected by U.S. patents: 5,072,115; 5,130,538; 5;581;080\r\nPortions of this were inspired be the THrASH algorithm described in: \r\nHorn, D. M.; Zubarev, R. A. & McLafferty, F. W., \r\nAutomated reduction and interpretation of high resolution electrospray mass spectra of large molecules, \r\nJournal of the American Society for Mass Spectrometry, 2000, 11, 320-332")]
    [ConnectionPointDataContract("IncomingSpectra", "http://thermo.magellan.com/owl/DataTypes/MSnSpectra")]
    [ConnectionPointDataContract("OutgoingSpectra", "http://thermo.magellan.com/owl/DataTypes/MSnSpectra",
        DataTypeAttributes = new[]
        {
            "http://thermo.magellan.com/owl/DataTypes/Decharged", "http://thermo.magellan.com/owl/DataTypes/Deisotoped"
        })]
    public class HighHighCrawlerProcessingNode : CrawlerNodeBase
    {
        // Peaks below this signal-to-noise ratio are not processed; the user may pick 2 to 100,
        // with 3 as the default, and the value is passed to Xtract as ThresholdSN.
        [DoubleParameter(DefaultValue = "3.0", Description = "The minimum S/N value for a peak to be processed.", DisplayName = "S/N Threshold", MinimumValue = "2.0", MaximumValue = "100.0", Position = 3, Category = "2. Precursor Xtract Parameters")]
        public DoubleParameter PrecursorSignalToNoiseThreshold;

        [MassValueParameter(DefaultValue = "200.0 Da", Description = "Lowest m/z value to be considered.", DisplayName = "Lowest m/z", MinimumValue = "0.0 Da", Position = 4, Subset = "Da", Category = "2. Precursor Xtract Parameters")]
        public MassValueParameter PrecursorStartMass;

        [MassValueParameter(DefaultValue = "2000.0 Da", Description = "Highest m/z value to be considered.", DisplayName = "Highest m/z", MinimumValue = "0.0 Da", Position = 5, Subset = "Da", Category = "2. Precursor Xtract Parameters")]
        public MassValueParameter PrecursorEndMass;

        [IntegerParameter(DefaultValue = "1", Description = "The lowest charge to be considered (if set to 0 there will be no lower limit).", DisplayName = "Lowest Charge", MaximumValue = "99", MinimumValue = "1", Position = 6, Category = "2. Precursor Xtract Parameters", IsAdvanced = true)]
        public IntegerParameter PrecursorBeginCharge;

        [IntegerParameter(DefaultValue = "50", Description = "The highest charge to be considered (if set to 0 there will be no upper limit).", DisplayName = "Highest Charge", MaximumValue = "100", MinimumValue = "2", Position = 7, Category = "2. Precursor Xtract Parameters", IsAdvanced = true)]
        public IntegerParameter PrecursorEndCharge;

        [DoubleParameter(DefaultValue = "0.44", Description = "The required accuracy for a pattern fit to be considered as valid.", DisplayName = "Required Fitting Accuracy", MaximumValue = "1.0", MinimumValue = "0.0", Position = 8, Category = "2. Precursor Xtract Parameters", IsAdvanced = true)]
        public DoubleParameter PrecursorMinimumFit;

        // Entered as a fraction from 0 to 1, but GetPrecursorAttributes scales it by 100 into an
        // integer, so the default 0.25 reaches Xtract as 25.
        [DoubleParameter(DefaultValue = "0.25", Description = "Minimum relative remaining intensity of an pattern overlapped by another pattern to be considered.", DisplayName = "Overlapping Remainder", MaximumValue = "1.0", MinimumValue = "0.0", Position = 9, Category = "2. Precursor Xtract Parameters", IsAdvanced = true)]
        public DoubleParameter PrecursorRemainder;

        // Passed to Xtract as an integer after Convert.ToInt32, so the default 100000 stays
        // 100000, while a fractional entry is rounded.
        [DoubleParameter(DefaultValue = "100000", Description = "Automatically calculated for FT or Orbitrap data.", DisplayName = "Resolution@400", MinimumValue = "7000", Position=10, Category = "2. Precursor Xtract Parameters", IsAdvanced = true)]
        public DoubleParameter PrecursorResolution400;

        [BooleanParameter(DefaultValue = "false", Description = "Decision whether or not to try all charges.", DisplayName = "Try Charges", Position = 11, Category = "2. Precursor Xtract Parameters", IsAdvanced = true, IsHidden = true)]
        public BooleanParameter PrecursorTryCharges;

        [BooleanParameter(DefaultValue = "false", Description = "Try those Results with the highest Fit Factor first.", DisplayName = "Fit Order", Position = 12, Category = "2. Precursor Xtract Parameters", IsAdvanced = true, IsHidden = true)]
        public BooleanParameter PrecursorFitOrder;

        // Overrides the base node's precursor step and returns the masses exactly as RunXtract
        // yields them, with no further filtering here.
        protected override IEnumerable<InferredMass> GetDeconvolutedPrecursorMasses(IInstrumentDataFileReader fileReader,
           ISpectrumSummary precursorSpectrum, MassSpectrum firstSpectrum, IAverager averager)
        {
            // The isolation settings come from the first spectrum only, so any other spectra in
            // the group are assumed to share this window.
            double isolationMass = firstSpectrum.ScanEvent.IsolationMass;
            double isolationWidth = firstSpectrum.ScanEvent.IsolationWidth;

            // The full isolation width is applied on each side of the isolation mass, so a mass of
            // 800 with a width of 3 searches 797 to 803.
            XtractAttribute attributes = GetPrecursorAttributes(isolationMass, isolationWidth);

            // Every scan listed in the precursor summary's headers is averaged into a single
            // centroid spectrum, which is all that Xtract sees.
            ICentroidSpectrum spectrum = averager.AverageCentroid(fileReader, from x in precursorSpectrum.ScanHeaders select x.ScanIndex);
            DataReductionParameters dataReductionParameters = this.GetDataReductionParameters();

            // Noise reduction and monoisotopic-only output follow the node's
            // ImplementNoiseReduction and MonoIsotopicMassOnly settings, while the two literal
            // flags stay the same for every call.
            return RunXtract(spectrum, attributes, true, false, ImplementNoiseReduction.Value, dataReductionParameters, this.MonoIsotopicMassOnly.Value);
        }

        protected override MassType GetPrecursorMassType()
        {
            // Xtract deisotopes the precursor peaks, so the masses it reports are treated as
            // monoisotopic rather than average.
            return MassType.Monoisotopic;
        }

        /// <summary>
        /// Gets the Xtract attributes.
        /// </summary>
        /// <param name="isolationMass">The precursor isolation mass.</param>
        /// <param name="isolationWidth">The precursor isolation width.</param>
        /// <returns>The Xtract attributes.</returns>
        private XtractAttribute GetPrecursorAttributes(double isolationMass, double isolationWidth)
        {
            // Charge limits, charge trying, resolution and signal-to-noise come straight from the
            // parameters, but the mass window comes from the scan's isolation. The fit accuracy is
            // not passed as is; it becomes MaxDeviation through GetMaxDeviation.
            XtractAttribute attributes = new XtractAttribute
            {
                AveragineTableName = string.Empty,
                ThresholdSN = Convert.ToDouble(this.PrecursorSignalToNoiseThreshold.Value),
                StartCharge = this.PrecursorBeginCharge.Value,
                EndCharge = this.PrecursorEndCharge.Value,
                TryCharges = this.PrecursorTryCharges.Value,
                RemainderThreshold = Convert.ToInt32(this.PrecursorRemainder.Value * 100),
                ResolutionAt400 = Convert.ToInt32(this.PrecursorResolution400.Value),
                MaxDeviation = this.GetMaxDeviation(this.PrecursorMinimumFit.Value),
                StartMass = isolationMass - isolationWidth,
                EndMass = isolationMass + isolationWidth,
                ResultFileName = null
            };
            // A new attribute object is built on each call, so one scan's window never carries
            // over into the next.
            return attributes;
        }
    }
}
