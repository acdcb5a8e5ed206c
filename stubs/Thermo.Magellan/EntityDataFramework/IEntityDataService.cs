// Stand-in for the nodes' host program SDK (Thermo.Magellan.EntityDataFramework): the result store a grid reads from, written from the 008 value editor's calls.
using System;

namespace Thermo.Magellan.EntityDataFramework
{
    public interface IEntityDataService
    {
    }
}
