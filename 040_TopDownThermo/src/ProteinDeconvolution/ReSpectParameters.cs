/*
 * Holds ReSpect settings with defaults and turns them into the MethodReSpect that the
 * deconvolution takes. The constructor names both peak models "default" and then runs the main and
 * advanced default groups. Each group can be called again later to reset only its own properties.
 * GetMethodReSpect copies the properties into a new MethodReSpect and fills the remaining report,
 * chromatogram and targeting fields with fixed values.
 */
using ThermoFisher.ProteinDeconvolution.DataStructure;

namespace TopDown.Thermo.ProteinDeconvolution
{
    public class ReSpectParameters
    {
        /// <summary>
        /// No default is set, so these start at 0; they are copied into the method, but
        /// ReSpectAnalysisToInferMass then overwrites both with the spectrum's first and last m/z.
        /// </summary>
        public double InputMzHigh { get; set; }
        public double InputMzLow { get; set; }
        public double OutputMassHigh { get; set; }
        public double OutputMassLow { get; set; }
        public int ChargeHigh { get; set; }
        public int ChargeLow { get; set; }

        public string ChargeCarrier { get; set; }
        public double AdductMass { get; set; }
        /// <summary>
        /// RelativeAbundanceThreshold, IsCalculateXIC and QualityScoreThreshold get no default and
        /// stay 0 or false unless a caller sets them.
        /// </summary>
        public double RelativeAbundanceThreshold { get; set; }
        public double ResolutionAt400 { get; set; }
        public bool IsCalculateXIC { get; set; }
        public bool NegativeCharge { get; set; }
        public int MinPeakSignificance { get; set; }
        public int PeakWidth { get; set; }
        public int FeatureWidth { get; set; }
        public bool UseRelativeIntensities { get; set; }
        public double BaselineFit { get; set; }
        public int NoiseRejection { get; set; }
        public double TargetPeakMass { get; set; }
        public double TargetPeakShapeL { get; set; }
        public double TargetPeakShapeR { get; set; }
        public int NumberOfPeakModels { get; set; }
        public string PeakModelType { get; set; }
        public string PeakModelClass { get; set; }
        public int NumberOfIterations { get; set; }
        /// <summary>
        /// GetMethodReSpect splits this into a value and a ppm flag, so it must be non-null when
        /// the method is built; any unit other than ppm sends IsPpmTolerance false.
        /// </summary>
        public Tolerance MassTolerance { get; set; }
        public bool NoiseCompensation { get; set; }
        public int HighNumberAdjacentCharges { get; set; }
        public int LowNumberAdjacentCharges { get; set; }
        public double QualityScoreThreshold { get; set; }

        /// <summary>
        /// Peak model names are set here because neither default group touches them, so they
        /// survive a later reset of either group.
        /// </summary>
        public ReSpectParameters()
        {
            PeakModelType = "default";
            PeakModelClass = "default";
            SetDefaultMainParameters();
            SetDefaultAdvanceParameters();
        }

        /// <summary>
        /// Main defaults: the 5000 to 100000 output mass window clears the 3000 lower limit checked
        /// before deconvolution, charges span 5 to 100 with carrier "H", tolerance is 30 ppm and
        /// NegativeCharge is off.
        /// </summary>
        public void SetDefaultMainParameters()
        {
            ChargeCarrier = "H";
            OutputMassHigh = 100000f;
            OutputMassLow = 5000f;
            MassTolerance = Tolerance.Create(30.0, MassUnit.ppm);
            TargetPeakMass = 150000f;
            ChargeLow = 5;
            this.ChargeHigh = 100;
            NegativeCharge = false;

        }

