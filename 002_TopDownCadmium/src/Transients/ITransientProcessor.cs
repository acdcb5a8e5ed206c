/*
 * Turns a transient from one group into single ions, either eagerly as a read-only collection
 * using parallel options, cancellation and progress, or as a plain sequence.
 */
using System.Threading.Tasks;

namespace TopDown.Cadmium.Transients;

public interface ITransientProcessor
{
    IReadOnlyCollection<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo, 
        ParallelOptions po, CancellationToken token = default(CancellationToken), 
        IProgress<double>? progress = null);

    IEnumerable<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo);
}
