using System.Collections.Generic;

namespace TopDown.Interfaces
{
	/// <summary>
	/// A node of the high-throughput tree: it works on the target histories it is given and hands
	/// them on to its child nodes.
	/// </summary>
	public interface IHighThroughputNode
	{
		/// <summary>
		/// Histories are keyed by their Target.Id.
		/// </summary>
		void Process(IDictionary<int, ITargetHistory> targetHistories);

		/// <summary>
		/// Every node below this one, the node itself not included.
		/// </summary>
		IEnumerable<IHighThroughputNode> GetDescendants();
	}
}
