// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data
{
    /// <summary>
    /// A piece of work that ParallelSmallTasks can run.
    /// </summary>
    public interface IExecute
    {
        void Execute();
    }
}
