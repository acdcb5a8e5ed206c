using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Element.Properties;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Calculates the elemental compositions matching a target mass and ranks the candidates.
    /// </summary>
    [Serializable]
    public class Composition
    {
        #region internal result class

        /// <summary>
        /// Working record for one candidate during pattern scoring in CalculateSmartComposition.
        /// </summary>
        private class ElemCompIntermediateResult : CompositionResult
        {

            private readonly List<SpecialPacket> _isotopePattern;

            #region prop
            public double NormalisationFactor { get; set; }

            public List<SpecialPacket> IsotopePattern
            {
                get
                {
                    return _isotopePattern;
                }
            }

            public string StrippedComposition { get; set; }

            public int MeasuredNonZeroIntensityPackets { get; set; }

            #endregion

            public ElemCompIntermediateResult() : base()
            {
                _isotopePattern = new List<SpecialPacket>(3);
                Formula = string.Empty;
                StrippedComposition = string.Empty;
            }
        }
        #endregion

        #region for the sort

        /// <summary>
        /// Orders by ascending CombinedFit, so the lowest fit value comes first.
        /// </summary>
        private class MyFinalResultComparer : System.Collections.IComparer
        {
            #region IComparer Members
            int System.Collections.IComparer.Compare(object x, object y)
            {
                CompositionResult xx = (CompositionResult)x;
                CompositionResult yy = (CompositionResult)y;

                if (xx.CombinedFit > yy.CombinedFit)
                {
                    return 1;
                }

                if (xx.CombinedFit < yy.CombinedFit)
                {
                    return -1;
                }

                return 0;
            }

            #endregion
        }
        #endregion

        #region fields

        private const double DefaultStddevFor0PercentFit = 1.0;
        private const double DefaultStddevFor100PercentFit = 0.0;
        private const int MinNumberCommonPackets = 1;
        private const int IntegerMassOfH = 1;
        private const int IntegerMassOfC = 12;
        private const int IntegerMassOfN = 14;
        private const char DefaultDelimiter = '.';

        /// <summary>
        /// Safety factor applied when the dynamic range limit is derived from the intensity threshold.
        /// </summary>
        public const double DynamicRangeSafetyFactor = 10.0;

        private readonly List<Isotope> _sortedIsotopeArray;
        private readonly List<Isotope> _isotopeArrayCh;
        private readonly List<Isotope> _outputOrderIsotopeArray;
        private readonly List<Isotope> _isotopeArray;
        private bool _isModified;
        private bool _sortedIsConsistent;
        private bool _wantToUseChnAlgorithm;
        private bool _useChnAlgorithm;
        private bool _applyEvenOddElectronRule;
        private bool _evenElectronSpeciesOnly;
        private char _delimiter;
        private LinkedList<CompositionResult> _resultList;
        private Isotope _isotopeH;
        private Isotope _isotopeC;
        private Isotope _isotopeN;
        private double _charge;
        private double _chargeDivisor;
        private bool _chargeIsPositive;
        private double _targetMassCharge1;
        private double _targetMassChargeX;
        private double _tolWdoLowForCandidatePatterns;
        private double _tolWdoHighForCandidatePatterns;
        private int _bestFits;
        private NitrogenRule _nitrogenRule;
        private double _originalCharge;
        private double _resInFwhh;
        private List<SimplePacket> _measuredCentroids;
        private System.Collections.ArrayList _intermediateResultsList;
        private ElementTableBase _elementTableInUse;
        private double _expectedMassErrorPpm;
        private double _expectedIntensityErrorPercent;
        private double _0PercentFitInStddev;
        private double _100PercentFitInStddev;
        private double _intensityThresholdPercentTheory;
        private double _intensityThresholdPercentTheoryInternal;
        private bool _intensityErrorAbundanceWeighted;
        private bool _massErrorAbundanceWeighted;
        private bool _absoluteIntensityErrors;
        private PatternNormalizationMode _normalisationMode;
        private MissingPacketPenaltyMode _missingPacketPenaltyMode;
        private PeakShape _simulationPeakShape;
        private List<SimplePacketMsMs> _msMsPeaks;
        private int _powerSeriesOptimization;
        private bool _fastCentroidMode;
        private readonly Isotope _nullIsotope = new Isotope();
        private MassTolerance _massTolerance = new MassTolerance();
        private MassTolerance _msMsMassTolerance = new MassTolerance();
        private RDBLimit _rdbLimit = new RDBLimit();
        private List<SpectralDistanceIntermediateResult> _spectralDistanceResults = new List<SpectralDistanceIntermediateResult>();
        private double _dynamicRangeLimit = 1e+09;
        private double _peakShapeCutoff = 1e-08;

        #endregion

        #region Constructor

        public Composition()
            : base()
        {
            _wantToUseChnAlgorithm = true;
            _sortedIsConsistent = true;
            _evenElectronSpeciesOnly = true;
            _delimiter = DefaultDelimiter;
            _bestFits = 10;
            _chargeDivisor = 1;
            _chargeIsPositive = true;
            _isotopeArray = new List<Isotope>();
            _resultList = new LinkedList<CompositionResult>();
            _sortedIsotopeArray = new List<Isotope>();
            _isotopeArrayCh = new List<Isotope>();
            _outputOrderIsotopeArray = new List<Isotope>();
            _nullIsotope.Mass = IntegerMassOfH;

            // Specific Composition Stuff
            _expectedMassErrorPpm = 3.0;
            _expectedIntensityErrorPercent = 5.0;
            _0PercentFitInStddev = DefaultStddevFor0PercentFit;
            _100PercentFitInStddev = DefaultStddevFor100PercentFit;
            SdIntensityThresholdPercentTheory = 0.1;
            SdAbundanceWeightedIntensityError = true;
            SdNormalizationMode = PatternNormalizationMode.Simulated;
            SdCentroidAlgorithm = CentroidAlgorithm.Simulation;
            SdResolutionForSimulation = 20000;
            SdSimulationPeakShape = PeakShape.Gaussian;
            SdAbsoluteIntensityErrors = true;
            SdAutomaticIntensityThreshold = false;

            // Parallel
            UseParallelism = true;
            ParallelSettings = new CompositionParallelSettings();

            // Dynamic range
            AutomaticDynamicRange = true;

            // Dynamic A0 recalibration, defaults to false
            DynamicA0Recalibration = false;
            //MSMS

            MsMsSignalToNoiseThreshold = 50.0;

            // re-ranking
            SFitWeight = 0.05d;
            MsCoverageWeight = 0.9d;
            PatternCoverageWeight = 0.0d;

            MsMsCoverageWeight = 0.05d;
            MsMsShiftMeasureWeight = 0.0d;

            ReRankSpectralDistanceResults = false;

            //Isotope Consolidation
            SetIsotopeConsolidation = IsotopeConsolidation.IsotopeDeconvolution;
        }

        #endregion
        #region Copy constructors

        public Composition(Composition from)
        {
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }
            _massTolerance = new MassTolerance(from._massTolerance);
            _rdbLimit = new RDBLimit(from._rdbLimit);
            _useChnAlgorithm = from._useChnAlgorithm;
            _wantToUseChnAlgorithm = from._wantToUseChnAlgorithm;
            _sortedIsConsistent = from._sortedIsConsistent;
            _isModified = from._isModified;
            _applyEvenOddElectronRule = from._applyEvenOddElectronRule;
            _evenElectronSpeciesOnly = from._evenElectronSpeciesOnly;
            _delimiter = from._delimiter;
            _bestFits = from._bestFits;
            _nitrogenRule = from._nitrogenRule;
            _targetMassCharge1 = from._targetMassCharge1;
            _targetMassChargeX = from._targetMassChargeX;
            _charge = from._charge;
            _originalCharge = from._originalCharge;
            _chargeDivisor = from._chargeDivisor;
            _chargeIsPositive = from._chargeIsPositive;
            _isotopeArray = new List<Isotope>();
            foreach (Isotope i in from._isotopeArray)
            {
                _isotopeArray.Add(new Isotope(i));
            }
            // Both instances share one result list object until either one recalculates and
            // replaces its own.
            _resultList = from.ResultList; // No need to create new linked list to create new results, so just give away reference.
            _sortedIsotopeArray = new List<Isotope>();
            _isotopeArrayCh = new List<Isotope>();
            _outputOrderIsotopeArray = new List<Isotope>();
            _nullIsotope.Mass = from._nullIsotope.Mass;

            // Parallel
            UseParallelism = from.UseParallelism;

            // Dynamic range
            AutomaticDynamicRange = from.AutomaticDynamicRange;

            // Check the IsotopeTable parameters
            _peakShapeCutoff = from._peakShapeCutoff;
            _fastCentroidMode = from._fastCentroidMode;

            _dynamicRangeLimit = from._dynamicRangeLimit;

            ParallelSettings = (CompositionParallelSettings)(from.ParallelSettings.Clone());
            Sd0PercentFitInStddev = from.Sd0PercentFitInStddev;
            Sd100PercentFitInStddev = from.Sd100PercentFitInStddev;
            SdAbsoluteIntensityErrors = from.SdAbsoluteIntensityErrors;
            // This is the MS related values.
            SdAbundanceData = from.SdAbundanceData;
            SdAbundanceWeightedIntensityError = from.SdAbundanceWeightedIntensityError;
            SdAbundanceWeightedMassError = from.SdAbundanceWeightedMassError;

            SdAutomaticIntensityThreshold = from.SdAutomaticIntensityThreshold;
            SdCentroidAlgorithm = from.SdCentroidAlgorithm;
            SdExpectedIntensityErrorStddev = from.SdExpectedIntensityErrorStddev;
            SdExpectedMassErrorStddev = from.SdExpectedMassErrorStddev;
            SdIntensityThresholdPercentTheory = from.SdIntensityThresholdPercentTheory;
            SdMissingPacketPenaltyMode = from.SdMissingPacketPenaltyMode;
            SdNormalizationMode = from.SdNormalizationMode;
            SdResolutionForSimulation = from.SdResolutionForSimulation;
            SdSimulationPeakShape = from.SdSimulationPeakShape;
            MsMsSignalToNoiseThreshold = from.MsMsSignalToNoiseThreshold;
            // re-ranking of results
            SFitWeight = from.SFitWeight;
            MsCoverageWeight = from.MsCoverageWeight;
            PatternCoverageWeight = from.PatternCoverageWeight;
            MsMsCoverageWeight = from.MsMsCoverageWeight;
            MsMsShiftMeasureWeight = from.MsMsShiftMeasureWeight;
            ReRankSpectralDistanceResults = from.ReRankSpectralDistanceResults;

            _msMsMassTolerance = new MassTolerance(from._msMsMassTolerance);
            SetIsotopeConsolidation = from.SetIsotopeConsolidation;
        }

        #endregion
        #region Public

        #region properties

        /// <summary>
        /// Access property for the mass tolerance.
        /// </summary>
        public MassTolerance MassTolerance
        {
            get
            {
                return _massTolerance;
            }
            set
            {
                _massTolerance = value;
            }
        }

        /// <summary>
        /// allow the instant "recalibration" of the SD score to reflect the
        /// appropriate mass error.
        /// </summary>
        public bool DynamicA0Recalibration { get; set; }

        public RDBLimit RDBLimits
        {
            get
            {
                return _rdbLimit;
            }
            set
            {
                _rdbLimit = value;
            }
        }
        ///<summary>
        /// Gets/Sets parallel task settings
        ///</summary>
        public CompositionParallelSettings ParallelSettings { get; set; }

        ///<summary>
        /// Gets/Sets whether the carbon/hydrogen/nitrogen algorithm should be used.
        ///</summary>
        public bool UseCarbonHydrogenNitrogenAlgorithm
        {
            get
            {
                return _wantToUseChnAlgorithm;
            }
            set
            {
                _sortedIsConsistent = false;
                _wantToUseChnAlgorithm = value;
            }
        }

        /// <summary>
        /// Gets/Sets delimiter.
        /// </summary>
        public char Delimiter
        {
            get
            {
                return _delimiter;
            }
            set
            {
                _delimiter = value;
            }
        }

        /// <summary>
        /// Result list.
        /// </summary>
        public LinkedList<CompositionResult> ResultList
        {
            get
            {
                return _resultList;
            }
        }

        /// <summary>
        /// The charge state.
        /// </summary>
        public double Charge
        {
            get
            {
                return _charge;
            }

            set
            {
                _originalCharge = value;
                // The sign is stored separately in _chargeIsPositive; the magnitude is what the
                // mass arithmetic uses.
                _charge = Math.Abs(value);
                _chargeIsPositive = (value >= 0.0);
            }
        }

        /// <summary>
        /// Keep Best results?
        /// </summary>
        public int KeepBest
        {
            get
            {
                return _bestFits;
            }

            set
            {
                // Negative values are ignored and the previous value is kept.
                if (value >= 0)
                {
                    _bestFits = value;
                }
            }
        }

        #endregion

        #region set list of the column we should look for

        /// <summary>
        /// Inits the list of element we will want to look for in
        /// the column which contains the composition.
        /// </summary>
        /// <param name="elementsWithIsotopes">
        /// Array of isotopes specifier of the form C::12,2,2;N::15,0,;H::1,0,
        /// the values are the mnemonic, nominal mass, min and max amounts.</param>
        /// <param name="elementTable">The IElementTable implementation used to get the accurate masses.</param>
        internal void SetElements(List<ElementWithIsotopes> elementsWithIsotopes, IElementTable elementTable)
        {

            ClearIsotopeList();

            foreach (ElementWithIsotopes e in elementsWithIsotopes)
            {
                if (e.IsRelative)
                {
                    AddIsotope(Isotope.FromSymbol(elementTable, e.Mnemonic, e.NominalMass, e.MinOccurrence, e.MaxOccurrence));
                }
                else
                {
                    AddIsotope(Isotope.FromSymbol(elementTable, e.Mnemonic, e.NominalMass, (int)e.MinOccurrence, (int)e.MaxOccurrence));
                }
            }
        }

        #endregion

        #region Adds an isotope

        /// <summary>
        /// Add an isotope to the list.
        /// </summary>
        /// <param name="isotope">The instance of Isotope class containing the data to be added.</param>
        /// <returns>False if the isotope is null; otherwise true.</returns>
        public bool AddIsotope(Isotope isotope)
        {
            if (isotope == null)
            {
                return false;
            }

            // An equal isotope that is already present is replaced in place by a copy, so the list
            // keeps one entry for it.
            if (!IsotopeIsInList(isotope))
            {
                // A copy is stored so that later changes to the caller's instance do not affect
                // the list.
                Isotope localIsotope = new Isotope(isotope);
                _isotopeArray.Add(localIsotope);
                _isModified = true;
                _sortedIsConsistent = false;
            }

            return true;
        }

        #endregion
        #region Removes an isotope
        /// <summary>
        /// Removes an element from the isotope list
        /// </summary>
        /// <param name="toRemove">The Isotope item to be removed.</param>
        /// <returns>
        /// Returns true if the item is successfully removed; otherwise, false. This method also returns false if item was not found in List&lt;Isotope&gt;.
        /// </returns>
        public bool RemoveIsotope(Isotope toRemove)
        {
            if (_isotopeArray.Remove(toRemove) == true)
            {
                _isModified = true;
                _sortedIsConsistent = false;
                return true;
            }
            return false;
        }

        #endregion
        #region Clear the Isotope list

        /// <summary>
        /// Calls List&lt;Instance&gt;.Clear() to reinitialize the isotope list.
        /// </summary>
        public void ClearIsotopeList()
        {
            _isotopeArray.Clear();
            _isModified = true;
            _sortedIsConsistent = false;
        }


        #endregion

        #region nitrogen rule, even/odd electrons

        /// <summary>
        /// Nitrogen rule used?
        /// </summary>
        public NitrogenRule NitrogenRuleUsed
        {
            get
            {
                return _nitrogenRule;
            }
            set
            {
                _nitrogenRule = value;
            }
        }

        /// <summary>
        /// Translates the public rule into the two flags that are passed to the combinatorial
        /// calculator. Values outside the three cases leave the flags unchanged.
        /// </summary>
        private void SetNitrogenRule()
        {
            switch (_nitrogenRule)
            {
                case NitrogenRule.OddEvenElectronRule:
                    _applyEvenOddElectronRule = true;
                    _evenElectronSpeciesOnly = true;
                    return;

                case NitrogenRule.OddEvenElectronRuleWithRadicals:
                    _applyEvenOddElectronRule = true;
                    _evenElectronSpeciesOnly = false;
                    return;

                case NitrogenRule.Off:
                    _applyEvenOddElectronRule = false;
                    _evenElectronSpeciesOnly = true;
                    return;
            }
        }

        #endregion

        #region Computalations, sorting etc
        /// <summary>
        /// The main method called to do the calculation and populate the results list.
        /// </summary>
        /// <param name="mass">The target mass to calculate elemental compositions for.</param>
        /// <returns>true if the calculation worked, false otherwise.</returns>
        public bool CalculateComposition(double mass)
        {
            // Charge managment.
            double chargeMassCorrection = SetInitMass();
            SetNitrogenRule();

            // Make sure molecular weight is greater than zero.
            if (Math.Abs(mass) < 0.01)
            {
                return false;
            }

            // Make sure the list is not empty.
            int lNumberOfIsotope = _isotopeArray.Count;
            if (lNumberOfIsotope == 0)
            {
                return false;
            }

            _targetMassChargeX = mass;
            // The target is scaled by the charge magnitude to get the singly charged mass. For
            // example, m/z 300 at charge 2 gives 600.
            _targetMassCharge1 = mass * _chargeDivisor;

            // If the mass range was modified, then the list of isotopes must be
            // sorted, as well as the helpers which are the Hydrogen, Nitrogen and
            // Carbon atom.
            if (_sortedIsConsistent == false)
            {
                SortList();
            }

            MassTolerance localTolerance = new MassTolerance(_massTolerance);

            // Absolute tolerances are scaled by the charge to match the charge-1 target. ppm stays
            // the same because it is already relative.
            if (localTolerance.Mode != ToleranceMode.PartPerMillion)
            {
                localTolerance.Value = localTolerance.Value * Math.Max(1.0, Math.Abs(_charge));
            }

            // Create the combinatorial calculator with the user defined nitrogen rule.
            CombinatorialComposition elementCompositionCreator = new CombinatorialComposition(_targetMassChargeX, // The un-ionised target.
                _bestFits,
                _rdbLimit,
                _sortedIsotopeArray,
                _targetMassCharge1,
                localTolerance,
                _useChnAlgorithm,
                _isotopeC,
                _isotopeH,
                _applyEvenOddElectronRule,
                _evenElectronSpeciesOnly,
                _chargeDivisor, // To allow delivery of correct theoretical MZ value.
                _charge,
                _outputOrderIsotopeArray)
                                                       {
                                                           UseParallelCode = UseParallelism,
                                                           ParallelSettings = ParallelSettings
                                                       };
            // The result list is replaced wholesale, so any copy that shares the old list
            // reference does not see the new results.
            _resultList = elementCompositionCreator.Analyze(chargeMassCorrection, 1.0);
            return true;
        }

        #endregion

        #region the sorting methods
        /// <summary>
        /// Sort the list of isotopes to prepare the calculation
        /// </summary>
        private void SortList()
        {
            // First create proper H C N ...... array.
            int lNumberOfIsotope = CreateChnArray();

            // Then sort the isotope array.
            SortIsotopeList(lNumberOfIsotope);

            // Reset the free flag of the isotopes.
            for (int i = 0; i < lNumberOfIsotope; i++)
            {
                _isotopeArray[i]._free = true;
            }

            // Sort in the order : C H O N Other
            // Firstly the isotopes of Carbon
            _outputOrderIsotopeArray.Clear();
            List<Isotope> tmpArray = new List<Isotope>();// temporary list

            Search("C", _isotopeArray, ref tmpArray);
            if (tmpArray.Count > 0)
            {
                _outputOrderIsotopeArray.AddRange(tmpArray);
                tmpArray.Clear();
            }

            // Then the H isotopes.
            Search("H", _isotopeArray, ref tmpArray);
            if (tmpArray.Count > 0)
            {
                _outputOrderIsotopeArray.AddRange(tmpArray);
                tmpArray.Clear();
            }

            // The then the O isotopes.
            Search("O", _isotopeArray, ref tmpArray);
            if (tmpArray.Count > 0)
            {
                _outputOrderIsotopeArray.AddRange(tmpArray);
                tmpArray.Clear();
            }


            // Then the N isotopes.
            Search("N", _isotopeArray, ref tmpArray);
            if (tmpArray.Count > 0)
            {
                _outputOrderIsotopeArray.AddRange(tmpArray);
                tmpArray.Clear();
            }


            // Get the others isotopes.
            while (true)
            {
                Search(string.Empty, _isotopeArray, ref tmpArray);

                if (tmpArray.Count > 0)
                {
                    _outputOrderIsotopeArray.AddRange(tmpArray);
                    tmpArray.Clear();
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Create proper H C N array.
        /// </summary>
        /// <returns>Returns the size of the array.</returns>
        private int CreateChnArray()
        {
            // Reinit helping list.
            _isotopeArrayCh.Clear();

            // Clear all indicators.
            _isotopeH = null;
            _isotopeC = null;
            _isotopeN = null;

            // Create proper H C N array.
            int lNumberOfIsotope = _isotopeArray.Count;

            for (int i = 0; i < lNumberOfIsotope; i++)
            {
                Isotope iGuilty = _isotopeArray[i];

                // Set the free flag for this isotope.
                iGuilty._free = true;

                if (_isotopeC == null && iGuilty.NominalMass == IntegerMassOfC &&
                    string.Compare(iGuilty.Symbol, "C", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _isotopeC = iGuilty;
                }

                if (_isotopeH == null && iGuilty.NominalMass == 1 &&
                    string.Compare(iGuilty.Symbol, "H", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _isotopeH = iGuilty;
                }

                if (_isotopeN == null && iGuilty.NominalMass == IntegerMassOfN &&
                    string.Compare(iGuilty.Symbol, "N", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _isotopeN = iGuilty;
                }
            } // For i to NumberOfIsotope

            // Select the CHN use.
            if (_wantToUseChnAlgorithm)
            {
                // If we don't have enough or the proper isotopes the use switch
                // muts be put in off.
                if (_isotopeH != null && _isotopeC != null)
                {
                    _useChnAlgorithm = true;

                    // Place the C and H isotopes to the 2 first
                    // places of the list.
                    _isotopeArrayCh.Add(_isotopeH);
                    _isotopeH._free = false;

                    _isotopeArrayCh.Add(_isotopeC);
                    _isotopeC._free = false;
                }
                else
                {
                    // Both are cleared so that a lone C or H is not treated as a CHN helper.
                    _isotopeH = _isotopeC = null;

                    _useChnAlgorithm = false;
                }
            }
            else
            {
                _useChnAlgorithm = false;
            }

            return lNumberOfIsotope;
        }

        /// <summary>
        /// Sort the isotopes by the width of their allowed count range.
        /// </summary>
        /// <param name="max">Number of isotopes in the list.</param>
        private void SortIsotopeList(int max)
        {
            _sortedIsotopeArray.Clear();

            // For each position in the expected list
            for (int j = 0; j < max; j++)
            {
                // Look for the free isotope with the narrowest count range
                int thisBestAbundance = 1000000;
                Isotope iWidest = null;
                for (int i = 0; i < max; i++)
                {
                    Isotope iGuilty = _isotopeArray[i];
                    if (iGuilty._free)
                    {
                        int thisIsoRange = iGuilty.GetIsotopeHighLimit(_targetMassCharge1) -
                            iGuilty.GetIsotopeLowLimit(_targetMassCharge1);

                        if (thisIsoRange < thisBestAbundance)
                        {
                            thisBestAbundance = thisIsoRange;
                            iWidest = iGuilty;
                        }
                    }
                } // for index++.

                // Then if we have a winner, move it to the returned list, and remove it from the input list
                if (iWidest != null)
                {
                    _sortedIsotopeArray.Add(iWidest);
                    iWidest._free = false;
                }
            } // for j++.

            // Be sure at least one element will appear in the list.
            if (_sortedIsotopeArray.Count == 0)
            {
                // Keeps the list from being empty so the calculator always has at least one entry.
                _sortedIsotopeArray.Add(_nullIsotope);
            }
        }

        /// <summary>
        /// Collects the free isotopes of one element, sorted by increasing nominal mass.
        /// </summary>
        /// <param name="isotopeName">String that contains the name of the isotope to search for; empty takes the first free symbol in alphabetical order.</param>
        /// <param name="isotopeArray">list of isotopes of which to find any occurances of specific isotopes.</param>
        /// <param name="sortedIsotopes">The list of isotopes which match the name </param>
        private void Search(string isotopeName, List<Isotope> isotopeArray, ref List<Isotope> sortedIsotopes)
        {
            string search;
            int lNumberOfIsotope = isotopeArray.Count;

            // What to search for?
            sortedIsotopes.Clear();

            // No name given: take the first free symbol in alphabetical order.
            if (isotopeName.Length == 0)
            {
                // A sentinel above any symbol. It only works while no symbol sorts at or after
                // "ZZZ" ignoring case.
                search = "ZZZ";

                for (int i = 0; i < lNumberOfIsotope; i++)
                {
                    // This reads the field _isotopeArray rather than the isotopeArray parameter.
                    Isotope iGuilty = _isotopeArray[i];
                    if (iGuilty._free)
                    {
                        if (string.Compare(iGuilty.Symbol, search, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            search = iGuilty.Symbol;
                        }
                    }
                }

                // To get out when their is nothing left in list.
                if (search == "ZZZ")
                {
                    return;
                }
            }
            else
            {
                // Search for the given symbol.
                search = isotopeName;
            }

            for (int i = 0; i < lNumberOfIsotope; i++)
            {
                Isotope iGuilty = _isotopeArray[i];
                if (iGuilty._free)
                {
                    if (string.Compare(iGuilty.Symbol, search, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        iGuilty._free = false;

                        sortedIsotopes.Add(iGuilty);
                    }
                }
            } // For i to NumberOfIsotope

            // Then sort the given list in the increasing nominal mass order.
            sortedIsotopes.Sort(Isotope.CompareNominalMasses);
        }

        #endregion

        /// <summary>
        /// Calculates the compositions for a mass and ranks them by how well their simulated
        /// isotope patterns fit the measured centroids.
        /// </summary>
        /// <param name="mass">The target mass.</param>
        /// <param name="centroidMass">Masses of the measured centroids.</param>
        /// <param name="centroidIntensity">Intensities of the measured centroids.</param>
        /// <param name="elementTable">The element table used for the tolerance windows.</param>
        /// <param name="resolutionFullWidthHalfHeight">Resolution or peak width used for the simulation.</param>
        /// <returns>true if the calculation worked, false otherwise.</returns>
        public bool CalculateSmartComposition(double mass, double[] centroidMass, double[] centroidIntensity, ElementTableBase elementTable, double resolutionFullWidthHalfHeight)
        {
            if (centroidMass == null)
            {
                throw new ArgumentNullException("centroidMass");
            }

            if (centroidIntensity == null)
            {
                throw new ArgumentNullException("centroidIntensity");
            }

            int index = 0;
            SetElementTable(elementTable);
            Simulation simulation = new Simulation
                                        {
                                            CentroidAlgorithm = CentroidAlgorithm.Simulation,
                                            IntensityThresholdPercentTheoryInternal = _intensityThresholdPercentTheoryInternal
                                        };

            if (null != _measuredCentroids)
            {
                _measuredCentroids.Clear();
            }
            else
            {
                _measuredCentroids = new List<SimplePacket>(10);
            }

            // The intensity array is indexed in step with the mass array, so a shorter intensity
            // array throws IndexOutOfRangeException.
            foreach (double centroid in centroidMass)
            {
                SimplePacket packet = new SimplePacket
                                          {
                                              Mass = centroid,
                                              Intensity = centroidIntensity[index++]
                                          };
                _measuredCentroids.Add(packet);
            }

            SetSimulationParameters(simulation, mass, resolutionFullWidthHalfHeight);
            bool calcResult = CalculateComposition(mass);

            // Score each candidate against the measured isotope pattern
            _intermediateResultsList = new System.Collections.ArrayList(10);
            foreach (CompositionResult result in ResultList)
            {
                ElemCompIntermediateResult entry = new ElemCompIntermediateResult
                                                       {
                                                           StrippedComposition = RemoveDotsAndIsoSpecifier(result.Formula)
                                                       };
                result.CopyTo(entry);
                CalculateIsotopePattern(simulation, entry);
                CalculateFilteredCentroids(entry);
                CalculateNormAndFit(entry);
                _intermediateResultsList.Add(entry);
            }

            KickOutCandidatesWithPoorFits();
            CreateFinalResultsList();
            return calcResult;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Setup charge handling.
        /// </summary>
        /// <returns>The mass correction for the charge.</returns>
        private double SetInitMass()
        {
            // Returns an electron-mass correction per charge, negative for positive ions because
            // electrons are removed. For example, charge 2 positive gives -0.0010968.
            double chargeMassCorrection;
            // Charges whose magnitude is below 1 truncate to 0 and are treated as neutral.
            if ((int)_charge == 0)
            {
                chargeMassCorrection = 0.0;
                _chargeDivisor = 1;
            }
            else
            {
                _chargeDivisor = Math.Abs(_charge);
                chargeMassCorrection = 0.0005484 * _charge;

            }

            if (_chargeIsPositive)
            {
                chargeMassCorrection = -chargeMassCorrection;
            }

            return chargeMassCorrection;
        }

        /// <summary>
        /// Finds an isotope in the list. If found then replaces the one previously
        /// in the list.
        /// </summary>
        /// <param name="isotope">The isotope to search for in the list of isotopes.</param>
        /// <returns>Returns true if the isotope was found in the list.</returns>
        private bool IsotopeIsInList(Isotope isotope)
        {
            // First search into the already defined list.
            bool isFound = false;
            int count = _isotopeArray.Count;

            for (int i = 0; i < count; i++)
            {
                Isotope pIso = _isotopeArray[i];

                // This uses the == operator on Isotope; whether that compares identity or content
                // depends on the Isotope type.
                if (pIso != null && pIso == isotope)
                {
                    // This element with this isotope is already in list.
                    // Get rid of the old and prepare the new in the list.
                    _isotopeArray.RemoveAt(i);
                    pIso = new Isotope(isotope);

                    _isotopeArray.Insert(i, pIso);

                    isFound = true;
                    break;
                }
            }

            return isFound;
        }

        /// <summary>
        /// Compute the 1% width of each element for half abundance
        /// isotopic envelope
        /// </summary>
        private void SetIsotopeToleranceWindows()
        {
            double minToleranceWindow = 100; // use an artificially large nominal initial low limit, to be replaced by the found min
            double maxToleranceWindow = 0;

            foreach (Isotope isotope in _isotopeArray)
            {
                string element = isotope.Symbol;
                int elementIdx = _elementTableInUse.FindElement(element);

                // Weights[idx][0] holds the count of isotopes, so only elements with more than one
                // isotope are used.
                if (elementIdx > -1 && _elementTableInUse.Weights[elementIdx][0] > 1)
                {
                    // Get isotope 0
                    double massI0;
                    double abundI0;
                    GetMassAndAbundanceOfIsotopeX(_elementTableInUse, elementIdx, 0, out massI0, out abundI0);

                    // Get isotope 1
                    double massI1;
                    double abundI1;
                    GetMassAndAbundanceOfIsotopeX(_elementTableInUse, elementIdx, 1, out massI1, out abundI1);

                    // Elements whose second isotope is negligible do not shape the window.
                    if (abundI1 > 0.0001)
                    {
                        // The mass defect of the first heavier isotope relative to one nominal
                        // unit.
                        double delta = (massI1 - massI0) - 1; // for instance for Hydrogen, delta = (2.014102 - 1.007825) - 1 = 0.006277
                        if (delta > maxToleranceWindow)
                        {
                            maxToleranceWindow = delta;
                        }
                        if (delta < minToleranceWindow)
                        {
                            minToleranceWindow = delta;
                        }
                    }

                }
            }

            // The low side takes the largest element offset and the high side the negated smallest
            // one, so the window leans toward lighter masses.
            _tolWdoLowForCandidatePatterns = maxToleranceWindow;
            _tolWdoHighForCandidatePatterns = -minToleranceWindow;

        }

        /// <summary>
        /// Get mass and abundance for a specific element in the table provided, and a specific instance of that element.
        /// </summary>
        /// <param name="elementTableInUse">The table of elements in use</param>
        /// <param name="elemIdx">The index of the element in the table</param>
        /// <param name="offset">The offset of the element to be used</param>
        /// <param name="mass">returned value for the mass of the element</param>
        /// <param name="abund">returned value for the abundance of the element</param>
        private static void GetMassAndAbundanceOfIsotopeX(ElementTableBase elementTableInUse, int elemIdx, int offset, out double mass, out double abund)
        {
            // Finds the isotope whose rounded mass is the lightest rounded mass plus offset. If
            // none matches, mass and abundance both stay 0.
            int i;
            double minMass = 1000;  // high
            mass = 0.0;
            abund = 0.0;

            // Search for the smallest mass in the array of mass data
            for (i = 1; i <= (int)elementTableInUse.Weights[elemIdx][0]; i++)
            {
                if (elementTableInUse.Weights[elemIdx][i] < minMass)
                {
                    minMass = elementTableInUse.Weights[elemIdx][i];
                }
            }

            // Search for the element that is also the smallest mass plus the offset passed in
            for (i = 1; i <= (int)elementTableInUse.Weights[elemIdx][0]; i++)
            {
                // Compares nominal masses rounded to the nearest integer.
                if ((int)(elementTableInUse.Weights[elemIdx][i] + 0.5) == ((int)(minMass + 0.5) + offset))
                {
                    mass = elementTableInUse.Weights[elemIdx][i];
                    abund = elementTableInUse.Abundances[elemIdx][i];
                    return;
                }
            }
        }

        /// <summary>
        /// Get the lower tolerance window in which an element is expected to be
        /// for the provided mass and isotope
        /// </summary>
        /// <param name="mass">the mass</param>
        /// <param name="isotope">the isotope</param>
        /// <returns>the lower end of the tolerance window</returns>
        public double GetLowerToleranceWindowForIsotopePattern(double mass, int isotope)
        {
            double userWindow = 0;

            // Compute the user tolerance
            if (MassTolerance.Mode == ToleranceMode.Mmu)
            {
                userWindow = MassTolerance.Value;
            }
            else if (MassTolerance.Mode == ToleranceMode.Millimass)
            {
                userWindow = MassTolerance.Value / 1000.0;
            }
            else if (MassTolerance.Mode == ToleranceMode.PartPerMillion)
            {
                userWindow = MassTolerance.Value * mass / 1e6;
            }

            // The element-derived widening grows with the isotope index but stops growing after
            // the second isotope.
            return userWindow + _tolWdoLowForCandidatePatterns * Math.Min(2, isotope);
        }

        /// <summary>
        /// Get the upper tolerance window in which an element is expected to be
        /// for the provided mass and isotope
        /// </summary>
        /// <param name="mass">the mass</param>
        /// <param name="isotope">the isotope</param>
        /// <returns>the upper end of the tolerance window</returns>
        public double GetUpperToleranceWindowForIsotopePattern(double mass, int isotope)
        {
            double userWindow = 0;

            // Compute the user tolerance
            if (MassTolerance.Mode == ToleranceMode.Mmu)
            {
                userWindow = MassTolerance.Value;
            }
            else if (MassTolerance.Mode == ToleranceMode.Millimass)
            {
                userWindow = MassTolerance.Value / 1000.0;
            }
            else if (MassTolerance.Mode == ToleranceMode.PartPerMillion)
            {
                userWindow = MassTolerance.Value * mass / 1e6;
            }

            return userWindow + _tolWdoHighForCandidatePatterns * Math.Min(2, isotope);
        }

        /// <summary>
        /// Set the element table - this can be supplied directly rather than through
        /// the IElementTable binding.
        /// This method also updates some of the tolerance windows for iterative matches against the isotope patterns
        /// </summary>
        /// <param name="elementTable">the table to use</param>
        public void SetElementTable(ElementTableBase elementTable)
        {
            _elementTableInUse = elementTable;
            SetIsotopeToleranceWindows();
        }
        #endregion

        #region spectral distance stuff

        private void SetSimulationParameters(Simulation simulation, double myMass, double resInFwhh)
        {
            // The resolution can a priori be given in 3 ways:
            // 1) res < 1e-6 = derived from the mass tolerance window
            // 2) res > 100 = a resolving power
            // 3) otherwise = the FWHH directly
            ToleranceMode toleranceMode = MassTolerance.Mode;
            // A value of exactly zero selects the tolerance-derived width.
            if (resInFwhh < 1e-6)
            {
                if (toleranceMode == ToleranceMode.Mmu)
                {
                    // A ppm window of ±tolerance gives a peak width of twice the tolerance.
                    _resInFwhh = MassTolerance.Value * 2.0;
                }
                else if (toleranceMode == ToleranceMode.Millimass)
                {
                    _resInFwhh = MassTolerance.Value * (2.0 / 1000.0);
                }
                else
                {
                    // Middle of the resolving power containing the m/z
                    _resInFwhh = 2.0 * MassTolerance.Value * myMass / 1e06;
                }
            }
            else if (resInFwhh > 100)
            {
                // A resolving power is converted to FWHH at this mass. For example, 500/20000 =
                // 0.025.
                _resInFwhh = myMass / resInFwhh;
            }
            else
            // directly by the FWHH
            {
                _resInFwhh = resInFwhh;
            }

            // Cap the peak width at 0.5
            _resInFwhh = Math.Min(0.5, _resInFwhh);

            // Set simulation properties.
            simulation.AddWater = false;
            simulation.Charge = (int)Charge;
            simulation.ChargeWidth = 0;
            simulation.IsPeptide = false;
            simulation.PeakShape = PeakShape.Gaussian;
            // The resolving power comes from the capped width. For example, mass 500 with width
            // 0.025 gives 20000.
            simulation.ResolvingPower = (int)(myMass / _resInFwhh);
            simulation.SamplesPerPeak = 8;
            simulation.ValleyDefinition = ValleyDefinition.Par;
            simulation.Style = Simulation.OutputStyle.Centroid;
            simulation.ExponentialScan = true;
        }

        // removes dots and [13C3] or [1] specifier
        private static string RemoveDotsAndIsoSpecifier(string input)
        {
            StringBuilder sb = new StringBuilder(input);
            bool brackets = false;

            // remove dots and brackets...
            int length = 0;
            foreach (char inputChar in input)
            {
                if (inputChar == '[')
                {
                    brackets = true;
                }
                else
                {
                    if (inputChar == ']')
                    {
                        brackets = false;
                    }
                    else
                    {
                        if (inputChar != '.' && !brackets)
                        {
                            sb[length] = inputChar;
                            length++;
                        }
                    }
                }
            }
            sb.Length = length;
            return sb.ToString();
        }

        private static void CalculateIsotopePattern(Simulation s, ElemCompIntermediateResult entry)
        {
            s.FormulaToSimulate = entry.StrippedComposition;
            SimulationResult[] theoreticalPattern = s.Simulate();

            int nrOfPackets = theoreticalPattern.Length;
            for (int j = 0; j < nrOfPackets; j++)
            {
                SpecialPacket p = new SpecialPacket
                                      {
                                          MassTheory = theoreticalPattern[j].Mass,
                                          IntensityTheory = theoreticalPattern[j].Abundance
                                      };
                entry.IsotopePattern.Add(p);
            }
        }

        /// <summary>
        /// Sums the measured centroids that fall inside each theoretical packet's window. The loop
        /// relies on the centroids being in increasing mass order, because it stops at the first
        /// centroid above the window.
        /// </summary>
        private void CalculateFilteredCentroids(ElemCompIntermediateResult entry)
        {
            bool first = false;
            double firstIsotopeMass = 0;
            entry.MeasuredNonZeroIntensityPackets = 0;
            int measuredSize = _measuredCentroids.Count;

            foreach (SpecialPacket pattern in entry.IsotopePattern)
            {
                if (!first)
                {
                    first = true;
                    firstIsotopeMass = pattern.MassTheory;
                }

                // Calculate tolerance windows for this pattern (taking into account that the mass tolerance gets increased for bigger masses)
                double mass = pattern.MassTheory;
                // Isotope index from the nominal distance to the first packet. For example, 1.003
                // above the first packet rounds to 1.
                int isotope = (int)((mass - firstIsotopeMass) + 0.5);
                double loWindow = GetLowerToleranceWindowForIsotopePattern(mass, isotope);
                double hiWindow = GetUpperToleranceWindowForIsotopePattern(mass, isotope);
                double lowMass = mass - loWindow;
                double highMass = mass + hiWindow;

                // Add together all the centroids matching this tolerance window
                for (int i = 0; i < measuredSize; i++)
                {
                    SimplePacket p_centroid = _measuredCentroids[i];
                    double mass_centroid = p_centroid.Mass;
                    double intensity_centroid = p_centroid.Intensity;

                    if ((mass_centroid >= lowMass) && (mass_centroid <= highMass))
                    {
                        pattern.MassMeasured += mass_centroid * intensity_centroid;
                        pattern.IntensityMeasured += intensity_centroid;
                    }
                    else
                    {
                        // The intensity-weighted mean mass is only formed when a centroid beyond
                        // the window is seen. If the window reaches the last centroid,
                        // MassMeasured stays a weighted sum and the packet is not counted.
                        if (mass_centroid > highMass)
                        {
                            if (pattern.IntensityMeasured > 0.0)
                            {
                                // This means that we found something for this isotope:
                                // the intensity weighted average gives the measured mass.
                                pattern.MassMeasured = pattern.MassMeasured / pattern.IntensityMeasured;
                                entry.MeasuredNonZeroIntensityPackets++;
                            }
                            break;
                        } // if (centroid.Mass > highMass)
                    } // not matched
                } // For i = 0 To measuredSize - 1
            } // For Each pattern In entry.IsotopePattern
        }

        /// <summary>
        /// Scores one candidate against the measured pattern; a lower PatternFit and CombinedFit
        /// mean a better match, and both are capped at 100.
        /// </summary>
        private static void CalculateNormAndFit(ElemCompIntermediateResult entry)
        {
            double highestPointFound = 0.0;
            double highestTheoPointFound = 0.0;
            // The value set here is later overwritten, because the method does not return after
            // it.
            if (entry.MeasuredNonZeroIntensityPackets < 1)
            {
                entry.PatternFit = 100.0;
                entry.CombinedFit = 100.0;
            }

            // First calculate the normalization factor
            double numer = 0.0;
            double denom = 0.0;

            foreach (SpecialPacket pattern in entry.IsotopePattern)
            {
                numer += pattern.IntensityMeasured * pattern.IntensityTheory;
                denom += pattern.IntensityTheory * pattern.IntensityTheory;
                if (pattern.IntensityMeasured > highestPointFound)
                {
                    highestPointFound = pattern.IntensityMeasured;
                }
                if (pattern.IntensityTheory > highestTheoPointFound)
                {
                    highestTheoPointFound = pattern.IntensityTheory;
                }
            }

            // Least-squares scale that best maps the theoretical intensities onto the measured
            // ones, sum(measured*theory)/sum(theory^2). For example, theory 100,50 and measured
            // 80,40 give 10000/12500 = 0.8. When every theoretical intensity is zero this is 0/0,
            // which gives NaN.
            entry.NormalisationFactor = numer / denom;

            // Now calculate the normalized error term, the sum-of-squares and the sum-of-abs
            double sumAbs = 0.0;
            double sumSqrd = 0.0;
            double sumOfTheoreticalIntensities = 0.0;
            foreach (SpecialPacket pattern in entry.IsotopePattern)
            {
                double error = pattern.IntensityMeasured - pattern.IntensityTheory * entry.NormalisationFactor;
                sumSqrd += error * error;
                sumAbs += Math.Abs(error);
                sumOfTheoreticalIntensities += pattern.IntensityTheory * entry.NormalisationFactor;
            }

            // Compute the PatternFit __BUT__ cap it at 100%
            if ((entry.NormalisationFactor <= 0.0) || (sumOfTheoreticalIntensities <= 0.0))
            {
                entry.PatternFit = 100.0;
            }
            else
            {
                // The relative root-sum-square error in percent. For example, errors 3 and 4
                // against a scaled theoretical sum of 120 give sqrt(25)*100/120 = 4.17.
                entry.PatternFit = Math.Min(100.0, (Math.Sqrt(sumSqrd) * 100.0) / sumOfTheoreticalIntensities);
            }

            // Modify PatternFit score by the mass and the mass error

            double massScore = entry.Mass / 1000.0;             // Add a little score according to the mass (favour smaller composition)
            double deltaMassScore = entry.DeltaMass * 1000.0;   // Add a little score according to the delta mass in mmu
            // The larger of the mass error in mmu and the mass in thousands multiplies the pattern
            // fit, which is floored at 1. For example, a delta of 0.002 (2 mmu) at mass 300 (0.3)
            // with PatternFit 4 gives 2*4 = 8.
            entry.CombinedFit = Math.Max(Math.Abs(deltaMassScore), massScore) * Math.Max(1.0, entry.PatternFit);
            entry.CombinedFit = Math.Min(100.0, entry.CombinedFit);
        }

        /// <summary>
        /// Removes candidates whose simulation produced no packets.
        /// </summary>
        private void KickOutCandidatesWithPoorFits()
        {
            // Kick out final candidates which have very poor results.
            int index = 0;
            while (index < _intermediateResultsList.Count)
            {
                if (((ElemCompIntermediateResult)_intermediateResultsList[index]).IsotopePattern.Count < 1)
                {
                    _intermediateResultsList.RemoveAt(index);
                }
                else
                {
                    ++index;
                }
            }
        }

        /// <summary>
        ///  Creates the LinkedList&lt;CompositionResult&gt; _resultList final results list.
        /// </summary>
        private void CreateFinalResultsList()
        {
            System.Collections.IComparer myComparerFinal = new MyFinalResultComparer();
            _intermediateResultsList.Sort(myComparerFinal);
            _resultList = new LinkedList<CompositionResult>();
            foreach (CompositionResult lr in _intermediateResultsList)
            {
                _resultList.AddLast(lr);
            }
        }

        #endregion

        #region old stddev stuff

        /// <summary>
        /// Expected mass error on averaging, in standard deviations
        /// </summary>
        public double SdExpectedMassErrorStddev
        {
            get
            {
                return _expectedMassErrorPpm;
            }
            set
            {
                _expectedMassErrorPpm = value;
            }
        }

        /// <summary>
        /// Expected intensity error on averaging, in standard deviations
        /// </summary>
        public double SdExpectedIntensityErrorStddev
        {
            get
            {
                return _expectedIntensityErrorPercent;
            }
            set
            {
                _expectedIntensityErrorPercent = value;
            }
        }

        /// <summary>
        /// Stddev ranking value for 0% fit:
        /// If the best possible fit still gives this stddev distance,
        /// print 0% fit as ranking errors.
        /// Set lower in case of high mass errors due to dead time problems
        /// etc
        /// </summary>
        public double Sd0PercentFitInStddev
        {
            get
            {
                return _0PercentFitInStddev;
            }
            set
            {
                _0PercentFitInStddev = value;
            }
        }

        /// <summary>
        /// Stddev ranking value for 100% fit:
        /// If a candidate fit's Stddev comes down to this
        /// distance or better, print 100% fit as rankings errors.
        /// Set at value greater than zero in case of mass errors
        /// </summary>
        public double Sd100PercentFitInStddev
        {
            get
            {
                return _100PercentFitInStddev;
            }
            set
            {
                _100PercentFitInStddev = value;
                // The value is stored before the check, so an invalid value remains set even
                // though the exception is thrown.
                if (_100PercentFitInStddev >= _0PercentFitInStddev)
                {
                    throw new ArgumentOutOfRangeException("value", Resources.IncorrectFitStddev);
                }
            }
        }

        /// <summary>
        /// Intensity threshold allowed for all candidate fits.
        /// </summary>
        public double SdIntensityThresholdPercentTheory
        {
            get
            {
                return _intensityThresholdPercentTheory;
            }
            set
            {
                _intensityThresholdPercentTheory = value;
            }
        }

        /// <summary>
        /// Simulation resolution for mass error report.  Mass error is
        /// essentially the abundance-weighted average difference between
        /// features matched in each isotopomer, and that
        /// expected for peaks of that resolution.
        /// </summary>
        public int SdResolutionForSimulation { get; set; }

        /// <summary>
        /// Element abundance data.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IElementTable SdAbundanceData { get; set; }

        /// <summary>
        /// Whether to weight presence or absence of peak by abundance
        /// </summary>
        public bool SdAbundanceWeightedIntensityError
        {
            get
            {
                return _intensityErrorAbundanceWeighted;
            }
            set
            {
                _intensityErrorAbundanceWeighted = value;
            }
        }

        /// <summary>
        /// Whether to weight the mass error by abundance
        /// </summary>
        public bool SdAbundanceWeightedMassError
        {
            get
            {
                return _massErrorAbundanceWeighted;
            }
            set
            {
                _massErrorAbundanceWeighted = value;
            }
        }

        /// <summary>
        /// Whether intensity errors are absolute
        /// </summary>
        public bool SdAbsoluteIntensityErrors
        {
            get
            {
                return _absoluteIntensityErrors;
            }
            set
            {
                _absoluteIntensityErrors = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the intensity threshold is derived automatically from the noise.
        /// </summary>
        public bool SdAutomaticIntensityThreshold { get; set; }

        /// <summary>
        /// How to normalise and centre simulated and measured patterns
        /// </summary>
        public PatternNormalizationMode SdNormalizationMode
        {
            get
            {
                return _normalisationMode;
            }
            set
            {
                _normalisationMode = value;
            }
        }

        /// <summary>
        /// How to do penalties for missing packets
        /// </summary>
        public MissingPacketPenaltyMode SdMissingPacketPenaltyMode
        {
            get
            {
                return _missingPacketPenaltyMode;
            }
            set
            {
                _missingPacketPenaltyMode = value;
            }
        }

        public CentroidAlgorithm SdCentroidAlgorithm { get; set; }

        /// <summary>
        /// The peak shape used in simulation
        /// </summary>
        public PeakShape SdSimulationPeakShape
        {
            get
            {
                return _simulationPeakShape;
            }
            set
            {
                _simulationPeakShape = value;
            }
        }

        #endregion

        #region MSMS

        /// <summary>
        /// The tolerance of the MSMS data - this is different from the MS, due to resolution and type of instrument.
        /// </summary>
        public MassTolerance MsMsMassTolerance
        {
            get
            {
                return _msMsMassTolerance;
            }
            set
            {
                _msMsMassTolerance = value;
            }
        }

        /// <summary>
        /// The charge of the MSMS fragments, may be different from the MS peak charge
        /// </summary>
        public int MsMsCharge { get; set; }

        /// <summary>
        /// The noise threshold used for filtering the MSMS spectrum. Peaks below this level are ignored
        /// </summary>
        public double MsMsSignalToNoiseThreshold { get; set; }

        /// <summary>
        /// The cutoff at which point MSMS matches will be computed - candidates with SFit lower than this score will not be populated with MSMS data
        /// </summary>
        public double MsMsSFitCutoff { get; set; }

        /// <summary>
        /// Consolidation setting for calculating composition
        /// </summary>
        public IsotopeConsolidation SetIsotopeConsolidation { get; set; }
        #endregion

        #region Re-ranking weighting properties

        /// <summary>
        /// The weighting to use in a weighted average of all the scores
        /// to calculate the combined score for result ranking
        /// </summary>
        public double SFitWeight { get; set; }

        /// <summary>
        /// The weighting to use in a weighted average of all the scores
        /// to calculate the combined score for result ranking
        /// </summary>
        public double MsCoverageWeight { get; set; }

        /// <summary>
        /// The weighting to use in a weighted average of all the scores
        /// to calculate the combined score for result ranking
        /// </summary>
        public double PatternCoverageWeight { get; set; }

        /// <summary>
        /// The weighting to use in a weighted average of all the scores
        /// to calculate the combined score for result ranking
        /// </summary>
        public double MsMsCoverageWeight { get; set; }

        /// <summary>
        /// The weighting to use in a weighted average of all the scores
        /// to calculate the combined score for result ranking
        /// </summary>
        public double MsMsShiftMeasureWeight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ranking results should be recomputed after calculating extra scores.
        /// </summary>
        public bool ReRankSpectralDistanceResults { get; set; }
        #endregion

        MsMsFormula MsMsFormula { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public IProfileCreator ProfileCreator { get; set; }

        private double InputMass { get; set; }

        private double InputIntensity { get; set; }

        private double InputNoise { get; set; }

        /// <summary>
        /// Main method called to do spectral distance calculation and return list of sorted results.
        /// </summary>
        public bool CalculateSpectralDistance(double inputMass, double inputIntensity, double inputNoise, double[] centroidMass, double[] centroidIntensity, int sliceOffset = 0)
        {
            if (inputMass <= 0.0)
            {
                throw new ArgumentException("The mass must not be <= 0.0");
            }

            if (centroidMass == null)
            {
                throw new ArgumentNullException("centroidMass");
            }

            if (centroidIntensity == null)
            {
                throw new ArgumentNullException("centroidIntensity");
            }

            if (centroidMass.Length != centroidIntensity.Length)
            {
                throw new ArgumentException("The mass and intensity arrays must be of same size");
            }

            if (SdAbundanceData == null)
            {
                throw new ArgumentException("SdAbundanceData must not be null");
            }

            // A missing noise value is estimated as intensity/500 for the ion-statistics penalty.
            // For example, intensity 1e6 gives noise 2000.
            if (SdMissingPacketPenaltyMode == MissingPacketPenaltyMode.IonOscillationSquaredErrorIfPointsMissing && inputNoise <= 0)
            {
                inputNoise = inputIntensity / 500;
            }

            // Save the spectrum props
            InputMass = inputMass;
            InputIntensity = inputIntensity;
            InputNoise = inputNoise;

            // Create the packets
            CreateMeasuredCentroids(centroidMass, centroidIntensity, sliceOffset);

            // Compute dynamic threshold
            CalculateIntensityThreshold(inputIntensity, inputNoise);

            // Calculate composition.
            bool calcResult = CalculateComposition(inputMass);
            // The intermediate results use the threshold that CalculateIntensityThreshold set, so
            // that call must run first.
            CreateIntermediateResults();

            if (ReRankSpectralDistanceResults)
            {
                CalculateMsScores(_spectralDistanceResults, centroidMass, centroidIntensity);
                ComputeCombinedScoreForMsResults();
                SdCreateFinalResultsListFromCombinedScore();
            }
            else
            {
                SdCreateFinalResultsList();
            }

            return calcResult;

        }

        /// <summary>
        /// Main method called to do spectral distance calculation and return list of sorted results.
        /// It can also score the candidates against the MSMS spectrum.
        /// </summary>
        public bool CalculateSpectralDistance(double inputMass, double inputIntensity, double inputNoise, double[] centroidMass, double[] centroidIntensity,
                                              double[] centroidMsMsMass, double[] centroidMsMsIntensity, double[] centroidMsMsNoise)
        {
            if (inputMass <= 0.0)
            {
                throw new ArgumentException("The mass must not be <= 0.0");
            }

            if (centroidMass == null)
            {
                throw new ArgumentNullException("centroidMass");
            }

            if (centroidIntensity == null)
            {
                throw new ArgumentNullException("centroidIntensity");
            }

            if (centroidMass.Length != centroidIntensity.Length)
            {
                throw new ArgumentException("The mass and intensity arrays must be of same size");
            }

            // These MSMS arrays are not null-checked, so a null array throws a
            // NullReferenceException.
            if (centroidMsMsMass.Length != centroidMsMsIntensity.Length)
            {
                throw new ArgumentException("The MSMS mass and intensity arrays must be of same size");
            }

            if (SdAbundanceData == null)
            {
                throw new ArgumentException("SdAbundanceData must not be null");
            }

            if (SdMissingPacketPenaltyMode == MissingPacketPenaltyMode.IonOscillationSquaredErrorIfPointsMissing && inputNoise <= 0)
            {
                inputNoise = inputIntensity / 500;
            }

            // Save the spectrum properties
            InputMass = inputMass;
            InputIntensity = inputIntensity;
            InputNoise = inputNoise;

            // Create the packets
            CreateMeasuredCentroids(centroidMass, centroidIntensity, 0);

            // Compute dynamic threshold
            CalculateIntensityThreshold(inputIntensity, inputNoise);

            // Calculate composition.
            bool calcResult = CalculateComposition(inputMass);

            // re-ranking?
            if (ReRankSpectralDistanceResults)
            {
                CreateFinalResultListWithReRanking(centroidMass, centroidIntensity, centroidMsMsMass, centroidMsMsIntensity, centroidMsMsNoise);
            }
            else
            {
                CreateFinalResultList();
            }

            return calcResult;

        }

        /// <summary>
        /// Create the final results list based on all calculated scores
        /// </summary>
        private void CreateFinalResultList()
        {
            CreateIntermediateResults();
            SdCreateFinalResultsList();
        }

        /// <summary>
        /// Create the final result list when ranking of result has to be performed after MS/MS score calculation
        /// </summary>
        /// <param name="centroidMass">mass array of measured spectra</param>
        /// <param name="centroidIntensity">intensities array of measured spectra</param>
        /// <param name="centroidMsmsMass">mass array of measured MSMS spectra</param>
        /// <param name="centroidMsmsIntensity">intensities array of measured MSMS spectra</param>
        /// <param name="centroidMsmsNoise">noise array of measured MSMS spectra</param>
        private void CreateFinalResultListWithReRanking(double[] centroidMass, double[] centroidIntensity, double[] centroidMsmsMass, double[] centroidMsmsIntensity, double[] centroidMsmsNoise)
        {
            int sign;
            if (_chargeIsPositive)
            {
                sign = 1;
            }
            else
            {
                sign = -1;
            }

            // MSMS charge not set yet?
            if (MsMsCharge == 0)
            {
                MsMsCharge = (int)Charge;
            }

            // create MSMS object
            MsMsFormula = new MsMsFormula(MsMsMassTolerance, MsMsCharge, sign, MsMsSignalToNoiseThreshold, SdAbundanceData, RDBLimits, InputMass);

            // prepare MS/MS pattern
            _msMsPeaks = MsMsFormula.PrepareMsmsPeakList(centroidMsmsMass, centroidMsmsIntensity, centroidMsmsNoise);

            // create intermediate spectral distance results
            CreateIntermediateResults();

            // now calculate all the new scores
            CalculateMsScores(_spectralDistanceResults, centroidMass, centroidIntensity);

            // create a combined score for ranking
            ComputeCombinedScoreForMSandMsMsResults();

            // sort
            SdCreateFinalResultsListFromCombinedScore();
        }

        /// <summary>
        /// Calculates the combined score: weighted average between spectral distance score and MS/MS score
        /// </summary>
        private void ComputeCombinedScoreForMSandMsMsResults()
        {
            foreach (SpectralDistanceIntermediateResult result in _spectralDistanceResults)
            {
                result.CombinedScore = (SFitWeight * result.SpectralFit + MsMsCoverageWeight * result.MsMsCoverage + MsMsShiftMeasureWeight * result.MsMsShiftMeasure +
                                        MsCoverageWeight * result.MsCoverage + PatternCoverageWeight * result.PatternCoverage)
                                       / (SFitWeight + MsMsCoverageWeight + MsMsShiftMeasureWeight + MsCoverageWeight + PatternCoverageWeight);
            }
        }

        private void ComputeCombinedScoreForMsResults()
        {
            foreach (SpectralDistanceIntermediateResult result in _spectralDistanceResults)
            {
                result.CombinedScore = (SFitWeight * result.SpectralFit + MsCoverageWeight * result.MsCoverage + PatternCoverageWeight * result.PatternCoverage) / (SFitWeight + MsCoverageWeight + PatternCoverageWeight);
            }
        }

        private void CalculateIntensityThreshold(double inputIntensity, double inputNoise)
        {
            if (AutomaticDynamicRange)
            {
                // Work out the dynamic range based on signal:noise
                if (SdAutomaticIntensityThreshold)
                {
                    if (inputNoise > 0.0)
                    {
                        // Threshold as noise relative to the peak, in percent. For example, noise
                        // 2000 on intensity 1e6 gives 0.2%.
                        _intensityThresholdPercentTheoryInternal = Math.Min(100.0, inputNoise * 100.0 / inputIntensity);
                    }
                    else
                    {
                        _intensityThresholdPercentTheoryInternal = 0.5; // assume a very high dynamic range, for instance for FT-MS
                    }
                }
                else
                {
                    if (inputNoise > 0.0)
                    {
                        _intensityThresholdPercentTheoryInternal = Math.Max(SdIntensityThresholdPercentTheory, Math.Min(100.0, inputNoise * 100.0 / inputIntensity));
                    }
                    else
                    {
                        _intensityThresholdPercentTheoryInternal = SdIntensityThresholdPercentTheory;
                    }
                }

                // For example, a 0.2% threshold gives 100/0.2*10 = 5000.
                DynamicRangeLimit = 100.0 / _intensityThresholdPercentTheoryInternal * DynamicRangeSafetyFactor;
            }
            else
            {
                if (SdAutomaticIntensityThreshold)
                {
                    // This path also overwrites the public threshold property, capped at 20%.
                    SdIntensityThresholdPercentTheory = inputNoise > 0.0 ? Math.Min(20.0, inputNoise * 100.0 / inputIntensity) : 0.5;
                }
                _intensityThresholdPercentTheoryInternal = SdIntensityThresholdPercentTheory;
            }
        }

        /// <summary>
        /// Gets or sets whether the dynamic range limit is derived from the noise.
        /// </summary>
        public bool AutomaticDynamicRange { get; set; }

        /// <summary>
        /// Calculate spectral distance  between measured and theoretical  formula patterns
        /// </summary>
        /// <param name="inputNoise">noise in colum data</param>
        /// <param name="measuredMasses">mass array of measured spectra</param>
        /// <param name="measuredIntensities">intensities array of measured spectra</param>
        /// <param name="theoreticalMasses">mass array of theoretical spectra</param>
        /// <param name="theoreticalIntensities">intensities array of theoretical spectra</param>
        /// <returns>The distance details, or null if the monoisotopic mass is not found in the measured spectrum.</returns>
        public SdSpectrumDistanceDetails CalculateSpectralDistance(double inputNoise, double[] measuredMasses, double[] measuredIntensities, double[] theoreticalMasses, double[] theoreticalIntensities)
        {
            if (null == measuredMasses || measuredMasses.Length < 1)
            {
                throw new ArgumentException("The measured masses array must not be null or empty");
            }

            if (null == theoreticalMasses || theoreticalMasses.Length < 1)
            {
                throw new ArgumentException("The theoretical` masses array must not be null or empty");
            }

            if (measuredMasses.Length != measuredIntensities.Length)
            {
                throw new ArgumentException("measured masses and intensities arrays must have equal size");
            }

            if (theoreticalMasses.Length != theoreticalIntensities.Length)
            {
                throw new ArgumentException("theoretical masses and intensities arrays must have equal size");
            }

            // Derive the noise from the highest intensity when none is given
            if (SdMissingPacketPenaltyMode == MissingPacketPenaltyMode.IonOscillationSquaredErrorIfPointsMissing && inputNoise <= 0)
            {
                double maxIntensity = 0;
                for (int i = 0; i < measuredIntensities.Length; i++)
                {
                    if (measuredIntensities[i] > maxIntensity)
                    {
                        maxIntensity = measuredIntensities[i];
                    }
                }
                inputNoise = maxIntensity / 500;
            }

            // Find the appropriate mass in the spectrum provided, if can't find report null
            double inputMass;
            double inputIntensity;
            FindMatchMassInMeasuredPattern(theoreticalMasses[0], measuredMasses, measuredIntensities, out inputMass, out inputIntensity);
            // A -1 result from the search means no measured peak lies within the window.
            if (inputMass < 0.0)
            {
                return null;
            }

            // Save the spectrum props
            InputMass = inputMass;
            InputIntensity = inputIntensity;
            InputNoise = inputNoise;

            // Create the packets
            CreateMeasuredCentroids(measuredMasses, measuredIntensities, 0);

            // Compute dynamic threshold
            CalculateIntensityThreshold(measuredIntensities.Max(), inputNoise);

            // Compare
            SdSpectrumDistanceDetails sdDetails;
            SpectralDistanceIsotopeCalculator sdCalculator = GetSpectralDistanceCalculator();
            sdCalculator.CompareTheoryWithMeasuredPattern(out sdDetails, theoreticalMasses, theoreticalIntensities);
            return sdDetails;
        }

        internal void FindMatchMassInMeasuredPattern(double theoreticalMonoisotopicMass, double[] masses, double[] intensities, out double matchMass, out double matchIntensity)
        {
            int n = masses.Length;
            // The search window is ±SdExpectedMassErrorStddev ppm. The scan assumes masses are
            // ascending, because it breaks at the first mass above the window.
            double lowWindow = theoreticalMonoisotopicMass - SdExpectedMassErrorStddev * theoreticalMonoisotopicMass / 1000000.0;
            double hiWindow = theoreticalMonoisotopicMass + SdExpectedMassErrorStddev * theoreticalMonoisotopicMass / 1000000.0;
            double minResult = Double.MaxValue;
            int minPos = -1;
            matchMass = -1;
            matchIntensity = -1;

            for (int i = 0; i < n; i++)
            {
                if (masses[i] < lowWindow)
                {
                    continue;
                }
                if (masses[i] > hiWindow)
                {
                    break;
                }

                double r = Math.Abs(theoreticalMonoisotopicMass - masses[i]);
                if (r < minResult)
                {
                    minResult = r;
                    minPos = i;
                }
            }

            if (minPos >= 0)
            {
                matchMass = masses[minPos];
                matchIntensity = intensities[minPos];
            }
        }

        private void CreateIntermediateResults()
        {
            _spectralDistanceResults = new List<SpectralDistanceIntermediateResult>();

            if (ResultList.Count > 0)
            {
                CreateResultsUsingWorkers();
            }
        }

        /// <summary>
        /// Calculate some MS based scores and add them
        /// </summary>
        /// <param name="msCompositionResults">The spectral distance result set</param>
        /// <param name="measuredMasses">mass array of measured spectra</param>
        /// <param name="measuredIntensities">intensities array of measured spectra</param>
        private void CalculateMsScores(List<SpectralDistanceIntermediateResult> msCompositionResults, double[] measuredMasses, double[] measuredIntensities)
        {
            // Get the isotopic range
            double lowRange;
            double highRange;
            GetIsoRange(msCompositionResults, out lowRange, out highRange);

            // Search the spectrum for theoretical intensity in this range
            double expIntensity = GetExperimentalIntensityInRange(measuredMasses, measuredIntensities, lowRange, highRange);

            // Calculate MS coverages for each result in the set
            for (int i = 0; i < msCompositionResults.Count; i++)
            {
                double patternCoveragePercentage;
                double msCoveragePercentage;

                GetMsCoverages(msCompositionResults[i], expIntensity, out patternCoveragePercentage, out msCoveragePercentage);

                // Save properties
                msCompositionResults[i].MsCoverage = msCoveragePercentage;
                msCompositionResults[i].PatternCoverage = patternCoveragePercentage;
            }
        }

        private double GetExperimentalIntensityInRange(double[] masses, double[] intensities, double lowMass, double highMass)
        {
            if (masses == null)
            {
                return 0.0;
            }

            double expIntensity = 0.0;
            bool onRange = false;
            for (int i = 0; i < masses.Length; i++)
            {
                if ((masses[i] >= lowMass) && (masses[i] <= highMass))
                {
                    expIntensity += intensities[i];
                    onRange = true;
                }
                else
                {
                    // Only the first contiguous run of in-range masses is summed, assuming the
                    // masses are ascending.
                    if (onRange)
                    {
                        // We must be off range, no need to search further
                        return expIntensity;
                    }
                }
            }
            return expIntensity;
        }

        private void GetMsCoverages(SpectralDistanceIntermediateResult intermediateResult, double expIntensity, out double theoreticalCoverage, out double experimentalCoverage)
        {
            List<SpecialPacket> isotopePattern = intermediateResult.IsotopePattern;
            double sumExp = 0;
            double sumTheo = 0;
            double sumTotalTheo = 0;

            // Add up exp. and theo. intensities found in the exp. spectrum in the isotope pattern
            for (int j = 0; j < isotopePattern.Count; j++)
            {
                if (isotopePattern[j].MatchMode == PacketMatchMode.Matched)
                {
                    sumExp += (isotopePattern[j].IntensityMeasured);
                    sumTheo += (isotopePattern[j].IntensityTheory);
                }
                sumTotalTheo += isotopePattern[j].IntensityTheory;

            }

            // Compute scores
            theoreticalCoverage = 100 * sumTheo / sumTotalTheo;          // How much (in percentage) of the theoretical pattern was matched by the spectrum
            // If expIntensity is 0, this division produces infinity or NaN.
            experimentalCoverage = 100 * sumExp / expIntensity;          // How much (in percentage) of the spectrum was matched, given our element candidate
        }

        private void GetIsoRange(List<SpectralDistanceIntermediateResult> msCompositionResults, out double lowRange, out double highRange)
        {
            // The 1e6 start assumes all theoretical masses lie below it.
            double minPossibleMass = 1000000.0;
            double maxPossibleMass = 0;
            for (int j = 0; j < msCompositionResults.Count; j++)
            {
                List<SpecialPacket> ip = msCompositionResults[j].IsotopePattern;
                if ((null != ip) && (ip.Count > 0))
                {
                    if ((ip[0]).MassTheory < minPossibleMass)
                    {
                        minPossibleMass = ip[0].MassTheory;
                    }
                    if ((ip[ip.Count - 1]).MassTheory > maxPossibleMass)
                    {
                        maxPossibleMass = ip[ip.Count - 1].MassTheory;
                    }
                }
            }
            lowRange = minPossibleMass - SdExpectedMassErrorStddev * minPossibleMass / 1000000.0;
            highRange = maxPossibleMass + SdExpectedMassErrorStddev * maxPossibleMass / 1000000.0;
        }

        /// <summary>
        /// Fill the measured centroid packets based on the input data.
        /// </summary>
        /// <param name="mass">masses of the centroids</param>
        /// <param name="intensity">intensities of the centroids</param>
        /// <param name="offset">offset added to the original data index</param>
        private void CreateMeasuredCentroids(double[] mass, double[] intensity, int offset)
        {
            if (null != _measuredCentroids)
            {
                _measuredCentroids.Clear();
            }
            else
            {
                _measuredCentroids = new List<SimplePacket>(10);
            }
            int max = mass.Length;
            for (int i = 0; i < max; i++)
            {
                SimplePacket centroid = new SimplePacket
                                            {
                                                Mass = mass[i],
                                                Intensity = intensity[i],
                                                OriginalDataIndex = offset + i
                                            };
                _measuredCentroids.Add(centroid);
            }
        }
        internal List<SpectralDistanceIntermediateResult> SpectralDistanceResults
        {
            get
            {
                return _spectralDistanceResults;
            }
        }

        /// <summary>
        /// Use tasks etc to create the intermeidate results as fast as possible
        /// </summary>
        private void CreateResultsUsingWorkers()
        {
            // When WorkersToQueue is unset this falls back to a worker count of 12, the integer
            // value of IntegerMassOfC.
            int totalSize = WorkersToQueue;
            if (totalSize == 0)
            {
                totalSize = IntegerMassOfC;
            }

            if (!UseParallelism)
            {
                totalSize = 1;
            }
            ParallelSmallTasks parallelRunner = new ParallelSmallTasks { MaxWorkers = totalSize };
            // Outputs are collected in the same order as ResultList, regardless of which worker
            // finishes first.
            IntermediateResultsCreator[] elements = new IntermediateResultsCreator[ResultList.Count];

            // Run through the results list, creating the simulation and composition objects
            int i = 0;

            foreach (CompositionResult cr in ResultList)
            {
                elements[i++] = new IntermediateResultsCreator
                                {
                                    AbundanceData = SdAbundanceData,
                                    CentroidAlgorithm = SdCentroidAlgorithm,
                                    Composition = this,
                                    Input = cr,
                                    Resolution = SdResolutionForSimulation,
                                    PeakCharge = _originalCharge,
                                    PeakShape = SdSimulationPeakShape,
                                    ProfileCreator = ProfileCreator,
                                    IntensityThresholdPercentTheoryInternal = _intensityThresholdPercentTheoryInternal,
                                    MsMsFormulaCalculator = MsMsFormula,
                                    MsMsPeaks = _msMsPeaks,
                                    MsMsSFitCutoff = MsMsSFitCutoff
                                };
            }

            // Run all the calculations in parallel
            parallelRunner.RunInParallel(elements);

            // Prepare the final output
            _spectralDistanceResults.Capacity = elements.Length;
            foreach (IntermediateResultsCreator e in elements)
            {
                _spectralDistanceResults.Add(e.Output);
            }
        }

        /// <summary>
        /// A class to help SD workers create the intermediate sd outputs
        /// </summary>
        private class IntermediateResultsCreator : IExecute
        {
            public CompositionResult Input { private get; set; }

            public SpectralDistanceIntermediateResult Output { get; private set; }

            public CentroidAlgorithm CentroidAlgorithm { private get; set; }

            public double PeakCharge { private get; set; }

            public int Resolution { private get; set; }

            public IElementTable AbundanceData { private get; set; }

            public Composition Composition { private get; set; }

            public PeakShape PeakShape { private get; set; }

            public IProfileCreator ProfileCreator { private get; set; }

            internal double IntensityThresholdPercentTheoryInternal { private get; set; }

            public MsMsFormula MsMsFormulaCalculator { get; set; }

            public List<SimplePacketMsMs> MsMsPeaks { get; set; }

            public double MsMsSFitCutoff { get; set; }

            public void Execute()
            {
                Simulation s = SpectralDistanceIsotopeCalculator.CreateSimulator(CentroidAlgorithm, PeakCharge, Resolution, PeakShape, ProfileCreator,
                                                                                 IntensityThresholdPercentTheoryInternal, AbundanceData);

                SpectralDistanceIsotopeCalculator sdCalculator = Composition.GetSpectralDistanceCalculator();
                Output = sdCalculator.CreateIntermediateResult(s, Input);

                if (MsMsFormulaCalculator != null)
                {
                    if (MsMsPeaks != null && Output.SpectralFit >= MsMsSFitCutoff)
                    {
                        // The formula calculator is cloned per worker so parallel executions do
                        // not share its state.
                        MsMsFormula.Scores msmsResults = ((MsMsFormula)MsMsFormulaCalculator.Clone()).CalculateMsmsScoresForOneFormula(Output, MsMsPeaks);
                        Output.MsMsCoverage = msmsResults.MsMsCoverage;
                        Output.MsMsShiftMeasure = msmsResults.ShiftMeasure;
                        Output.MsMsMatchedPeaks = msmsResults.NumberOfMatches;
                        Output.MsMsMatchedFragments = msmsResults.MatchedFragments;
                    }
                }
            }
        }

        private SpectralDistanceIsotopeCalculator GetSpectralDistanceCalculator()
        {
            return new SpectralDistanceIsotopeCalculator(SdAbundanceData)
                       {
                           // from the old isotope table properties, these define some of the low-level performance
                           Pipeline = Pipeline,
                           BinDivisions = BinDivisions,
                           DynamicRangeLimit = DynamicRangeLimit,
                           ElementIsotopeCutoffTableOptimization = ElementIsotopeCutoffTableOptimization,
                           FastCentroidMode = FastCentroidMode,
                           PeakShapeCutoff = PeakShapeCutoff,
                           PowerSeriesOptimization = PowerSeriesOptimization,

                           ZeroPercentFitInStddev = Sd0PercentFitInStddev,
                           AbsoluteIntensityErrors = SdAbsoluteIntensityErrors,
                           AbundanceWeightedIntensityError = SdAbundanceWeightedIntensityError,
                           AbundanceWeightedMassError = SdAbundanceWeightedMassError,
                           ExpectedIntensityErrorStddev = SdExpectedIntensityErrorStddev,
                           ExpectedPpmMassErrorStddev = SdExpectedMassErrorStddev,
                           IntensityThresholdPercentTheoryInternal = _intensityThresholdPercentTheoryInternal,
                           MissingPacketPenaltyMode = SdMissingPacketPenaltyMode,
                           NormalizationMode = SdNormalizationMode,
                           UseBufferPooling = UseBufferPooling,
                           InputIntensity = InputIntensity,
                           InputMass = InputMass,
                           InputNoise = InputNoise,

                           Resolution = SdResolutionForSimulation,
                           SimulationPeakShape = SdSimulationPeakShape,
                           Sd0PercentFitInStddev = Sd0PercentFitInStddev,
                           Sd100PercentFitInStddev = Sd100PercentFitInStddev,
                           MeasuredCentroids = _measuredCentroids,
                           DynamicA0Recalibration = DynamicA0Recalibration,
                           SetIsotopeConsolidation = SetIsotopeConsolidation
                       };
        }

        /// <summary>
        /// Ascending spectral distance, so the smallest distance is ranked first.
        /// </summary>
        class MyComparerSpecDist : IComparer<SpectralDistanceIntermediateResult>
        {
            public int Compare(SpectralDistanceIntermediateResult x, SpectralDistanceIntermediateResult y)
            {
                SpectralDistanceIntermediateResult xx = x;
                SpectralDistanceIntermediateResult yy = y;

                if (xx.SpectralDistance > yy.SpectralDistance)
                {
                    return 1;
                }

                if (xx.SpectralDistance < yy.SpectralDistance)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Descending combined score, so the highest score is ranked first.
        /// </summary>
        class MyComparerCombinedScore : IComparer<SpectralDistanceIntermediateResult>
        {
            public int Compare(SpectralDistanceIntermediateResult x, SpectralDistanceIntermediateResult y)
            {
                SpectralDistanceIntermediateResult xx = x;
                SpectralDistanceIntermediateResult yy = y;

                if (xx.CombinedScore < yy.CombinedScore)
                {
                    return 1;
                }

                if (xx.CombinedScore > yy.CombinedScore)
                {
                    return -1;
                }

                return 0;
            }
        }

        public int WorkersToQueue { get; set; }

        /// <summary>
        /// A public flag to active parallelism in the code.
        /// </summary>
        public bool UseParallelism { get; set; }

        /// <summary>
        /// Call once after all spectral distance calculations are complete.
        /// Converts the distance to fit by linear interpolation.
        /// </summary>
        /// <param name="distance">
        /// The final SD score (the technical distance)
        /// </param>
        /// <returns>
        /// The conventional "Spectral Fit" score range 0-100%
        /// </returns>
        public double SdConvertDistanceToFit(double distance)
        {
            // Linear transform on the stddev to fit
            // Converted to percentage results.
            double res =
                (_0PercentFitInStddev - _100PercentFitInStddev - (distance - _100PercentFitInStddev)) * 100.0 / (_0PercentFitInStddev - _100PercentFitInStddev);
            if (res < 0.0)
            {
                res = 0.0;
            }
            else
            {
                if (res > 100.0)
                {
                    res = 100.0;
                }
            }
            return res;
        }

        public double DynamicRangeLimit
        {
            get
            {
                return _dynamicRangeLimit;
            }

            set
            {
                _dynamicRangeLimit = value;
            }
        }

        public int PowerSeriesOptimization
        {
            get
            {
                return _powerSeriesOptimization;
            }
            set
            {
                _powerSeriesOptimization = value;
            }
        }

        public bool FastCentroidMode
        {
            get
            {
                return _fastCentroidMode;
            }
            set
            {
                _fastCentroidMode = value;
            }
        }

        /// <summary>
        /// The peak shape cutoff level - this defines how accurately the individual peaks are calculated when in the optimized loop mode
        /// </summary>
        public double PeakShapeCutoff
        {
            get
            {
                return this._peakShapeCutoff;
            }
            set
            {
                this._peakShapeCutoff = value;
            }
        }

        public bool ElementIsotopeCutoffTableOptimization { get; set; }

        public bool UseBufferPooling { get; set; }

        /// <summary>
        /// Use pipelined spectra - where we only re-compute the spectra when the mass changes, otherwise we reuse the last
        /// </summary>
        public bool Pipeline { get; set; }

        /// <summary>
        /// Use when simulating by FFTs - the division for the FFT - the FFT is too crude an estimation for peak widths in SD
        /// </summary>
        public int BinDivisions { get; set; }

        /// <summary>
        /// Public call to update a specific SD result's details record given a string composition in the Formula property
        /// of the SD Intermediate result, and a time offset that was applied to the sub-spectrum
        /// </summary>
        /// <param name="composition">the formula of the result to detail</param>
        /// <param name="offset">the offset applied to the sub-spectrum</param>
        /// <returns>the details, or null if no result has this formula</returns>
        public SdSpectrumDistanceDetails SdGetDetailsForComposition(string composition, double offset)
        {
            if (null == composition)
            {
                throw new ArgumentNullException("composition", Resources.ArgumentNullError);
            }

            if (composition.Length == 0)
            {
                throw new ArgumentException(Resources.StringEmptyError, "composition");
            }

            foreach (SpectralDistanceIntermediateResult entry in _spectralDistanceResults)
            {
                if (composition.Equals(entry.Formula))
                {
                    SdSpectrumDistanceDetails details = new SdSpectrumDistanceDetails(entry.IsotopePattern.Count);
                    entry.CalculateNormalizationFactor(SdNormalizationMode);
                    SpectralDistanceIsotopeCalculator sdCalculator = GetSpectralDistanceCalculator();

                    // With recalibration on, each candidate's own mass error is removed from the
                    // offset.
                    if (DynamicA0Recalibration)
                    {
                        // remember to offset by the difference equivalent to the amount we believe to be apt for this candidate composition
                        offset -= entry.DeltaMass;
                    }

                    // Use the variation of the calculator of IonStatistic applies.
                    if (sdCalculator.MissingPacketPenaltyMode == MissingPacketPenaltyMode.IonOscillationSquaredErrorIfPointsMissing)
                    {
                        // Choose the alternate SD calculator
                        sdCalculator.CalculateSpectralDistanceIonStatistic(entry, details, offset);
                    }
                    else
                    {
                        // Else use the original
                        sdCalculator.CalculateSpectralDistance(entry, details, offset);
                    }

                    return details;
                }
            }
            return null;
        }

        private void SdCreateFinalResultsList()
        {
            int rank = 1;

            System.Collections.Generic.IComparer<SpectralDistanceIntermediateResult> myComparerSD = new MyComparerSpecDist();
            _spectralDistanceResults.Sort(myComparerSD);
            _resultList = new LinkedList<CompositionResult>();
            foreach (SpectralDistanceIntermediateResult lr in _spectralDistanceResults)
            {
                lr.Rank = rank;
                _resultList.AddLast(lr);
                rank = rank + 1;
            }
        }

        private void SdCreateFinalResultsListFromCombinedScore()
        {
            int rank = 1;

            System.Collections.Generic.IComparer<SpectralDistanceIntermediateResult> myComparerCombinedScore = new MyComparerCombinedScore();
            _spectralDistanceResults.Sort(myComparerCombinedScore);
            _resultList = new LinkedList<CompositionResult>();
            foreach (SpectralDistanceIntermediateResult lr in _spectralDistanceResults)
            {
                lr.Rank = rank;
                _resultList.AddLast(lr);
                rank = rank + 1;
            }
        }
    }
}
