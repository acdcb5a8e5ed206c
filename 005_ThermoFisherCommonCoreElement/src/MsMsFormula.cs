/*
 * Scores a candidate precursor formula against an MS/MS spectrum. PrepareMsmsPeakList filters
 * peaks by signal-to-noise and records totals that later serve as normalizers. A scoring call then
 * limits the composition search to the elements of the candidate formula. It gives each peak the
 * first composition found at the lowest trial charge that yields one, and turns the matched peaks
 * into a coverage percentage and a mass-shift agreement measure. The composition object and the
 * peak-list totals are shared state between calls, and scoring overwrites the composition's
 * charge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Element selection, tolerance and charge live in the private Composition. Clone builds a new
    /// instance that carries the tolerance, cutoffs and prepared peak-list totals, so it can score
    /// against the same spectrum.
    /// </summary>
    [Serializable]
    public class MsMsFormula : ICloneable
    {
        private readonly Composition _composition;
        private readonly IElementTable _elementTable;
        /// <summary>
        /// These are sums over the peaks kept by PrepareMsmsPeakList: total intensity, total
        /// signal-to-noise, and signal-to-noise times mass. They are the denominators of the
        /// coverage and shift scores and stay zero until that method runs.
        /// </summary>
        private double _intensityTotalOfPeakList;
        private double _shiftMeasureNormalization;
        private double _signalToNoiseTotalOfPeakList;

        /// <summary>
        /// Tolerance in ppm. Zero or below means not yet known; ScoreFragments then derives it from
        /// the composition tolerance at the precursor mass and keeps it for later calls.
        /// </summary>
        private double _ppmTolerance = -1;
        private double _sfitCutoff = 1.0;
        /// <summary>
        /// A peak needs intensity/noise of at least this value to enter the prepared list.
        /// </summary>
        private double _snrCutoff = 50.0;

        public MsMsFormula() { }

        /// <summary>
        /// Copies the given composition settings, then sets a single best result, the MS/MS
        /// tolerance in both tolerance slots and a signed charge. The element table is the protein
        /// set when useProteinElements is true, otherwise the representative set.
        /// </summary>
        public MsMsFormula(Composition msCompositionParameters, MassTolerance msmsTolerance, int maxCharge,
                           int polarity, bool useProteinElements = false)
        {
	        _composition = new Composition(msCompositionParameters)
	        {
		        NitrogenRuleUsed = default(NitrogenRule),
		        Charge = FixCharge(maxCharge, polarity),
				MassTolerance = msmsTolerance,
				MsMsMassTolerance = msmsTolerance,
				KeepBest = 1,
	        };

	        Polarity = polarity;
	        ProteinElements = useProteinElements;
	        _elementTable = !useProteinElements ? (IElementTable)new RepresentativeElements() : new ProteinElements();
		}

		/// <summary>
		/// Starts from an empty composition limited by rdbLimits, uses the supplied element table
		/// and leaves the ppm tolerance unset.
		/// </summary>
		public MsMsFormula (MassTolerance msmsTolerance, 
			int maxCharge,
			int polarity, 
			double msmsSignalToNoiseCutoff,
			IElementTable abundanceData,
			RDBLimit rdbLimits)
		{
			_composition = new Composition()
			{
				NitrogenRuleUsed = default(NitrogenRule),
				Charge = FixCharge (maxCharge, polarity),
				MassTolerance = msmsTolerance,
				MsMsMassTolerance = msmsTolerance,
				KeepBest = 1,
				RDBLimits = rdbLimits
			};

			Polarity = polarity;
			SnrCutoff = msmsSignalToNoiseCutoff;
			_elementTable = abundanceData;
		}
		public MsMsFormula(MassTolerance msmsTolerance,
			int maxCharge,
			int polarity,
			double msmsSignalToNoiseCutoff,
			IElementTable abundanceData,
			RDBLimit rdbLimits,
			double mz)
			: this(msmsTolerance, maxCharge, polarity, msmsSignalToNoiseCutoff, abundanceData, rdbLimits)
		{
			// A ppm tolerance needs no mass to convert, so only other modes are converted here, at
			// the precursor m/z; a ppm tolerance is picked up at the first scoring call.
			if (msmsTolerance.Mode != ToleranceMode.Ppm)
			{
				SetPpmTolerance(msmsTolerance, mz);
			}
		}

		public int Polarity { get; set; }

        public bool ProteinElements { get; set; }

        public double SFitCutoff
        {
            get => _sfitCutoff;
            set => _sfitCutoff = value;
        }

        public double SnrCutoff
        {
            get => _snrCutoff;
            set => _snrCutoff = value;
        }

        /// <summary>
        /// In this overload every raw peak is tried, with no signal-to-noise filter. Noise is taken
        /// as 1 when the noise array length differs from the mass array.
        /// </summary>
        public Scores CalculateMsmsScoresForOneFormula(SpectralDistanceIntermediateResult interResult, 
			double[] mass, 
			double[] intensity, 
			double[] noise)
        {
            // Loads the candidate's elements into the composition, so fragment formulas are built
            // only from those elements.
            ConvertFormulaToElementSet(interResult);

            // The configured signed charge is saved first, because the per-peak loop overwrites it
            // with each trial charge.
            var configuredCharge = _composition.Charge;
            var fullList = CalculateFullList(mass, intensity, noise, (int)configuredCharge);
            _composition.Charge = configuredCharge * Polarity;

            return ScoreFragments(interResult, fullList);
        }

        /// <summary>
        /// This overload is normally fed by PrepareMsmsPeakList, whose filtering and totals match
        /// the normalizers used in ScoreFragments.
        /// </summary>
        public Scores CalculateMsmsScoresForOneFormula(SpectralDistanceIntermediateResult interResult, List<SimplePacketMsMs> peakList)
        {
            ConvertFormulaToElementSet(interResult);

            var configuredCharge = _composition.Charge;
            var fullList = CalculateFullList(peakList, (int)configuredCharge);
            _composition.Charge = configuredCharge * Polarity;

            return ScoreFragments(interResult, fullList);
        }

        /// <summary>
        /// The clone gets a fresh composition built from the current tolerance, charge, cutoff,
        /// element table and RDB limits. It also copies the prepared totals and the ppm tolerance.
        /// Its elements are loaded on each scoring call.
        /// </summary>
        public object Clone()
		{
			var msmsFormula = new MsMsFormula(_composition.MsMsMassTolerance,
                (int) _composition.Charge, Polarity,
				SnrCutoff,
				_elementTable,
				_composition.RDBLimits)
			{
				_signalToNoiseTotalOfPeakList = _signalToNoiseTotalOfPeakList,
				_ppmTolerance = _ppmTolerance,
				_composition = {MsMsMassTolerance = _composition.MsMsMassTolerance},
				_intensityTotalOfPeakList = _intensityTotalOfPeakList,
				_shiftMeasureNormalization = _shiftMeasureNormalization,
				SFitCutoff = SFitCutoff,
				SnrCutoff = SnrCutoff
			};

			return msmsFormula;
        }

        /// <summary>
        /// Each entry is the mnemonic, a 0 and the count, separated by spaces; for example,
        /// mnemonic C with quantity 6 gives "C 0 6". SetElementSet parses this format. Entries keep
        /// the parser's element order.
        /// </summary>
        public string[] GetElementQuantitiesFromFormula(string formula)
        {
            var formulaBounds = FormulaComposition(formula);

            var elementQuantities = new string[formulaBounds.Count];

            int i = 0;

            foreach (var chem in formulaBounds)
            {
                elementQuantities[i] += chem.Element + " 0 " + chem.Number;
                i++;
            }

            return elementQuantities;
        }

        /// <summary>
        /// Resets the three totals, then keeps each peak whose intensity/noise reaches SnrCutoff.
        /// With the default cutoff of 50, intensity 1000 with noise 10 gives 100 and is kept, while
        /// noise 25 gives 40 and is dropped. A noise of zero or below is rewritten to 1 in the
        /// caller's own array. If noises differs in length from masses, every noise is 1. Null or
        /// empty masses give an empty list with all totals zero.
        /// </summary>
        public List<SimplePacketMsMs> PrepareMsmsPeakList(double[] masses, double[] intensities, double[] noises)
        {
            _shiftMeasureNormalization = 0.0;
            _intensityTotalOfPeakList = 0.0;
            _signalToNoiseTotalOfPeakList = 0.0;

            var packets = new List<SimplePacketMsMs>();

            if (masses == null || masses.Length == 0)
            {
                return packets;
            }

            for (int i = 0; i < masses.Length; i++)
            {
                if (noises.Length == masses.Length && noises[i] <= 0.0)
                {
                    noises[i] = 1.0;
                }

                var intensity = intensities[i];
                var noise = noises.Length == masses.Length ? noises[i] : 1.0;
                var signalToNoise = intensity / noise;
 
                if (signalToNoise >= _snrCutoff)
                {
                    double mass = masses[i];
                    packets.Add(new SimplePacketMsMs { Mass = mass, Intensity = intensity, Noise = noise });
                    _intensityTotalOfPeakList += intensity;
                    _signalToNoiseTotalOfPeakList += signalToNoise;
                    // Signal-to-noise times mass is the denominator ComputeShiftMeasure uses, so
                    // the matched peaks' weighted share of this sum becomes the percentage.
                    _shiftMeasureNormalization += signalToNoise * mass;
                }
            }

            return packets;
        }

        /// <summary>
        /// Reduces an element to its most abundant isotope. Ties keep the earlier isotope because
        /// the comparison is strict, and an element with no isotopes gets mass and abundance 0. The
        /// nominal mass rounds the monoisotopic mass half up, so 15.9949 gives 16.
        /// </summary>
        private static ElementWithIsotopes FillElementDetails(ElementList myElement, IElementQuantities element)
        {
            var totalIsotopes = myElement.NumberOfIsotopes;
            var maxAbundance = 0.0;
            var maxAbundanceMass = 0.0;

            int i;
            for (i = 0; i < totalIsotopes; i++)
            {
                var abundance = myElement.GetIsotopeAbundance(i);

                if (abundance > maxAbundance)
                {
                    maxAbundance = abundance;
                    maxAbundanceMass = myElement.GetIsotopeMass(i);
                }
            }

            return new ElementWithIsotopes(element)
            {
                Abundance = new[] { maxAbundance },
                ExactMass = new[] { maxAbundanceMass },
                Count = new[] { 1 },
                NominalMass = (int)(myElement.MonoisotopicMass + 0.5)
            };
        }

        /// <summary>
        /// Takes the magnitude from maxCharge and the sign from polarity: maxCharge -2 with
        /// polarity -1 gives -2, and with polarity 1 gives 2.
        /// </summary>
        private static double FixCharge(int maxCharge, int polarity) => Math.Abs(maxCharge) * polarity;

        /// <summary>
        /// For each peak, trial charges run from 1 up to maxCharge and stop at the first charge
        /// that gives a composition, so each peak adds at most one match. A maxCharge below 1 tries
        /// no charges.
        /// </summary>
        private List<FormulaOuts> CalculateFullList(double[] mass, double[] intensity, double[] noise, int maxCharge)
        {
            var msmsFormulaList = new List<FormulaOuts>();

            for (int index = 0; index < mass.Length; ++index)
            {
                for (int i = 1; i <= maxCharge; ++i)
                {
                    double noiseValue = noise.Length == mass.Length ? noise[index] : 1.0;
                    if (ProcessOneMsMsPeak(mass[index], intensity[index], noiseValue, msmsFormulaList, i))
                    {
                        break;
                    }
                }
            }

            return msmsFormulaList;
        }

        private List<FormulaOuts> CalculateFullList(List<SimplePacketMsMs> peakList, int maxCharge)
        {
            var msmsFormulaList = new List<FormulaOuts>();

            foreach (var onePacket in peakList)
            {
                for (int i = 1; i <= maxCharge; ++i)
                {
                    if (ProcessOneMsMsPeak(onePacket.Mass, onePacket.Intensity, onePacket.Noise, msmsFormulaList, i))
                    {
                        break;
                    }
                }
            }

            return msmsFormulaList;
        }

        /// <summary>
        /// Compares each matched fragment's ppm error with the precursor shift. The weight is full
        /// within ppmCutoff, falls linearly to zero at sigmaCutoff and is zero beyond. With
        /// ppmCutoff 1, sigmaCutoff 3, shift 0.5 and error 2.5, the distance is 2 and the weight is
        /// (3-2)/(3-1)=0.5. Each weight multiplies intensity/noise and mass, and the sum is
        /// returned as a percentage of normalization. An empty list gives 0, and a normalization of
        /// zero or below is treated as 1.
        /// </summary>
        private double ComputeShiftMeasure(List<FormulaOuts> formulaMatchedFragmentationTree,
            double ppmCutoff,
            double sigmaCutoff,
            double shift,
            double normalization = 1.0)
        {
            double totalMatchedPeaksAccuracy = 0.0;

            if (formulaMatchedFragmentationTree.Count <= 0)
            {
                return 0.0;
            }

            if (normalization <= 0.0)
            {
                normalization = 1.0;
            }

            foreach (var olePeak in formulaMatchedFragmentationTree)
            {
                double weight;
                double deltaError = Math.Abs(olePeak.Error - shift);

                if (deltaError <= ppmCutoff)
                {
                    weight = 1.0;
                }
                else if (deltaError < sigmaCutoff)
                {
                    weight = (sigmaCutoff - deltaError) / (sigmaCutoff - ppmCutoff);
                }
                else
                {
                    weight = 0.0;
                }

                totalMatchedPeaksAccuracy += weight * (olePeak.PeakInfo.Intensity / olePeak.PeakInfo.Noise) * olePeak.Mass;
            }

            return 100.0 * totalMatchedPeaksAccuracy / normalization;
        }

        private void ConvertFormulaToElementSet(SpectralDistanceIntermediateResult intermediateResult)
        {
            var elements = GetElementQuantitiesFromFormula(intermediateResult.Formula);
            SetElementSet(elements);
        }

        /// <summary>
        /// For example, 0.005 amu at mass 500 gives 0.005*1e6/500 = 10 ppm, and 5 mmu at mass 500
        /// also gives 10 ppm.
        /// </summary>
        private double ConvertToPpmTolerance(MassTolerance tol, double mass)
        {
            if (tol.Mode == ToleranceMode.Ppm)
            {
                return tol.Value;
            }

            if (tol.Mode == ToleranceMode.Amu)
            {
                // tol in amu * million (to scale)/mass
                return (tol.Value * 1e6 / mass);
            }

            if (tol.Mode == ToleranceMode.Mmu)
            {
                // tol in mmu * thousand (to scale) / mass
                return (tol.Value * 1000.0 / mass);
            }
            // something unknown to return as is
            return tol.Value;
        }

        private string ConvertToSimpleFormula(string formula)
        {
            return formula?.Replace('.', ' ') ?? string.Empty;
        }

        /// <summary>
        /// Throws InvalidDataException on a null entry or on a mnemonic the element table cannot
        /// resolve. In that case no element list is returned, so the composition is not updated.
        /// </summary>
        private List<ElementWithIsotopes> FindElements(IEnumerable<IElementQuantities> elements)
        {
            var newElements = new List<ElementWithIsotopes>();

            foreach (var element in elements)
            {
                if (element == null)
                {
                    throw new InvalidDataException("Element list contains a null element");
                }

                var elementAsList = GetElementForMnemonic(element.Mnemonic);
                if (null != elementAsList)
                {
                    newElements.Add(FillElementDetails(elementAsList, element));
                }
                else
                {
                    throw new InvalidDataException("Element list contains an unknown element: " + element.Mnemonic);
                }
            }

            return newElements;
        }

        private List<ChemicalElement> FormulaComposition(string formula) => GetFormulaBounds(formula);

        /// <summary>
        /// Resolves the mnemonic through this instance's element table, whereas GetFormulaBounds
        /// always parses with the representative elements.
        /// </summary>
        private ElementList GetElementForMnemonic(string mnemonic)
        {
            if (null == mnemonic)
            {
                throw new ArgumentNullException(nameof(mnemonic));
            }

            var parser = new FormulaParser(_elementTable);
            return parser.DevelopElementStructuresFromString(mnemonic);
        }

        private List<ChemicalElement> GetFormulaBounds(string formula)
        {
            var bounds = new List<ChemicalElement>();

            var parser = new FormulaParser(new RepresentativeElements());
            var formulaBuilder = new StringBuilder(100);
            var formulaRoot = parser.DevelopElementStructuresFromString(formula);

            // The parser result is a linked list in which each node gives one mnemonic and its
            // quantity.
            while (null != formulaRoot)
            {
                var chemicalElement = new ChemicalElement();

                formulaBuilder.AppendFormat("{0}{1}", formulaRoot.IsotopeMnemonic, formulaRoot.Quantity);
                chemicalElement.Number = formulaRoot.Quantity;
                chemicalElement.Element = formulaRoot.IsotopeMnemonic;

                bounds.Add(chemicalElement);

                formulaRoot = formulaRoot.Next;
            }

            return bounds;
        }

        /// <summary>
        /// Gives the relative error in ppm; a delta of 0.001 at mass 500 gives 2. A mass of zero or
        /// below gives 0.
        /// </summary>
        private double GetPpmError(double deltaMass, double mass)
        {
            if (mass > 0.0)
            {
                return 1e6 * deltaMass / mass;
            }

            return 0.0;
        }

        /// <summary>
        /// Gives the percentage of the prepared list's total intensity that falls in matched peaks.
        /// A total of zero or below is treated as 1.
        /// </summary>
        private double Ms2Coverage(List<FormulaOuts> formulaMatchedFragmentationTree, double normalization)
        {
            double matchIntensity = 0.0;

            if (normalization <= 0.0)
            {
                normalization = 1.0 ;
            }

            for (int index = 0; index < formulaMatchedFragmentationTree.Count; ++index)
            {
                matchIntensity += formulaMatchedFragmentationTree[index].PeakInfo.Intensity;
            }

            return (100.0 * matchIntensity / normalization);
        }
        
        private bool ProcessOneMsMsPeak(
            double mass,
            double intensity,
            double noise,
            List<FormulaOuts> msmsFormulaList,
            int charge)
        {
            // Charge is overwritten per peak; the scoring methods restore the configured maximum
            // afterwards.
            _composition.Charge = charge * Polarity;


            // Only the first entry of the result list is used. Its ppm error becomes the match's
            // Error and its absolute value the Score, while Mass stays the observed peak mass.
            if (_composition.CalculateComposition(mass))
            {
                if (_composition.ResultList.Any())
                {
                    var compResult = _composition.ResultList.ElementAt(0);
                    var ppmError = GetPpmError(compResult.DeltaMass, compResult.Mass);

                    var msFormao = new FormulaOuts(ConvertToSimpleFormula(compResult.Formula), mass, 0, ppmError)
                    {
                        PeakInfo = new PeakInfo() { Intensity = intensity, Noise = noise }, Score = Math.Abs(ppmError)
                    };
                    msmsFormulaList.Add(msFormao);

                    return true;
                }
            }

            return false;
        }

        private Scores ScoreFragments(SpectralDistanceIntermediateResult intermediateResult,
            List<FormulaOuts> allFragmentsForFormula)
        {
            // The first scoring call fixes the ppm tolerance at this candidate's mass when it is
            // still unset. Later calls reuse that value, even for a different mass.
            if (_ppmTolerance <= 0.0)
            {
                SetPpmTolerance(_composition.MassTolerance, intermediateResult.Mass);
            }

            // The shift is the precursor's own ppm error, so fragments are judged by how well
            // their errors agree with it. The cutoffs are a third of the tolerance and the full
            // tolerance, so 3 ppm gives 1 and 3.
            var shift = 1e6 * intermediateResult.DeltaMass / intermediateResult.Mass;
            var shiftMeasure = ComputeShiftMeasure(allFragmentsForFormula, _ppmTolerance / 3.0, _ppmTolerance, shift, _shiftMeasureNormalization);
            var msmsCoverage = Ms2Coverage(allFragmentsForFormula, _intensityTotalOfPeakList);

            return new Scores
            {
                ShiftMeasure = shiftMeasure,
                MsMsCoverage = msmsCoverage,
                NumberOfMatches = allFragmentsForFormula.Count,
                MatchedFragments = allFragmentsForFormula
            };
        }

        private void SetCompositionElements(List<ElementWithIsotopes> elementsWithIsotopes)
        {
            _composition.SetElements(elementsWithIsotopes, _elementTable);
        }

        private void SetElementSet(string[] quantities)
        {
            // Parse the element quantities in to structures.
            var elementsWithQuantitiesParsed = ElementQuantities.ParseElementQuantities(quantities, false, 0.0);

            // Find element data with isotopes and nominal masses
            List<ElementWithIsotopes> elementsWithIsotopes = FindElements(elementsWithQuantitiesParsed);

            SetCompositionElements(elementsWithIsotopes);
        }

        private void SetPpmTolerance(MassTolerance tol, double mass)
        {
            _ppmTolerance = ConvertToPpmTolerance(tol, mass);
        }

        /// <summary>
        /// One matched peak: Formula comes from the composition, Mass is the observed peak mass,
        /// Error is the ppm error, and PeakInfo holds the intensity and noise both scores use.
        /// </summary>
        public class FormulaOuts
        {
            public FormulaOuts(string myFormula, double myMass, double myScore, double myError)
            {
                Formula = myFormula;
                Mass = myMass;
                Score = myScore;
                Error = myError;
            }
            
            public double Error { get; set; }
            
            public string Formula { get; set; }
            
            public double Mass { get; set; }
            
            public PeakInfo PeakInfo { get; set; }
            
            public double Score { get; set; }
        }

        private struct ChemicalElement
        {
            public int Number;
            public string Element;
        }

        public struct PeakInfo
        {
            public double Intensity;
            public double Noise;
        }

        /// <summary>
        /// MatchedFragments is excluded from XML serialization; the other fields carry the two
        /// percentages and the match count.
        /// </summary>
        public struct Scores
        {
            public double MsMsCoverage;
            public double ShiftMeasure;
            public int NumberOfMatches;
            [System.Xml.Serialization.XmlIgnore]
            public List<FormulaOuts> MatchedFragments;
		}
    } 
}
