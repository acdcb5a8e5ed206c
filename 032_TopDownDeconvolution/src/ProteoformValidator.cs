using System.Collections.ObjectModel;
using System.Collections.Generic;
using TopDown.Chemistry;
using TopDown.InstrumentData;
using TopDown.Interfaces;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// Scores theoretical fragment ions against a centroided spectrum by isotope-pattern fit and
    /// groups the charge states that pass by ion.
    /// </summary>
    public class ProteoformValidator
    {
        #region Public Properties

        public IsotopicDistributionQualityValidator IsotopicDistributionQualityValidator { get; set; }
        public IsotopicValidationParameters IsotopicValidationParameters { get; set; }

        #endregion

        #region Constructor

        public ProteoformValidator(IsotopicDistributionQualityValidator validator, IsotopicValidationParameters parameters)
        {
            this.IsotopicDistributionQualityValidator = validator;
            this.IsotopicValidationParameters = parameters;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Validate the presence of the given fragment ions in the given set of spectra. 
        /// </summary>
        /// <param name="fragmentation">fragment to valdiate</param>
        /// <param name="minimumRequiredScore">Minimum score for a fragment to be considered validated</param>
        /// <returns>list of validation result by charge ion</returns>
        public IList<ProteoformValidatorResult> Validate(ICentroidSpectrum spectrum, TheoreticalFragmentation fragmentation,
            IIsotopicDistributionGenerator isotopicDistributionGenerator, int startCharge = 1, int endCharge = 14,
            double minimumRequiredScore = 0.4, double minimumSignalToNoise = 1)
        {
            // Ions are generated only for charges within the given range whose m/z falls inside
            // the spectrum's range, sorted so the search can move forward.
            var ions = fragmentation.CreateSortedChargedIons(isotopicDistributionGenerator, startCharge, endCharge,
                spectrum.FirstMz, spectrum.LastMz);
            return this.Validate(spectrum, ions, minimumRequiredScore, minimumSignalToNoise);
        }

        /// <summary>
        /// Validate the presence of the given charged ions in the given set of spectra. 
        /// </summary>
        /// <param name="ions">collection of charged ions to valdiate</param>
        /// <param name="minimumRequiredScore">Minimum score for a fragment to be considered validated</param>
        /// <returns>list of validation result by ion</returns>
        public IList<ProteoformValidatorResult> Validate(ICentroidSpectrum spectrum, ICollection<TheoreticalChargedIon> ions,
            double minimumRequiredScore = 0.4, double minimumSignalToNoise = 1)
        {
            var scores = new List<ProteoformValidatorResult>();
            var fragments = new Dictionary<TheoreticalChemicalFragment, ProteoformValidatorResult>();

            var startIndex = 0;
            var massSpectrum = spectrum.GetFullCentroidData();
            // Depends on ions sorted by m/z: each fit begins its search at the window start of the
            // previous fit.
            foreach (var chargedIon in ions)
            {
                var fit = IsotopicDistributionQualityValidator.Validate(massSpectrum,
                    chargedIon.ChargedIsotopicDistribution, IsotopicValidationParameters, startIndex);

                // A charge state counts only when it is flagged as a fragment and meets both the
                // signal-to-noise and fit-score minimums.
                if (fit.IsFragment && fit.SignaltoNoise >= minimumSignalToNoise && fit.FitScore >= minimumRequiredScore)
                {
                    ProteoformValidatorResult score;

                    // Charge states of one theoretical ion are merged into a single result;
                    // results keep the order in which each ion first passed.
                    if (fragments.ContainsKey(chargedIon.Ion))
                    {
                        score = fragments[chargedIon.Ion];
                    }
                    else
                    {
                        score = new ProteoformValidatorResult
                        {
                            TheoreticalIon = chargedIon.Ion,
                            IsotopicValidationResults = new Collection<ProteoformValidatorChargeStateResult>()
                        };

                        scores.Add(score);

                        fragments.Add(chargedIon.Ion, score);
                    }

                    score.IsotopicValidationResults.Add(new ProteoformValidatorChargeStateResult(score)
                    {
                        Charge = chargedIon.Charge,
                        MonoisotopicMz = chargedIon.Mz,
                        IsotopicValidationResult = fit
                    });
                }

                // Advanced even when the fit is rejected, so the next ion's search never goes back
                // past this window.
                startIndex = fit.SpectrumWindowStartIndex;
            }

            return scores;
        }
        #endregion
    }
}
