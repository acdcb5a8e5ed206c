using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using ThermoFisher.CommonCore.XtractResult;
using ThermoFisher.CommonCore.Xtraction;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;

#nullable enable
namespace TopDown.Thermo
{
    /// <summary>
    /// Implementation of Thermo Scientific's Xtract algorithm.
    /// </summary>
    public class Xtract : IAnalysisToInferMass
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Xtract"/> class;
        /// </summary>
        public Xtract()
        {
            Parameters = new XtractParameters();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Xtract"/> class;
        /// </summary>
        /// <param name="parameters"><see cref="XtractParameters"/> to use in inferring mass.</param>
        public Xtract(XtractParameters parameters)
        {
            Parameters = parameters;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="XtractParameters"/> used to infer mass.
        /// </summary>
        public XtractParameters Parameters { get; }

        /// <summary>
        /// Gets the <see cref="MassType"/> of the inferred data.
        /// </summary>
        public MassType MassType => MassType.Monoisotopic;

        /// <summary>
        /// Gets the <see cref="PeakDataType"/> of the inferred data.
        /// </summary>
        public PeakDataType PeakDataType => PeakDataType.Centroid;

        #endregion

        #region Public Methods

        /// <summary>
        /// Deconvolute the inputted spectrum using parameters defined in <see cref="XtractParameters"/>.
        /// </summary>
        /// <param name="averagedData">The spectrum to average which will be deconvoluted.</param>
        /// <param name="cancellationToken">Optional. A cancellation token.</param>
        /// <param name="progress">Optional. A progress observer.</param>
        /// <returns></returns>
        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum averagedData, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
        {
            // Takes the mass range from the parameters; those values are passed in as the m/z
            // bounds.
            return InferMass(averagedData, 
                Parameters.GetParameter<double>(XtractParameters.StartMass), 
                Parameters.GetParameter<double>(XtractParameters.EndMass), 
                cancellationToken, 
                progress);
        }

        /// <summary>
        /// Deconvolute the inputted spectrum using parameters defined in <see cref="XtractParameters"/>.
        /// </summary>
        /// <param name="spectrum">The spectrum to average which will be deconvoluted.</param>
        /// <param name="startMz">Optional. Sets the minimum mz value to be deconvoluted.</param>
        /// <param name="endMz">Optional. Sets the maximum mz value to be deconvoluted.</param>
        /// <param name="cancellationToken">Optional. A cancellation token.</param>
        /// <param name="progress">Optional. A progress observer.</param>
        /// <returns></returns>
        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
        {
            // Uses the same bounds for both the range and the window that is deconvoluted.
            return InferMass(spectrum, startMz, endMz, startMz, endMz, cancellationToken, progress);
        }

        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, double windowStartMz, double windowEndMz, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
        {
            // Only startMz is checked; endMz and the window bounds go to Xtract unchecked.
            if (startMz <= 0)
                throw new ArgumentException("startMz must be greater than 0", nameof(startMz));

            // An empty spectrum gives an empty result before the type check, so an empty profile
            // spectrum does not throw.
            if (spectrum.Length == 0)
                return new Collection<IInferredNeutralMass>();

            if (!(spectrum is ICentroidSpectrum cSpec))
            {
                throw new InvalidDataException($"{nameof(Xtract)} only works on centroid data.");
            }

            // Xtract needs noise, baseline and resolution for each peak, which only the full
            // centroid data has.
            var fullData = cSpec.GetFullCentroidData();

            using KXtractSpectrum kxs = KXtractSpectrum.CreateKXtractSpectrum(Parameters,
                fullData.Mz, fullData.Intensity, fullData.Baseline, fullData.Resolution, fullData.Noise);
            // Results are freed in finally, whether building the output succeeds or throws.
            ResultData? results = null;
            try
            {
                // Only the window bounds reach Xtract; startMz and endMz are used just for the
                // check above.
                results = RunDeconvolute(kxs, windowStartMz, windowEndMz, 10);
                var output = new List<IInferredNeutralMass>();
                // The result groups are read into new objects before CleanUp runs, and each keeps
                // a reference to its group.
                foreach(var group in results.ResultItems)
                {
                    output.Add(new XtractInferredMass(group));
                }
                return output;
            }
            finally
            {
                results?.CleanUp();
            }
        }

        /// <summary>
        /// Runs a given deconvolute. Extracted out due to this somehow throwing exceptions every now and then.
        /// This is an effort to goose the code to running when it rarely throws said exception, I have no idea why it does.
        /// It grabs alternating data from the same input, so its by no means something wrong with the data, spectrum, or parameters.
        /// Thankfully though, testing says when you wait 100ms (See <see cref="Thread.Sleep"/> and try again, it usually gets through.
        /// </summary>
        private ResultData RunDeconvolute(KXtractSpectrum kxs, double startMz, double endMz, int retryCount)
        {
            // Retries after a failure, waiting 100 ms each time; with a count of 10 there are up
            // to 11 tries and about one second of waiting before an XtractException wraps the last
            // error.
            try
            {
                return kxs.Deconvolute(startMz, endMz);
            }
            catch (Exception e)
            {
                if (retryCount == 0) throw new XtractException("Failed in kxs.Deconvolute().", innerException: e);
                Thread.Sleep(100);
                return RunDeconvolute(kxs, startMz, endMz, retryCount - 1);
            }
        }

        #endregion

        #region Subclasses

        /// <summary>
        /// Wraps an Xtractor with its input, turning parallel arrays into the point list that
        /// SetCentroidSpectrum takes.
        /// </summary>
        private class KXtractSpectrum
            : IDisposable
        {
            private readonly Xtractor _xtractor;
            private IList<double>? _inputMass;
            private IList<double>? _inputIntensity;
            private double[]? _inputBaseLine;
            private double[]? _inputResolution;
            private double[]? _inputNoise;
            private SpectrumContentType _centroidSpectrumType;
            private readonly ArrayList _centroidSpectrum;
            private int _inputBaseLineValue;
            private int _inputResolutionValue;
            private int _inputNoiseValue;

            private KXtractSpectrum()
            {
                _xtractor = new Xtractor();
                _inputMass = null;
                _inputIntensity = null;
                _inputBaseLine = null;
                _inputResolution = null;
                _inputNoise = null;
                _centroidSpectrum = new ArrayList();
            }

            public static KXtractSpectrum CreateKXtractSpectrum(XtractParameters kXtractAttributes, IList<double> inputMass, IList<double> inputIntensity, double[] inputBaseline, double[] inputResolution, double[] inputNoise)
            {
                // Attributes are set on the Xtractor made by the private constructor, so they come
                // from the parameters before any input is set.
                var output = new KXtractSpectrum()
                {
                    _xtractor =
                    {
                        Attributes = kXtractAttributes.GetXtractAttributes()
                    }
                };

                // Mass data must be set first, because SetInputLabelData checks label lengths
                // against the mass count.
                output.SetInputMassIntensityData(inputMass, inputIntensity);
                output.SetInputLabelData(inputBaseline, inputResolution, inputNoise);

                return output;
            }

            public ResultData Deconvolute(double startMass, double endMass)
            {
                // Cleans and reset data from previous executions.
                _xtractor.CleanUpReXtract();

                // With no mass or intensity data the point list is not rebuilt and keeps whatever
                // it held before.
                if (_inputMass != null && _inputIntensity != null && _inputMass.Count > 0 && _inputIntensity.Count > 0)
                {
                    InputArrayToXtractionInputData(_inputMass, _inputIntensity);
                }

                // The bounds are set on each call, so one instance can deconvolute different
                // windows.
                _xtractor.Attributes.StartMass = startMass;
                _xtractor.Attributes.EndMass = endMass;
                _xtractor.SetCentroidSpectrum(_centroidSpectrum, _centroidSpectrumType);
                _xtractor.Deconvolute(false);

                return _xtractor.Results;
            }

            private void SetInputMassIntensityData(IList<double> inputMass, IList<double> inputIntensity)
            {
                _inputMass = inputMass;
                _inputIntensity = inputIntensity;
            }

            private void SetInputLabelData(double[] inputBaseLine, double[] inputResolution, double[] inputNoise)
            {
                if (_inputMass == null)
                    throw new TopDownException($"Can't set label data because input mass in null.");

                // Each flag stays 0 unless its array has exactly one value per mass; a mismatched
                // array is ignored and read as zeros.
                _inputBaseLineValue = 0;
                _inputResolutionValue = 0;
                _inputNoiseValue = 0;

                _inputBaseLine = inputBaseLine;
                if (_inputBaseLine != null && inputBaseLine.Length == _inputMass.Count)
                {
                    _inputBaseLineValue = 1;
                }

                _inputResolution = inputResolution;
                if (_inputResolution != null && _inputResolution.Length == _inputMass.Count)
                {
                    _inputResolutionValue = 1;
                }

                _inputNoise = inputNoise;
                if (_inputNoise != null && _inputNoise.Length == _inputMass.Count)
                {
                    _inputNoiseValue = 1;
                }
            }

            private void InputArrayToXtractionInputData(IList<double> inputMass, IList<double> inputIntensity)
            {
                _centroidSpectrumType = default;
                _centroidSpectrum.Clear();

                // Mismatched or empty arrays leave an empty point list and the default content
                // type.
                if (inputMass == null || inputIntensity == null || inputMass.Count <= 0 || inputIntensity.Count <= 0 ||
                    inputMass.Count != inputIntensity.Count)
                {
                    return;
                }

                // Stops at the first point where both mass and intensity are 0, so anything after
                // a zero pair is never used.
                for (var count = 0;
                     count < inputMass.Count && (inputMass[count] != 0.0 || inputIntensity[count] != 0.0);
                     count++)
                {
                    // Each point holds mass, intensity, resolution, noise and baseline in that
                    // order; missing label data is sent as 0.
                    double[] point =
                    {
                        inputMass[count],
                        inputIntensity[count],
                        (_inputResolution == null || _inputResolutionValue != 1 || count >= _inputResolution.Length
                            ? 0
                            : _inputResolution[count]),
                        (_inputNoise == null || _inputNoiseValue != 1 || count >= _inputNoise.Length
                            ? 0
                            : _inputNoise[count]),
                        (_inputBaseLine == null || _inputBaseLineValue != 1 || count >= _inputBaseLine.Length
                            ? 0
                            : _inputBaseLine[count])
                    };

                    _centroidSpectrum.Add(point);
                }

                // The content type is set only after the list is built, and is left at its default
                // when the input is rejected.
                _centroidSpectrumType = SpectrumContentType.ReducedCentroid;
            }

            public void Dispose()
            {
                _xtractor?.CleanUpReXtract();
            }
        }

        /// <summary>
        /// Implementation of <see cref="IInferredNeutralMass"/>.
        /// This is the output type for <see cref="Xtract"/>.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Mass}")]
        private class XtractInferredMass
            : IInferredNeutralMass
        {
            /// <summary>
            /// Intensity is the group's own sum, while SumIntensity adds up the sums of its charge
            /// states.
            /// </summary>
            public XtractInferredMass(ResultGroup resultGroup)
            {
                ResultGroup = resultGroup;
                Mass = resultGroup.MonoisotopicMass;
                Intensity = resultGroup.SumIntensity;
                SumIntensity = resultGroup.Items.Sum(x => x.SumIntensity);
                // The score is the largest deviation factor among the charge states; Max throws if
                // the group has no items.
                Score = resultGroup.Items.Max(t => t.DeviationFactor);
                List<IInferredChargeState> chargeStates = new List<IInferredChargeState>();
                chargeStates.AddRange(resultGroup.Items.Select(x => new XtractChargeState(x)));
                ChargeStates = chargeStates;
            }

            public ResultGroup ResultGroup { get; }
            public double Mass { get; }
            public MassType MassType => MassType.Monoisotopic;
            public double Intensity { get; }
            public double SumIntensity { get; }
            public double Score { get; }
            public ICollection<IInferredChargeState> ChargeStates { get; }
        }

        /// <summary>
        /// Describes a charge state for a given <see cref="XtractInferredMass"/>.
        /// Implementation of <see cref="IInferredChargeState"/>.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{MonoisotopicMz}@+{Charge}")]
        private class XtractChargeState
            : IInferredChargeState
        {
            private readonly ResultMatch _resultMatch;

            public XtractChargeState(ResultMatch resultMatch)
            {
                _resultMatch = resultMatch;
            }

            public int Charge => _resultMatch.ChargeState;
            public double Intensity => _resultMatch.SumIntensity;
            public double? MonoisotopicMz => _resultMatch.CalcMonoisotopicMtoz;
            public double? MostAbundantMz => _resultMatch.MostAbundantMtoz;
            /// <summary>
            /// Never set, so it is always null.
            /// </summary>
            public double? AverageMz { get; }
            public double Score => _resultMatch.DeviationFactor;
            /// <summary>
            /// Divides the most abundant intensity by the match's scaling factor; a scaling factor
            /// of 0 gives infinity or NaN, not an exception.
            /// </summary>
            public double ScalingFactor => _resultMatch.MostAbundantIntensity / _resultMatch.ScalingFactor;
            /// <summary>
            /// Never set, so it is always null.
            /// </summary>
            public double? AppliedPpmShift { get; }
        }
        #endregion
    }
}
