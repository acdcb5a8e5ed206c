// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): the legal notice a node shows, written from the 008 nodes' calls.
using System;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LegalInformationAttribute : Attribute
    {
        public string LegalNotice { get; set; }
    }
}
