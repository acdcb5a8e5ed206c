// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): a score a node reports on its matches, by ID, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public class ScoreDefinition
    {
        public ScoreDefinition(int scoreId, string name)
        {
            ScoreID = scoreId;
            Name = name;
        }

        public int ScoreID { get; private set; }
        public string Name { get; private set; }
    }
}
