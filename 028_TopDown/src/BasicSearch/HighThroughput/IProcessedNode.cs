using System.Collections.Generic;
using TopDown.Results;

namespace TopDown.Interfaces
{
	/// <summary>
	/// A node a target went through and what the node found for it.
	/// </summary>
	public interface IProcessedNode
	{
		IHighThroughputNode Node { get; }

		ICollection<FragmentCoverage> Results { get; }

		ICollection<ISequenceTagHit> SequenceTagHits { get; }
	}
}
