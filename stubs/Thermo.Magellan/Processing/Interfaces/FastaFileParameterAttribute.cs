// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): declares a protein sequence file parameter field, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class FastaFileParameterAttribute : ParameterAttribute
    {
    }
}
