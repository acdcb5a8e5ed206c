// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): one peptide (proteoform) spectrum match with its scores by score ID, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public class PeptideMatch
    {
        public PeptideMatch()
        {
            Scores = new Dictionary<int, double>();
            Modifications = new List<KeyValuePair<int, string>>();
            Proteins = new List<Proteomics.FastaFileHandling.FastaEntryAssignmentBase>();
        }

        public string Sequence { get; set; }

        public int StartResidue { get; set; }

        public int MissedCleavages { get; set; }

        public int SearchEngineRank { get; set; }

        /// <summary>Modification names by residue position.</summary>
        public IList<KeyValuePair<int, string>> Modifications { get; private set; }

        /// <summary>The proteins the match is assigned to.</summary>
        public IList<Proteomics.FastaFileHandling.FastaEntryAssignmentBase> Proteins { get; private set; }

        public IDictionary<int, double> Scores { get; private set; }

        public void AddScore(int scoreId, double value)
        {
            Scores[scoreId] = value;
        }
    }
}
