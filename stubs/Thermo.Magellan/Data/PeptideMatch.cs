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
        }

        public IDictionary<int, double> Scores { get; private set; }

        public void AddScore(int scoreId, double value)
        {
            Scores[scoreId] = value;
        }
    }
}
