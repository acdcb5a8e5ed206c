// Stand-in for the nodes' host program SDK (Thermo.Magellan.Proteomics.FastaFileHandling): a protein a node reports its matches against, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.Proteomics.FastaFileHandling
{
    public class FastaEntryAssignmentBase
    {
        public FastaFileEntry FastaFileEntry { get; set; }
    }
}
