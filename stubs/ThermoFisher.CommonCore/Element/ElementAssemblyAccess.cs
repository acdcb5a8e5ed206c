// Stand-in for the instrument vendor's data SDK: the element library works directly on the
// tables of the element types (ElementList), so it may see their internal fields.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ThermoFisher.CommonCore.Element")]
