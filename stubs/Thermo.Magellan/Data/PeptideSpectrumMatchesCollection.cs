// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): the matches a search node hands back to the host, by spectrum ID, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public class PeptideSpectrumMatchesCollection : List<KeyValuePair<int, PeptideMatch>>
    {
    }
}
