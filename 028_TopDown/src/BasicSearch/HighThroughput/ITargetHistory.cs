using System.Collections.Generic;
using TopDown.Results;

namespace TopDown.Interfaces
{
	/// <summary>
	/// One target of a file and the nodes it has passed through so far, with their results.
	/// </summary>
	public interface ITargetHistory
	{
		Target Target { get; }

		string File { get; }

		IEnumerable<IProcessedNode> ProcessedNodes { get; }

		void AddProcessedNode(IHighThroughputNode node, ICollection<FragmentCoverage> results);

		void AddProcessedNode(IHighThroughputNode node, ICollection<ISequenceTagHit> sequenceTagHits);
	}
}
