/*
 * Infers precursor masses by running an external ReSpect wrapper executable on averaged precursor
 * profile data. The host fills the public parameter fields from their attributes. RunReSpect
 * copies those fields into a fresh ReSpectParameters object on every call.
 * GetDeconvolutedPrecursorMasses, which overrides a CrawlerNodeBase hook, builds an m/z window
 * around the isolation mass, averages the precursor scans and passes the result to RunReSpect.
 * RunReSpect launches the tool with the node scratch directory and can filter the masses before
 * returning them. GetPrecursorMassType declares the reported masses monoisotopic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Data.Constants;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using Thermo.Magellan.Utilities;
using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.IO;
using TopDown.Thermo.ProteinDeconvolution;

namespace TopDown.Thermo.Discoverer
{
/// <summary>
/// Registers the class as a processing node that takes MSn spectra in and sends MSn spectra out,
/// with the outgoing contract tagged as decharged and deisotoped; the license attribute ties the
/// node to a named license feature.
/// </summary>
[ProcessingNode("28bdacbb-aac7-4cdf-9bbc-5a6bf43d5579", Category = "Spectrum Processing", DisplayName = "ProSightPD Top Down Low/High cRAWler", MainVersion = 2, MinorVersion = 4, Description = "Process spectra for search")]
[LicenseFeature(Feature = "ProSightPDHighMass_1_1", Description = "ProSightPD with ReSpect license.", ShowIfNotAvailable = true)]
[LegalInformation(LegalNotice =
	"Protected by U.S. patents: 5,072,115; 5,130,538; 5;581;080\r\n" +
	"Portions of this were inspired be the THrASH algorithm described in: \r\n" +
	"Horn, D. M.; Zubarev, R. A. & McLafferty, F. W., \r\n" +
	"Automated reduction and interpretation of high resolution electrospray mass spectra of large molecules, \r\n" +
	"Journal of the American Society for Mass Spectrometry, 2000, 11, 320-332")]
[ConnectionPointDataContract("IncomingSpectra", ConnectionPointDataContracts.MSnSpectra)]
[ConnectionPointDataContract("OutgoingSpectra", ConnectionPointDataContracts.MSnSpectra, DataTypeAttributes = new string[] { ConnectionPointDataContractAttributes.Decharged, ConnectionPointDataContractAttributes.Deisotoped })]
public class LowHighCrawlerProcessingNode : CrawlerNodeBase
{

	// Copied to ReSpectParameters.NegativeCharge. It is hidden in the UI with a default of false,
	// and it does not change the HPlus charge carrier that RunReSpect sets.
	[BooleanParameter(Category = "2. ReSpect Parameters", DefaultValue = "false", Description = "Indicates whether the data was acquired in positive charge mode or negative charge mode during the ESI process. You might want to use this option when rocessing compounds that contain nucleotides like those found in DNA and RNA. When these compounds are acquired in negative mode, the resulting mass spectra are often clearer. Deprotonation of nucleotides, which are acidic, occurs when the compound is dissolved in a basic solution and negative voltage is applied to produce negatively charged ions.", DisplayName = "Negative Charge", IsAdvanced = true, IsHidden = true, Position = 3)]
	public BooleanParameter ReSpectNegativeChargeParamater;

	// Copied to RelativeAbundanceThreshold as a percentage from 0 to 100. With the default 10 and
	// a top component of abundance 1000, components below 100 fall under the threshold.
	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "10", Description = "Specifies a threshold below which the Protein Deconvolution application filters out data for data reporting. This option sets a relative threshold as a percentage of the most abundant component in the spectrum. The most abundant peak in the deconvolved spectrum has a relative abundance of 100 percent, and all other peaks are calculated relative to that one. In the Results pane on the Process and Review page, the application shows only those components that are greater than or equal to this relative abundance threshold in the deconvolved spectrum. For example, if the highest peak has an absolute abundance of 1000, the relative abundance is 1 percent, and no peaks below an absolute abundance of 10 will appear in the deconvolved spectrum.", DisplayName = "Rel. Abundance Threshold (%)", IsAdvanced = false, IsHidden = false, MaximumValue = "100", MinimumValue = "0", Position = 5)]
	public IntegerParameter ReSpectRelativeAbundanceThresholdParameter;

	// Copied to IsCalculateXIC; hidden in the UI with a default of false.
	[BooleanParameter(Category = "2. ReSpect Parameters", DefaultValue = "false", Description = "Determines whether the application calculates an extracted ion chromatogram for each detected component.", DisplayName = "Calculate XIC", IsAdvanced = false, IsHidden = true, Position = 6)]
	public BooleanParameter ReSpectIsCalculateXicParamater;

	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "0", Description = "Specifies a minimum protein quality score that components must have to be displayed in the Results table. The application discards components that have a score beneath this threshold. You can enter any floating-point number. The default is 0.", DisplayName = "Quality Score Threshold", IsAdvanced = false, IsHidden = false, MaximumValue = "1000", MinimumValue = "-3000", Position = 7)]
	public IntegerParameter ReSpectQualityScoreThresholdParameter;

	// Lower bound copied to InputMzLow. This fixed m/z range is separate from the isolation-based
	// window that GetDeconvolutedPrecursorMasses passes to InferMass.
	[DoubleParameter(Category = "2. ReSpect Parameters", DefaultValue = "600", Description = "Specifies the lowest end of the input spectrum that the ReSpect algorithm processes.", DisplayName = "m/z Range Min", IsAdvanced = true, IsHidden = true, Position = 8)]
	public DoubleParameter ReSpectInputMzMinParameter;

	// Upper bound copied to InputMzHigh. With the lower bound, the default range is 600 to 2000
	// m/z.
	[DoubleParameter(Category = "2. ReSpect Parameters", DefaultValue = "2000", Description = "Specifies the highest end of the input spectrum that the ReSpect algorithm processes.", DisplayName = "m/z Range Max", IsAdvanced = true, IsHidden = true, Position = 9)]
	public DoubleParameter ReSpectInputMzMaxParameter;

	// Copied to OutputMassLow. Both output-mass parameters declare a minimum of 3000, and the
	// defaults give a 5000 to 100000 range.
	[DoubleParameter(Category = "2. ReSpect Parameters", DefaultValue = "5000.0", Description = "Specifies the lowest end of the mass range of the required output mass range.", DisplayName = "Min Precursor Mass", MinimumValue = "3000", IsAdvanced = false, IsHidden = false, Position = 10)]
	public DoubleParameter ReSpectOutputMassMinParameter;

	// Copied to OutputMassHigh.
	[DoubleParameter(Category = "2. ReSpect Parameters", DefaultValue = "100000.0", Description = "Specifies the highest end of the mass range of the required output mass range.", DisplayName = "Max. Precursor Mass", IsAdvanced = false, IsHidden = false, MinimumValue = "3000", Position = 11)]
	public DoubleParameter ReSpectOutputMassMaxParameter;

	// Holds a value in either Da or ppm. RunReSpect converts it with
	// ProteomeDiscovererUtility.ConvertToTolerance before assigning MassTolerance.
	[MassToleranceParameter(Category = "2. ReSpect Parameters", DisplayName = "Precursor Mass Tolerance", Description = "Specifies the mass tolerance.", IntendedPurpose = ParameterPurpose.PrecursorMassTolerance, Subset = "Da|ppm", DefaultValue = "100 ppm", MinimumValue = "0.01 Da | 0.1 ppm", MaximumValue = "1000000 Da | 1000 ppm", IsAdvanced = false, IsHidden = false, Position = 12)]
    public MassToleranceParameter ReSpectMassToleranceParameter;

	// Copied to TargetPeakMass; the declared minimum is 0.0 with no maximum.
	[DoubleParameter(Category = "2. ReSpect Parameters", DefaultValue = "25000", Description = "Specifies an expected target mass, in daltons, to use in calculating the peak model. This parameter is critical but does not have to be exact; a value within 5 to 10 percent of the actual target is sufficient for best performance. For samples where the range of masses is broad, choose a mass somewhere in the middle of the range. For example, if the IgG light (~20 kDa), heavy chains (~50 kDa), and intact antibody are found in the same sample, choose 75 kDa as the target mass.", DisplayName = "Target Mass", MinimumValue = "0.0", Position = 13, IsAdvanced = false, IsHidden = false)]
	public DoubleParameter ReSpectTargetMassParameter;

	// Copied to ChargeLow; it declares no minimum or maximum.
	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "5", Description = "Specifies the low end of the mass range of the allowable range for the number of charge states that must appear for a component to be recognized.", DisplayName = "Charge State Range Min", IsAdvanced = false, IsHidden = false, Position = 14)]
	public IntegerParameter ReSpectChargeMinParameter;

	// Copied to ChargeHigh; with the minimum, the default charge range is 5 to 100.
	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "100", Description = "Specifies the high end of the mass range of the allowable range for the number of charge states that must appear for a component to be recognized.", DisplayName = "Charge State Range Max", IsAdvanced = false, IsHidden = false, Position = 15)]
	public IntegerParameter ReSpectChargeMaxParameter;

	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "1", Description = "Specifies the appropriate peak model for the data. The expected peak shapes for nucleotides are different from those for proteins and peptides because of their different isotopic composition.", DisplayName = "Minimum Peak Significance", IsAdvanced = true, IsHidden = false, Position = 17)]
	public IntegerParameter ReSpectMinPeakSignificanceParameter;

	// GetNoiseReduction maps the chosen label to NoiseRejection; the four listed labels are the
	// only values the selection offers.
	[StringSelectionParameter(Category = "2. ReSpect Parameters", Description = "Removes noise and irrelevant features from the list of peaks. This parameter is important in the ReSpect algorithm because it controls how plausible a peak must be before the algorithm uses it in a deconvolution. Reducing this confidence level increases the number of peaks but allows more noise. Tests suggest that a confidence level of 95 percent works well in most cases and that you can relax it to 68 percent if necessary. A confidence level of 99 percent is rarely required. A confidence level of 50 percent or less might produce an unacceptable number of false positives.", DisplayName = "Noise Reduction", SelectionValues = new[] { "99% Confidence", "95% Confidence", "68% Confidence", "50% Confidence" }, DefaultValue = "95% Confidence", IsMultiSelect = false, IsAdvanced = true, IsHidden = false, Position = 18)]
	public SimpleSelectionParameter<string> ReSpectNoiseReductionParameter;

	[BooleanParameter(Category = "2. ReSpect Parameters", DefaultValue = "true", Description = "Determines whether the ReSpect algorithm calculates the intensity of each peak relative to the noise level of the spectrum in the vicinity of the peak.", DisplayName = "Use Relative Intensities", IsAdvanced = true, IsHidden = false, Position = 19)]
	public BooleanParameter ReSpectUseRelativeIntensitiesParamater;

	// Copied to PeakWidth; per its description, the default 0 lets ReSpect derive the width
	// itself.
	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "0", Description = "Specifies the half-height width of a typical peak, in data intervals (data points instead of m/z). This value does not need to be exact. The default is 0, which causes the ReSpect algorithm to calculate a peak width automatically. It is highly recommended that the default values are used for these parameters.", DisplayName = "Peak Width", IsAdvanced = true, IsHidden = false, Position = 20)]
	public IntegerParameter ReSpectPeakWidthParameter;

	// Copied to FeatureWidth; 0 likewise leaves the width to ReSpect.
	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "0", Description = "Specifies the width of baseline rise based on the cluster of peaks at each charge state for more complex target proteins. This is a very difficult number to derive manually. The default is 0, which causes the ReSpect algorithm to calculate a feature width automatically. It is highly recommended that the default values are used for these parameters.", DisplayName = "Feature Width", IsAdvanced = true, IsHidden = false, Position = 21)]
	public IntegerParameter ReSpectFeatureWidthParameter;

	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "0", Description = "Specifies the offset by which to lower or raise the baseline height. This adjustment is non-linear so that its effect is proportional to the underlying noise amplitude. Set Degree of Fit to 0 for automatic computation or to 1 for manual computation.", DisplayName = "Baseline Fit", IsAdvanced = true, IsHidden = false, Position = 22)]
	public IntegerParameter ReSpectBaselineFitParameter;

	// Copied to NumberOfIterations.
	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "3", Description = "Specifies how far the deconvolution is to proceed.", DisplayName = "Number of Iterations", IsAdvanced = true, IsHidden = false, Position = 23)]
	public IntegerParameter ReSpectNumberOfIterationsParameter;

	[BooleanParameter(Category = "2. ReSpect Parameters", DefaultValue = "true", Description = "Determines whether the ReSpect algorithm improves signal detection where the noise level varies across the data. ", DisplayName = "Noise Compensation", IsAdvanced = true, IsHidden = false, Position = 24)]
	public BooleanParameter ReSpectNoiseCompensationParamater;

	// Copied to LowNumberAdjacentCharges, while the Max parameter feeds HighNumberAdjacentCharges.
	// Only the Max parameter has declared bounds, 4 to 10.
	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "4", Description = "Specify the minimum number of charge states required to produce a deconvoluted peak with the mass specified in the Min Precursor Mass parameter.", DisplayName = "Minimum Adjacent Charges Min", IsAdvanced = true, IsHidden = false, Position = 25)]
	public IntegerParameter ReSpectMinimumAdjacentChargesMinParameter;

	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "10", Description = "Specify the minimum number of charge states required to produce a deconvoluted peak with the mass specified in the Max Precursor Mass parameter.", DisplayName = "Minimum Adjacent Charges Max", MaximumValue = "10", MinimumValue = "4", IsAdvanced = true, IsHidden = false, Position = 26)]
	public IntegerParameter ReSpectMinimumAdjacentChargesMaxParameter;

	// Copied to NumberOfPeakModels; the default splits the m/z range into 4 regions.
	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "4", Description = "Controls the resolution of the peak modeling process by dividing the observed m/z range into a uniformly spaced set of regions equal to this number. The Protein Deconvolution application generates a single peak model for each of these regions on the basis of the observed m/z value and instrument resolution at the midpoint of each region. ", DisplayName = "Number of Peak Models", IsAdvanced = true, IsHidden = false, Position = 27)]
	public IntegerParameter ReSpectNumberOfPeakModelsParameter;

	// Copied to ResolutionAt400. The attribute sets no minimum or maximum, so the 1000 to 450000
	// range in the description is not enforced at this level.
	[DoubleParameter(Category = "2. ReSpect Parameters", DefaultValue = "2000", Description = "Defines the resolution of the source spectrum at an m/z value of 400. Valid range: 1000 - 450000.", DisplayName = "Resolution at 400 m/z", IsAdvanced = true, IsHidden = false, Position = 28)]
	public DoubleParameter ReSpectResolutionAt400MzParameter;

	// Left and right peak-shape values are copied separately to TargetPeakShapeL and
	// TargetPeakShapeR; both default to 2.
	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "2", Description = "The peak shape parameters control the flatness of the top of the peak, the steepness of the sides, and how far the tails stretch.  Increasing these numbers makes the target peak shape look more rectangular.  It is highly recommended that the default values are used for these parameters.", DisplayName = "Left Peak Shape", IsAdvanced = true, IsHidden = false, Position = 29)]
	public IntegerParameter ReSpectTargetPeakShapeLParameter;

	[IntegerParameter(Category = "2. ReSpect Parameters", DefaultValue = "2", Description = "The peak shape parameters control the flatness of the top of the peak, the steepness of the sides, and how far the tails stretch.  Increasing these numbers makes the target peak shape look more rectangular.  It is highly recommended that the default values are used for these parameters.", DisplayName = "Right Peak Shape", IsAdvanced = true, IsHidden = false, Position = 30)]
	public IntegerParameter ReSpectTargetPeakShapeRParameter;

	// Overrides the CrawlerNodeBase hook that yields deconvoluted precursor masses for a precursor
	// spectrum. It reads isolation settings from firstSpectrum, averages the precursor scans with
	// the supplied averager, and returns the result of RunReSpect with isPrecursor and
	// usingReSpect both true.
	protected override IEnumerable<InferredMass> GetDeconvolutedPrecursorMasses(
		IInstrumentDataFileReader fileReader,
		ISpectrumSummary precursorSpectrum,
		MassSpectrum firstSpectrum,
		IAverager averager)
	{
		// The isolation center comes from the scan event of the first spectrum only; the other
		// scans in precursorSpectrum do not affect the window.
		double precursorMz = firstSpectrum.ScanEvent.IsolationMass;
		// Each side of the window spans twice the isolation width. For example, IsolationMass
		// 800.0 and IsolationWidth 3.0 give halfWindow 6.0, so the bounds are 794.0 and 806.0.
		double halfWindow = firstSpectrum.ScanEvent.IsolationWidth * 2;
		double windowsMin = precursorMz - halfWindow;
		double windowsMax = precursorMz + halfWindow;
		// Averages profile data across every scan index in the precursor summary, so several
		// precursor scans collapse into one spectrum before deconvolution.
		var precursorData = averager.AverageProfile(fileReader, precursorSpectrum.ScanHeaders.Select(x => x.ScanIndex));
	    // The window bounds are passed as startMass and endMass. RunReSpect hands them straight to
	    // InferMass, separate from the InputMzLow and InputMzHigh parameters.
	    return RunReSpect(precursorData, isPrecursor: true, usingReSpect:true, startMass: windowsMin, endMass: windowsMax);
	}
		
	// Overrides the base hook that states which mass type the precursor masses use; this node
	// reports monoisotopic regardless of any parameter.
	protected override MassType GetPrecursorMassType()
	{
		return MassType.Monoisotopic;
	}

	// Builds a new ReSpectParameters object from the node parameters, runs the external wrapper
	// through ReSpectAnalysisToInferMass, and returns the inferred masses. isPrecursor and
	// usingReSpect only affect the optional filtering step; startMass and endMass go to InferMass.
	private ICollection<InferredMass> RunReSpect(IMzSpectrum data, bool isPrecursor, bool usingReSpect, double startMass, double endMass)
	{
			// Assemble a ReSpect Parameters object
			ReSpectParameters reSpectParameters = new ReSpectParameters();
			// The mass-tolerance parameter needs conversion into the tolerance type that
			// ReSpectParameters expects; the other assignments copy values directly.
			reSpectParameters.MassTolerance = ProteomeDiscovererUtility.ConvertToTolerance(ReSpectMassToleranceParameter.Value);
			reSpectParameters.MinPeakSignificance = ReSpectMinPeakSignificanceParameter.Value;
			// The selection label is a string, so GetNoiseReduction translates it into the
			// NoiseRejection value.
			reSpectParameters.NoiseRejection = GetNoiseReduction(ReSpectNoiseReductionParameter.Value);
			// The charge carrier is fixed to HPlus through GetChargeCarrier. It does not follow
			// the Negative Charge parameter, which is copied separately below.
			reSpectParameters.ChargeCarrier = GetChargeCarrier(ChargeCarrier.HPlus);
			reSpectParameters.OutputMassHigh = ReSpectOutputMassMaxParameter.Value;
			reSpectParameters.OutputMassLow = ReSpectOutputMassMinParameter.Value;
			reSpectParameters.TargetPeakMass = ReSpectTargetMassParameter.Value;
			reSpectParameters.ChargeLow = ReSpectChargeMinParameter.Value;
			reSpectParameters.ChargeHigh = ReSpectChargeMaxParameter.Value;
			reSpectParameters.NegativeCharge = ReSpectNegativeChargeParamater.Value;
			// The Max parameter feeds the High count and the Min parameter feeds the Low count;
			// swapping these two lines would reverse which mass bound each charge requirement
			// applies to.
			reSpectParameters.HighNumberAdjacentCharges = ReSpectMinimumAdjacentChargesMaxParameter.Value;
			reSpectParameters.LowNumberAdjacentCharges = ReSpectMinimumAdjacentChargesMinParameter.Value;
			reSpectParameters.FeatureWidth = ReSpectFeatureWidthParameter.Value;
			reSpectParameters.PeakWidth = ReSpectPeakWidthParameter.Value;
			reSpectParameters.BaselineFit = ReSpectBaselineFitParameter.Value;
			reSpectParameters.UseRelativeIntensities = ReSpectUseRelativeIntensitiesParamater.Value;
			reSpectParameters.NumberOfIterations = ReSpectNumberOfIterationsParameter.Value;
			reSpectParameters.NoiseCompensation = ReSpectNoiseCompensationParamater.Value;
			reSpectParameters.NumberOfPeakModels = ReSpectNumberOfPeakModelsParameter.Value;
			reSpectParameters.TargetPeakShapeL = ReSpectTargetPeakShapeLParameter.Value;
			reSpectParameters.TargetPeakShapeR = ReSpectTargetPeakShapeRParameter.Value;
			reSpectParameters.ResolutionAt400 = ReSpectResolutionAt400MzParameter.Value;
			// The integer percentage converts implicitly to whatever numeric type
			// RelativeAbundanceThreshold uses.
			reSpectParameters.RelativeAbundanceThreshold = ReSpectRelativeAbundanceThresholdParameter.Value;
			reSpectParameters.IsCalculateXIC  = ReSpectIsCalculateXicParamater.Value;
			reSpectParameters.InputMzLow = ReSpectInputMzMinParameter.Value;
			reSpectParameters.InputMzHigh = ReSpectInputMzMaxParameter.Value;

			// The wrapper is looked up in the ReSpect_ProSightPD subfolder of the server tools
			// directory.
			string binDirectory = Path.Combine(
					ServerConfiguration.ToolsDirectory,
					"ReSpect_ProSightPD");
		    // Wraps the executable path in double quotes so that a tools directory with spaces
		    // still reaches the process launcher as one token.
		    string commandLine = string.Format(@"""{0}""", Path.Combine(binDirectory, "ReSpectWrapper.exe"));
			// Create a new ReSpect analysis object
			var reSpectAnalysisToInferMass = new ReSpectAnalysisToInferMass(reSpectParameters, commandLine, NodeScratchDirectory);
            // InferMass runs the analysis on the averaged data within the given bounds. ToList
            // materializes the result once, so filtering and returning both work on the same list.
            List<InferredMass> inferredMasses = reSpectAnalysisToInferMass.InferMass(data, startMass, endMass).ToList();
            // ImplementNoiseReduction is not declared in this class, so it comes from the base;
            // when false, the raw ReSpect output is returned unchanged.
            if(ImplementNoiseReduction.Value)
            {
                // Passes the precursor and ReSpect flags together with the current data-reduction
                // settings so FilterInferredMasses can prune the list.
                return FilterInferredMasses(inferredMasses, isPrecursor, usingReSpect, GetDataReductionParameters());
            }
            // Reached only when noise reduction is off; returns every mass InferMass produced,
            // possibly an empty list.
            return inferredMasses;
	}
}
}
