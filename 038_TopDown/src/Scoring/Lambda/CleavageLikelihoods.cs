/*
 * Scores how likely a bond is to break between two residues, using two precomputed 26 by 26 tables
 * indexed by each residue symbol minus 'A'. One table serves ECD and ETD, and the other serves
 * every other fragmentation method id. Each entry is the product of two factors: one for the
 * residue passed as the N amino acid, taken from its Terminus.N value, and one for the residue
 * passed as the C amino acid, taken from its Terminus.C value. The constructor builds both tables
 * once from the switch-based factor methods, so every later lookup is a plain array read. Both
 * public lookup overloads end in that same read, and the ion type plays no part in the result.
 */
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Scoring.Lambda
    {
    /// <summary>
    ///     Cleavage likelihoods define the probability that an amino acid
    ///     Is cleaved by a specific type of ion.  These are used to define the
    ///     scoring function for each fragment.
    /// </summary>
    public class CleavageLikelihoods : ICleavageLikelihoods
        {
        /// <summary>
        /// Fixed value handed out by GetHighestLikelihood. It is set in the constructor and is not
        /// computed from either table.
        /// </summary>
        private readonly double _max;
        
        
        /// <summary>
        /// Rows and columns are indexed by symbol minus 'A'. A row exists only for letters in the
        /// ordering used to build the table, and columns for any other letter stay 0.
        /// </summary>
        private readonly double[][] _originalLikelihoodsCID;
        private readonly double[][] _originalLikelihoodsECD;
        
        /// <summary>
        /// Both tables are built here, before any lookup can run, because
        /// GetCleavageLikelihoodOriginal reads them directly.
        /// </summary>
        public CleavageLikelihoods()
            {
          
            _originalLikelihoodsCID = GetLikelihoodsArrayOriginalCID();
            _originalLikelihoodsECD = GetLikelihoodsArrayOriginalECD();
         
            _max = 2040;
            }

        /// <summary>
        /// Each call builds a new instance, so both tables are recomputed on every call.
        /// </summary>
        public static ICleavageLikelihoods CreateOriginal()
            {
            return new CleavageLikelihoods();
            }

        /// <summary>
        /// Takes the Symbol of each residue and defers to the char overload, so both overloads give
        /// the same value for the same symbols.
        /// </summary>
        public double GetCleavageLikelihood(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType,
            string fragmentationMethodId)
            {
            return GetCleavageLikelihood(nAminoAcid.Symbol, cAminoAcid.Symbol, ionType, fragmentationMethodId);
            }


        public double GetCleavageLikelihood(char nAminoAcidSymbol, char cAminoAcidSymbol, IIonType ionType,
            string fragmentationMethodId)
            {
            //ignore the ionType - they're all the same likelihood.
            return GetCleavageLikelihoodOriginal(nAminoAcidSymbol, cAminoAcidSymbol, fragmentationMethodId);
            }

        /// <summary>
        /// Returns the stored constant whatever method or residues are in use. FragmentModel
        /// converts it into its best possible fragment score.
        /// </summary>
        public double GetHighestLikelihood()
            {
            return _max;
            }


        /// <summary>
        /// The table is chosen by exact, case-sensitive string comparison: only "ECD" and "ETD"
        /// pick the ECD table, and any other id, including null or "ecd", uses the CID table.
        /// Symbols must be uppercase letters whose row was built: 'B' has no row, and a lowercase
        /// letter indexes past the 26 rows.
        /// </summary>
        private double GetCleavageLikelihoodOriginal(char nAminoAcid, char cAminoAcid, string fragmentationMethodId)
            {
            if ((fragmentationMethodId == "ECD") ||
                (fragmentationMethodId == "ETD"))
                {
                // Worked example: 'E' then 'N' under ETD reads ECD row 4, column 13, which holds
                // 13 (E as N residue) times 22 (N as C residue) = 286.
                return _originalLikelihoodsECD[nAminoAcid - 'A'][cAminoAcid - 'A'];
                }
            // Worked example: 'D' then 'P' under CID reads row 3, column 15, which holds 20 times
            // 25 = 500.
            return _originalLikelihoodsCID[nAminoAcid - 'A'][cAminoAcid - 'A'];
        }

        /// <summary>
        /// Per-residue ECD/ETD factor. Terminus.N gives the factor used for the row (N amino acid)
        /// residue, and any other terminus value takes the second switch. Characters with no case,
        /// including 'O', 'U' and '\0', score 0, so every product they enter is 0.
        /// </summary>
        private double GetAminoAcidLikelihoodECDOriginal(char aaChar, Terminus terminus)
            {
            if (terminus == Terminus.N)
                {
                switch (aaChar)
                    {
                    case 'L':
                        return 5;
                    case 'I':
                        return 6;
                    case 'V':
                        return 8;
                    case 'F':
                        return 6;
                    case 'M':
                        return 5;
                    case 'W':
                        return 90;
                    case 'A':
                        return 3;
                    case 'C':
                        return 2;
                    case 'P':
                        return 1;
                    case 'G':
                        return 10;
                    case 'Y':
                        return 8;
                    case 'T':
                        return 6;
                    case 'S':
                        return 5;
                    case 'H':
                        return 7;
                    case 'K':
                        return 10;
                    case 'R':
                        return 8;
                    case 'Q':
                        return 6;
                    case 'N':
                        return 10;
                    case 'E':
                        return 13;
                    case 'D':
                        return 9;
                    case '\0':
                        return 0;
                    default:
                        return 0;
                    }
                }
            // Non-N branch: these are the factors multiplied in for the column (C amino acid)
            // residue.
            switch (aaChar)
                {
                case 'L':
                    return 8;
                case 'I':
                    return 5;
                case 'V':
                    return 5;
                case 'F':
                    return 12;
                case 'M':
                    return 23;
                case 'W':
                    return 5;
                case 'A':
                    return 8;
                case 'C':
                    return 2;
                case 'P':
                    return 0.1;
                case 'G':
                    return 13;
                case 'Y':
                    return 14;
                case 'T':
                    return 11;
                case 'S':
                    return 8;
                case 'H':
                    return 11;
                case 'K':
                    return 13;
                case 'R':
                    return 12;
                case 'Q':
                    return 5;
                case 'N':
                    return 22;
                case 'E':
                    return 10;
                case 'D':
                    return 17;
                case '\0':
                    return 0;
                default:
                    return 0;
                }
            }

        /// <summary>
        /// Per-residue CID factor, laid out like the ECD method: the Terminus.N switch feeds table
        /// rows, the other switch feeds columns, and unlisted characters give 0.
        /// </summary>
        private double GetAminoAcidLikelihoodCIDOriginal(char aaChar, Terminus terminus)
            {
            if (terminus == Terminus.N)
                {
                switch (aaChar)
                    {
                    case 'L':
                        return 10;
                    case 'I':
                        return 14;
                    case 'V':
                        return 12;
                    case 'F':
                        return 6;
                    case 'M':
                        return 12;
                    case 'W':
                        return 6;
                    case 'A':
                        return 8;
                    case 'C':
                        return 1;
                    case 'P':
                        return 3;
                    case 'G':
                        return 5;
                    case 'Y':
                        return 11;
                    case 'T':
                        return 8;
                    case 'S':
                        return 5;
                    case 'H':
                        return 3;
                    case 'K':
                        return 4;
                    case 'R':
                        return 2;
                    case 'Q':
                        return 12;
                    case 'N':
                        return 4;
                    case 'E':
                        return 6;
                    case 'D':
                        return 20;
                    case '\0':
                        return 0;
                    default:
                        return 0;
                    }
                }
            switch (aaChar)
                {
                case 'L':
                    return 9;
                case 'I':
                    return 11;
                case 'V':
                    return 7;
                case 'F':
                    return 5;
                case 'M':
                    return 11;
                case 'W':
                    return 8;
                case 'A':
                    return 9;
                case 'C':
                    return 2;
                case 'P':
                    return 25;
                case 'G':
                    return 10;
                case 'Y':
                    return 11;
                case 'T':
                    return 9;
                case 'S':
                    return 5;
                case 'H':
                    return 3;
                case 'K':
                    return 7;
                case 'R':
                    return 2;
                case 'Q':
                    return 10;
                case 'N':
                    return 4;
                case 'E':
                    return 3;
                case 'D':
                    return 8;
                case '\0':
                    return 0;
                default:
                    return 0;
                }
            }

        /// <summary>
        /// Builds the CID table as the product of every N factor with every C factor over the
        /// listed letters.
        /// </summary>
        private double[][] GetLikelihoodsArrayOriginalCID()
            {
            // There are 26 rows, one per letter A to Z, but only letters in aaOrdering get an
            // allocated row. The rows for B, J, X and Z stay null.
            var array = new double[26][];
            // 22 letters: the 20 residues that have switch cases plus 'O' and 'U'. Since 'O' and
            // 'U' have no case, their rows and columns are all zero.
            char[] aaOrdering = {
                    'A',
                    'C',
                    'D',
                    'E',
                    'F',
                    'G',
                    'H',
                    'I',
                    'K',

                    'L',
                    'M',
                    'N',
                    'O',
                    'P',
                    'Q',
                    'R',
                    'S',
                    'T',
                    'U',
                    'V',

                    'W',
                    'Y'
                    };
            // Each row is allocated before its columns are filled. Entries for letters outside the
            // ordering keep the default 0.
            foreach (char aa in aaOrdering)
                {
                array[aa - 'A'] = new double[26];
                foreach (char aa2 in aaOrdering)
                    {
                    // For row 'I' and column 'P', this stores 14 times 25 = 350.
                    array[aa - 'A'][aa2 - 'A'] = GetAminoAcidLikelihoodCIDOriginal(aa, Terminus.N) *
                                                 GetAminoAcidLikelihoodCIDOriginal(aa2, Terminus.C);
                    }
                }
            return array;
        }

        /// <summary>
        /// Same construction as the CID table but with ECD factors. The ordering and row allocation
        /// are identical, so the same symbols are valid for both tables.
        /// </summary>
        private double[][] GetLikelihoodsArrayOriginalECD()
            {
            var array = new double[26][];
            char[] aaOrdering = {
                    'A',
                    'C',
                    'D',
                    'E',
                    'F',
                    'G',
                    'H',
                    'I',
                    'K',

                    'L',
                    'M',
                    'N',
                    'O',
                    'P',
                    'Q',
                    'R',
                    'S',
                    'T',
                    'U',
                    'V',

                    'W',
                    'Y'
                    };
            foreach (char aa in aaOrdering)
                {
                array[aa - 'A'] = new double[26];
                foreach (char aa2 in aaOrdering)
                    {
                    // For row 'W' and column 'G', this stores 90 times 13 = 1170.
                    array[aa - 'A'][aa2 - 'A'] = GetAminoAcidLikelihoodECDOriginal(aa, Terminus.N) *
                                                 GetAminoAcidLikelihoodECDOriginal(aa2, Terminus.C);
                    }
                }
            return array;
            }
        }
    }
