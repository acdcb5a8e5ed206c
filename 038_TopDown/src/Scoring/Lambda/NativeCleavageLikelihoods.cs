/*
 * Gives a score for cleaving the bond between two residues, using per-residue lookup tables chosen
 * by the Monomeric or Multimeric type fixed at construction. The public overloads pass down to one
 * private pair method. That method multiplies an N-side table value for the first symbol by a
 * C-side table value for the second, and scales each side by 100. GetHighestLikelihood runs the
 * same pair method over every pair of uppercase letters to find the largest score the tables can
 * produce.
 */
using System.Linq;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Scoring.Lambda
{
    public class NativeCleavageLikelihoods : ICleavageLikelihoods
    {
        /// <summary>
        /// Selects which pair of tables every lookup reads; it is assigned only in the constructor.
        /// </summary>
        private Type _type;
        public enum Type { Monomeric, Multimeric }
        public NativeCleavageLikelihoods(Type type)
        {
            _type = type;
        }
        /// <summary>
        /// Reduces both residues to their symbol characters. Along this chain of overloads the ion
        /// type and method id are not read, so the score depends only on the two symbols and the
        /// table type.
        /// </summary>
        public double GetCleavageLikelihood(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType,
            string fragmentationMethodId)
            => GetCleavageLikelihood(nAminoAcid.Symbol, cAminoAcid.Symbol, ionType, fragmentationMethodId);
        public double GetCleavageLikelihood(char nAminoAcidSymbol, char cAminoAcidSymbol, IIonType ionType,
            string fragmentationMethodId)
            => GetCleavageLikelihood(nAminoAcidSymbol, cAminoAcidSymbol, fragmentationMethodId);
        public double GetCleavageLikelihood(char nAminoAcidSymbol, char cAminoAcidSymbol, string fragmentationMethodId)
            => GetCleavageLikelihood(nAminoAcidSymbol, cAminoAcidSymbol);
        /// <summary>
        /// Recomputes on every call by scoring all 26 × 26 = 676 ordered pairs of A–Z. Letters
        /// without table entries score zero, so the maximum always comes from symbols that have
        /// entries.
        /// </summary>
        public double GetHighestLikelihood()
        {
            var alphabet = Enumerable.Range(0, 26).Select(i => (char)('A' + i)).ToArray();
            return MathUtility
                .CartesianProduct<char>(new[] { alphabet, alphabet })
                .Max(l => GetCleavageLikelihood(l.First(), l.Skip(1).First()));
        }
        /// <summary>
        /// Example for Monomeric, N-side 'A' and C-side 'G': 100 × 0.065698932 = 6.5698932 and 100
        /// × 0.130489281 = 13.0489281, giving a product of about 85.73. Since both factors are
        /// scaled, the product carries a factor of 10,000, and a zero on either side makes the
        /// whole pair zero.
        /// </summary>
        private double GetCleavageLikelihood(char nAminoAcidSymbol, char cAminoAcidSymbol)
        {
            return GetCleavageLikelihood(nAminoAcidSymbol, Terminus.N) * GetCleavageLikelihood(cAminoAcidSymbol, Terminus.C);
        }
        private double GetCleavageLikelihood(char aminoAcidSymbol, Terminus terminus)
        {
            const double scale = 100.0;
            var unscaled = 0.0;
            // A value outside the two enum members matches no case and leaves unscaled at 0.0, so
            // the score becomes zero.
            switch (_type)
            {
                case Type.Monomeric:
                    unscaled = GetCleavageLikelihoodUnscaledMonomeric(aminoAcidSymbol, terminus);
                    break;
                case Type.Multimeric:
                    unscaled = GetCleavageLikelihoodUnscaledMultimeric(aminoAcidSymbol, terminus);
                    break;
            }
            return scale * unscaled;
        }
        /// <summary>
        /// Matches exact uppercase characters only. Lowercase letters and the letters with no case
        /// here (B, J, O, U, X, Z) fall to default and return 0.0.
        /// </summary>
        private double GetCleavageLikelihoodUnscaledMonomeric(char aminoAcidSymbol, Terminus terminus)
        {
            // Any terminus other than N takes the else branch and reads the C-side table.
            if (terminus == Terminus.N)
            {
                switch (aminoAcidSymbol)
                {
                    case 'A': return 0.065698932;
                    case 'C': return 0.001250000;
                    case 'D': return 0.365076638;
                    case 'E': return 0.069178060;
                    case 'F': return 0.022932486;
                    case 'G': return 0.022322766;
                    case 'H': return 0.012444059;
                    case 'I': return 0.057368736;
                    case 'K': return 0.073854662;
                    case 'L': return 0.082717610;
                    case 'M': return 0.013095679;
                    case 'N': return 0.013727255;
                    case 'P': return 0.006998396;
                    case 'Q': return 0.021028822;
                    case 'R': return 0.005537023;
                    case 'S': return 0.019657319;
                    case 'T': return 0.023812001;
                    case 'V': return 0.098220954;
                    case 'Y': return 0.004576478;
                    case 'W': return 0.020506426;
                    default: return 0.0;
                }
            }
            else
            {
                switch (aminoAcidSymbol)
                {
                    case 'A': return 0.050196481;
                    case 'C': return 0.009430424;
                    case 'D': return 0.053149124;
                    case 'E': return 0.050760337;
                    case 'F': return 0.023960817;
                    case 'G': return 0.130489281;
                    case 'H': return 0.021966034;
                    case 'I': return 0.048248915;
                    case 'K': return 0.063718486;
                    case 'L': return 0.068217239;
                    case 'M': return 0.011857536;
                    case 'N': return 0.023840041;
                    case 'P': return 0.250090605;
                    case 'Q': return 0.025044284;
                    case 'R': return 0.015132786;
                    case 'S': return 0.035509518;
                    case 'T': return 0.038021269;
                    case 'V': return 0.046603064;
                    case 'Y': return 0.007264243;
                    case 'W': return 0.026499516;
                    default: return 0.0;
                }
            }
        }
        /// <summary>
        /// Same shape as the monomeric lookup but with different values: exact uppercase matches,
        /// 0.0 by default, and the C-side table for any terminus other than N.
        /// </summary>
        private double GetCleavageLikelihoodUnscaledMultimeric(char aminoAcidSymbol, Terminus terminus)
        {
            if (terminus == Terminus.N)
            {
                switch (aminoAcidSymbol)
                {
                    case 'A': return 0.060811194;
                    case 'C': return 0.016800000;
                    case 'D': return 0.430160904;
                    case 'E': return 0.045097370;
                    case 'F': return 0.024272744;
                    case 'G': return 0.014097777;
                    case 'H': return 0.006663282;
                    case 'I': return 0.063069352;
                    case 'K': return 0.065234879;
                    case 'L': return 0.077980375;
                    case 'M': return 0.012422398;
                    case 'N': return 0.021562827;
                    case 'P': return 0.004714706;
                    case 'Q': return 0.010896049;
                    case 'R': return 0.008797295;
                    case 'S': return 0.015558213;
                    case 'T': return 0.016214954;
                    case 'V': return 0.084929889;
                    case 'Y': return 0.002901531;
                    case 'W': return 0.017849525;
                    default: return 0.0;
                }
            }
            else
            {
                switch (aminoAcidSymbol)
                {
                    case 'A': return 0.088322011;
                    case 'C': return 0.023331854;
                    case 'D': return 0.047531864;
                    case 'E': return 0.042408268;
                    case 'F': return 0.041422408;
                    case 'G': return 0.120212907;
                    case 'H': return 0.013566919;
                    case 'I': return 0.025334229;
                    case 'K': return 0.035683083;
                    case 'L': return 0.055028353;
                    case 'M': return 0.013028231;
                    case 'N': return 0.025983352;
                    case 'P': return 0.285984476;
                    case 'Q': return 0.016669552;
                    case 'R': return 0.011551993;
                    case 'S': return 0.039674169;
                    case 'T': return 0.041243527;
                    case 'V': return 0.040810531;
                    case 'Y': return 0.009103709;
                    case 'W': return 0.023108563;
                    default: return 0.0;
                }
            }
        }
    }
}
