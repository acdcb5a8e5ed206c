using System.Collections.Generic;

namespace TopDown.Interfaces
{
	/// <summary>
	/// Decides which branch of a high-throughput node a target takes, either from its search
	/// results or from its sequence-tag hits.
	/// </summary>
	public interface IHighThroughputCondition
	{
		bool Evaluate(TargetFragmentCoveragesPair targetFragmentCoveragesPair);

		bool Evaluate(Target target, ICollection<ISequenceTagHit> sequenceTagHits);
	}
}
