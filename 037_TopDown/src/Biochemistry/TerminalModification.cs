using System;

namespace TopDown.Biochemistry
{
    /// <summary>
    /// A modification of a protein terminus, stored by RESID per residue: N-terminal acetylation
    /// has one RESID entry for each amino acid it can sit on (AA0041 N-acetyl-L-alanine to AA0054
    /// N-acetyl-L-valine).
    /// </summary>
    public class TerminalModification
    {
        public TerminalModification(TerminalModificationTypeHack type)
        {
            Type = type;
        }

        public TerminalModificationTypeHack Type { get; }

        /// <summary>
        /// The RESID id of the terminal modification on the given residue; a residue RESID has no
        /// such entry for throws.
        /// </summary>
        public static int GetResidId(TerminalModificationTypeHack type, char residue)
        {
            switch (residue)
            {
                case 'A': return 41;
                case 'D': return 42;
                case 'C': return 43;
                case 'E': return 44;
                case 'Q': return 45;
                case 'G': return 46;
                case 'I': return 47;
                case 'K': return 48;
                case 'M': return 49;
                case 'P': return 50;
                case 'S': return 51;
                case 'T': return 52;
                case 'Y': return 53;
                case 'V': return 54;
                default: throw new ArgumentOutOfRangeException(nameof(residue), $"RESID has no {type} acetylation of residue '{residue}'.");
            }
        }
    }
}
