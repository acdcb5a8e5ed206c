// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): declares an enzyme parameter field, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class EnzymeParameterAttribute : ParameterAttribute
    {
    }
}
