// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): marks a node that observes its parents' results, written from the 008 nodes' calls.
using System;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public interface IResultsObserver
    {
    }
}
