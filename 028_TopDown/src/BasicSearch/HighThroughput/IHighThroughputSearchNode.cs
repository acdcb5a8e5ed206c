/*
 * Contract for a high-throughput search node that reports progress and exposes a name.
 */
using TopDown.Interfaces;

namespace TopDown.BasicSearch.HighThroughput
{
	public interface IHighThroughputSearchNode : IHighThroughputNode, INotifyProgressUpdated
	{
		string Name { get; }
	}
}
