// Stand-in for the nodes' host program SDK (Thermo.Magellan.Proteomics.FastaFileHandling): one protein of a sequence file: title line and sequence, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.Proteomics.FastaFileHandling
{
    public class FastaFileEntry
    {
        public FastaFileEntry(string title, string sequence)
        {
            Title = title;
            Sequence = sequence;
        }

        public string Title { get; private set; }
        public string Sequence { get; private set; }
    }
}
