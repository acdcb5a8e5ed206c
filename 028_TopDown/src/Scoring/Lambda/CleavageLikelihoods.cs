/*
 * Returns a likelihood for cleaving the bond between an N-side residue and a C-side residue,
 * picking tables first by the version fixed at construction and then by the fragmentation method
 * id. The Original version multiplies a per-residue N-side weight by a C-side weight and stores
 * the products in two 26-by-26 jagged arrays indexed by letter offset from 'A'. The Nature version
 * fills two dictionaries from literal entries, keyed by ion short name and then the two residue
 * symbols. All tables are built in the constructor and only read afterwards, so callers need no
 * call order beyond creating an instance.
 */
using TopDown.Biochemistry;
using TopDown.Collections;
using TopDown.Interfaces;
using TopDown.Results;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// Each instance builds and owns its tables. No shown member writes a field after the
    /// constructor returns, so every lookup only reads what construction produced. The two factory
    /// methods do not cache: each call builds a new instance and new tables.
    /// </summary>
    public class CleavageLikelihoods : ICleavageLikelihoods
    {
        /// <summary>
        /// Jagged array read as [n - 'A'][c - 'A'] for any method id other than "ECD" or "ETD" in
        /// Original mode. It has 26 row slots, but rows exist only for the 22 letters the builder
        /// loops over, so the slots for 'B', 'J', 'X' and 'Z' stay null.
        /// </summary>
        private readonly double[][] _originalLikelihoodsCID;
        /// <summary>
        /// Same layout and the same 22 allocated rows as the CID array, read only for "ECD" and
        /// "ETD". It is filled for a Nature instance too, even though the Nature path never reads
        /// it.
        /// </summary>
        private readonly double[][] _originalLikelihoodsECD;
        /// <summary>
        /// Stays null unless the version is Nature. Only the Nature lookup reads it, and that
        /// lookup is reached only when _version is Nature, so no shown path dereferences it while
        /// it is null. It is not readonly, but only the constructor assigns it.
        /// </summary>
        private MultiKeyDictionary<string, char, char, double> _natureLikelihoodsCID;
        /// <summary>
        /// Holds the "C" and "Z" entries for the Nature version. Like the CID dictionary, it is
        /// null for every other version and assigned only in the constructor.
        /// </summary>
        private MultiKeyDictionary<string, char, char, double> _natureLikelihoodsECD;
        /// <summary>
        /// Set once to 2040 for every version. It is not computed from any table, and
        /// GetHighestLikelihood returns it unchanged.
        /// </summary>
        private readonly double _max;
        /// <summary>
        /// This holds the version chosen at construction and selects the lookup used for scoring.
        /// </summary>
        private readonly IsoformMatcherCleavageLikelihoodsVersion _version;

        /// <summary>
        /// GetCleavageLikelihood tests only for Nature, and anything else takes the Original path.
        /// An integer cast to this enum that matches neither member therefore behaves like
        /// Original: the constructor builds no dictionaries and lookups use the product arrays.
        /// </summary>
        public enum IsoformMatcherCleavageLikelihoodsVersion { Original, Nature };

        /// <summary>
        /// With no argument the version is Original. Both product arrays are built before the
        /// version is checked, so every instance pays for them. A Nature instance also runs two
        /// builders of 968 Add calls each. Nothing cached is shared between instances.
        /// </summary>
        public CleavageLikelihoods(IsoformMatcherCleavageLikelihoodsVersion version = IsoformMatcherCleavageLikelihoodsVersion.Original)
        {
            // The order of these assignments does not matter. The array builders and the
            // per-residue weight methods read no instance fields, so they give the same result
            // whether _version is set before or after them.
            _originalLikelihoodsCID = GetLikelihoodsArrayOriginalCID();
            _originalLikelihoodsECD = GetLikelihoodsArrayOriginalECD();
            _version = version;
            // Only an exact match with Nature builds the dictionaries. For Original, both
            // dictionary fields keep their default null. That is safe only because the lookup
            // routes on the same _version value.
            if (version == IsoformMatcherCleavageLikelihoodsVersion.Nature)
            {
                _natureLikelihoodsCID = GetLikelihoodsDictionaryNatureCID();
                _natureLikelihoodsECD = GetLikelihoodsDictionaryNatureECD();
            }

            // This is the only place _max is assigned. Because it sits after the version branch,
            // it takes the same value whichever version was chosen.
            _max = 2040;
        }

        /// <summary>
        /// Gives the same result as calling the constructor with Original. It returns the interface
        /// type, so callers cannot reach the enum or the private tables through it.
        /// </summary>
        public static ICleavageLikelihoods CreateOriginal()
        {
            return new CleavageLikelihoods(IsoformMatcherCleavageLikelihoodsVersion.Original);
        }

        /// <summary>
        /// Builds a Nature instance. That means four tables in all: the two product arrays the
        /// constructor always builds, plus the two dictionaries.
        /// </summary>
        public static ICleavageLikelihoods CreateNature()
        {
            return new CleavageLikelihoods(IsoformMatcherCleavageLikelihoodsVersion.Nature);
        }

        /// <summary>
        /// This is the public entry point. Both residue arguments and the method are dereferenced
        /// immediately, so null for any of them throws NullReferenceException. The value comes from
        /// the tables built in the constructor for the chosen version, looked up by the two residue
        /// symbols and the method id (and, for Nature, the ion type).
        /// </summary>
        public double GetCleavageLikelihood(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, FragmentationMethod fragmentationMethod)
        {
            // Routing is decided per call from the version stored at construction. The ion-type
            // argument matters only on this branch.
            if (_version == IsoformMatcherCleavageLikelihoodsVersion.Nature)
            {
                // The cast from the interface to the concrete IonType throws InvalidCastException
                // if ionType is a different IIonType implementation. A null ionType passes the
                // cast and fails later when its ShortName is read.
                return GetCleavageLikelihoodNature(nAminoAcid, cAminoAcid, (IonType)ionType, fragmentationMethod);
            }

            // The Original path ignores the ion type, so for a given residue pair and method, "B"
            // and "Y" (or "C" and "Z") ions get the same value. Only the residue symbol characters
            // and the method id string are passed on.
            return GetCleavageLikelihoodOriginal(nAminoAcid.Symbol, cAminoAcid.Symbol, fragmentationMethod.Id);
        }

        /// <summary>
        /// Returns 2040 for either version. Every Nature table entry and both Nature fallback
        /// values are below 1, so a caller that scales by this number sees very different ranges in
        /// the two modes.
        /// </summary>
        public double GetHighestLikelihood()
        {
            return _max;
        }

        /// <summary>
        /// Turns each residue letter into an index by subtracting 'A'. For example, CID with 'D'
        /// then 'P' reads [3][15], which holds 20 × 25 = 500. Swapping the pair to 'P' then 'D'
        /// reads [15][3], which holds 3 × 8 = 24, so order matters.
        /// </summary>
        private double GetCleavageLikelihoodOriginal(char nAminoAcid, char cAminoAcid, string fragmentationMethodId)
        {
            // This is plain string equality, so it is ordinal and case-sensitive: "ecd" or "Etd"
            // goes to the CID table. "ETD" shares the ECD table. Any other id, including null,
            // takes the else branch without throwing.
            if (fragmentationMethodId == "ECD" || fragmentationMethodId == "ETD")
            {
                // An N-side letter of 'B', 'J', 'X' or 'Z' hits a null row and throws
                // NullReferenceException. A character outside 'A' to 'Z', such as 'a' (offset 32)
                // or '@' (offset -1), throws IndexOutOfRangeException. The same four letters on
                // the C side read an unfilled slot and return 0, and any pair with 'O' or 'U'
                // gives 0.
                return _originalLikelihoodsECD[nAminoAcid - 'A'][cAminoAcid - 'A'];
            }
            else
            {
                // The edge cases match the ECD branch because both arrays are built the same way.
                // For example, CID with 'L' then 'I' returns 10 × 11 = 110.
                return _originalLikelihoodsCID[nAminoAcid - 'A'][cAminoAcid - 'A'];
            }
        }

        /// <summary>
        /// Receives the whole residue objects rather than their symbols, but reads only Symbol from
        /// each. It also reads ionType.ShortName, and that short name is the first key of every
        /// lookup.
        /// </summary>
        private double GetCleavageLikelihoodNature(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, FragmentationMethod fragmentationMethod)
        {
            // Uses the same case-sensitive test as the Original path, so ETD also reads the
            // "C"/"Z" dictionary. Every other id reads the "B"/"Y" dictionary.
            if (fragmentationMethod.Id == "ECD" || fragmentationMethod.Id == "ETD")
            {
                // Only the ion-type key is checked before the lookup; the two residue symbols are
                // not checked here. An ion type with no table returns a fixed floor instead of
                // throwing. The ECD dictionary is keyed by "C" and "Z" only.
                if (!_natureLikelihoodsECD.ContainsKey(ionType.ShortName))
                {
                    // Returned, for example, when a "B" or "Y" ion is scored under ECD or ETD. The
                    // residues are not consulted on this branch.
                    return 0.0000000865792620156864;
                }

                return _natureLikelihoodsECD[ionType.ShortName, nAminoAcid.Symbol, cAminoAcid.Symbol];
            }

            // The CID dictionary is keyed by "B" and "Y" only. Any other short name falls back to
            // the floor below.
            if (!_natureLikelihoodsCID.ContainsKey(ionType.ShortName))
            {
                // Returned, for example, for a "C" or "Z" ion under any method id other than ECD
                // or ETD. Neither residue symbol is read before this value is returned.
                return 0.000000616044256619396;
            }

            // Same key order as the ECD lookup. For example, ("B", 'D', 'P') and ("B", 'P', 'D')
            // are separate entries with different values.
            return _natureLikelihoodsCID[ionType.ShortName, nAminoAcid.Symbol, cAminoAcid.Symbol];
        }

        /// <summary>
        /// Per-residue weight for ECD and ETD in the Original version. The switch covers 20
        /// letters, and any other character, including 'O', 'U' and lowercase letters, falls
        /// through to 0. On the N side 'W' weighs 90, while every other N-side weight here is 13 or
        /// less.
        /// </summary>
        private double GetAminoAcidLikelihoodECDOriginal(char aaChar, Terminus terminus)
        {
            // Only Terminus.N is tested. Every other Terminus value selects the C-side weights in
            // the else block.
            if (terminus == Terminus.N)
            {
                switch (aaChar)
                {
                    case 'L': return 5d;
                    case 'I': return 6d;
                    case 'V': return 8d;
                    case 'F': return 6d;
                    case 'M': return 5d;
                    // This N-side weight dominates ECD products with W first. For example,
                    // ('W','N') is 90 × 22 = 1980, while ('N','W') is 10 × 5 = 50.
                    case 'W': return 90d;
                    case 'A': return 3d;
                    case 'C': return 2d;
                    case 'P': return 1d;
                    case 'G': return 10d;
                    case 'Y': return 8d;
                    case 'T': return 6d;
                    case 'S': return 5d;
                    case 'H': return 7d;
                    case 'K': return 10d;
                    case 'R': return 8d;
                    case 'Q': return 6d;
                    case 'N': return 10d;
                    case 'E': return 13d;
                    case 'D': return 9d;
                }
            }
            else
            {
                switch (aaChar)
                {
                    case 'L': return 8d;
                    case 'I': return 5d;
                    case 'V': return 5d;
                    case 'F': return 12d;
                    case 'M': return 23d;
                    case 'W': return 5d;
                    case 'A': return 8d;
                    case 'C': return 2d;
                    // This is the only non-integer weight in either table. An ECD pair with P on
                    // the C side is one tenth of the N-side weight: ('G','P') is 10 × 0.1, which
                    // is about 1, while ('P','G') is 1 × 13 = 13.
                    case 'P': return 0.1;
                    case 'G': return 13d;
                    case 'Y': return 14d;
                    case 'T': return 11d;
                    case 'S': return 8d;
                    case 'H': return 11d;
                    case 'K': return 13d;
                    case 'R': return 12d;
                    case 'Q': return 5d;
                    case 'N': return 22d;
                    case 'E': return 10d;
                    case 'D': return 17d;
                }
            }

            // Reached for any character the active switch lacks, on either terminus. Because the
            // builders multiply two weights, a zero on either side makes the whole pair zero.
            return 0d;
        }

        /// <summary>
        /// CID counterpart of the ECD weights. The integer literals convert implicitly to double,
        /// so the products are whole numbers. The largest weights are 20 for D on the N side and 25
        /// for P on the C side.
        /// </summary>
        private double GetAminoAcidLikelihoodCIDOriginal(char aaChar, Terminus terminus)
        {
            // Same terminus rule as the ECD method: anything other than N uses the C-side switch.
            if (terminus == Terminus.N)
            {
                switch (aaChar)
                {
                    case 'L': return 10;
                    case 'I': return 14;
                    case 'V': return 12;
                    case 'F': return 6;
                    case 'M': return 12;
                    case 'W': return 6;
                    case 'A': return 8;
                    case 'C': return 1;
                    case 'P': return 3;
                    case 'G': return 5;
                    case 'Y': return 11;
                    case 'T': return 8;
                    case 'S': return 5;
                    case 'H': return 3;
                    case 'K': return 4;
                    case 'R': return 2;
                    case 'Q': return 12;
                    case 'N': return 4;
                    case 'E': return 6;
                    case 'D': return 20;
                }
            }
            else
            {
                switch (aaChar)
                {
                    case 'L': return 9;
                    case 'I': return 11;
                    case 'V': return 7;
                    case 'F': return 5;
                    case 'M': return 11;
                    case 'W': return 8;
                    case 'A': return 9;
                    case 'C': return 2;
                    // With P on the C side, CID products grow sharply. For example, ('A','P') is 8
                    // × 25 = 200, against ('A','G') at 8 × 10 = 80.
                    case 'P': return 25;
                    case 'G': return 10;
                    case 'Y': return 11;
                    case 'T': return 9;
                    case 'S': return 5;
                    case 'H': return 3;
                    case 'K': return 7;
                    case 'R': return 2;
                    case 'Q': return 10;
                    case 'N': return 4;
                    case 'E': return 3;
                    case 'D': return 8;
                }
            }

            // This is the same zero fallback as in the ECD method. It is why the 'O' and 'U' rows
            // and columns in the CID array hold zeros.
            return 0d;
        }

        /// <summary>
        /// Allocates 26 row slots but fills rows only for the 22 listed letters. That gives 22 × 22
        /// = 484 filled cells out of 676 possible. Each cell is the N-side CID weight of the row
        /// letter times the C-side weight of the column letter.
        /// </summary>
        private double[][] GetLikelihoodsArrayOriginalCID()
        {
            double[][] allCleavageProbabilities = new double[26][];
            // The list includes 'O' and 'U', so their rows and columns exist but hold 0. It leaves
            // out 'B', 'J', 'X' and 'Z', which is what makes their rows null.
            var aminoAcids = new[] { 'A', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'Y' };

            foreach (var nAa in aminoAcids)
            {
                // A row is created only when its letter comes up as nAa, so each listed row has
                // all 26 cells, with the unlisted columns left at their default 0.
                allCleavageProbabilities[nAa - 'A'] = new double[26];

                foreach (var cAa in aminoAcids)
                {
                    // Example: ('K','R') is 4 × 2 = 8, and ('R','K') is 2 × 7 = 14. The table is
                    // not symmetric, because the N-side and C-side weights differ for the same
                    // letter.
                    allCleavageProbabilities[nAa - 'A'][cAa - 'A'] = GetAminoAcidLikelihoodCIDOriginal(nAa, Terminus.N) * GetAminoAcidLikelihoodCIDOriginal(cAa, Terminus.C);
                }
            }

            // The constructor stores this array directly in a readonly field, and no shown code
            // writes to its cells afterwards.
            return allCleavageProbabilities;
        }

        /// <summary>
        /// Mirrors the CID builder line for line, differing only in which weight method it calls.
        /// Both arrays therefore share the same null rows and zero cells.
        /// </summary>
        private double[][] GetLikelihoodsArrayOriginalECD()
        {
            double[][] allCleavageProbabilities = new double[26][];
            // Duplicates the CID builder's letter list. If one list changes without the other, the
            // two arrays cover different letters, and the same residue pair could throw under one
            // method but not the other.
            var aminoAcids = new[] { 'A', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'Y' };

            foreach (var nAa in aminoAcids)
            {
                allCleavageProbabilities[nAa - 'A'] = new double[26];

                foreach (var cAa in aminoAcids)
                {
                    // Example: ('E','D') is 13 × 17 = 221, while ('D','E') is 9 × 10 = 90.
                    allCleavageProbabilities[nAa - 'A'][cAa - 'A'] = GetAminoAcidLikelihoodECDOriginal(nAa, Terminus.N) * GetAminoAcidLikelihoodECDOriginal(cAa, Terminus.C);
                }
            }

            // Handed to the constructor and kept in _originalLikelihoodsECD for the life of the
            // instance.
            return allCleavageProbabilities;
        }

        /// <summary>
        /// Runs only for the Nature version. It adds 484 entries under "C" and then 484 under "Z".
        /// Within each block the N-side residue runs through the 22 letters in alphabetical order,
        /// and for each N letter the C-side residue runs through the same order.
        /// </summary>
        private MultiKeyDictionary<string, char, char, double> GetLikelihoodsDictionaryNatureECD()
        {
            // The type parameters are the ion short name, the N-side residue symbol, the C-side
            // residue symbol, and the value, matching the key order the lookup uses.
            var natureLikelihoods = new MultiKeyDictionary<string, char, char, double>();

            // Trace: a "C" ion for an A|A bond under ECD or ETD returns 0.0000528539870122873.
            natureLikelihoods.Add("C", 'A', 'A', 0.0000528539870122873);
            // The "C" floor value also appears at non-O/U pairs such as A|C and A|H. A looked-up
            // entry at the floor does not by itself mean the fallback path was taken.
            natureLikelihoods.Add("C", 'A', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'A', 'D', 0.0000610818561168657);
            natureLikelihoods.Add("C", 'A', 'E', 0.000138359803626417);
            natureLikelihoods.Add("C", 'A', 'F', 0.0000119934915319287);
            natureLikelihoods.Add("C", 'A', 'G', 0.0000655372813072503);
            natureLikelihoods.Add("C", 'A', 'H', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'A', 'I', 0.00000226837868767488);
            natureLikelihoods.Add("C", 'A', 'K', 0.000213854014457127);
            natureLikelihoods.Add("C", 'A', 'L', 0.0000178058564905716);
            natureLikelihoods.Add("C", 'A', 'M', 0.0000758720108152103);
            natureLikelihoods.Add("C", 'A', 'N', 0.000151570411561033);
            // Pairs with O or U on the C side hold the "C" floor value, the same number returned
            // as the ECD fallback.
            natureLikelihoods.Add("C", 'A', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'A', 'P', 0.00000688088702890867);
            natureLikelihoods.Add("C", 'A', 'Q', 0.000123665051622232);
            natureLikelihoods.Add("C", 'A', 'R', 0.000118834112270091);
            natureLikelihoods.Add("C", 'A', 'S', 0.0000301388870831821);
            natureLikelihoods.Add("C", 'A', 'T', 0.0000730301486711252);
            natureLikelihoods.Add("C", 'A', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'A', 'V', 0.0000474435704756537);
            natureLikelihoods.Add("C", 'A', 'W', 0.00000432542789295431);
            natureLikelihoods.Add("C", 'A', 'Y', 0.00000988740226302863);
            // In the "C" block's C row, only four of the 22 entries are above the floor: C|A, C|G,
            // C|R and C|T.
            natureLikelihoods.Add("C", 'C', 'A', 0.00000263860597169303);
            natureLikelihoods.Add("C", 'C', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'D', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'E', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'F', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'G', 0.00000245131083847087);
            natureLikelihoods.Add("C", 'C', 'H', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'I', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'K', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'L', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'M', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'N', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'Q', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'R', 0.00000616044256619396);
            natureLikelihoods.Add("C", 'C', 'S', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'T', 0.0000106064784370293);
            natureLikelihoods.Add("C", 'C', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'V', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'W', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'C', 'Y', 0.0000000865792620156864);
            // The trailing zero in this literal does not change the parsed double. Trace: a "C"
            // ion for a D|A bond under ETD returns 0.00019094778063660.
            natureLikelihoods.Add("C", 'D', 'A', 0.00019094778063660);
            natureLikelihoods.Add("C", 'D', 'C', 0.0000080555510802494);
            natureLikelihoods.Add("C", 'D', 'D', 0.000254619774647810);
            natureLikelihoods.Add("C", 'D', 'E', 0.000105194057749515);
            natureLikelihoods.Add("C", 'D', 'F', 0.0000248108175164372);
            natureLikelihoods.Add("C", 'D', 'G', 0.000315092182782777);
            natureLikelihoods.Add("C", 'D', 'H', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'D', 'I', 0.00000309995815056497);
            natureLikelihoods.Add("C", 'D', 'K', 0.0000592046594066953);
            natureLikelihoods.Add("C", 'D', 'L', 0.000135326386074839);
            natureLikelihoods.Add("C", 'D', 'M', 0.0000830501803633265);
            natureLikelihoods.Add("C", 'D', 'N', 0.000272252032239517);
            natureLikelihoods.Add("C", 'D', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'D', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'D', 'Q', 0.0000310310712290860);
            natureLikelihoods.Add("C", 'D', 'R', 0.0000607047415799151);
            natureLikelihoods.Add("C", 'D', 'S', 0.0000180188621448933);
            natureLikelihoods.Add("C", 'D', 'T', 0.0000409416581371546);
            natureLikelihoods.Add("C", 'D', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'D', 'V', 0.00000121922077162044);
            natureLikelihoods.Add("C", 'D', 'W', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'D', 'Y', 0.0000127459002811746);
            natureLikelihoods.Add("C", 'E', 'A', 0.0000682243672022725);
            natureLikelihoods.Add("C", 'E', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'E', 'D', 0.000110927068272790);
            natureLikelihoods.Add("C", 'E', 'E', 0.000323675321963577);
            natureLikelihoods.Add("C", 'E', 'F', 0.0000359648133344450);
            natureLikelihoods.Add("C", 'E', 'G', 0.0000835881721159321);
            natureLikelihoods.Add("C", 'E', 'H', 0.0000638527373440454);
            natureLikelihoods.Add("C", 'E', 'I', 0.0000522924425799929);
            // Trace: a "C" ion for an E|K bond returns 0.000298667897890207, which is about 2.2
            // times the E|Q entry of 0.000139962221767249.
            natureLikelihoods.Add("C", 'E', 'K', 0.000298667897890207);
            natureLikelihoods.Add("C", 'E', 'L', 0.0000518416755229529);
            natureLikelihoods.Add("C", 'E', 'M', 0.000123505709566032);
            natureLikelihoods.Add("C", 'E', 'N', 0.000243676660677449);
            natureLikelihoods.Add("C", 'E', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'E', 'P', 0.000000911830545411441);
            natureLikelihoods.Add("C", 'E', 'Q', 0.000139962221767249);
            natureLikelihoods.Add("C", 'E', 'R', 0.0000770441086082239);
            natureLikelihoods.Add("C", 'E', 'S', 0.000142097565007928);
            natureLikelihoods.Add("C", 'E', 'T', 0.0000770995563649851);
            natureLikelihoods.Add("C", 'E', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'E', 'V', 0.000135215390162683);
            natureLikelihoods.Add("C", 'E', 'W', 0.00000532407653892432);
            natureLikelihoods.Add("C", 'E', 'Y', 0.0000578502834663890);
            natureLikelihoods.Add("C", 'F', 'A', 0.0000333469247314436);
            natureLikelihoods.Add("C", 'F', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'F', 'D', 0.000174886323889472);
            natureLikelihoods.Add("C", 'F', 'E', 0.0000847652410348532);
            natureLikelihoods.Add("C", 'F', 'F', 0.0000192076369564539);
            natureLikelihoods.Add("C", 'F', 'G', 0.0000290722605572280);
            natureLikelihoods.Add("C", 'F', 'H', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'F', 'I', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'F', 'K', 0.0000723431961224047);
            natureLikelihoods.Add("C", 'F', 'L', 0.0000637046574861177);
            natureLikelihoods.Add("C", 'F', 'M', 0.0000611754869823662);
            natureLikelihoods.Add("C", 'F', 'N', 0.0000421855489183625);
            natureLikelihoods.Add("C", 'F', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'F', 'P', 0.00000173072662826761);
            natureLikelihoods.Add("C", 'F', 'Q', 0.0000205283167601389);
            natureLikelihoods.Add("C", 'F', 'R', 0.000117319984926160);
            natureLikelihoods.Add("C", 'F', 'S', 0.0000143116285559925);
            natureLikelihoods.Add("C", 'F', 'T', 0.0000186553590317122);
            natureLikelihoods.Add("C", 'F', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'F', 'V', 0.0000234100663285213);
            natureLikelihoods.Add("C", 'F', 'W', 0.0000171231410689977);
            natureLikelihoods.Add("C", 'F', 'Y', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'G', 'A', 0.0000729370295640189);
            natureLikelihoods.Add("C", 'G', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'G', 'D', 0.000229837430482270);
            natureLikelihoods.Add("C", 'G', 'E', 0.0000883104810597258);
            natureLikelihoods.Add("C", 'G', 'F', 0.0000309505807655405);
            natureLikelihoods.Add("C", 'G', 'G', 0.000217072835323546);
            natureLikelihoods.Add("C", 'G', 'H', 0.00000658848333113717);
            natureLikelihoods.Add("C", 'G', 'I', 0.0000649042083425088);
            // Trace: a "C" ion for a G|K bond under ECD returns 0.000484734987704742, against
            // 0.0000941453692590594 for G|L.
            natureLikelihoods.Add("C", 'G', 'K', 0.000484734987704742);
            natureLikelihoods.Add("C", 'G', 'L', 0.0000941453692590594);
            natureLikelihoods.Add("C", 'G', 'M', 0.0000129392888566844);
            natureLikelihoods.Add("C", 'G', 'N', 0.000214686623699933);
            natureLikelihoods.Add("C", 'G', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'G', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'G', 'Q', 0.0000692663026603037);
            natureLikelihoods.Add("C", 'G', 'R', 0.000179638210255650);
            natureLikelihoods.Add("C", 'G', 'S', 0.000114985924984904);
            natureLikelihoods.Add("C", 'G', 'T', 0.000154748542939924);
            natureLikelihoods.Add("C", 'G', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'G', 'V', 0.0000264989151504737);
            natureLikelihoods.Add("C", 'G', 'W', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'G', 'Y', 0.0000262527729491428);
            natureLikelihoods.Add("C", 'H', 'A', 0.0000125882752804038);
            natureLikelihoods.Add("C", 'H', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'H', 'D', 0.0000176766516179439);
            natureLikelihoods.Add("C", 'H', 'E', 0.0000145795264569807);
            natureLikelihoods.Add("C", 'H', 'F', 0.00000781243896532058);
            natureLikelihoods.Add("C", 'H', 'G', 0.00000634787631797782);
            natureLikelihoods.Add("C", 'H', 'H', 0.0000590760505690993);
            natureLikelihoods.Add("C", 'H', 'I', 0.00000354765925442393);
            natureLikelihoods.Add("C", 'H', 'K', 0.0000191075152587158);
            natureLikelihoods.Add("C", 'H', 'L', 0.0000448857079562089);
            natureLikelihoods.Add("C", 'H', 'M', 0.00000743571821602249);
            natureLikelihoods.Add("C", 'H', 'N', 0.0000397809396257940);
            natureLikelihoods.Add("C", 'H', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'H', 'P', 0.00000225080241105954);
            natureLikelihoods.Add("C", 'H', 'Q', 0.00000646962350026040);
            natureLikelihoods.Add("C", 'H', 'R', 0.000300795698621510);
            natureLikelihoods.Add("C", 'H', 'S', 0.0000125932575698971);
            natureLikelihoods.Add("C", 'H', 'T', 0.0000190935995526642);
            natureLikelihoods.Add("C", 'H', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'H', 'V', 0.0000263168975535812);
            natureLikelihoods.Add("C", 'H', 'W', 0.0000116612636145253);
            natureLikelihoods.Add("C", 'H', 'Y', 0.000112354386162025);
            natureLikelihoods.Add("C", 'I', 'A', 0.0000136999594709532);
            natureLikelihoods.Add("C", 'I', 'C', 0.00000834574763293733);
            natureLikelihoods.Add("C", 'I', 'D', 0.0000578653473367474);
            natureLikelihoods.Add("C", 'I', 'E', 0.0000444286475919673);
            natureLikelihoods.Add("C", 'I', 'F', 0.0000534335143222370);
            natureLikelihoods.Add("C", 'I', 'G', 0.0000100324172482334);
            natureLikelihoods.Add("C", 'I', 'H', 0.00000617941944354328);
            natureLikelihoods.Add("C", 'I', 'I', 0.0000359555901562974);
            natureLikelihoods.Add("C", 'I', 'K', 0.000142165665918732);
            natureLikelihoods.Add("C", 'I', 'L', 0.0000342691811542350);
            natureLikelihoods.Add("C", 'I', 'M', 0.0000283366392745820);
            natureLikelihoods.Add("C", 'I', 'N', 0.0000367691588946758);
            natureLikelihoods.Add("C", 'I', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'I', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'I', 'Q', 0.000129055349258190);
            natureLikelihoods.Add("C", 'I', 'R', 0.000143230017674306);
            natureLikelihoods.Add("C", 'I', 'S', 0.0000611558454795638);
            natureLikelihoods.Add("C", 'I', 'T', 0.0000753779406456700);
            natureLikelihoods.Add("C", 'I', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'I', 'V', 0.0000146271927491676);
            natureLikelihoods.Add("C", 'I', 'W', 0.0000147739948143278);
            natureLikelihoods.Add("C", 'I', 'Y', 0.0000734248333664198);
            // In the "C" block's K row, five C-side residues are above 0.0005: D, E, K, Q and R. O
            // and U are at the floor, and P is 0.000000977107351853426.
            natureLikelihoods.Add("C", 'K', 'A', 0.000344334036674060);
            natureLikelihoods.Add("C", 'K', 'C', 0.0000102585145670907);
            natureLikelihoods.Add("C", 'K', 'D', 0.000685325197860017);
            natureLikelihoods.Add("C", 'K', 'E', 0.000528167076851978);
            natureLikelihoods.Add("C", 'K', 'F', 0.0000642621602367785);
            natureLikelihoods.Add("C", 'K', 'G', 0.000402710730573696);
            natureLikelihoods.Add("C", 'K', 'H', 0.0000348527471433195);
            natureLikelihoods.Add("C", 'K', 'I', 0.0000323836713756843);
            natureLikelihoods.Add("C", 'K', 'K', 0.000723318250293153);
            natureLikelihoods.Add("C", 'K', 'L', 0.0000361424327274328);
            natureLikelihoods.Add("C", 'K', 'M', 0.0000379817103456336);
            natureLikelihoods.Add("C", 'K', 'N', 0.000125151224396145);
            natureLikelihoods.Add("C", 'K', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'K', 'P', 0.000000977107351853426);
            natureLikelihoods.Add("C", 'K', 'Q', 0.000771344250566398);
            natureLikelihoods.Add("C", 'K', 'R', 0.000594926467088668);
            natureLikelihoods.Add("C", 'K', 'S', 0.000160879631322387);
            natureLikelihoods.Add("C", 'K', 'T', 0.0000857819072521885);
            natureLikelihoods.Add("C", 'K', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'K', 'V', 0.000227932898778335);
            natureLikelihoods.Add("C", 'K', 'W', 0.0000370221824576559);
            natureLikelihoods.Add("C", 'K', 'Y', 0.0000890049863491189);
            natureLikelihoods.Add("C", 'L', 'A', 0.0000701777522395652);
            natureLikelihoods.Add("C", 'L', 'C', 0.00000534297443386733);
            natureLikelihoods.Add("C", 'L', 'D', 0.0000475863248194139);
            natureLikelihoods.Add("C", 'L', 'E', 0.0000184516803609820);
            natureLikelihoods.Add("C", 'L', 'F', 0.0000309707017161765);
            natureLikelihoods.Add("C", 'L', 'G', 0.0000292674253004191);
            natureLikelihoods.Add("C", 'L', 'H', 0.00000466782221198759);
            natureLikelihoods.Add("C", 'L', 'I', 0.000000865792620156864);
            natureLikelihoods.Add("C", 'L', 'K', 0.000117154115278369);
            natureLikelihoods.Add("C", 'L', 'L', 0.0000186973228896089);
            natureLikelihoods.Add("C", 'L', 'M', 0.0000225821142128063);
            natureLikelihoods.Add("C", 'L', 'N', 0.00000873024100921586);
            natureLikelihoods.Add("C", 'L', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'L', 'P', 0.00000234379211501457);
            natureLikelihoods.Add("C", 'L', 'Q', 0.0000236387150299525);
            natureLikelihoods.Add("C", 'L', 'R', 0.0000660864925328383);
            natureLikelihoods.Add("C", 'L', 'S', 0.0000176758244492934);
            natureLikelihoods.Add("C", 'L', 'T', 0.0000178320760530911);
            natureLikelihoods.Add("C", 'L', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'L', 'V', 0.0000658381435079999);
            natureLikelihoods.Add("C", 'L', 'W', 0.00000939893792001504);
            natureLikelihoods.Add("C", 'L', 'Y', 0.0000138603404376818);
            // The "C" block's M row holds the floor for nine C-side residues: A, C, H, I, O, P, T,
            // U and W.
            natureLikelihoods.Add("C", 'M', 'A', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'M', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'M', 'D', 0.0000453287028319979);
            natureLikelihoods.Add("C", 'M', 'E', 0.00000720104847265762);
            natureLikelihoods.Add("C", 'M', 'F', 0.0000596388865419883);
            natureLikelihoods.Add("C", 'M', 'G', 0.0000669268232411116);
            natureLikelihoods.Add("C", 'M', 'H', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'M', 'I', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'M', 'K', 0.000100609807220430);
            natureLikelihoods.Add("C", 'M', 'L', 0.0000575486573898231);
            natureLikelihoods.Add("C", 'M', 'M', 0.00000787333380573336);
            natureLikelihoods.Add("C", 'M', 'N', 0.000103308105194601);
            natureLikelihoods.Add("C", 'M', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'M', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'M', 'Q', 0.0000727781439147364);
            natureLikelihoods.Add("C", 'M', 'R', 0.0000481323060829608);
            natureLikelihoods.Add("C", 'M', 'S', 0.00000913058563576268);
            natureLikelihoods.Add("C", 'M', 'T', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'M', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'M', 'V', 0.0000461829769546945);
            natureLikelihoods.Add("C", 'M', 'W', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'M', 'Y', 0.00000649675487094196);
            natureLikelihoods.Add("C", 'N', 'A', 0.0000477357839755593);
            natureLikelihoods.Add("C", 'N', 'C', 0.00000992265292048482);
            natureLikelihoods.Add("C", 'N', 'D', 0.000125720008968027);
            natureLikelihoods.Add("C", 'N', 'E', 0.000170800348495390);
            natureLikelihoods.Add("C", 'N', 'F', 0.0000216012463919168);
            natureLikelihoods.Add("C", 'N', 'G', 0.000216187001756519);
            natureLikelihoods.Add("C", 'N', 'H', 0.00000436858636913681);
            natureLikelihoods.Add("C", 'N', 'I', 0.0000422342310453777);
            natureLikelihoods.Add("C", 'N', 'K', 0.0000922661847614442);
            natureLikelihoods.Add("C", 'N', 'L', 0.0000384725541073726);
            natureLikelihoods.Add("C", 'N', 'M', 0.0000101113768156241);
            natureLikelihoods.Add("C", 'N', 'N', 0.0000364063055721251);
            natureLikelihoods.Add("C", 'N', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'N', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'N', 'Q', 0.0000479905170738262);
            natureLikelihoods.Add("C", 'N', 'R', 0.0000713534625206549);
            natureLikelihoods.Add("C", 'N', 'S', 0.0000389469253915108);
            natureLikelihoods.Add("C", 'N', 'T', 0.0000216729978090569);
            natureLikelihoods.Add("C", 'N', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'N', 'V', 0.0000129692013890015);
            natureLikelihoods.Add("C", 'N', 'W', 0.0000249241889253521);
            natureLikelihoods.Add("C", 'N', 'Y', 0.000108490235878771);
            // Every pair with O on the N side holds the "C" floor. Together with the O and U
            // columns and the U rows further down, any pair involving O or U in this block returns
            // the floor, as long as the lookup succeeds.
            natureLikelihoods.Add("C", 'O', 'A', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'D', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'E', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'F', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'G', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'H', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'I', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'K', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'L', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'M', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'N', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'Q', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'R', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'S', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'T', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'V', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'W', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'O', 'Y', 0.0000000865792620156864);
            // With P on the N side, most pairs in this block are above the floor. Trace: a "C" ion
            // for a P|A bond returns 0.000165866584077496, while P|C, P|I, P|M, P|P and the O/U
            // pairs are at the floor.
            natureLikelihoods.Add("C", 'P', 'A', 0.000165866584077496);
            natureLikelihoods.Add("C", 'P', 'C', 0.0000000865792620156864);
            // Contrast with the reverse pair: D|P in this block is the floor, while P|D is
            // 0.0000729087935295876. Swapping the residues changes the result.
            natureLikelihoods.Add("C", 'P', 'D', 0.0000729087935295876);
            natureLikelihoods.Add("C", 'P', 'E', 0.0000524905133491451);
            natureLikelihoods.Add("C", 'P', 'F', 0.0000137302756009570);
            natureLikelihoods.Add("C", 'P', 'G', 0.0000364326521802193);
            natureLikelihoods.Add("C", 'P', 'H', 0.0000854160616362301);
            natureLikelihoods.Add("C", 'P', 'I', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'P', 'K', 0.0000651144800025657);
            natureLikelihoods.Add("C", 'P', 'L', 0.0000323716464219370);
            natureLikelihoods.Add("C", 'P', 'M', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'P', 'N', 0.0000160308076499014);
            natureLikelihoods.Add("C", 'P', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'P', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'P', 'Q', 0.0000076043796157000);
            natureLikelihoods.Add("C", 'P', 'R', 0.0000411921559150563);
            natureLikelihoods.Add("C", 'P', 'S', 0.0000242024034260413);
            natureLikelihoods.Add("C", 'P', 'T', 0.0000194005865443999);
            natureLikelihoods.Add("C", 'P', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'P', 'V', 0.00000183432723297240);
            natureLikelihoods.Add("C", 'P', 'W', 0.0000106716752395791);
            natureLikelihoods.Add("C", 'P', 'Y', 0.00000238760926296890);
            natureLikelihoods.Add("C", 'Q', 'A', 0.0000720969233421626);
            natureLikelihoods.Add("C", 'Q', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'Q', 'D', 0.000116851058719280);
            natureLikelihoods.Add("C", 'Q', 'E', 0.000256961118833986);
            natureLikelihoods.Add("C", 'Q', 'F', 0.000182233220156912);
            natureLikelihoods.Add("C", 'Q', 'G', 0.0000609988745109625);
            natureLikelihoods.Add("C", 'Q', 'H', 0.00000333208935330810);
            natureLikelihoods.Add("C", 'Q', 'I', 0.0000150711641532361);
            natureLikelihoods.Add("C", 'Q', 'K', 0.000481890459897414);
            natureLikelihoods.Add("C", 'Q', 'L', 0.0000990435692661202);
            natureLikelihoods.Add("C", 'Q', 'M', 0.00000388661953492711);
            natureLikelihoods.Add("C", 'Q', 'N', 0.000136480264953688);
            natureLikelihoods.Add("C", 'Q', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'Q', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'Q', 'Q', 0.0000298632264229827);
            natureLikelihoods.Add("C", 'Q', 'R', 0.0000931267299583517);
            natureLikelihoods.Add("C", 'Q', 'S', 0.0000251839213254298);
            natureLikelihoods.Add("C", 'Q', 'T', 0.000121922423385647);
            natureLikelihoods.Add("C", 'Q', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'Q', 'V', 0.0000494721191181662);
            natureLikelihoods.Add("C", 'Q', 'W', 0.0000426369534475530);
            natureLikelihoods.Add("C", 'Q', 'Y', 0.0000484762304883172);
            natureLikelihoods.Add("C", 'R', 'A', 0.000160990024253147);
            natureLikelihoods.Add("C", 'R', 'C', 0.0000131023820130500);
            natureLikelihoods.Add("C", 'R', 'D', 0.000247573034045043);
            natureLikelihoods.Add("C", 'R', 'E', 0.0000905853608929324);
            natureLikelihoods.Add("C", 'R', 'F', 0.000123615816374975);
            natureLikelihoods.Add("C", 'R', 'G', 0.000275575152010810);
            natureLikelihoods.Add("C", 'R', 'H', 0.000204781895375501);
            natureLikelihoods.Add("C", 'R', 'I', 0.0000820162420440710);
            // Trace: a "C" ion for an R|K bond returns 0.000649512646676500. The R row also holds
            // 0.000275575152010810 for R|G and 0.000247573034045043 for R|D.
            natureLikelihoods.Add("C", 'R', 'K', 0.000649512646676500);
            natureLikelihoods.Add("C", 'R', 'L', 0.000130103920506505);
            natureLikelihoods.Add("C", 'R', 'M', 0.000199126455092088);
            natureLikelihoods.Add("C", 'R', 'N', 0.0000804206177018289);
            natureLikelihoods.Add("C", 'R', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'R', 'P', 0.000000942673213846361);
            natureLikelihoods.Add("C", 'R', 'Q', 0.0000402151092325570);
            natureLikelihoods.Add("C", 'R', 'R', 0.000176994238962166);
            natureLikelihoods.Add("C", 'R', 'S', 0.000197266182950503);
            natureLikelihoods.Add("C", 'R', 'T', 0.0000381503744697694);
            natureLikelihoods.Add("C", 'R', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'R', 'V', 0.000105266851468473);
            natureLikelihoods.Add("C", 'R', 'W', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'R', 'Y', 0.0000606123579939041);
            natureLikelihoods.Add("C", 'S', 'A', 0.0000681919948632720);
            natureLikelihoods.Add("C", 'S', 'C', 0.00000215159723820978);
            natureLikelihoods.Add("C", 'S', 'D', 0.0000404251995994230);
            natureLikelihoods.Add("C", 'S', 'E', 0.0000534611881553478);
            natureLikelihoods.Add("C", 'S', 'F', 0.0000559654854632761);
            natureLikelihoods.Add("C", 'S', 'G', 0.0000543805660775237);
            natureLikelihoods.Add("C", 'S', 'H', 0.0000124098292939339);
            natureLikelihoods.Add("C", 'S', 'I', 0.00000330066409361564);
            natureLikelihoods.Add("C", 'S', 'K', 0.000228251419665677);
            natureLikelihoods.Add("C", 'S', 'L', 0.0000106820041669105);
            natureLikelihoods.Add("C", 'S', 'M', 0.00000243086025713640);
            natureLikelihoods.Add("C", 'S', 'N', 0.0000340439795840873);
            natureLikelihoods.Add("C", 'S', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'S', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'S', 'Q', 0.0000677541369301288);
            natureLikelihoods.Add("C", 'S', 'R', 0.000204715420686635);
            natureLikelihoods.Add("C", 'S', 'S', 0.0000765775769142930);
            natureLikelihoods.Add("C", 'S', 'T', 0.0000699549694359664);
            natureLikelihoods.Add("C", 'S', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'S', 'V', 0.0000680396878457452);
            natureLikelihoods.Add("C", 'S', 'W', 0.0000261547313909086);
            natureLikelihoods.Add("C", 'S', 'Y', 0.000106061590992292);
            natureLikelihoods.Add("C", 'T', 'A', 0.0000691860307273554);
            natureLikelihoods.Add("C", 'T', 'C', 0.00000334735876656524);
            natureLikelihoods.Add("C", 'T', 'D', 0.0000513542544860081);
            natureLikelihoods.Add("C", 'T', 'E', 0.000139168887325145);
            natureLikelihoods.Add("C", 'T', 'F', 0.0000648781310649467);
            natureLikelihoods.Add("C", 'T', 'G', 0.0000866071288723291);
            natureLikelihoods.Add("C", 'T', 'H', 0.0000191578745706583);
            natureLikelihoods.Add("C", 'T', 'I', 0.0000625503779322267);
            natureLikelihoods.Add("C", 'T', 'K', 0.000524396109448482);
            natureLikelihoods.Add("C", 'T', 'L', 0.0000192497859352508);
            natureLikelihoods.Add("C", 'T', 'M', 0.0000101949962958180);
            natureLikelihoods.Add("C", 'T', 'N', 0.0000235291349513535);
            natureLikelihoods.Add("C", 'T', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'T', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'T', 'Q', 0.0000659548774417045);
            natureLikelihoods.Add("C", 'T', 'R', 0.000153851931447456);
            natureLikelihoods.Add("C", 'T', 'S', 0.00000903795117863100);
            natureLikelihoods.Add("C", 'T', 'T', 0.0000381321900031697);
            natureLikelihoods.Add("C", 'T', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'T', 'V', 0.0000167806765573949);
            natureLikelihoods.Add("C", 'T', 'W', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'T', 'Y', 0.0000391006842619746);
            // The U row repeats the O row: all 22 entries hold the "C" floor.
            natureLikelihoods.Add("C", 'U', 'A', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'D', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'E', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'F', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'G', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'H', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'I', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'K', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'L', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'M', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'N', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'Q', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'R', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'S', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'T', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'V', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'W', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'U', 'Y', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'V', 'A', 0.0000392918401426596);
            natureLikelihoods.Add("C", 'V', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'V', 'D', 0.0000401999430309379);
            natureLikelihoods.Add("C", 'V', 'E', 0.000225299089083078);
            natureLikelihoods.Add("C", 'V', 'F', 0.0000420069358118463);
            natureLikelihoods.Add("C", 'V', 'G', 0.000144820471431314);
            natureLikelihoods.Add("C", 'V', 'H', 0.000119000119000119);
            natureLikelihoods.Add("C", 'V', 'I', 0.00000864209267039429);
            natureLikelihoods.Add("C", 'V', 'K', 0.000124088843734337);
            natureLikelihoods.Add("C", 'V', 'L', 0.0000773797718958961);
            natureLikelihoods.Add("C", 'V', 'M', 0.0000304792727091363);
            natureLikelihoods.Add("C", 'V', 'N', 0.0000146480798808623);
            natureLikelihoods.Add("C", 'V', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'V', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'V', 'Q', 0.0000122578228744595);
            natureLikelihoods.Add("C", 'V', 'R', 0.0000234960147554973);
            natureLikelihoods.Add("C", 'V', 'S', 0.0000461242455391265);
            natureLikelihoods.Add("C", 'V', 'T', 0.0000800601736218531);
            natureLikelihoods.Add("C", 'V', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'V', 'V', 0.000100898505430290);
            natureLikelihoods.Add("C", 'V', 'W', 0.0000000865792620156864);
            // Trace: a "C" ion for a V|Y bond under ETD returns 0.000445361589275854, about 59
            // times the V|Q entry of 0.0000122578228744595.
            natureLikelihoods.Add("C", 'V', 'Y', 0.000445361589275854);
            // The W row of the "C" block holds the floor for ten C-side residues: A, C, E, I, M,
            // O, P, T, U and W.
            natureLikelihoods.Add("C", 'W', 'A', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'D', 0.000132913074849049);
            natureLikelihoods.Add("C", 'W', 'E', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'F', 0.0000173278692785542);
            natureLikelihoods.Add("C", 'W', 'G', 0.00000922492204940868);
            natureLikelihoods.Add("C", 'W', 'H', 0.0000249538354045017);
            natureLikelihoods.Add("C", 'W', 'I', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'K', 0.00000521730056868576);
            natureLikelihoods.Add("C", 'W', 'L', 0.0000432097431798050);
            natureLikelihoods.Add("C", 'W', 'M', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'N', 0.00000885512135943823);
            natureLikelihoods.Add("C", 'W', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'P', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'Q', 0.00000761162447289501);
            natureLikelihoods.Add("C", 'W', 'R', 0.0000101483691570765);
            natureLikelihoods.Add("C", 'W', 'S', 0.0000252976692414072);
            natureLikelihoods.Add("C", 'W', 'T', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'V', 0.0000302716884034207);
            natureLikelihoods.Add("C", 'W', 'W', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'W', 'Y', 0.000193556712116650);
            natureLikelihoods.Add("C", 'Y', 'A', 0.0000460201568286910);
            natureLikelihoods.Add("C", 'Y', 'C', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'Y', 'D', 0.0000294493244057260);
            natureLikelihoods.Add("C", 'Y', 'E', 0.0000724271754809869);
            natureLikelihoods.Add("C", 'Y', 'F', 0.0000236990090428647);
            natureLikelihoods.Add("C", 'Y', 'G', 0.0000448108980103961);
            natureLikelihoods.Add("C", 'Y', 'H', 0.0000169270612928889);
            natureLikelihoods.Add("C", 'Y', 'I', 0.0000204226317770315);
            natureLikelihoods.Add("C", 'Y', 'K', 0.000299646732273530);
            natureLikelihoods.Add("C", 'Y', 'L', 0.0000176883743839683);
            natureLikelihoods.Add("C", 'Y', 'M', 0.0000307414216063008);
            natureLikelihoods.Add("C", 'Y', 'N', 0.000176818719208407);
            natureLikelihoods.Add("C", 'Y', 'O', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'Y', 'P', 0.00000234707624711896);
            natureLikelihoods.Add("C", 'Y', 'Q', 0.0000426736895367161);
            natureLikelihoods.Add("C", 'Y', 'R', 0.0000776143086289864);
            natureLikelihoods.Add("C", 'Y', 'S', 0.000101118771456657);
            natureLikelihoods.Add("C", 'Y', 'T', 0.0000312001248004992);
            natureLikelihoods.Add("C", 'Y', 'U', 0.0000000865792620156864);
            natureLikelihoods.Add("C", 'Y', 'V', 0.000152494940877299);
            natureLikelihoods.Add("C", 'Y', 'W', 0.0000000865792620156864);
            // This is the last "C" entry (Y|Y). The "Z" block begins on the next Add and follows
            // the same N-then-C alphabetical order.
            natureLikelihoods.Add("C", 'Y', 'Y', 0.0000217696078858228);
            // This starts the "Z" block, in the same ordering as "C". Its floor value for O, U and
            // other sparse pairs is 0.0000000911830545411441, not the "C" floor used by the ECD
            // fallback.
            natureLikelihoods.Add("Z", 'A', 'A', 0.0000620906061018132);
            // In the "Z" block, A|C holds the "Z" floor. The ECD fallback returns the "C" floor
            // instead, so an unmatched "Z" pair and an unmatched ion type give different small
            // numbers.
            natureLikelihoods.Add("Z", 'A', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'A', 'D', 0.0000685831366926211);
            natureLikelihoods.Add("Z", 'A', 'E', 0.0000750897426716235);
            natureLikelihoods.Add("Z", 'A', 'F', 0.0000399783051064289);
            natureLikelihoods.Add("Z", 'A', 'G', 0.0000285208539022293);
            natureLikelihoods.Add("Z", 'A', 'H', 0.0000305598788082520);
            natureLikelihoods.Add("Z", 'A', 'I', 0.0000476359524411724);
            natureLikelihoods.Add("Z", 'A', 'K', 0.000217579694151503);
            natureLikelihoods.Add("Z", 'A', 'L', 0.0000250244469597222);
            natureLikelihoods.Add("Z", 'A', 'M', 0.0000114957592144258);
            natureLikelihoods.Add("Z", 'A', 'N', 0.0000726274888729950);
            natureLikelihoods.Add("Z", 'A', 'O', 0.0000000911830545411441);
            // This value matches the "C" block's A|P entry exactly. Several other pairs repeat the
            // same literal in both blocks, for example A|W, C|A and C|G.
            natureLikelihoods.Add("Z", 'A', 'P', 0.00000688088702890867);
            natureLikelihoods.Add("Z", 'A', 'Q', 0.0000475634813931661);
            natureLikelihoods.Add("Z", 'A', 'R', 0.0000852165673515785);
            natureLikelihoods.Add("Z", 'A', 'S', 0.0000212745085293050);
            natureLikelihoods.Add("Z", 'A', 'T', 0.0000538597346449548);
            natureLikelihoods.Add("Z", 'A', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'A', 'V', 0.0000198271637808702);
            natureLikelihoods.Add("Z", 'A', 'W', 0.00000432542789295431);
            natureLikelihoods.Add("Z", 'A', 'Y', 0.00000197748045260573);
            natureLikelihoods.Add("Z", 'C', 'A', 0.00000263860597169303);
            natureLikelihoods.Add("Z", 'C', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'D', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'E', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'F', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'G', 0.00000245131083847087);
            natureLikelihoods.Add("Z", 'C', 'H', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'I', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'K', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'L', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'M', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'N', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'P', 0.0000000911830545411441);
            // The "Z" block's C row has six entries above the floor (A, G, Q, R, T and V), against
            // four in the "C" block's C row.
            natureLikelihoods.Add("Z", 'C', 'Q', 0.00000409505440279774);
            natureLikelihoods.Add("Z", 'C', 'R', 0.00000924066384929093);
            natureLikelihoods.Add("Z", 'C', 'S', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'T', 0.0000141419712493724);
            natureLikelihoods.Add("Z", 'C', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'V', 0.00000305661773021681);
            natureLikelihoods.Add("Z", 'C', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'C', 'Y', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'D', 'A', 0.0000798312755203866);
            natureLikelihoods.Add("Z", 'D', 'C', 0.0000000911830545411441);
            // Trace: a "Z" ion for a D|D bond returns 0.000325803797667628, while the same pair
            // under a "C" ion returns 0.000254619774647810.
            natureLikelihoods.Add("Z", 'D', 'D', 0.000325803797667628);
            natureLikelihoods.Add("Z", 'D', 'E', 0.000168917381193932);
            natureLikelihoods.Add("Z", 'D', 'F', 0.0000190852442434132);
            natureLikelihoods.Add("Z", 'D', 'G', 0.000104681788299926);
            natureLikelihoods.Add("Z", 'D', 'H', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'D', 'I', 0.0000123998326022599);
            natureLikelihoods.Add("Z", 'D', 'K', 0.0000925072803229614);
            natureLikelihoods.Add("Z", 'D', 'L', 0.0000317525598611355);
            natureLikelihoods.Add("Z", 'D', 'M', 0.0000288870192568092);
            natureLikelihoods.Add("Z", 'D', 'N', 0.000199109695219945);
            natureLikelihoods.Add("Z", 'D', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'D', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'D', 'Q', 0.0000401578568846995);
            natureLikelihoods.Add("Z", 'D', 'R', 0.0000310268679186233);
            natureLikelihoods.Add("Z", 'D', 'S', 0.0000486509277912118);
            natureLikelihoods.Add("Z", 'D', 'T', 0.0000607065965481947);
            natureLikelihoods.Add("Z", 'D', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'D', 'V', 0.0000365766231486133);
            natureLikelihoods.Add("Z", 'D', 'W', 0.00000632527072158688);
            natureLikelihoods.Add("Z", 'D', 'Y', 0.0000280409806185840);
            natureLikelihoods.Add("Z", 'E', 'A', 0.0000321055845657753);
            natureLikelihoods.Add("Z", 'E', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'E', 'D', 0.000238775214756684);
            natureLikelihoods.Add("Z", 'E', 'E', 0.000310094539223847);
            natureLikelihoods.Add("Z", 'E', 'F', 0.0000555819842441422);
            natureLikelihoods.Add("Z", 'E', 'G', 0.0000693939542094530);
            natureLikelihoods.Add("Z", 'E', 'H', 0.0000136827294308669);
            natureLikelihoods.Add("Z", 'E', 'I', 0.0000488062797413267);
            natureLikelihoods.Add("Z", 'E', 'K', 0.000142119748512973);
            natureLikelihoods.Add("Z", 'E', 'L', 0.0000716959342338710);
            natureLikelihoods.Add("Z", 'E', 'M', 0.0000411685698553439);
            natureLikelihoods.Add("Z", 'E', 'N', 0.000253479744727691);
            natureLikelihoods.Add("Z", 'E', 'O', 0.0000000911830545411441);
            // Equal to the "C" block's E|P value, and one of the few P-side entries above the
            // floor in this block.
            natureLikelihoods.Add("Z", 'E', 'P', 0.000000911830545411441);
            natureLikelihoods.Add("Z", 'E', 'Q', 0.000121454820541827);
            natureLikelihoods.Add("Z", 'E', 'R', 0.0000419462369089219);
            natureLikelihoods.Add("Z", 'E', 'S', 0.0000744645893551162);
            natureLikelihoods.Add("Z", 'E', 'T', 0.0000854346435395781);
            natureLikelihoods.Add("Z", 'E', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'E', 'V', 0.0000662820540013150);
            natureLikelihoods.Add("Z", 'E', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'E', 'Y', 0.0000371894679426786);
            natureLikelihoods.Add("Z", 'F', 'A', 0.0000409257712613171);
            natureLikelihoods.Add("Z", 'F', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'F', 'D', 0.0000841225355417713);
            natureLikelihoods.Add("Z", 'F', 'E', 0.0000211913102587133);
            natureLikelihoods.Add("Z", 'F', 'F', 0.00000240095461955674);
            natureLikelihoods.Add("Z", 'F', 'G', 0.0000247114214736438);
            natureLikelihoods.Add("Z", 'F', 'H', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'F', 'I', 0.00000208763473072643);
            natureLikelihoods.Add("Z", 'F', 'K', 0.000111161496480768);
            natureLikelihoods.Add("Z", 'F', 'L', 0.0000241305520780749);
            natureLikelihoods.Add("Z", 'F', 'M', 0.0000458816152367746);
            natureLikelihoods.Add("Z", 'F', 'N', 0.00000562473985578167);
            natureLikelihoods.Add("Z", 'F', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'F', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'F', 'Q', 0.00000615849502804168);
            natureLikelihoods.Add("Z", 'F', 'R', 0.0000711030211673694);
            natureLikelihoods.Add("Z", 'F', 'S', 0.0000214674428339887);
            natureLikelihoods.Add("Z", 'F', 'T', 0.0000074621436126849);
            natureLikelihoods.Add("Z", 'F', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'F', 'V', 0.0000515021459227468);
            natureLikelihoods.Add("Z", 'F', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'F', 'Y', 0.00000330509678975949);
            natureLikelihoods.Add("Z", 'G', 'A', 0.0000333246773008017);
            natureLikelihoods.Add("Z", 'G', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'G', 'D', 0.000202861206247262);
            natureLikelihoods.Add("Z", 'G', 'E', 0.000168874428693160);
            natureLikelihoods.Add("Z", 'G', 'F', 0.0000132645346138031);
            natureLikelihoods.Add("Z", 'G', 'G', 0.0000727364474382564);
            // The trailing zero in this literal does not change the parsed double. Trace: a "Z"
            // ion for a G|H bond returns 0.000002196161110379060.
            natureLikelihoods.Add("Z", 'G', 'H', 0.000002196161110379060);
            natureLikelihoods.Add("Z", 'G', 'I', 0.0000394061264936660);
            natureLikelihoods.Add("Z", 'G', 'K', 0.000158818450940529);
            natureLikelihoods.Add("Z", 'G', 'L', 0.0000280784434632283);
            natureLikelihoods.Add("Z", 'G', 'M', 0.00000517571554267378);
            natureLikelihoods.Add("Z", 'G', 'N', 0.000105872855523255);
            natureLikelihoods.Add("Z", 'G', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'G', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'G', 'Q', 0.0000370216445253347);
            natureLikelihoods.Add("Z", 'G', 'R', 0.0000724997261121458);
            natureLikelihoods.Add("Z", 'G', 'S', 0.0000436577576145893);
            natureLikelihoods.Add("Z", 'G', 'T', 0.0000298310444221540);
            natureLikelihoods.Add("Z", 'G', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'G', 'V', 0.00000562098200161563);
            natureLikelihoods.Add("Z", 'G', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'G', 'Y', 0.0000206271787455755);
            natureLikelihoods.Add("Z", 'H', 'A', 0.0000965101104830960);
            natureLikelihoods.Add("Z", 'H', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'H', 'D', 0.0000424239638830654);
            natureLikelihoods.Add("Z", 'H', 'E', 0.0000194393686093076);
            natureLikelihoods.Add("Z", 'H', 'F', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'H', 'G', 0.0000190436289539335);
            natureLikelihoods.Add("Z", 'H', 'H', 0.000196920168563664);
            natureLikelihoods.Add("Z", 'H', 'I', 0.00000354765925442393);
            natureLikelihoods.Add("Z", 'H', 'K', 0.0000627818358500661);
            natureLikelihoods.Add("Z", 'H', 'L', 0.000008687556378621080);
            natureLikelihoods.Add("Z", 'H', 'M', 0.0000148714364320449);
            natureLikelihoods.Add("Z", 'H', 'N', 0.0000265206264171960);
            natureLikelihoods.Add("Z", 'H', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'H', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'H', 'Q', 0.00000323481175013020);
            natureLikelihoods.Add("Z", 'H', 'R', 0.0000117498319774027);
            natureLikelihoods.Add("Z", 'H', 'S', 0.0000143922943655967);
            natureLikelihoods.Add("Z", 'H', 'T', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'H', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'H', 'V', 0.0000368436565750137);
            natureLikelihoods.Add("Z", 'H', 'W', 0.0000932901089162022);
            // Trace: a "Z" ion for an H|Y bond returns 0.000383026316461450, while the "C" block's
            // H|Y is 0.000112354386162025.
            natureLikelihoods.Add("Z", 'H', 'Y', 0.000383026316461450);
            natureLikelihoods.Add("Z", 'I', 'A', 0.0000376748885451214);
            natureLikelihoods.Add("Z", 'I', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'I', 'D', 0.00000904146052136678);
            natureLikelihoods.Add("Z", 'I', 'E', 0.0000390433569747591);
            natureLikelihoods.Add("Z", 'I', 'F', 0.000150024867135511);
            natureLikelihoods.Add("Z", 'I', 'G', 0.00000376215646808751);
            // The same pair differs sharply by ion key: I|H here is 0.000203920841636928, but the
            // "C" block's I|H is 0.00000617941944354328. This is why the ion short name is the
            // first key.
            natureLikelihoods.Add("Z", 'I', 'H', 0.000203920841636928);
            natureLikelihoods.Add("Z", 'I', 'I', 0.0000140695787568120);
            natureLikelihoods.Add("Z", 'I', 'K', 0.0000603533487390844);
            natureLikelihoods.Add("Z", 'I', 'L', 0.00000244779865387393);
            // Trace: a "Z" ion for an I|M bond under ECD returns 0.000347123831113630, against
            // 0.0000283366392745820 under a "C" ion.
            natureLikelihoods.Add("Z", 'I', 'M', 0.000347123831113630);
            natureLikelihoods.Add("Z", 'I', 'N', 0.0000108144584984341);
            natureLikelihoods.Add("Z", 'I', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'I', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'I', 'Q', 0.000278759554397690);
            natureLikelihoods.Add("Z", 'I', 'R', 0.000161307592720578);
            natureLikelihoods.Add("Z", 'I', 'S', 0.0000448476200183468);
            natureLikelihoods.Add("Z", 'I', 'T', 0.0000623317586108425);
            natureLikelihoods.Add("Z", 'I', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'I', 'V', 0.00000398923438613661);
            natureLikelihoods.Add("Z", 'I', 'W', 0.00000738699740716391);
            natureLikelihoods.Add("Z", 'I', 'Y', 0.0000598276420022680);
            natureLikelihoods.Add("Z", 'K', 'A', 0.000224349599152583);
            natureLikelihoods.Add("Z", 'K', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'K', 'D', 0.000201176106468586);
            natureLikelihoods.Add("Z", 'K', 'E', 0.000202464046126591);
            natureLikelihoods.Add("Z", 'K', 'F', 0.0000495736646683720);
            natureLikelihoods.Add("Z", 'K', 'G', 0.000170147421197804);
            natureLikelihoods.Add("Z", 'K', 'H', 0.0000597475665314048);
            natureLikelihoods.Add("Z", 'K', 'I', 0.0000375650587957938);
            natureLikelihoods.Add("Z", 'K', 'K', 0.000191957535654721);
            natureLikelihoods.Add("Z", 'K', 'L', 0.0000551993518018974);
            natureLikelihoods.Add("Z", 'K', 'M', 0.0000175300201595232);
            natureLikelihoods.Add("Z", 'K', 'N', 0.000109106195627409);
            natureLikelihoods.Add("Z", 'K', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'K', 'P', 0.00000293132205556028);
            natureLikelihoods.Add("Z", 'K', 'Q', 0.000311767160856950);
            natureLikelihoods.Add("Z", 'K', 'R', 0.000274142116034458);
            natureLikelihoods.Add("Z", 'K', 'S', 0.0000994528629992936);
            natureLikelihoods.Add("Z", 'K', 'T', 0.000130223136310551);
            natureLikelihoods.Add("Z", 'K', 'U', 0.0000000911830545411441);
            // Trace: a "Z" ion for a K|V bond returns 0.000097288432405387. The K row also holds
            // 0.000311767160856950 for K|Q.
            natureLikelihoods.Add("Z", 'K', 'V', 0.000097288432405387);
            natureLikelihoods.Add("Z", 'K', 'W', 0.0000370221824576559);
            natureLikelihoods.Add("Z", 'K', 'Y', 0.0000724459191213759);
            natureLikelihoods.Add("Z", 'L', 'A', 0.0000555770118407295);
            natureLikelihoods.Add("Z", 'L', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'L', 'D', 0.0000217767927139691);
            natureLikelihoods.Add("Z", 'L', 'E', 0.0000441722045005326);
            natureLikelihoods.Add("Z", 'L', 'F', 0.00000899149404663189);
            natureLikelihoods.Add("Z", 'L', 'G', 0.0000198797605814167);
            natureLikelihoods.Add("Z", 'L', 'H', 0.00000155594073732920);
            natureLikelihoods.Add("Z", 'L', 'I', 0.00000432896310078432);
            natureLikelihoods.Add("Z", 'L', 'K', 0.000071700879296051);
            natureLikelihoods.Add("Z", 'L', 'L', 0.0000339321785774384);
            natureLikelihoods.Add("Z", 'L', 'M', 0.00000752737140426877);
            natureLikelihoods.Add("Z", 'L', 'N', 0.0000425599249199273);
            natureLikelihoods.Add("Z", 'L', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'L', 'P', 0.00000468758423002913);
            natureLikelihoods.Add("Z", 'L', 'Q', 0.0000190634798628650);
            natureLikelihoods.Add("Z", 'L', 'R', 0.0000122382393579330);
            natureLikelihoods.Add("Z", 'L', 'S', 0.0000144197515244236);
            natureLikelihoods.Add("Z", 'L', 'T', 0.00000641954737911279);
            natureLikelihoods.Add("Z", 'L', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'L', 'V', 0.00000598528577345454);
            natureLikelihoods.Add("Z", 'L', 'W', 0.00000939893792001504);
            natureLikelihoods.Add("Z", 'L', 'Y', 0.0000332648170504364);
            natureLikelihoods.Add("Z", 'M', 'A', 0.0000398894013860517);
            natureLikelihoods.Add("Z", 'M', 'C', 0.00000915072153439299);
            natureLikelihoods.Add("Z", 'M', 'D', 0.000132499285201225);
            natureLikelihoods.Add("Z", 'M', 'E', 0.00000720104847265762);
            natureLikelihoods.Add("Z", 'M', 'F', 0.0000397592576946588);
            natureLikelihoods.Add("Z", 'M', 'G', 0.0000695009318273082);
            natureLikelihoods.Add("Z", 'M', 'H', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'M', 'I', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'M', 'K', 0.0000307418855395760);
            natureLikelihoods.Add("Z", 'M', 'L', 0.0000460389259118585);
            natureLikelihoods.Add("Z", 'M', 'M', 0.0000157466676114667);
            natureLikelihoods.Add("Z", 'M', 'N', 0.0000538998809710962);
            natureLikelihoods.Add("Z", 'M', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'M', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'M', 'Q', 0.000153642748264443);
            natureLikelihoods.Add("Z", 'M', 'R', 0.0000962646121659217);
            natureLikelihoods.Add("Z", 'M', 'S', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'M', 'T', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'M', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'M', 'V', 0.00000543329140643465);
            natureLikelihoods.Add("Z", 'M', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'M', 'Y', 0.00000649675487094196);
            natureLikelihoods.Add("Z", 'N', 'A', 0.0000123189119936927);
            natureLikelihoods.Add("Z", 'N', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'N', 'D', 0.000161340678175635);
            natureLikelihoods.Add("Z", 'N', 'E', 0.000161398494449772);
            natureLikelihoods.Add("Z", 'N', 'F', 0.0000189010905929272);
            natureLikelihoods.Add("Z", 'N', 'G', 0.000118602591241424);
            natureLikelihoods.Add("Z", 'N', 'H', 0.00000436858636913681);
            natureLikelihoods.Add("Z", 'N', 'I', 0.0000382119233267703);
            natureLikelihoods.Add("Z", 'N', 'K', 0.000130445295697214);
            natureLikelihoods.Add("Z", 'N', 'L', 0.0000235110052878388);
            natureLikelihoods.Add("Z", 'N', 'M', 0.0000252784420390603);
            natureLikelihoods.Add("Z", 'N', 'N', 0.0000308053354841058);
            natureLikelihoods.Add("Z", 'N', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'N', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'N', 'Q', 0.0000575886204885915);
            natureLikelihoods.Add("Z", 'N', 'R', 0.0000206549496770317);
            natureLikelihoods.Add("Z", 'N', 'S', 0.0000741247934870690);
            natureLikelihoods.Add("Z", 'N', 'T', 0.0000197027252809609);
            natureLikelihoods.Add("Z", 'N', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'N', 'V', 0.0000291807031252533);
            natureLikelihoods.Add("Z", 'N', 'W', 0.0000332322519004694);
            natureLikelihoods.Add("Z", 'N', 'Y', 0.0000349968502834745);
            // The O row of the "Z" block is entirely the "Z" floor, matching the O and U columns.
            natureLikelihoods.Add("Z", 'O', 'A', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'D', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'E', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'F', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'G', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'H', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'I', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'K', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'L', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'M', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'N', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'Q', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'R', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'S', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'T', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'V', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'O', 'Y', 0.0000000911830545411441);
            // Trace: a "Z" ion for a P|A bond returns 0.0000344121543729245, roughly a fifth of
            // the "C" block's P|A.
            natureLikelihoods.Add("Z", 'P', 'A', 0.0000344121543729245);
            natureLikelihoods.Add("Z", 'P', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'P', 'D', 0.0000352392502059673);
            natureLikelihoods.Add("Z", 'P', 'E', 0.0000137282881066995);
            natureLikelihoods.Add("Z", 'P', 'F', 0.00000171628445011963);
            natureLikelihoods.Add("Z", 'P', 'G', 0.0000233718900778765);
            natureLikelihoods.Add("Z", 'P', 'H', 0.00000244045890389229);
            natureLikelihoods.Add("Z", 'P', 'I', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'P', 'K', 0.0000544240429872191);
            natureLikelihoods.Add("Z", 'P', 'L', 0.0000174308865348892);
            // P|M, P|O, P|P, P|Q, P|U and P|W are at the "Z" floor here. In the "C" block, P|Q is
            // 0.0000076043796157000 rather than the floor.
            natureLikelihoods.Add("Z", 'P', 'M', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'P', 'N', 0.0000178120084998905);
            natureLikelihoods.Add("Z", 'P', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'P', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'P', 'Q', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'P', 'R', 0.00000549228745534084);
            natureLikelihoods.Add("Z", 'P', 'S', 0.00000764286423980251);
            natureLikelihoods.Add("Z", 'P', 'T', 0.0000237118279987109);
            natureLikelihoods.Add("Z", 'P', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'P', 'V', 0.00000825447254837579);
            natureLikelihoods.Add("Z", 'P', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'P', 'Y', 0.00000238760926296890);
            natureLikelihoods.Add("Z", 'Q', 'A', 0.0000491094985084296);
            natureLikelihoods.Add("Z", 'Q', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Q', 'D', 0.0000811465685550555);
            natureLikelihoods.Add("Z", 'Q', 'E', 0.000100046337250937);
            natureLikelihoods.Add("Z", 'Q', 'F', 0.0000143868331702826);
            natureLikelihoods.Add("Z", 'Q', 'G', 0.0000789397199553632);
            natureLikelihoods.Add("Z", 'Q', 'H', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Q', 'I', 0.0000470973879788627);
            natureLikelihoods.Add("Z", 'Q', 'K', 0.000233094884110779);
            natureLikelihoods.Add("Z", 'Q', 'L', 0.000103170384652209);
            natureLikelihoods.Add("Z", 'Q', 'M', 0.00000777323906985421);
            natureLikelihoods.Add("Z", 'Q', 'N', 0.0000227467108256146);
            natureLikelihoods.Add("Z", 'Q', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Q', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Q', 'Q', 0.0000880965179477991);
            natureLikelihoods.Add("Z", 'Q', 'R', 0.0000620844866389011);
            natureLikelihoods.Add("Z", 'Q', 'S', 0.0000146906207731674);
            natureLikelihoods.Add("Z", 'Q', 'T', 0.000129639032460688);
            natureLikelihoods.Add("Z", 'Q', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Q', 'V', 0.0000106966744039278);
            natureLikelihoods.Add("Z", 'Q', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Q', 'Y', 0.0000840254661797499);
            natureLikelihoods.Add("Z", 'R', 'A', 0.0000201237530316434);
            natureLikelihoods.Add("Z", 'R', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'R', 'D', 0.0000850250823993078);
            natureLikelihoods.Add("Z", 'R', 'E', 0.000114513569430688);
            natureLikelihoods.Add("Z", 'R', 'F', 0.0000877851449619389);
            natureLikelihoods.Add("Z", 'R', 'G', 0.0000913196251531422);
            natureLikelihoods.Add("Z", 'R', 'H', 0.000133346350477070);
            natureLikelihoods.Add("Z", 'R', 'I', 0.0000509066329928717);
            natureLikelihoods.Add("Z", 'R', 'K', 0.000155813006884659);
            natureLikelihoods.Add("Z", 'R', 'L', 0.0000644264606354326);
            natureLikelihoods.Add("Z", 'R', 'M', 0.0000489655217439560);
            natureLikelihoods.Add("Z", 'R', 'N', 0.0000786334928640105);
            natureLikelihoods.Add("Z", 'R', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'R', 'P', 0.00000188534642769272);
            natureLikelihoods.Add("Z", 'R', 'Q', 0.0000582425719919792);
            natureLikelihoods.Add("Z", 'R', 'R', 0.0000955602698622021);
            natureLikelihoods.Add("Z", 'R', 'S', 0.0000701390872712900);
            natureLikelihoods.Add("Z", 'R', 'T', 0.0000178829880327044);
            natureLikelihoods.Add("Z", 'R', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'R', 'V', 0.0000380965748171615);
            natureLikelihoods.Add("Z", 'R', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'R', 'Y', 0.0000238119977833195);
            natureLikelihoods.Add("Z", 'S', 'A', 0.0000247422282247270);
            natureLikelihoods.Add("Z", 'S', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'S', 'D', 0.000080850399198846);
            natureLikelihoods.Add("Z", 'S', 'E', 0.0000671524680487905);
            natureLikelihoods.Add("Z", 'S', 'F', 0.0000920321316507207);
            natureLikelihoods.Add("Z", 'S', 'G', 0.0000622355367331660);
            natureLikelihoods.Add("Z", 'S', 'H', 0.0000177283275627627);
            natureLikelihoods.Add("Z", 'S', 'I', 0.00000110022136453855);
            natureLikelihoods.Add("Z", 'S', 'K', 0.0000719646195761211);
            natureLikelihoods.Add("Z", 'S', 'L', 0.00000882426431179563);
            natureLikelihoods.Add("Z", 'S', 'M', 0.00000729258077140919);
            natureLikelihoods.Add("Z", 'S', 'N', 0.0000104750706412576);
            natureLikelihoods.Add("Z", 'S', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'S', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'S', 'Q', 0.0000520430327144468);
            natureLikelihoods.Add("Z", 'S', 'R', 0.0000753466478916089);
            natureLikelihoods.Add("Z", 'S', 'S', 0.0000216219040699180);
            natureLikelihoods.Add("Z", 'S', 'T', 0.0000361565010567916);
            natureLikelihoods.Add("Z", 'S', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'S', 'V', 0.00000665605641969246);
            natureLikelihoods.Add("Z", 'S', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'S', 'Y', 0.00000171067082245632);
            natureLikelihoods.Add("Z", 'T', 'A', 0.0000289004938481358);
            natureLikelihoods.Add("Z", 'T', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'T', 'D', 0.000131238650353132);
            natureLikelihoods.Add("Z", 'T', 'E', 0.000120547698176006);
            natureLikelihoods.Add("Z", 'T', 'F', 0.0000333658959762583);
            natureLikelihoods.Add("Z", 'T', 'G', 0.0000617306131324048);
            natureLikelihoods.Add("Z", 'T', 'H', 0.00000273683922437976);
            natureLikelihoods.Add("Z", 'T', 'I', 0.000132208753356752);
            natureLikelihoods.Add("Z", 'T', 'K', 0.000290588926891834);
            natureLikelihoods.Add("Z", 'T', 'L', 0.0000370736618012239);
            natureLikelihoods.Add("Z", 'T', 'M', 0.000030584988887454);
            natureLikelihoods.Add("Z", 'T', 'N', 0.0000392152249189225);
            natureLikelihoods.Add("Z", 'T', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'T', 'P', 0.00000104179689127808);
            natureLikelihoods.Add("Z", 'T', 'Q', 0.0000408292098448647);
            natureLikelihoods.Add("Z", 'T', 'R', 0.00010418319767308);
            natureLikelihoods.Add("Z", 'T', 'S', 0.0000213624300585824);
            natureLikelihoods.Add("Z", 'T', 'T', 0.0000500484993791603);
            natureLikelihoods.Add("Z", 'T', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'T', 'V', 0.00000592259172613936);
            natureLikelihoods.Add("Z", 'T', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'T', 'Y', 0.0000547409579667644);
            // The U row of the "Z" block is all floor, as in the "C" block.
            natureLikelihoods.Add("Z", 'U', 'A', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'D', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'E', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'F', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'G', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'H', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'I', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'K', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'L', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'M', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'N', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'Q', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'R', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'S', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'T', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'V', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'U', 'Y', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'V', 'A', 0.0000196459200713298);
            natureLikelihoods.Add("Z", 'V', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'V', 'D', 0.000102222712278671);
            natureLikelihoods.Add("Z", 'V', 'E', 0.0000508739878574693);
            natureLikelihoods.Add("Z", 'V', 'F', 0.0000388953109368947);
            natureLikelihoods.Add("Z", 'V', 'G', 0.0000374255150889914);
            natureLikelihoods.Add("Z", 'V', 'H', 0.0000210000210000210);
            natureLikelihoods.Add("Z", 'V', 'I', 0.0000111112620047927);
            natureLikelihoods.Add("Z", 'V', 'K', 0.000123119399642663);
            natureLikelihoods.Add("Z", 'V', 'L', 0.0000435619456599119);
            natureLikelihoods.Add("Z", 'V', 'M', 0.00000277084297355785);
            natureLikelihoods.Add("Z", 'V', 'N', 0.0000455718040737938);
            natureLikelihoods.Add("Z", 'V', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'V', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'V', 'Q', 0.0000313255473458409);
            natureLikelihoods.Add("Z", 'V', 'R', 0.0000128160080484531);
            natureLikelihoods.Add("Z", 'V', 'S', 0.0000351422823155250);
            natureLikelihoods.Add("Z", 'V', 'T', 0.0000780833792114369);
            natureLikelihoods.Add("Z", 'V', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'V', 'V', 0.0000432422166129813);
            natureLikelihoods.Add("Z", 'V', 'W', 0.0000000911830545411441);
            // Trace: a "Z" ion for a V|Y bond returns 0.0000584411135248858, against
            // 0.000445361589275854 for the same pair under a "C" ion.
            natureLikelihoods.Add("Z", 'V', 'Y', 0.0000584411135248858);
            // The "Z" block's W row holds the floor at A, C, E, G, H, M, O, P, U, W and Y, and is
            // above it for the remaining C-side residues.
            natureLikelihoods.Add("Z", 'W', 'A', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'D', 0.00000632919404043089);
            natureLikelihoods.Add("Z", 'W', 'E', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'F', 0.0000173278692785542);
            natureLikelihoods.Add("Z", 'W', 'G', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'H', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'I', 0.00000675634589788459);
            natureLikelihoods.Add("Z", 'W', 'K', 0.00000521730056868576);
            natureLikelihoods.Add("Z", 'W', 'L', 0.00000617282045425786);
            natureLikelihoods.Add("Z", 'W', 'M', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'N', 0.0000265653640783147);
            natureLikelihoods.Add("Z", 'W', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'P', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'Q', 0.00000761162447289501);
            natureLikelihoods.Add("Z", 'W', 'R', 0.0000405934766283058);
            natureLikelihoods.Add("Z", 'W', 'S', 0.0000295139474483084);
            natureLikelihoods.Add("Z", 'W', 'T', 0.00000608039498245806);
            natureLikelihoods.Add("Z", 'W', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'V', 0.00000504528140057012);
            natureLikelihoods.Add("Z", 'W', 'W', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'W', 'Y', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Y', 'A', 0.0000840368081219574);
            natureLikelihoods.Add("Z", 'Y', 'C', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Y', 'D', 0.0000160632678576687);
            natureLikelihoods.Add("Z", 'Y', 'E', 0.0000623678455553072);
            natureLikelihoods.Add("Z", 'Y', 'F', 0.0000203134363224555);
            natureLikelihoods.Add("Z", 'Y', 'G', 0.0000858875545199259);
            natureLikelihoods.Add("Z", 'Y', 'H', 0.0000112847075285926);
            natureLikelihoods.Add("Z", 'Y', 'I', 0.0000233401506023218);
            natureLikelihoods.Add("Z", 'Y', 'K', 0.0000315417612919505);
            natureLikelihoods.Add("Z", 'Y', 'L', 0.0000163277302005862);
            natureLikelihoods.Add("Z", 'Y', 'M', 0.00000614828432126015);
            // Trace: a "Z" ion for a Y|N bond returns 0.00041951107890622, more than twice the "C"
            // block's Y|N value of 0.000176818719208407.
            natureLikelihoods.Add("Z", 'Y', 'N', 0.00041951107890622);
            natureLikelihoods.Add("Z", 'Y', 'O', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Y', 'P', 0.00000234707624711896);
            natureLikelihoods.Add("Z", 'Y', 'Q', 0.00000609624136238802);
            natureLikelihoods.Add("Z", 'Y', 'R', 0.0000280273892271340);
            natureLikelihoods.Add("Z", 'Y', 'S', 0.0000116037934458459);
            natureLikelihoods.Add("Z", 'Y', 'T', 0.0000648002592010368);
            natureLikelihoods.Add("Z", 'Y', 'U', 0.0000000911830545411441);
            natureLikelihoods.Add("Z", 'Y', 'V', 0.0000267896517757418);
            natureLikelihoods.Add("Z", 'Y', 'W', 0.0000000911830545411441);
            // The last "Z" entry (Y|Y) is at the floor, while the "C" block's Y|Y is
            // 0.0000217696078858228.
            natureLikelihoods.Add("Z", 'Y', 'Y', 0.0000000911830545411441);
            // The constructor stores this in _natureLikelihoodsECD. Each Nature instance builds
            // its own copy.
            return natureLikelihoods;
        }

        /// <summary>
        /// This builds a new dictionary on each call, with 484 entries for each of the two ion keys
        /// "B" and "Y", using the same residue ordering and 22-letter set as the ECD builder.
        /// </summary>
        private MultiKeyDictionary<string, char, char, double> GetLikelihoodsDictionaryNatureCID()
        {
            // Created fresh on each call and filled with "B" entries first, then "Y". The lookup
            // expects exactly the short names "B" and "Y".
            var natureLikelihoods = new MultiKeyDictionary<string, char, char, double>();

            // This starts the "B" block. Its floor for O and U pairs is 0.000000616044256619396,
            // the same value returned as the CID fallback for an unknown ion type.
            natureLikelihoods.Add("B", 'A', 'A', 0.00813489569034748);
            // Trailing zeros in literals like this one do not change the parsed double, so entries
            // written with or without them compare equal.
            natureLikelihoods.Add("B", 'A', 'C', 0.0014704581062581700);
            natureLikelihoods.Add("B", 'A', 'D', 0.0018796065899821500);
            natureLikelihoods.Add("B", 'A', 'E', 0.0033623518107404800);
            natureLikelihoods.Add("B", 'A', 'F', 0.0057915237997513400);
            natureLikelihoods.Add("B", 'A', 'G', 0.0045827550780773500);
            natureLikelihoods.Add("B", 'A', 'H', 0.0001156909697740970);
            natureLikelihoods.Add("B", 'A', 'I', 0.0053556420816003900);
            natureLikelihoods.Add("B", 'A', 'K', 0.005066179248411180);
            natureLikelihoods.Add("B", 'A', 'L', 0.0033638631586241900);
            natureLikelihoods.Add("B", 'A', 'M', 0.0042695249722377400);
            natureLikelihoods.Add("B", 'A', 'N', 0.000982049958239194);
            natureLikelihoods.Add("B", 'A', 'O', 0.000000616044256619396);
            // Trace: a "B" ion for an A|P bond under any method other than ECD or ETD returns
            // 0.009945634111584590.
            natureLikelihoods.Add("B", 'A', 'P', 0.009945634111584590);
            natureLikelihoods.Add("B", 'A', 'Q', 0.0012493341112605000);
            natureLikelihoods.Add("B", 'A', 'R', 0.0001055434549767260);
            natureLikelihoods.Add("B", 'A', 'S', 0.0017976959707262800);
            natureLikelihoods.Add("B", 'A', 'T', 0.0069661633063669500);
            natureLikelihoods.Add("B", 'A', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'A', 'V', 0.0101706269065942000);
            natureLikelihoods.Add("B", 'A', 'W', 0.0017085440177169500);
            natureLikelihoods.Add("B", 'A', 'Y', 0.0039826456315479300);
            natureLikelihoods.Add("B", 'C', 'A', 0.000313994110631471);
            natureLikelihoods.Add("B", 'C', 'C', 0.00006074042579038480);
            natureLikelihoods.Add("B", 'C', 'D', 0.0000398346067129279);
            natureLikelihoods.Add("B", 'C', 'E', 0.000169759906807665);
            natureLikelihoods.Add("B", 'C', 'F', 0.000151405316620633);
            natureLikelihoods.Add("B", 'C', 'G', 0.000343183517385922);
            natureLikelihoods.Add("B", 'C', 'H', 0.0000268405937139329);
            natureLikelihoods.Add("B", 'C', 'I', 0.000321623066458626);
            natureLikelihoods.Add("B", 'C', 'K', 0.000337022787412032);
            natureLikelihoods.Add("B", 'C', 'L', 0.000320423933981427);
            natureLikelihoods.Add("B", 'C', 'M', 0.000985663082437276);
            natureLikelihoods.Add("B", 'C', 'N', 0.000105270360603620);
            natureLikelihoods.Add("B", 'C', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'C', 'P', 0.00128071263092636);
            natureLikelihoods.Add("B", 'C', 'Q', 0.00025389337297346);
            natureLikelihoods.Add("B", 'C', 'R', 0.00000616044256619396);
            natureLikelihoods.Add("B", 'C', 'S', 0.000343773620663439);
            natureLikelihoods.Add("B", 'C', 'T', 0.000116671262807323);
            natureLikelihoods.Add("B", 'C', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'C', 'V', 0.000204793387924526);
            natureLikelihoods.Add("B", 'C', 'W', 0.000378721668705937);
            natureLikelihoods.Add("B", 'C', 'Y', 0.000476376925084834);
            natureLikelihoods.Add("B", 'D', 'A', 0.00692266614884218);
            natureLikelihoods.Add("B", 'D', 'C', 0.0027590262449854200);
            natureLikelihoods.Add("B", 'D', 'D', 0.00316084440678384);
            natureLikelihoods.Add("B", 'D', 'E', 0.00377383682176384);
            // Trace: a "B" ion for a D|F bond under CID returns 0.0178351607454696, while the
            // reverse pair, F|D, returns 0.0005069489641859370.
            natureLikelihoods.Add("B", 'D', 'F', 0.0178351607454696);
            natureLikelihoods.Add("B", 'D', 'G', 0.00395487796197120);
            natureLikelihoods.Add("B", 'D', 'H', 0.00171108439147497);
            natureLikelihoods.Add("B", 'D', 'I', 0.00799479207030705);
            natureLikelihoods.Add("B", 'D', 'K', 0.00435277589679641);
            natureLikelihoods.Add("B", 'D', 'L', 0.00753140479372932);
            natureLikelihoods.Add("B", 'D', 'M', 0.00434388552074269);
            natureLikelihoods.Add("B", 'D', 'N', 0.00198906522061557);
            natureLikelihoods.Add("B", 'D', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'D', 'P', 0.00745676449821784);
            natureLikelihoods.Add("B", 'D', 'Q', 0.00579368353418346);
            natureLikelihoods.Add("B", 'D', 'R', 0.00106300747477718);
            natureLikelihoods.Add("B", 'D', 'S', 0.00280914060838886);
            natureLikelihoods.Add("B", 'D', 'T', 0.00312991917551971);
            natureLikelihoods.Add("B", 'D', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'D', 'V', 0.00445503269950109);
            natureLikelihoods.Add("B", 'D', 'W', 0.00397227001315656);
            natureLikelihoods.Add("B", 'D', 'Y', 0.00724986807993209);
            natureLikelihoods.Add("B", 'E', 'A', 0.00326607436322252);
            natureLikelihoods.Add("B", 'E', 'C', 0.0007771604166294460);
            natureLikelihoods.Add("B", 'E', 'D', 0.0012023366128889700);
            natureLikelihoods.Add("B", 'E', 'E', 0.00646388671816424);
            natureLikelihoods.Add("B", 'E', 'F', 0.00195190850551488);
            natureLikelihoods.Add("B", 'E', 'G', 0.00133819932151638);
            natureLikelihoods.Add("B", 'E', 'H', 0.0009691933346864030);
            natureLikelihoods.Add("B", 'E', 'I', 0.00295975225002760);
            natureLikelihoods.Add("B", 'E', 'K', 0.00228545869689898);
            natureLikelihoods.Add("B", 'E', 'L', 0.00339397522519417);
            natureLikelihoods.Add("B", 'E', 'M', 0.00416317162662166);
            natureLikelihoods.Add("B", 'E', 'N', 0.00265663577761564);
            natureLikelihoods.Add("B", 'E', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'E', 'P', 0.00494576887831165);
            natureLikelihoods.Add("B", 'E', 'Q', 0.00344700347823472);
            natureLikelihoods.Add("B", 'E', 'R', 0.000518763664628707);
            natureLikelihoods.Add("B", 'E', 'S', 0.00114361213376573);
            natureLikelihoods.Add("B", 'E', 'T', 0.0040821089437569200);
            natureLikelihoods.Add("B", 'E', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'E', 'V', 0.00813413366704138);
            natureLikelihoods.Add("B", 'E', 'W', 0.00315717738758212);
            natureLikelihoods.Add("B", 'E', 'Y', 0.0113985719244310);
            natureLikelihoods.Add("B", 'F', 'A', 0.00180224970480393);
            natureLikelihoods.Add("B", 'F', 'C', 0.00113740897329581);
            natureLikelihoods.Add("B", 'F', 'D', 0.0005069489641859370);
            natureLikelihoods.Add("B", 'F', 'E', 0.00216477384796702);
            // Trace: a "B" ion for an F|F bond returns 0.0199591357523751. The F row also holds
            // 0.0198603266096648 for F|Y.
            natureLikelihoods.Add("B", 'F', 'F', 0.0199591357523751);
            natureLikelihoods.Add("B", 'F', 'G', 0.00144489134969423);
            natureLikelihoods.Add("B", 'F', 'H', 0.00160663757133950);
            natureLikelihoods.Add("B", 'F', 'I', 0.0079163108989146400);
            natureLikelihoods.Add("B", 'F', 'K', 0.0044623400730136900);
            natureLikelihoods.Add("B", 'F', 'L', 0.0024767598652936100);
            natureLikelihoods.Add("B", 'F', 'M', 0.00108076693668847);
            natureLikelihoods.Add("B", 'F', 'N', 0.000298111212356429);
            natureLikelihoods.Add("B", 'F', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'F', 'P', 0.00161130649091715);
            natureLikelihoods.Add("B", 'F', 'Q', 0.00275490010921065);
            natureLikelihoods.Add("B", 'F', 'R', 0.000520829630050981);
            natureLikelihoods.Add("B", 'F', 'S', 0.0017507892266830800);
            natureLikelihoods.Add("B", 'F', 'T', 0.000964482061939523);
            natureLikelihoods.Add("B", 'F', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'F', 'V', 0.00261568474444011);
            natureLikelihoods.Add("B", 'F', 'W', 0.000325339680310956);
            natureLikelihoods.Add("B", 'F', 'Y', 0.0198603266096648);
            natureLikelihoods.Add("B", 'G', 'A', 0.0062078214903927500);
            natureLikelihoods.Add("B", 'G', 'C', 0.0001776558178180590);
            natureLikelihoods.Add("B", 'G', 'D', 0.0009074801832656770);
            natureLikelihoods.Add("B", 'G', 'E', 0.000658455341234797);
            natureLikelihoods.Add("B", 'G', 'F', 0.0015445813639184000);
            natureLikelihoods.Add("B", 'G', 'G', 0.0008001009218208210);
            natureLikelihoods.Add("B", 'G', 'H', 0.004866693020599990);
            natureLikelihoods.Add("B", 'G', 'I', 0.0035361203509463300);
            natureLikelihoods.Add("B", 'G', 'K', 0.0019810908193150300);
            natureLikelihoods.Add("B", 'G', 'L', 0.002953742140788620);
            natureLikelihoods.Add("B", 'G', 'M', 0.002486931318254750);
            natureLikelihoods.Add("B", 'G', 'N', 0.001464574501405020);
            natureLikelihoods.Add("B", 'G', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'G', 'P', 0.001992800110356780);
            natureLikelihoods.Add("B", 'G', 'Q', 0.0016886646889943000);
            natureLikelihoods.Add("B", 'G', 'R', 0.0000886107763592893);
            natureLikelihoods.Add("B", 'G', 'S', 0.0010004390371681200);
            natureLikelihoods.Add("B", 'G', 'T', 0.0018961357610831700);
            natureLikelihoods.Add("B", 'G', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'G', 'V', 0.0049255862282729000);
            natureLikelihoods.Add("B", 'G', 'W', 0.0021979439975912900);
            natureLikelihoods.Add("B", 'G', 'Y', 0.0013557682030164400);
            natureLikelihoods.Add("B", 'H', 'A', 0.00117700373871776);
            natureLikelihoods.Add("B", 'H', 'C', 0.0000469543402579806);
            natureLikelihoods.Add("B", 'H', 'D', 0.00107827574869458);
            natureLikelihoods.Add("B", 'H', 'E', 0.000298880292368104);
            natureLikelihoods.Add("B", 'H', 'F', 0.000976554870665073);
            natureLikelihoods.Add("B", 'H', 'G', 0.000201016083402631);
            natureLikelihoods.Add("B", 'H', 'H', 0.000315072269701863);
            natureLikelihoods.Add("B", 'H', 'I', 0.00324610821779790);
            natureLikelihoods.Add("B", 'H', 'K', 0.000275694148732899);
            natureLikelihoods.Add("B", 'H', 'L', 0.000622608207134511);
            natureLikelihoods.Add("B", 'H', 'M', 0.0000297428728640899);
            natureLikelihoods.Add("B", 'H', 'N', 0.000300567099394888);
            natureLikelihoods.Add("B", 'H', 'O', 0.000000616044256619396);
            // Trace: a "B" ion for an H|P bond returns 0.00777877313262178, against
            // 0.0000297428728640899 for H|M in the same row.
            natureLikelihoods.Add("B", 'H', 'P', 0.00777877313262178);
            natureLikelihoods.Add("B", 'H', 'Q', 0.000362298916014583);
            natureLikelihoods.Add("B", 'H', 'R', 0.000178597446056521);
            natureLikelihoods.Add("B", 'H', 'S', 0.00041377846301090400);
            natureLikelihoods.Add("B", 'H', 'T', 0.0000791020552896090);
            natureLikelihoods.Add("B", 'H', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'H', 'V', 0.00134742515474336);
            natureLikelihoods.Add("B", 'H', 'W', 0.00201739860531287);
            natureLikelihoods.Add("B", 'H', 'Y', 0.0009601192999300340);
            natureLikelihoods.Add("B", 'I', 'A', 0.0054971087377199800);
            natureLikelihoods.Add("B", 'I', 'C', 0.0007636359084137650);
            natureLikelihoods.Add("B", 'I', 'D', 0.00325130920348349);
            natureLikelihoods.Add("B", 'I', 'E', 0.00182561351923357);
            natureLikelihoods.Add("B", 'I', 'F', 0.00264906922928321);
            natureLikelihoods.Add("B", 'I', 'G', 0.00648721180313889);
            natureLikelihoods.Add("B", 'I', 'H', 0.00122043534009980);
            natureLikelihoods.Add("B", 'I', 'I', 0.00234649307933054);
            natureLikelihoods.Add("B", 'I', 'K', 0.00232561570474605);
            natureLikelihoods.Add("B", 'I', 'L', 0.00341631098792338);
            natureLikelihoods.Add("B", 'I', 'M', 0.00194460187021819);
            natureLikelihoods.Add("B", 'I', 'N', 0.0064172996729707800);
            natureLikelihoods.Add("B", 'I', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'I', 'P', 0.00221170856594447);
            natureLikelihoods.Add("B", 'I', 'Q', 0.00159856559281145);
            natureLikelihoods.Add("B", 'I', 'R', 0.000198853325508988);
            natureLikelihoods.Add("B", 'I', 'S', 0.0018407909489348700);
            natureLikelihoods.Add("B", 'I', 'T', 0.00437337013323051);
            natureLikelihoods.Add("B", 'I', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'I', 'V', 0.00401981851643033);
            natureLikelihoods.Add("B", 'I', 'W', 0.000672216764051916);
            natureLikelihoods.Add("B", 'I', 'Y', 0.0061704054410521);
            natureLikelihoods.Add("B", 'K', 'A', 0.00666375106850046);
            natureLikelihoods.Add("B", 'K', 'C', 0.00115237313636985);
            natureLikelihoods.Add("B", 'K', 'D', 0.00114405093513729);
            natureLikelihoods.Add("B", 'K', 'E', 0.00134315821904996);
            natureLikelihoods.Add("B", 'K', 'F', 0.00100616182313585);
            natureLikelihoods.Add("B", 'K', 'G', 0.00554988397484896);
            natureLikelihoods.Add("B", 'K', 'H', 0.0015061365729791600);
            natureLikelihoods.Add("B", 'K', 'I', 0.00388344987137206);
            natureLikelihoods.Add("B", 'K', 'K', 0.00237721324952115);
            natureLikelihoods.Add("B", 'K', 'L', 0.00228551601865475);
            natureLikelihoods.Add("B", 'K', 'M', 0.00272007479475268);
            natureLikelihoods.Add("B", 'K', 'N', 0.0012916248158832900);
            natureLikelihoods.Add("B", 'K', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'K', 'P', 0.00732928224625255);
            natureLikelihoods.Add("B", 'K', 'Q', 0.00507273739019834);
            natureLikelihoods.Add("B", 'K', 'R', 0.000330303174527628);
            natureLikelihoods.Add("B", 'K', 'S', 0.00110129420350688);
            natureLikelihoods.Add("B", 'K', 'T', 0.0029982326860072100);
            natureLikelihoods.Add("B", 'K', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'K', 'V', 0.00655260756162759);
            natureLikelihoods.Add("B", 'K', 'W', 0.0029556042328695300);
            natureLikelihoods.Add("B", 'K', 'Y', 0.00672091141106021);
            natureLikelihoods.Add("B", 'L', 'A', 0.0035098295952298000);
            natureLikelihoods.Add("B", 'L', 'C', 0.0005432024007765120);
            natureLikelihoods.Add("B", 'L', 'D', 0.00205024470662627);
            natureLikelihoods.Add("B", 'L', 'E', 0.00269841846733633);
            natureLikelihoods.Add("B", 'L', 'F', 0.00574456564090371);
            natureLikelihoods.Add("B", 'L', 'G', 0.0015412336606315000);
            natureLikelihoods.Add("B", 'L', 'H', 0.0002333911105993790);
            natureLikelihoods.Add("B", 'L', 'I', 0.00629171497067993);
            natureLikelihoods.Add("B", 'L', 'K', 0.0014186531117861500);
            natureLikelihoods.Add("B", 'L', 'L', 0.0017606645721048400);
            natureLikelihoods.Add("B", 'L', 'M', 0.0017181225230243500);
            natureLikelihoods.Add("B", 'L', 'N', 0.00224476321949463);
            natureLikelihoods.Add("B", 'L', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'L', 'P', 0.00310552455239430);
            natureLikelihoods.Add("B", 'L', 'Q', 0.00172867635396459);
            natureLikelihoods.Add("B", 'L', 'R', 0.000197035653662721);
            natureLikelihoods.Add("B", 'L', 'S', 0.00122567887957600);
            natureLikelihoods.Add("B", 'L', 'T', 0.0017083128858861300);
            natureLikelihoods.Add("B", 'L', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'L', 'V', 0.00436207627169367);
            natureLikelihoods.Add("B", 'L', 'W', 0.000488744771840782);
            natureLikelihoods.Add("B", 'L', 'Y', 0.00251149368730795);
            natureLikelihoods.Add("B", 'M', 'A', 0.00449490570355457);
            natureLikelihoods.Add("B", 'M', 'C', 0.000439234633650863);
            natureLikelihoods.Add("B", 'M', 'D', 0.00129709826565409);
            natureLikelihoods.Add("B", 'M', 'E', 0.0021579141923064000);
            natureLikelihoods.Add("B", 'M', 'F', 0.00164006937990468);
            natureLikelihoods.Add("B", 'M', 'G', 0.00214423245230177);
            natureLikelihoods.Add("B", 'M', 'H', 0.0000656028078001739);
            natureLikelihoods.Add("B", 'M', 'I', 0.00188955777080633);
            natureLikelihoods.Add("B", 'M', 'K', 0.000575711674650241);
            natureLikelihoods.Add("B", 'M', 'L', 0.00108958791324732);
            natureLikelihoods.Add("B", 'M', 'M', 0.000629866704458669);
            natureLikelihoods.Add("B", 'M', 'N', 0.00165292968311362);
            natureLikelihoods.Add("B", 'M', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'M', 'P', 0.00694395112595013);
            natureLikelihoods.Add("B", 'M', 'Q', 0.000853121575889410);
            natureLikelihoods.Add("B", 'M', 'R', 0.0000673852285161452);
            natureLikelihoods.Add("B", 'M', 'S', 0.000390332535928854);
            natureLikelihoods.Add("B", 'M', 'T', 0.000625282129302994);
            natureLikelihoods.Add("B", 'M', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'M', 'V', 0.00173321995865265);
            natureLikelihoods.Add("B", 'M', 'W', 0.00101657804191429);
            natureLikelihoods.Add("B", 'M', 'Y', 0.000376811782514634);
            natureLikelihoods.Add("B", 'N', 'A', 0.00218968660687888);
            natureLikelihoods.Add("B", 'N', 'C', 0.000883116109923149);
            natureLikelihoods.Add("B", 'N', 'D', 0.00390779694542285);
            natureLikelihoods.Add("B", 'N', 'E', 0.00112822248547414);
            natureLikelihoods.Add("B", 'N', 'F', 0.00642637080159525);
            natureLikelihoods.Add("B", 'N', 'G', 0.0013721869417045700);
            natureLikelihoods.Add("B", 'N', 'H', 0.0003320125640543980);
            natureLikelihoods.Add("B", 'N', 'I', 0.00212377847542471);
            natureLikelihoods.Add("B", 'N', 'K', 0.0007269939040686210);
            natureLikelihoods.Add("B", 'N', 'L', 0.00261292763312572);
            natureLikelihoods.Add("B", 'N', 'M', 0.000712852065501499);
            natureLikelihoods.Add("B", 'N', 'N', 0.000450878092085549);
            natureLikelihoods.Add("B", 'N', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'N', 'P', 0.00406788311854026);
            natureLikelihoods.Add("B", 'N', 'Q', 0.0008926236175731680);
            natureLikelihoods.Add("B", 'N', 'R', 0.000120174252666366);
            natureLikelihoods.Add("B", 'N', 'S', 0.000383187491755187);
            natureLikelihoods.Add("B", 'N', 'T', 0.00146391248837539);
            natureLikelihoods.Add("B", 'N', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'N', 'V', 0.00153036576390217);
            natureLikelihoods.Add("B", 'N', 'W', 0.00825821459726665);
            natureLikelihoods.Add("B", 'N', 'Y', 0.00558549730524253);
            // The O row of the "B" block is entirely the "B" floor, so under CID any "B" lookup
            // with O on the N side returns that value.
            natureLikelihoods.Add("B", 'O', 'A', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'C', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'D', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'E', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'F', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'G', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'H', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'I', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'K', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'L', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'M', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'N', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'P', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'Q', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'R', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'S', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'T', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'V', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'W', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'O', 'Y', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'P', 'A', 0.000467317056384315);
            natureLikelihoods.Add("B", 'P', 'C', 0.0000152577181167093);
            natureLikelihoods.Add("B", 'P', 'D', 0.000142172147382696);
            natureLikelihoods.Add("B", 'P', 'E', 0.000241456361406067);
            // Trace: a "B" ion for a P|F bond returns 0.00346174573589128. Most other entries in
            // the P row are below 0.001.
            natureLikelihoods.Add("B", 'P', 'F', 0.00346174573589128);
            natureLikelihoods.Add("B", 'P', 'G', 0.000107235730945551);
            natureLikelihoods.Add("B", 'P', 'H', 0.000183034417791922);
            natureLikelihoods.Add("B", 'P', 'I', 0.000258725936466612);
            natureLikelihoods.Add("B", 'P', 'K', 0.000866897256153561);
            natureLikelihoods.Add("B", 'P', 'L', 0.000355465578979347);
            natureLikelihoods.Add("B", 'P', 'M', 0.0000746328994259486);
            natureLikelihoods.Add("B", 'P', 'N', 0.0000854976407994742);
            natureLikelihoods.Add("B", 'P', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'P', 'P', 0.00129967422232608);
            natureLikelihoods.Add("B", 'P', 'Q', 0.000185039903982033);
            natureLikelihoods.Add("B", 'P', 'R', 0.000184907010996475);
            natureLikelihoods.Add("B", 'P', 'S', 0.000105726288650601);
            natureLikelihoods.Add("B", 'P', 'T', 0.000204783969079776);
            natureLikelihoods.Add("B", 'P', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'P', 'V', 0.00270196401416834);
            natureLikelihoods.Add("B", 'P', 'W', 0.000138731778114528);
            natureLikelihoods.Add("B", 'P', 'Y', 0.000131318509463289);
            natureLikelihoods.Add("B", 'Q', 'A', 0.00178674983934925);
            natureLikelihoods.Add("B", 'Q', 'C', 0.0014220374220374200);
            natureLikelihoods.Add("B", 'Q', 'D', 0.00167973396908965);
            natureLikelihoods.Add("B", 'Q', 'E', 0.00205463583133241);
            natureLikelihoods.Add("B", 'Q', 'F', 0.00289415127275517);
            natureLikelihoods.Add("B", 'Q', 'G', 0.00113744960117501);
            natureLikelihoods.Add("B", 'Q', 'H', 0.0004265074372234370);
            natureLikelihoods.Add("B", 'Q', 'I', 0.00748848468863917);
            natureLikelihoods.Add("B", 'Q', 'K', 0.00234906502381070);
            natureLikelihoods.Add("B", 'Q', 'L', 0.00267417637018524);
            natureLikelihoods.Add("B", 'Q', 'M', 0.000637405603728045);
            natureLikelihoods.Add("B", 'Q', 'N', 0.00146716284825214);
            natureLikelihoods.Add("B", 'Q', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'Q', 'P', 0.00194981810548996);
            natureLikelihoods.Add("B", 'Q', 'Q', 0.0032879412291704400);
            natureLikelihoods.Add("B", 'Q', 'R', 0.0000569107794189927);
            natureLikelihoods.Add("B", 'Q', 'S', 0.000922361118543866);
            natureLikelihoods.Add("B", 'Q', 'T', 0.0016096846530535400);
            natureLikelihoods.Add("B", 'Q', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'Q', 'V', 0.00148683774214597);
            natureLikelihoods.Add("B", 'Q', 'W', 0.00730513135734741);
            natureLikelihoods.Add("B", 'Q', 'Y', 0.00479914681834341);
            natureLikelihoods.Add("B", 'R', 'A', 0.000759067964353589);
            natureLikelihoods.Add("B", 'R', 'C', 0.000108094651607662);
            natureLikelihoods.Add("B", 'R', 'D', 0.000138790943328282);
            natureLikelihoods.Add("B", 'R', 'E', 0.000315339605372566);
            natureLikelihoods.Add("B", 'R', 'F', 0.000218567095619521);
            natureLikelihoods.Add("B", 'R', 'G', 0.000509935251961352);
            natureLikelihoods.Add("B", 'R', 'H', 0.000542910141228072);
            natureLikelihoods.Add("B", 'R', 'I', 0.000613707742191842);
            natureLikelihoods.Add("B", 'R', 'K', 0.000782566450308343);
            natureLikelihoods.Add("B", 'R', 'L', 0.000267088336809026);
            natureLikelihoods.Add("B", 'R', 'M', 0.000424367855114286);
            natureLikelihoods.Add("B", 'R', 'N', 0.000271642975348400);
            natureLikelihoods.Add("B", 'R', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'R', 'P', 0.000949271926343286);
            natureLikelihoods.Add("B", 'R', 'Q', 0.000213556097303924);
            // Trace: a "B" ion for an R|R bond returns 0.000822649279683305. The R row stays below
            // 0.001 for every C-side residue.
            natureLikelihoods.Add("B", 'R', 'R', 0.000822649279683305);
            natureLikelihoods.Add("B", 'R', 'S', 0.000554537158738636);
            natureLikelihoods.Add("B", 'R', 'T', 0.000234863242829518);
            natureLikelihoods.Add("B", 'R', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'R', 'V', 0.000712806965657943);
            natureLikelihoods.Add("B", 'R', 'W', 0.0000167660520977126);
            natureLikelihoods.Add("B", 'R', 'Y', 0.000209978525907454);
            natureLikelihoods.Add("B", 'S', 'A', 0.0012878028056479900);
            natureLikelihoods.Add("B", 'S', 'C', 0.000529292920599607);
            natureLikelihoods.Add("B", 'S', 'D', 0.000163538307470393);
            natureLikelihoods.Add("B", 'S', 'E', 0.000320115163222875);
            natureLikelihoods.Add("B", 'S', 'F', 0.00161678069116131);
            natureLikelihoods.Add("B", 'S', 'G', 0.00108579863601456);
            natureLikelihoods.Add("B", 'S', 'H', 0.000824367231668466);
            natureLikelihoods.Add("B", 'S', 'I', 0.000841669343871987);
            natureLikelihoods.Add("B", 'S', 'K', 0.000713830872967181);
            natureLikelihoods.Add("B", 'S', 'L', 0.00110303303897445);
            natureLikelihoods.Add("B", 'S', 'M', 0.000410815383456051);
            natureLikelihoods.Add("B", 'S', 'N', 0.000349605482651974);
            natureLikelihoods.Add("B", 'S', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'S', 'P', 0.00132317096256608);
            natureLikelihoods.Add("B", 'S', 'Q', 0.00116949532005483);
            natureLikelihoods.Add("B", 'S', 'R', 0.000153536565514977);
            natureLikelihoods.Add("B", 'S', 'S', 0.000698207318924436);
            natureLikelihoods.Add("B", 'S', 'T', 0.000988015691921459);
            natureLikelihoods.Add("B", 'S', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'S', 'V', 0.00114779995148474);
            natureLikelihoods.Add("B", 'S', 'W', 0.00245480836054671);
            // Equal to the "Y" block's S|Y entry. The same literal appears for this pair under
            // both CID ion keys.
            natureLikelihoods.Add("B", 'S', 'Y', 0.00102298115182888);
            natureLikelihoods.Add("B", 'T', 'A', 0.00373166679657293);
            natureLikelihoods.Add("B", 'T', 'C', 0.000304609647757437);
            natureLikelihoods.Add("B", 'T', 'D', 0.000400848486404674);
            natureLikelihoods.Add("B", 'T', 'E', 0.00162200358114869);
            natureLikelihoods.Add("B", 'T', 'F', 0.00340888237224106);
            natureLikelihoods.Add("B", 'T', 'G', 0.00195695257154071);
            natureLikelihoods.Add("B", 'T', 'H', 0.000117684086648330);
            natureLikelihoods.Add("B", 'T', 'I', 0.00236696316493540);
            natureLikelihoods.Add("B", 'T', 'K', 0.00140284309533989);
            natureLikelihoods.Add("B", 'T', 'L', 0.00164193544477343);
            natureLikelihoods.Add("B", 'T', 'M', 0.000812201371566835);
            natureLikelihoods.Add("B", 'T', 'N', 0.000325486366827057);
            natureLikelihoods.Add("B", 'T', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'T', 'P', 0.00253260824269700);
            natureLikelihoods.Add("B", 'T', 'Q', 0.00126884621364041);
            natureLikelihoods.Add("B", 'T', 'R', 0.000116297522983904);
            natureLikelihoods.Add("B", 'T', 'S', 0.000442037975827589);
            natureLikelihoods.Add("B", 'T', 'T', 0.00084486633475773);
            natureLikelihoods.Add("B", 'T', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'T', 'V', 0.00703702606927458);
            natureLikelihoods.Add("B", 'T', 'W', 0.0059167336749757000);
            natureLikelihoods.Add("B", 'T', 'Y', 0.000617790811339198);
            // The U row of the "B" block is all floor, like the O row.
            natureLikelihoods.Add("B", 'U', 'A', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'C', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'D', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'E', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'F', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'G', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'H', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'I', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'K', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'L', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'M', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'N', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'P', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'Q', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'R', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'S', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'T', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'V', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'W', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'U', 'Y', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'V', 'A', 0.00631087401675948);
            natureLikelihoods.Add("B", 'V', 'C', 0.00176291292528215);
            natureLikelihoods.Add("B", 'V', 'D', 0.00533855243450855);
            natureLikelihoods.Add("B", 'V', 'E', 0.00353574215609411);
            natureLikelihoods.Add("B", 'V', 'F', 0.00589497332559576);
            natureLikelihoods.Add("B", 'V', 'G', 0.00556175698148576);
            natureLikelihoods.Add("B", 'V', 'H', 0.00101033434366768);
            natureLikelihoods.Add("B", 'V', 'I', 0.0051951322795741700);
            natureLikelihoods.Add("B", 'V', 'K', 0.00294129337414047);
            natureLikelihoods.Add("B", 'V', 'L', 0.0067469429258266200);
            natureLikelihoods.Add("B", 'V', 'M', 0.0120614794638973000);
            natureLikelihoods.Add("B", 'V', 'N', 0.00142574644173726);
            natureLikelihoods.Add("B", 'V', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'V', 'P', 0.00593992230664778);
            natureLikelihoods.Add("B", 'V', 'Q', 0.00304947393510164);
            natureLikelihoods.Add("B", 'V', 'R', 0.0000939840590219891);
            natureLikelihoods.Add("B", 'V', 'S', 0.000582044050850883);
            natureLikelihoods.Add("B", 'V', 'T', 0.00283571158174193);
            natureLikelihoods.Add("B", 'V', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'V', 'V', 0.012578397714776);
            natureLikelihoods.Add("B", 'V', 'W', 0.00160901451643818);
            // Trace: a "B" ion for a V|Y bond returns 0.0149609250623708. V|M is
            // 0.0120614794638973000 and V|V is 0.012578397714776.
            natureLikelihoods.Add("B", 'V', 'Y', 0.0149609250623708);
            natureLikelihoods.Add("B", 'W', 'A', 0.000162802669963787);
            natureLikelihoods.Add("B", 'W', 'C', 0.00124147421323441);
            natureLikelihoods.Add("B", 'W', 'D', 0.0000253167761617236);
            natureLikelihoods.Add("B", 'W', 'E', 0.000737674068498306);
            natureLikelihoods.Add("B", 'W', 'F', 0.00035522132021036);
            natureLikelihoods.Add("B", 'W', 'G', 0.000272135200457556);
            natureLikelihoods.Add("B", 'W', 'H', 0.000137246094724759);
            natureLikelihoods.Add("B", 'W', 'I', 0.0004459188292603830);
            natureLikelihoods.Add("B", 'W', 'K', 0.00133041164501487);
            natureLikelihoods.Add("B", 'W', 'L', 0.00195369767377261);
            natureLikelihoods.Add("B", 'W', 'M', 0.00265573312211713);
            natureLikelihoods.Add("B", 'W', 'N', 0.000690699466036182);
            natureLikelihoods.Add("B", 'W', 'O', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'W', 'P', 0.00116603323194711);
            natureLikelihoods.Add("B", 'W', 'Q', 0.0005175904641568600);
            natureLikelihoods.Add("B", 'W', 'R', 0.0000202967383141529);
            natureLikelihoods.Add("B", 'W', 'S', 0.0022430600060714400);
            natureLikelihoods.Add("B", 'W', 'T', 0.000705325817965135);
            natureLikelihoods.Add("B", 'W', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'W', 'V', 0.00622083196690295);
            natureLikelihoods.Add("B", 'W', 'W', 0.000614979134636503);
            natureLikelihoods.Add("B", 'W', 'Y', 0.00380661533829412);
            natureLikelihoods.Add("B", 'Y', 'A', 0.00198086762001757);
            natureLikelihoods.Add("B", 'Y', 'C', 0.00103280956680459);
            natureLikelihoods.Add("B", 'Y', 'D', 0.0040666839792998);
            natureLikelihoods.Add("B", 'Y', 'E', 0.000416456259015674);
            natureLikelihoods.Add("B", 'Y', 'F', 0.00204488592312719);
            natureLikelihoods.Add("B", 'Y', 'G', 0.00085327418294796);
            natureLikelihoods.Add("B", 'Y', 'H', 0.0004626730086722980);
            natureLikelihoods.Add("B", 'Y', 'I', 0.0019430675376432900);
            natureLikelihoods.Add("B", 'Y', 'K', 0.00107917883277459);
            natureLikelihoods.Add("B", 'Y', 'L', 0.00791894914728429);
            natureLikelihoods.Add("B", 'Y', 'M', 0.0148296617828795);
            natureLikelihoods.Add("B", 'Y', 'N', 0.00343929744028901);
            natureLikelihoods.Add("B", 'Y', 'O', 0.000000616044256619396);
            // Trace: a "B" ion for a Y|P bond returns 0.0165961761433782, and Y|M returns
            // 0.0148296617828795.
            natureLikelihoods.Add("B", 'Y', 'P', 0.0165961761433782);
            natureLikelihoods.Add("B", 'Y', 'Q', 0.000591335412151638);
            natureLikelihoods.Add("B", 'Y', 'R', 0.000206971489677297);
            natureLikelihoods.Add("B", 'Y', 'S', 0.00127475959426507);
            natureLikelihoods.Add("B", 'Y', 'T', 0.00127920511682047);
            natureLikelihoods.Add("B", 'Y', 'U', 0.000000616044256619396);
            natureLikelihoods.Add("B", 'Y', 'V', 0.00803895627516682);
            natureLikelihoods.Add("B", 'Y', 'W', 0.000351693232741505);
            // This is the last "B" entry (Y|Y). The "Y" block follows with the same residue order.
            natureLikelihoods.Add("B", 'Y', 'Y', 0.00114943529637144);
            // This starts the "Y" block, in the same ordering. Its floor for O and U pairs is
            // 0.000000320882040553072, about half the "B" floor that the CID fallback returns.
            natureLikelihoods.Add("Y", 'A', 'A', 0.00185963931002455);
            // Trace: a "Y" ion for an A|C bond returns 0.00248546458668416, against
            // 0.0014704581062581700 for a "B" ion on the same pair.
            natureLikelihoods.Add("Y", 'A', 'C', 0.00248546458668416);
            natureLikelihoods.Add("Y", 'A', 'D', 0.00231468086337596);
            natureLikelihoods.Add("Y", 'A', 'E', 0.0024279016797158300);
            natureLikelihoods.Add("Y", 'A', 'F', 0.000895514034384008);
            natureLikelihoods.Add("Y", 'A', 'G', 0.00290912709802739);
            natureLikelihoods.Add("Y", 'A', 'H', 0.00118310387957661);
            natureLikelihoods.Add("Y", 'A', 'I', 0.00517984273330558);
            natureLikelihoods.Add("Y", 'A', 'K', 0.00211022497889402);
            natureLikelihoods.Add("Y", 'A', 'L', 0.00136720103485713);
            natureLikelihoods.Add("Y", 'A', 'M', 0.010465739188813200);
            natureLikelihoods.Add("Y", 'A', 'N', 0.00132939881806656);
            natureLikelihoods.Add("Y", 'A', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'A', 'P', 0.00246817417726954);
            natureLikelihoods.Add("Y", 'A', 'Q', 0.00103688389437102);
            natureLikelihoods.Add("Y", 'A', 'R', 0.000128997556082665);
            natureLikelihoods.Add("Y", 'A', 'S', 0.00197439258323356);
            natureLikelihoods.Add("Y", 'A', 'T', 0.00093661165670718);
            natureLikelihoods.Add("Y", 'A', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'A', 'V', 0.00608693928072715);
            natureLikelihoods.Add("Y", 'A', 'W', 0.000916990713306314);
            natureLikelihoods.Add("Y", 'A', 'Y', 0.00573271583210400);
            // The ion key changes C|A more than thirtyfold: 0.0103565284388952 here against
            // 0.000313994110631471 in the "B" block.
            natureLikelihoods.Add("Y", 'C', 'A', 0.0103565284388952);
            natureLikelihoods.Add("Y", 'C', 'C', 0.000602342555754649);
            natureLikelihoods.Add("Y", 'C', 'D', 0.000187222651550761);
            natureLikelihoods.Add("Y", 'C', 'E', 0.000213663330982061);
            natureLikelihoods.Add("Y", 'C', 'F', 0.000591857146789749);
            natureLikelihoods.Add("Y", 'C', 'G', 0.00039220973415534);
            natureLikelihoods.Add("Y", 'C', 'H', 0.0055492927503556400);
            natureLikelihoods.Add("Y", 'C', 'I', 0.0021122812202553000);
            natureLikelihoods.Add("Y", 'C', 'K', 0.000760803916138053);
            natureLikelihoods.Add("Y", 'C', 'L', 0.000610866681157574);
            natureLikelihoods.Add("Y", 'C', 'M', 0.000597371565113501);
            natureLikelihoods.Add("Y", 'C', 'N', 0.0034370772737082000);
            // Written with a trailing zero, this literal parses to the same double as the "Y"
            // floor used in the A row.
            natureLikelihoods.Add("Y", 'C', 'O', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'C', 'P', 0.0127065183106557000);
            natureLikelihoods.Add("Y", 'C', 'Q', 0.00033988951543221200);
            natureLikelihoods.Add("Y", 'C', 'R', 0.0000123208851323879);
            natureLikelihoods.Add("Y", 'C', 'S', 0.000661103116660460);
            natureLikelihoods.Add("Y", 'C', 'T', 0.00428148179574751);
            natureLikelihoods.Add("Y", 'C', 'U', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'C', 'V', 0.0004065301581188350);
            natureLikelihoods.Add("Y", 'C', 'W', 0.0000145662180271514);
            natureLikelihoods.Add("Y", 'C', 'Y', 0.000626468285043070);
            natureLikelihoods.Add("Y", 'D', 'A', 0.00181885852064016);
            natureLikelihoods.Add("Y", 'D', 'C', 0.00115194380447566);
            natureLikelihoods.Add("Y", 'D', 'D', 0.00375495721429539);
            natureLikelihoods.Add("Y", 'D', 'E', 0.00347039242440947);
            natureLikelihoods.Add("Y", 'D', 'F', 0.00293340204021261);
            natureLikelihoods.Add("Y", 'D', 'G', 0.00510114354385539);
            natureLikelihoods.Add("Y", 'D', 'H', 0.000769657650991636);
            natureLikelihoods.Add("Y", 'D', 'I', 0.0120526372893966);
            natureLikelihoods.Add("Y", 'D', 'K', 0.00481777915921983);
            natureLikelihoods.Add("Y", 'D', 'L', 0.00154982732655542);
            natureLikelihoods.Add("Y", 'D', 'M', 0.0015635099172748000);
            natureLikelihoods.Add("Y", 'D', 'N', 0.0035108321769394400);
            natureLikelihoods.Add("Y", 'D', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'D', 'P', 0.00296885196694038);
            natureLikelihoods.Add("Y", 'D', 'Q', 0.00242042355586871);
            natureLikelihoods.Add("Y", 'D', 'R', 0.000441121122147383);
            natureLikelihoods.Add("Y", 'D', 'S', 0.00281544721013957);
            natureLikelihoods.Add("Y", 'D', 'T', 0.006258426569724350);
            natureLikelihoods.Add("Y", 'D', 'U', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'D', 'V', 0.00369545815878156);
            natureLikelihoods.Add("Y", 'D', 'W', 0.0044276895051108200);
            natureLikelihoods.Add("Y", 'D', 'Y', 0.0047516716248218800);
            natureLikelihoods.Add("Y", 'E', 'A', 0.0045228742257036000);
            natureLikelihoods.Add("Y", 'E', 'C', 0.000473442552659318);
            natureLikelihoods.Add("Y", 'E', 'D', 0.00648547325435577);
            natureLikelihoods.Add("Y", 'E', 'E', 0.00465651088188510);
            natureLikelihoods.Add("Y", 'E', 'F', 0.00578379588987574);
            natureLikelihoods.Add("Y", 'E', 'G', 0.0054056313193841000);
            natureLikelihoods.Add("Y", 'E', 'H', 0.00504892715998987);
            natureLikelihoods.Add("Y", 'E', 'I', 0.0011411373025234000);
            natureLikelihoods.Add("Y", 'E', 'K', 0.00180282868798944);
            natureLikelihoods.Add("Y", 'E', 'L', 0.0015613168447391500);
            natureLikelihoods.Add("Y", 'E', 'M', 0.000614955512214200);
            natureLikelihoods.Add("Y", 'E', 'N', 0.00321401112790084);
            natureLikelihoods.Add("Y", 'E', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'E', 'P', 0.00376859564418548);
            natureLikelihoods.Add("Y", 'E', 'Q', 0.00067552014472787800);
            natureLikelihoods.Add("Y", 'E', 'R', 0.000374947995226689);
            natureLikelihoods.Add("Y", 'E', 'S', 0.00273947709462400);
            natureLikelihoods.Add("Y", 'E', 'T', 0.0028818563906155300);
            natureLikelihoods.Add("Y", 'E', 'U', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'E', 'V', 0.00161109579259196);
            natureLikelihoods.Add("Y", 'E', 'W', 0.000532407653892432);
            natureLikelihoods.Add("Y", 'E', 'Y', 0.00784284557280045);
            natureLikelihoods.Add("Y", 'F', 'A', 0.00267381705573938);
            natureLikelihoods.Add("Y", 'F', 'C', 0.000172197374443191);
            natureLikelihoods.Add("Y", 'F', 'D', 0.00155405315658746);
            natureLikelihoods.Add("Y", 'F', 'E', 0.008685177004494190);
            natureLikelihoods.Add("Y", 'F', 'F', 0.00242736512037186);
            natureLikelihoods.Add("Y", 'F', 'G', 0.00388696123650139);
            natureLikelihoods.Add("Y", 'F', 'H', 0.000191837321950986);
            natureLikelihoods.Add("Y", 'F', 'I', 0.00231518691637562);
            natureLikelihoods.Add("Y", 'F', 'K', 0.000322897680253660);
            natureLikelihoods.Add("Y", 'F', 'L', 0.0041436984028470200);
            natureLikelihoods.Add("Y", 'F', 'M', 0.00163134631952976);
            natureLikelihoods.Add("Y", 'F', 'N', 0.00076496462038630700);
            natureLikelihoods.Add("Y", 'F', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'F', 'P', 0.0040343237704918000);
            natureLikelihoods.Add("Y", 'F', 'Q', 0.0029252851383198000);
            natureLikelihoods.Add("Y", 'F', 'R', 0.0000657702945798167);
            natureLikelihoods.Add("Y", 'F', 'S', 0.00251526871871567);
            natureLikelihoods.Add("Y", 'F', 'T', 0.00085628097955559200);
            natureLikelihoods.Add("Y", 'F', 'U', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'F', 'V', 0.00327740928599298);
            natureLikelihoods.Add("Y", 'F', 'W', 0.000573625225811423);
            natureLikelihoods.Add("Y", 'F', 'Y', 0.0008031385199115560);
            natureLikelihoods.Add("Y", 'G', 'A', 0.00033827691297795);
            natureLikelihoods.Add("Y", 'G', 'C', 0.000546633285594026);
            natureLikelihoods.Add("Y", 'G', 'D', 0.000786626698692840);
            natureLikelihoods.Add("Y", 'G', 'E', 0.000510496552792625);
            // This literal has more significant digits than a double can hold, so the stored value
            // is the nearest double.
            natureLikelihoods.Add("Y", 'G', 'F', 0.00026529069227606199);
            natureLikelihoods.Add("Y", 'G', 'G', 0.00174453823152693);
            natureLikelihoods.Add("Y", 'G', 'H', 0.000147142794395397);
            natureLikelihoods.Add("Y", 'G', 'I', 0.000423036357946709);
            natureLikelihoods.Add("Y", 'G', 'K', 0.000226560918166347);
            natureLikelihoods.Add("Y", 'G', 'L', 0.00273462017023245);
            natureLikelihoods.Add("Y", 'G', 'M', 0.000504632265410693);
            natureLikelihoods.Add("Y", 'G', 'N', 0.00028820944003552600);
            natureLikelihoods.Add("Y", 'G', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'G', 'P', 0.001863012235659180);
            natureLikelihoods.Add("Y", 'G', 'Q', 0.0004287345285353280);
            natureLikelihoods.Add("Y", 'G', 'R', 0.0002666378815902250);
            natureLikelihoods.Add("Y", 'G', 'S', 0.00055463799110365600);
            natureLikelihoods.Add("Y", 'G', 'T', 0.0002815304817340790);
            natureLikelihoods.Add("Y", 'G', 'U', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'G', 'V', 0.000566113187305574);
            natureLikelihoods.Add("Y", 'G', 'W', 0.0002709793969633100);
            natureLikelihoods.Add("Y", 'G', 'Y', 0.0023477479808804800);
            natureLikelihoods.Add("Y", 'H', 'A', 0.01015034596776560);
            // H|C holds the "Y" floor even though neither residue is O or U. W|C further down does
            // the same.
            natureLikelihoods.Add("Y", 'H', 'C', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'H', 'D', 0.0019196843657087100);
            natureLikelihoods.Add("Y", 'H', 'E', 0.000257571634073325);
            natureLikelihoods.Add("Y", 'H', 'F', 0.000230466949476957);
            natureLikelihoods.Add("Y", 'H', 'G', 0.00091832610733412500);
            // Trace: a "Y" ion for an H|H bond returns 0.0143554802882911, while the "B" block's
            // H|H is 0.000315072269701863.
            natureLikelihoods.Add("Y", 'H', 'H', 0.0143554802882911000);
            natureLikelihoods.Add("Y", 'H', 'I', 0.0032354652400346300);
            natureLikelihoods.Add("Y", 'H', 'K', 0.00147400831995807);
            natureLikelihoods.Add("Y", 'H', 'L', 0.00075726533100313800);
            natureLikelihoods.Add("Y", 'H', 'M', 0.00516782416013563);
            natureLikelihoods.Add("Y", 'H', 'N', 0.0000972422968630519);
            natureLikelihoods.Add("Y", 'H', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'H', 'P', 0.00245562543046596);
            natureLikelihoods.Add("Y", 'H', 'Q', 0.0000582266115023436);
            natureLikelihoods.Add("Y", 'H', 'R', 0.0005475421701469670);
            natureLikelihoods.Add("Y", 'H', 'S', 0.000154717164430164);
            natureLikelihoods.Add("Y", 'H', 'T', 0.00007364674113170490);
            natureLikelihoods.Add("Y", 'H', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'H', 'V', 0.000907932965598552);
            natureLikelihoods.Add("Y", 'H', 'W', 0.000163257690603354);
            natureLikelihoods.Add("Y", 'H', 'Y', 0.00102140351056387);
            natureLikelihoods.Add("Y", 'I', 'A', 0.0040106631351215600);
            natureLikelihoods.Add("Y", 'I', 'C', 0.0009639338516042610);
            natureLikelihoods.Add("Y", 'I', 'D', 0.0020741110436015400);
            natureLikelihoods.Add("Y", 'I', 'E', 0.0033604213451378900);
            natureLikelihoods.Add("Y", 'I', 'F', 0.004821347099998770);
            natureLikelihoods.Add("Y", 'I', 'G', 0.004814306226995980);
            natureLikelihoods.Add("Y", 'I', 'H', 0.0123403006287559);
            natureLikelihoods.Add("Y", 'I', 'I', 0.00268572625602256);
            natureLikelihoods.Add("Y", 'I', 'K', 0.006102394150285200);
            natureLikelihoods.Add("Y", 'I', 'L', 0.0030825944381119);
            natureLikelihoods.Add("Y", 'I', 'M', 0.00847619722300935);
            natureLikelihoods.Add("Y", 'I', 'N', 0.00187955288702784);
            natureLikelihoods.Add("Y", 'I', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'I', 'P', 0.009793906419715960);
            natureLikelihoods.Add("Y", 'I', 'Q', 0.008940954596607390);
            natureLikelihoods.Add("Y", 'I', 'R', 0.0002558672160395370);
            natureLikelihoods.Add("Y", 'I', 'S', 0.0044042401386199200);
            natureLikelihoods.Add("Y", 'I', 'T', 0.00325139847823534);
            natureLikelihoods.Add("Y", 'I', 'U', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'I', 'V', 0.0056035445677265600);
            natureLikelihoods.Add("Y", 'I', 'W', 0.00169900940364770);
            natureLikelihoods.Add("Y", 'I', 'Y', 0.0017295627415201100);
            natureLikelihoods.Add("Y", 'K', 'A', 0.0060283305265967900);
            natureLikelihoods.Add("Y", 'K', 'C', 0.0018533716317877200);
            natureLikelihoods.Add("Y", 'K', 'D', 0.0029480037140204300);
            natureLikelihoods.Add("Y", 'K', 'E', 0.0044534754494004900);
            natureLikelihoods.Add("Y", 'K', 'F', 0.002856912037955070);
            natureLikelihoods.Add("Y", 'K', 'G', 0.00219481623223498);
            natureLikelihoods.Add("Y", 'K', 'H', 0.00946003136747243);
            natureLikelihoods.Add("Y", 'K', 'I', 0.00121762604372573);
            natureLikelihoods.Add("Y", 'K', 'K', 0.00374038995199671);
            natureLikelihoods.Add("Y", 'K', 'L', 0.000955474494285224);
            natureLikelihoods.Add("Y", 'K', 'M', 0.000517135594705934);
            natureLikelihoods.Add("Y", 'K', 'N', 0.001139197042580300);
            natureLikelihoods.Add("Y", 'K', 'O', 0.000000320882040553072);
            // Trace: a "Y" ion for a K|P bond returns 0.01603237742921110, against
            // 0.00732928224625255 for a "B" ion.
            natureLikelihoods.Add("Y", 'K', 'P', 0.01603237742921110);
            natureLikelihoods.Add("Y", 'K', 'Q', 0.00243824277594499);
            natureLikelihoods.Add("Y", 'K', 'R', 0.00106610822902289);
            natureLikelihoods.Add("Y", 'K', 'S', 0.00164828495000300);
            natureLikelihoods.Add("Y", 'K', 'T', 0.0053515507921907500);
            natureLikelihoods.Add("Y", 'K', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'K', 'V', 0.0024905838695779100);
            natureLikelihoods.Add("Y", 'K', 'W', 0.00150556875327801);
            natureLikelihoods.Add("Y", 'K', 'Y', 0.006702282460429000);
            natureLikelihoods.Add("Y", 'L', 'A', 0.0031104286965777700);
            natureLikelihoods.Add("Y", 'L', 'C', 0.00828695334692823);
            natureLikelihoods.Add("Y", 'L', 'D', 0.00153002132512590);
            natureLikelihoods.Add("Y", 'L', 'E', 0.0021051689866393100);
            natureLikelihoods.Add("Y", 'L', 'F', 0.007566841767687770);
            natureLikelihoods.Add("Y", 'L', 'G', 0.00282347821813288);
            natureLikelihoods.Add("Y", 'L', 'H', 0.00093512038313484700);
            natureLikelihoods.Add("Y", 'L', 'I', 0.00367788705042636);
            natureLikelihoods.Add("Y", 'L', 'K', 0.00195448914723968);
            natureLikelihoods.Add("Y", 'L', 'L', 0.00205428179081574);
            natureLikelihoods.Add("Y", 'L', 'M', 0.00132481736715130);
            natureLikelihoods.Add("Y", 'L', 'N', 0.002874431852284320);
            natureLikelihoods.Add("Y", 'L', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'L', 'P', 0.0107544901197443);
            natureLikelihoods.Add("Y", 'L', 'Q', 0.00134740675670729);
            natureLikelihoods.Add("Y", 'L', 'R', 0.00008138429173025450);
            natureLikelihoods.Add("Y", 'L', 'S', 0.0031923469261973900);
            natureLikelihoods.Add("Y", 'L', 'T', 0.0018887734955434100);
            natureLikelihoods.Add("Y", 'L', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'L', 'V', 0.00476189336136043);
            natureLikelihoods.Add("Y", 'L', 'W', 0.0048999796356345100);
            natureLikelihoods.Add("Y", 'L', 'Y', 0.00246575456386360);
            natureLikelihoods.Add("Y", 'M', 'A', 0.00500087126850396);
            natureLikelihoods.Add("Y", 'M', 'C', 0.003092943878624830);
            natureLikelihoods.Add("Y", 'M', 'D', 0.00736068397525750);
            natureLikelihoods.Add("Y", 'M', 'E', 0.000544879334431093);
            natureLikelihoods.Add("Y", 'M', 'F', 0.000417472205793918);
            natureLikelihoods.Add("Y", 'M', 'G', 0.00507099391480730);
            natureLikelihoods.Add("Y", 'M', 'H', 0.0000246010529250652);
            natureLikelihoods.Add("Y", 'M', 'I', 0.000759053121605963);
            natureLikelihoods.Add("Y", 'M', 'K', 0.00110111844569027);
            natureLikelihoods.Add("Y", 'M', 'L', 0.00164972817850826);
            natureLikelihoods.Add("Y", 'M', 'M', 0.00291313350812134);
            natureLikelihoods.Add("Y", 'M', 'N', 0.0067060435241538800);
            natureLikelihoods.Add("Y", 'M', 'O', 0.000000320882040553072);
            // Trace: a "Y" ion for an M|P bond returns 0.019772205252066000.
            natureLikelihoods.Add("Y", 'M', 'P', 0.019772205252066000);
            natureLikelihoods.Add("Y", 'M', 'Q', 0.000998677863718882);
            natureLikelihoods.Add("Y", 'M', 'R', 0.0000032088204055307200);
            natureLikelihoods.Add("Y", 'M', 'S', 0.000833165939263344);
            natureLikelihoods.Add("Y", 'M', 'T', 0.009081637771053120);
            natureLikelihoods.Add("Y", 'M', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'M', 'V', 0.001643570650446480);
            // Trace: a "Y" ion for an M|W bond returns 0.02435095401939320, about 24 times the "B"
            // block's M|W of 0.00101657804191429.
            natureLikelihoods.Add("Y", 'M', 'W', 0.02435095401939320);
            natureLikelihoods.Add("Y", 'M', 'Y', 0.00255322466428019);
            natureLikelihoods.Add("Y", 'N', 'A', 0.000826906967576624);
            natureLikelihoods.Add("Y", 'N', 'C', 0.000267911628853090);
            natureLikelihoods.Add("Y", 'N', 'D', 0.00205761748011005);
            natureLikelihoods.Add("Y", 'N', 'E', 0.00128805400424964);
            natureLikelihoods.Add("Y", 'N', 'F', 0.000855949388279704);
            natureLikelihoods.Add("Y", 'N', 'G', 0.001633412902160370);
            natureLikelihoods.Add("Y", 'N', 'H', 0.0000218429318456841);
            natureLikelihoods.Add("Y", 'N', 'I', 0.00269494617146696);
            natureLikelihoods.Add("Y", 'N', 'K', 0.000513827201343905);
            natureLikelihoods.Add("Y", 'N', 'L', 0.00411228856125472);
            natureLikelihoods.Add("Y", 'N', 'M', 0.000728019130724935);
            natureLikelihoods.Add("Y", 'N', 'N', 0.0011902061437040900);
            natureLikelihoods.Add("Y", 'N', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'N', 'P', 0.0039385819403683400);
            natureLikelihoods.Add("Y", 'N', 'Q', 0.000715058704400011);
            natureLikelihoods.Add("Y", 'N', 'R', 0.000116418807270542);
            natureLikelihoods.Add("Y", 'N', 'S', 0.0015327499670207500);
            natureLikelihoods.Add("Y", 'N', 'T', 0.000492568132024022);
            natureLikelihoods.Add("Y", 'N', 'U', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'N', 'V', 0.000622521666672071);
            natureLikelihoods.Add("Y", 'N', 'W', 0.00083080629751173500);
            natureLikelihoods.Add("Y", 'N', 'Y', 0.00177434030937216);
            // The O row of the "Y" block is the "Y" floor throughout, written with a trailing zero
            // that does not alter the value.
            natureLikelihoods.Add("Y", 'O', 'A', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'C', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'D', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'E', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'F', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'G', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'H', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'I', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'K', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'L', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'M', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'N', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'O', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'P', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'Q', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'R', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'S', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'T', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'U', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'V', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'W', 0.0000003208820405530720);
            natureLikelihoods.Add("Y", 'O', 'Y', 0.0000003208820405530720);
            // The "Y" block's P row stays below 0.0017 except at the O and U floor entries. Trace:
            // P|K returns 0.00166965189021504.
            natureLikelihoods.Add("Y", 'P', 'A', 0.000516870558681326);
            natureLikelihoods.Add("Y", 'P', 'C', 0.000436370738137887);
            natureLikelihoods.Add("Y", 'P', 'D', 0.000680482072942818);
            natureLikelihoods.Add("Y", 'P', 'E', 0.000318980811890959);
            natureLikelihoods.Add("Y", 'P', 'F', 0.000300349778770934);
            natureLikelihoods.Add("Y", 'P', 'G', 0.001313637704083000);
            natureLikelihoods.Add("Y", 'P', 'H', 0.000207439006830844);
            natureLikelihoods.Add("Y", 'P', 'I', 0.000226385194408286);
            natureLikelihoods.Add("Y", 'P', 'K', 0.00166965189021504);
            natureLikelihoods.Add("Y", 'P', 'L', 0.00045693823987888);
            natureLikelihoods.Add("Y", 'P', 'M', 0.000171033727851132);
            natureLikelihoods.Add("Y", 'P', 'N', 0.00107406411254339);
            natureLikelihoods.Add("Y", 'P', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'P', 'P', 0.00103575306877070);
            natureLikelihoods.Add("Y", 'P', 'Q', 0.00021672481904745);
            natureLikelihoods.Add("Y", 'P', 'R', 0.0000457690621278403);
            natureLikelihoods.Add("Y", 'P', 'S', 0.0009024948856500130);
            natureLikelihoods.Add("Y", 'P', 'T', 0.000384778299797264);
            natureLikelihoods.Add("Y", 'P', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'P', 'V', 0.0007373995476549040);
            natureLikelihoods.Add("Y", 'P', 'W', 0.000213433504791582);
            natureLikelihoods.Add("Y", 'P', 'Y', 0.000219660052193138);
            natureLikelihoods.Add("Y", 'Q', 'A', 0.00529442189238751);
            natureLikelihoods.Add("Y", 'Q', 'C', 0.000320166320166320);
            natureLikelihoods.Add("Y", 'Q', 'D', 0.00153691600843275);
            natureLikelihoods.Add("Y", 'Q', 'E', 0.00134272715784153);
            natureLikelihoods.Add("Y", 'Q', 'F', 0.00150582187182291);
            natureLikelihoods.Add("Y", 'Q', 'G', 0.003130079501866450);
            natureLikelihoods.Add("Y", 'Q', 'H', 0.000449832062696593);
            natureLikelihoods.Add("Y", 'Q', 'I', 0.00167101532549005);
            natureLikelihoods.Add("Y", 'Q', 'K', 0.0038901482990716100);
            natureLikelihoods.Add("Y", 'Q', 'L', 0.00124794897275311);
            natureLikelihoods.Add("Y", 'Q', 'M', 0.006148632104254680);
            natureLikelihoods.Add("Y", 'Q', 'N', 0.00086664968245591700);
            natureLikelihoods.Add("Y", 'Q', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'Q', 'P', 0.00496685182773319);
            natureLikelihoods.Add("Y", 'Q', 'Q', 0.0020351788807262700);
            natureLikelihoods.Add("Y", 'Q', 'R', 0.0000271619629045192);
            natureLikelihoods.Add("Y", 'Q', 'S', 0.00195385256283126);
            natureLikelihoods.Add("Y", 'Q', 'T', 0.00166215759476382);
            natureLikelihoods.Add("Y", 'Q', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'Q', 'V', 0.000953341106250067);
            natureLikelihoods.Add("Y", 'Q', 'W', 0.0034322747525280200);
            natureLikelihoods.Add("Y", 'Q', 'Y', 0.0013573344536728800);
            natureLikelihoods.Add("Y", 'R', 'A', 0.0001271821191599860);
            natureLikelihoods.Add("Y", 'R', 'C', 0.0000393071460391499);
            natureLikelihoods.Add("Y", 'R', 'D', 0.000267578935786057);
            natureLikelihoods.Add("Y", 'R', 'E', 0.000135878041339399);
            natureLikelihoods.Add("Y", 'R', 'F', 0.00009495127924454610);
            natureLikelihoods.Add("Y", 'R', 'G', 0.000831574285686578);
            natureLikelihoods.Add("Y", 'R', 'H', 0.000307172843063251);
            natureLikelihoods.Add("Y", 'R', 'I', 0.000452503404381081);
            natureLikelihoods.Add("Y", 'R', 'K', 0.000697657115095917);
            natureLikelihoods.Add("Y", 'R', 'L', 0.000258331342159550);
            natureLikelihoods.Add("Y", 'R', 'M', 0.000133839092766813);
            natureLikelihoods.Add("Y", 'R', 'N', 0.000196583732160026);
            natureLikelihoods.Add("Y", 'R', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'R', 'P', 0.000191362662410811);
            natureLikelihoods.Add("Y", 'R', 'Q', 0.0016557531180576900);
            natureLikelihoods.Add("Y", 'R', 'R', 0.001092710911902570);
            natureLikelihoods.Add("Y", 'R', 'S', 0.00006867785628647140);
            natureLikelihoods.Add("Y", 'R', 'T', 0.0003612363582606290);
            natureLikelihoods.Add("Y", 'R', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'R', 'V', 0.000582476578125548);
            natureLikelihoods.Add("Y", 'R', 'W', 0.0000279434201628543);
            natureLikelihoods.Add("Y", 'R', 'Y', 0.000149366167913549);
            natureLikelihoods.Add("Y", 'S', 'A', 0.0011212453668669000);
            natureLikelihoods.Add("Y", 'S', 'C', 0.00113819493901298);
            natureLikelihoods.Add("Y", 'S', 'D', 0.00109791167093888);
            natureLikelihoods.Add("Y", 'S', 'E', 0.000663701091977366);
            natureLikelihoods.Add("Y", 'S', 'F', 0.0015968818518854800);
            natureLikelihoods.Add("Y", 'S', 'G', 0.00173836542894484);
            natureLikelihoods.Add("Y", 'S', 'H', 0.000320882728886005);
            natureLikelihoods.Add("Y", 'S', 'I', 0.000749250749250749);
            natureLikelihoods.Add("Y", 'S', 'K', 0.000385265135104487);
            natureLikelihoods.Add("Y", 'S', 'L', 0.0006845771366098290);
            natureLikelihoods.Add("Y", 'S', 'M', 0.000221208283399412);
            natureLikelihoods.Add("Y", 'S', 'N', 0.000498875239289895);
            natureLikelihoods.Add("Y", 'S', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'S', 'P', 0.0018049174699039000);
            natureLikelihoods.Add("Y", 'S', 'Q', 0.000520430327144468);
            natureLikelihoods.Add("Y", 'S', 'R', 0.0000206137055552515);
            natureLikelihoods.Add("Y", 'S', 'S', 0.0007148742033116650);
            natureLikelihoods.Add("Y", 'S', 'T', 0.0012772677003757900);
            natureLikelihoods.Add("Y", 'S', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'S', 'V', 0.000414154621669753);
            natureLikelihoods.Add("Y", 'S', 'W', 0.000328802337485708);
            // Equal to the "B" block's S|Y value, the one literal shown repeated across the two
            // CID ion keys.
            natureLikelihoods.Add("Y", 'S', 'Y', 0.00102298115182888);
            natureLikelihoods.Add("Y", 'T', 'A', 0.00212812727427182);
            natureLikelihoods.Add("Y", 'T', 'C', 0.000341430594189655);
            natureLikelihoods.Add("Y", 'T', 'D', 0.000507836516583858);
            natureLikelihoods.Add("Y", 'T', 'E', 0.00214241681473779);
            natureLikelihoods.Add("Y", 'T', 'F', 0.0025561983639589000);
            natureLikelihoods.Add("Y", 'T', 'G', 0.00284329361382987);
            natureLikelihoods.Add("Y", 'T', 'H', 0.00012042092587271);
            natureLikelihoods.Add("Y", 'T', 'I', 0.00308913571015292);
            natureLikelihoods.Add("Y", 'T', 'K', 0.0036485054154197000);
            natureLikelihoods.Add("Y", 'T', 'L', 0.00117566285211958);
            natureLikelihoods.Add("Y", 'T', 'M', 0.0012879678653716800);
            natureLikelihoods.Add("Y", 'T', 'N', 0.0067587440147763000);
            natureLikelihoods.Add("Y", 'T', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'T', 'P', 0.00192419885819061);
            natureLikelihoods.Add("Y", 'T', 'Q', 0.000441269537169499);
            natureLikelihoods.Add("Y", 'T', 'R', 0.0000702630868027751);
            natureLikelihoods.Add("Y", 'T', 'S', 0.0005899317223870050);
            natureLikelihoods.Add("Y", 'T', 'T', 0.0003217403531517450);
            natureLikelihoods.Add("Y", 'T', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'T', 'V', 0.00184587442131343);
            natureLikelihoods.Add("Y", 'T', 'W', 0.000438054318735523);
            natureLikelihoods.Add("Y", 'T', 'Y', 0.00175431736722059);
            // The U row of the "Y" block is all floor, matching the O row.
            natureLikelihoods.Add("Y", 'U', 'A', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'C', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'D', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'E', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'F', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'G', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'H', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'I', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'K', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'L', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'M', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'N', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'P', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'Q', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'R', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'S', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'T', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'V', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'W', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'U', 'Y', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'V', 'A', 0.0035045298958010600);
            natureLikelihoods.Add("Y", 'V', 'C', 0.0016009006782546600);
            natureLikelihoods.Add("Y", 'V', 'D', 0.0041440398415892500);
            natureLikelihoods.Add("Y", 'V', 'E', 0.0014717117915910700);
            natureLikelihoods.Add("Y", 'V', 'F', 0.0049537068009229100);
            natureLikelihoods.Add("Y", 'V', 'G', 0.0079171236376298900);
            natureLikelihoods.Add("Y", 'V', 'H', 0.0068320068320068300);
            natureLikelihoods.Add("Y", 'V', 'I', 0.003185228441373900);
            natureLikelihoods.Add("Y", 'V', 'K', 0.0017401521445557500);
            natureLikelihoods.Add("Y", 'V', 'L', 0.00576622596498307);
            natureLikelihoods.Add("Y", 'V', 'M', 0.00073981507393994500);
            natureLikelihoods.Add("Y", 'V', 'N', 0.0029279884117412500);
            natureLikelihoods.Add("Y", 'V', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'V', 'P', 0.00548540391188202);
            natureLikelihoods.Add("Y", 'V', 'Q', 0.00199257720725936);
            natureLikelihoods.Add("Y", 'V', 'R', 0.0000384480241453592);
            natureLikelihoods.Add("Y", 'V', 'S', 0.00303761102764819);
            natureLikelihoods.Add("Y", 'V', 'T', 0.0069780842687689200);
            natureLikelihoods.Add("Y", 'V', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'V', 'V', 0.0038917994951683200);
            natureLikelihoods.Add("Y", 'V', 'W', 0.00112479698171070);
            natureLikelihoods.Add("Y", 'V', 'Y', 0.0058179136119429500);
            natureLikelihoods.Add("Y", 'W', 'A', 0.000761212483884736);
            // Another "Y" floor entry outside the O/U rows and columns. Trace: a "Y" ion for a W|C
            // bond under CID returns 0.000000320882040553072.
            natureLikelihoods.Add("Y", 'W', 'C', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'W', 'D', 0.00232914340687857);
            natureLikelihoods.Add("Y", 'W', 'E', 0.00135491155438464);
            natureLikelihoods.Add("Y", 'W', 'F', 0.0034829017249893900);
            natureLikelihoods.Add("Y", 'W', 'G', 0.00432187598014797);
            natureLikelihoods.Add("Y", 'W', 'H', 0.00249538354045017);
            natureLikelihoods.Add("Y", 'W', 'I', 0.00965481828807708);
            natureLikelihoods.Add("Y", 'W', 'K', 0.0078885584598528700);
            natureLikelihoods.Add("Y", 'W', 'L', 0.00106172511813235);
            natureLikelihoods.Add("Y", 'W', 'M', 0.00136669306869186);
            natureLikelihoods.Add("Y", 'W', 'N', 0.000681844344676744);
            natureLikelihoods.Add("Y", 'W', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'W', 'P', 0.00227706489634955);
            natureLikelihoods.Add("Y", 'W', 'Q', 0.0019105177426966500);
            natureLikelihoods.Add("Y", 'W', 'R', 0.000213115752298606);
            natureLikelihoods.Add("Y", 'W', 'S', 0.00194370425338146);
            natureLikelihoods.Add("Y", 'W', 'T', 0.00265713260733417);
            natureLikelihoods.Add("Y", 'W', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'W', 'V', 0.000575162079664993);
            natureLikelihoods.Add("Y", 'W', 'W', 0.0000878541620909291);
            natureLikelihoods.Add("Y", 'W', 'Y', 0.00788205944341692);
            natureLikelihoods.Add("Y", 'Y', 'A', 0.00481410857955785);
            natureLikelihoods.Add("Y", 'Y', 'C', 0.000805461548954524);
            natureLikelihoods.Add("Y", 'Y', 'D', 0.004746695651941110);
            natureLikelihoods.Add("Y", 'Y', 'E', 0.0015109113551728100);
            // Trace: a "Y" ion for a Y|F bond returns 0.0106645540692891, against
            // 0.00204488592312719 for a "B" ion.
            natureLikelihoods.Add("Y", 'Y', 'F', 0.0106645540692891);
            natureLikelihoods.Add("Y", 'Y', 'G', 0.006899011172850570);
            natureLikelihoods.Add("Y", 'Y', 'H', 0.00021440944304326);
            natureLikelihoods.Add("Y", 'Y', 'I', 0.00109698707830912);
            natureLikelihoods.Add("Y", 'Y', 'K', 0.000364983237806856);
            natureLikelihoods.Add("Y", 'Y', 'L', 0.00523031624092110);
            natureLikelihoods.Add("Y", 'Y', 'M', 0.0038734191223939000);
            natureLikelihoods.Add("Y", 'Y', 'N', 0.00222583564179995);
            natureLikelihoods.Add("Y", 'Y', 'O', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'Y', 'P', 0.00224145781599861);
            natureLikelihoods.Add("Y", 'Y', 'Q', 0.000313956430162983);
            natureLikelihoods.Add("Y", 'Y', 'R', 0.000325548905638248);
            natureLikelihoods.Add("Y", 'Y', 'S', 0.00160298118030472);
            natureLikelihoods.Add("Y", 'Y', 'T', 0.0057432229728918900);
            natureLikelihoods.Add("Y", 'Y', 'U', 0.000000320882040553072);
            natureLikelihoods.Add("Y", 'Y', 'V', 0.000778960643940799);
            natureLikelihoods.Add("Y", 'Y', 'W', 0.00107776958420784);
            // The last "Y" entry (Y|Y) completes the 484 pairs for this ion key.
            natureLikelihoods.Add("Y", 'Y', 'Y', 0.00132359215945802);
            // The constructor stores this in _natureLikelihoodsCID. Each call to this builder
            // creates a separate dictionary.
            return natureLikelihoods;
        }
    }
}
