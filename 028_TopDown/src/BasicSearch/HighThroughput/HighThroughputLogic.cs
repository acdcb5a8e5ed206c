/*
 * Runs a tree of high-throughput nodes over a set of targets and reports one combined progress
 * figure for the whole run. Run gathers the root and all its descendants, subscribes to each
 * node's progress event, and then hands the targets to the root's Process. Each node's report is
 * stored as a fraction and averaged over all nodes under a lock, then re-raised as a whole
 * percentage. A final 100 of 100 follows once Process returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Interfaces;

namespace TopDown.BasicSearch.HighThroughput
{
	public class HighThroughputLogic : INotifyProgressUpdated
	{
		#region Fields

		private readonly object _padlock = new object();
		private IDictionary<IHighThroughputNode, double> _progressDictionary;

		#endregion

		#region Public Methods
		public void Run(IEnumerable<Target> targets, string file, IHighThroughputNode root)
		{
			// Each target gets an empty processed-node list; a duplicate Id makes ToDictionary
			// throw before any node runs.
			var dictionary = targets.ToDictionary(t => t.Id, t => ConvertToTargetHistory(t, file));
			Run(dictionary, root);
		}

		public void Run(IDictionary<int, ITargetHistory> targets, IHighThroughputNode root)
		{
			var nodes = root.GetDescendants().ToList();
			nodes.Insert(0, root);
			// Every node starts at 0, so nodes that have not reported yet pull the average down.
			_progressDictionary = nodes.ToDictionary(n => n, n => 0.0);

			// The cast throws if a node does not implement INotifyProgressUpdated.
			foreach (var node in nodes)
				((INotifyProgressUpdated)node).ProgressUpdated += OnNodeProgressUpdated;

			root.Process(targets);

			RaiseProgress(100, 100, "Finished running high throughput logic.");
		}
		#endregion

		#region Private Methods

		private ITargetHistory ConvertToTargetHistory(Target target, string file)
		{
			return new TargetHistory(target, file, new List<IProcessedNode>());
		}

		#endregion



		public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

		private void OnNodeProgressUpdated(object node, ProgressUpdatedEventArgs progressUpdatedEventArgs)
		{
			if (node is IHighThroughputNode)
			{
				var progress = 0.0;
				EventHandler<ProgressUpdatedEventArgs> handler;
				ProgressUpdatedEventArgs evnt;

				lock (_padlock)
				{
					// A Total of zero or less counts as done (1), which avoids dividing by zero.
					if (progressUpdatedEventArgs.Total > 0)
						_progressDictionary[(IHighThroughputNode) node] = progressUpdatedEventArgs.Progress/(double) progressUpdatedEventArgs.Total;
					else
						_progressDictionary[(IHighThroughputNode)node] = 1;

					foreach (var completed in _progressDictionary.Values)
						progress += completed;

					// For example, three nodes at 1, 0.5 and 0 average to 0.5, which is reported
					// as 50 of 100.
					progress /= _progressDictionary.Count;
				}

				// The handler is read and raised outside the lock, so subscribers do not run while
				// it is held.
				handler = ProgressUpdated;
				evnt = new ProgressUpdatedEventArgs(progressUpdatedEventArgs.Message, (int) Math.Floor(progress*100), 100);

				if (handler != null)
					handler(this, evnt);
			}
		}

		private void RaiseProgress(int progress, int total, string message)
		{
			var handler = ProgressUpdated;
			var evnt = new ProgressUpdatedEventArgs(message, progress, total);

			if (handler != null)
				handler(this, evnt);
		}
	}
}
