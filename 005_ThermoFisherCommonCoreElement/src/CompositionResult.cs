using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Element
{
    [Serializable]
    public class CompositionResult : IExecute
    {
        public CompositionResult()
        {
            Formula = string.Empty;
        }
        /// <summary>
        /// the resulting formula, listing for each element the nominal mass (when present), the element symbol,
        /// then the number of atoms.
        /// Note that subscript and superscript are not explicit
        /// </summary>
        public string Formula { get; set; }

        /// <summary>
        /// the mass of this formula
        /// </summary>
        public Double Mass { get; set; }

        /// <summary>
        /// Ring and double bond equivalents of the formula
        /// </summary>
        public Double RDBEquivalents { get; set; }

        /// <summary>
        /// deviation in mass of the analyte from the target mass used in the search
        /// </summary>
        public Double DeltaMass { get; set; }

        /// <summary>
        /// correlation with the isotope distribution pattern
        /// </summary>
        public Double PatternFit { get; set; }

        /// <summary>
        /// combined fit used to rank the results
        /// </summary>
        public Double CombinedFit { get; set; }

        /// <summary>
        /// Sum of the absolute intensity differences between observed and theoretical peaks
        /// </summary>
        public Double SpectralDistance { get; set; }

        /// <summary>
        /// relative fit (1 is a perfect fit, 0 is improbable fit) of the observed isotopes to theoretical
        /// </summary>
        public Double SpectralFit { get; set; }

        /// <summary>
        /// Number of observed mass peaks with no penalty in the calculation of SpectralFit
        /// </summary>
        public int MatchedWithNoPenalty { get; set; }

        /// <summary>
        /// Number of observed mass peaks with a penalty in the calculation of SpectralFit
        /// </summary>
        public int MatchedWithPenalty { get; set; }

        /// <summary>
        /// Absolute Delta Mass (used to sort the values efficiently by largest delta mass)
        /// </summary>
        public double AbsDeltaMass { get; set; }

        /// <summary>
        /// array of counts for the elements, in order of the ElementList (alphabetical)
        /// </summary>
        public int[] IsotopeCounts { get; set; }

        /// <summary>
        /// A reference used during parallel processing to prevent massive copying
        /// </summary>
        internal List<Isotope> IsotopeData { get; set; }

        /// <summary>
        /// Accuracy of match of a MSMS spectral database match
        /// </summary>
        public double MsCoverage { get; set; }

        /// <summary>
        /// peak coverage of the matching peaks of a MSMS spectral database match
        /// </summary>
        public double PatternCoverage { get; set; }

        /// <summary>
        /// The squared root of the sum of squares of mass deviations in ppm of the matched peaks of a MSMS spectral database match
        /// </summary>
        public double MsMsCoverage { get; set; }

        /// <summary>
        /// measure of the errors of direction and magnitude of mass shift in a MSMS spectral database match
        /// </summary>
        public double MsMsShiftMeasure { get; set; }

        /// <summary>
        /// Number of peaks matched in a MSMS spectral database match
        /// </summary>
        public int MsMsMatchedPeaks { get; set; }

        /// <summary>
        /// the list of matches and fragments with fragment formula in a MSMS spectral database match
        /// </summary>
        public List<MsMsFormula.FormulaOuts> MsMsMatchedFragments { get; set; }

        /// <summary>
        /// the combined score, when tools that do not use a target mass value are used
        /// </summary>
        public double CombinedScore { get; set; }

        /// <summary>
        /// the rank of this result within a set
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// Compute the mass deviation in multiple modes: ppm, milli-mass units, mass units.
        /// </summary>
        /// <param name="mode">the error mode</param>
        public double MassDeviation(ToleranceMode mode)
        {
            // DeltaMass is target minus candidate, so DeltaMass + Mass gives back the target mass,
            // which is the ppm denominator.
            switch (mode)
            {
                case ToleranceMode.Mmu:
                    return DeltaMass * 1000;

                case ToleranceMode.Ppm:
                    // Example: DeltaMass 0.001 and Mass 499.999 give a target of 500, so the
                    // result is 0.001 * 1e6 / 500 = 2 ppm.
                    return (DeltaMass * 1000000) / (DeltaMass + Mass);

                default:
                    return DeltaMass;
            }
        }

        /// <summary>
        /// Builds Formula from IsotopeCounts, which must line up index by index with
        /// outputOrderIsoArray. Elements with a zero count are left out, and each remaining element
        /// is written as optional nominal mass, then symbol, then count.
        /// </summary>
        internal void MakeAsciiFormula(List<Isotope> outputOrderIsoArray)
        {
            char[] digitBuffer = new char[30];
            var len = outputOrderIsoArray.Count;
            // Each element is allowed 20 characters, covering the nominal mass string, the symbol
            // and up to 10 count digits. A longer nominal mass or symbol string would overflow the
            // buffer.
            char[] charBuf = new char[len * 20];
            int charBufPos = 0;
            for (int ord = 0; ord < len; ord++)
            {
                int ct;
                // The assignment inside the test fetches the count, and a zero count skips the
                // element entirely.
                if ((ct = IsotopeCounts[ord]) != 0)
                {
                    var atom = outputOrderIsoArray[ord];
                    string symbol = atom.Symbol;

                    if (atom.HasNominalMassString)
                    {
                        //the mass of the isotope (a common number)
                        string nomString = atom.NominalMassString; // to a string
                        for (int i = 0; i < nomString.Length; i++)
                        {
                            charBuf[charBufPos++] = nomString[i];
                        }
                    }

                    //the elemental symbol
                    for (int i = 0; i < symbol.Length; i++)
                    {
                        charBuf[charBufPos++] = symbol[i];
                    }

                    // The digits come out least significant first, and the do-while makes a count
                    // of zero still emit one digit.
                    int dPos = 0;
                    do
                    {
                        // This stores the digit value 0..9, not its character; the '0' offset is
                        // added later while reversing.
                        digitBuffer[dPos++] = (char)(ct % 10);
                        ct = ct / 10;
                    }
                    while (ct != 0);

                    for (int i = 0; i < dPos; i++)
                        charBuf[charBufPos + dPos - 1 - i] = (char)(digitBuffer[i] + '0');
                    charBufPos += dPos;
                }
            }
            Formula = new string(charBuf, 0, charBufPos); // convert it to a string.
        }

        /// <summary>
        /// Copies only the summary fields. IsotopeCounts, spectral fit counts, MS/MS fields, Rank
        /// and CombinedScore on the target are left unchanged.
        /// </summary>
        public void CopyTo(CompositionResult to)
        {
            if (to == null)
            {
                throw new ArgumentNullException("to");
            }
            to.CombinedFit = this.CombinedFit;
            to.DeltaMass = this.DeltaMass;
            to.AbsDeltaMass = this.AbsDeltaMass;
            to.Formula = this.Formula;
            to.Mass = this.Mass;
            to.PatternFit = this.PatternFit;
            to.RDBEquivalents = this.RDBEquivalents;
            to.SpectralDistance = this.SpectralDistance;
        }

        /// <summary>
        /// Entry point for parallel runners. IsotopeData must be assigned beforehand, since it
        /// supplies the output order.
        /// </summary>
        public void Execute()
        {
            MakeAsciiFormula(IsotopeData);
        }
    }
}
