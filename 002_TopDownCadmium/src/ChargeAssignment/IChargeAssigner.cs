/*
 * Contract for turning a list of single ions into charge-assigned ions, with optional cancellation
 * and progress.
 */
using TopDown.Cadmium;

namespace TopDown.Cadmium.ChargeAssignment;

public interface IChargeAssigner
{
    IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, CancellationToken token = default(CancellationToken),
        IProgress<double>? progress = null);
}
