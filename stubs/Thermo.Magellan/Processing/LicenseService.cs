// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): the host's licence check, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing
{
    /// <summary>
    /// Answers whether a licence feature is present. This stand-in has no licences: the answer is
    /// always no.
    /// </summary>
    public class LicenseService
    {
        public bool IsFeatureAvailable(string feature)
        {
            return false;
        }
    }
}
