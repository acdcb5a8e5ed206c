/*
 * Holds one digestion product: its residue string, the features inside it, its 1-based first and
 * last parent residue, and whether it reaches either parent end; ProteinDigestor sets Description
 * and the two extra flags after construction.
 */
using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Digestion
{
    public class Peptide : IPeptide
    {
        public Peptide(string sequence, ICollection<IProteinFeature> features, int nTerminalCutPoint, int cTerminalCutPoint,
            bool containsNTerminus, bool containsCTerminus, int missedCleavages)
        {
            Sequence = sequence;
            Features = features;
            NTerminalCutPoint = nTerminalCutPoint;
            CTerminalCutPoint = cTerminalCutPoint;
            ContainsNTerminus = containsNTerminus;
            ContainsCTerminus = containsCTerminus;
            MissedCleavages = missedCleavages;
        }

        public string Description { get; set; }
        public string Sequence { get; set; }
        /// <summary>
        /// From ProteinDigestor, shifted to peptide coordinates, except folding regions, which keep
        /// parent coordinates.
        /// </summary>
        public ICollection<IProteinFeature> Features { get; set; }
        /// <summary>
        /// 1-based and inclusive: a peptide from parent residues 4 to 7 has 4 here, 7 in
        /// CTerminalCutPoint and a four-character Sequence.
        /// </summary>
        public int NTerminalCutPoint { get; set; }
        public int CTerminalCutPoint { get; set; }
        public bool ContainsNTerminus { get; set; }
        public bool ContainsCTerminus { get; set; }
        public int MissedCleavages { get; set; }
        public bool ContainsEndogenousCleavage { get; set; }
        public bool ContainsSequenceVariant { get; set; }
    }
}