        /// <summary>
        /// Resets only the advanced group; main settings, peak model names and the thresholds
        /// without defaults keep their current values.
        /// </summary>
        public void SetDefaultAdvanceParameters()
        {
            HighNumberAdjacentCharges = 10;
            LowNumberAdjacentCharges = 4;
            FeatureWidth = 0;
            PeakWidth = 0;
            BaselineFit = 0f;
            NoiseRejection = 95;
            UseRelativeIntensities = true;
            NumberOfIterations = 3;
            NoiseCompensation = true;
            NumberOfPeakModels = 1;
            TargetPeakShapeL = 2f;
            TargetPeakShapeR = 2f;
            ResolutionAt400 = 1000f;
            MinPeakSignificance = 1;
        }


        /// <summary>
        /// Builds a fresh MethodReSpect on each call, so a caller such as
        /// ReSpectAnalysisToInferMass can change it without affecting these properties.
        /// </summary>
        internal MethodReSpect GetMethodReSpect()
        {
            // Properties are copied first; from AdductMass onward every field is a constant, such
            // as a 0 to 90 time range, chromatogram m/z 50 to 2000, target peak m/z 1000 with
            // widths 700 and 1300, every Include flag true, and printing, PDF saving and the
            // reference spectrum off.
            var method = new MethodReSpect()
            {
                InputMzLow = InputMzLow,
                InputMzHigh = InputMzHigh,
                NegativeCharge = this.NegativeCharge,
                ChargeCarrier = this.ChargeCarrier,
                RelativeAbundanceThreshold = RelativeAbundanceThreshold,
                IsCalculateXIC = IsCalculateXIC,
                QualityScoreThreshold = QualityScoreThreshold,
                MassTolerance = MassTolerance.Value,
                IsPpmTolerance = MassTolerance.Unit == MassUnit.ppm,
                TargetPeakMass = TargetPeakMass,
                ChargeLow = ChargeLow,
                ChargeHigh = ChargeHigh,
                OutputMassLow = OutputMassLow,
                OutputMassHigh = OutputMassHigh,
                ResolutionAt400 = ResolutionAt400,
                PeakModelClass = this.PeakModelClass,
                PeakModelType = this.PeakModelType,
                MinPeakSignificance = this.MinPeakSignificance,
                NoiseRejection = this.NoiseRejection,
                UseRelativeIntensities = this.UseRelativeIntensities,
                PeakWidth = this.PeakWidth,
                FeatureWidth = this.FeatureWidth,
                BaselineFit = this.BaselineFit,
                NumberOfIterations = this.NumberOfIterations,
                NoiseCompensation = this.NoiseCompensation,
                LowNumberAdjacentCharges = this.LowNumberAdjacentCharges,
                HighNumberAdjacentCharges = this.HighNumberAdjacentCharges,
                NumberOfPeakModels = this.NumberOfPeakModels,
                TargetPeakShapeL = this.TargetPeakShapeL,
                TargetPeakShapeR = this.TargetPeakShapeR,
                AdductMass = 0,
                ConcatenateAllReports = false,
                DoGeneratePeakModel = true,
                EnableDoEvents = false,
                EndTime = 90,
                StartTime  = 0,
                IncludeAdductWithOutputMass = true,
                IncludeChroWithParameters = true,
                IncludeComponentDetailPlots = true,
                IncludeComponentDetailTables = true,
                IncludeComponentsTable = true,
                IncludeDeconvolutionParameters = true,
                IncludeDeconvolvedSpectrum = true,
                IncludeSampleInfo = true,
                IncludeSourceSpectrum = true,
                InputMzLowChro = 50,
                InputMzHighChro = 2000,
                NoiseWidthThreshold = 10,
                PrintReport = false,
                PrinterName = "",
                ReferenceSpectrumEnabled = false,
                ReferenceSpectrumId = 0,
                ReferenceSpectrumName = "",
                RelativeIntensityThreshold = 25,
                RetentionTime = 40,
                RunID = "",
                TargetPeakMz = 1000,
                TargetPeakWidthMzL = 700,
                TargetPeakWidthMzR = 1300,
                UseRestrictedTime = false,
                SaveAsPdf = false,

            };

            return method;
        }
    }
}
