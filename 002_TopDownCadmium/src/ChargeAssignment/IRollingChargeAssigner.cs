/*
 * Contract for assigning charges to appended batches of ions, yielding ions with a previous
 * charge, through a replaceable charge finder.
 */
namespace TopDown.Cadmium.ChargeAssignment;

public interface IRollingChargeAssigner
{
    MultiSampleChargeFinder ChargeFinder { get; set; }
    IEnumerable<IChargeDeltaIon> AppendAndAssign(ISingleIon[] ions, CancellationToken token = default(CancellationToken),
        IProgress<double>? progress = null);
}
