using System;
using System.Collections.Generic;
using System.Linq;

namespace QuikGraph.Algorithms.RankedShortestPath
{
    /// <summary>
    /// Ranked shortest paths from a root vertex to a goal vertex, cheapest first, where edge
    /// weights may be negative (but no cycle may be). Bellman-Ford over the edges towards the goal
    /// gives each vertex the cheapest cost still needed to reach the goal; paths are then grown
    /// from the root best first by their cost so far plus that remaining cost, so whole paths come
    /// out in order of cost, one at a time as they are asked for. Paths never visit a vertex twice.
    /// </summary>
    public class HoffmanPavleyWithBellmanFord<TVertex, TEdge> where TEdge : IEdge<TVertex>
    {
        private readonly IBidirectionalGraph<TVertex, TEdge> _graph;
        private readonly Func<TEdge, double> _edgeWeights;
        private readonly IEqualityComparer<TVertex> _comparer = EqualityComparer<TVertex>.Default;
        private TVertex _root;
        private TVertex _goal;
        private bool _hasRoot;
        private bool _hasGoal;

        public HoffmanPavleyWithBellmanFord(IBidirectionalGraph<TVertex, TEdge> graph, Func<TEdge, double> edgeWeights)
        {
            _graph = graph;
            _edgeWeights = edgeWeights;
        }

        public void SetRootVertex(TVertex root)
        {
            _root = root;
            _hasRoot = true;
        }

        public void SetGoalVertex(TVertex goal)
        {
            _goal = goal;
            _hasGoal = true;
        }

        /// <summary>
        /// Lazy: each path is found only when the enumeration reaches it. Each path is the list of
        /// its edges from the root to the goal.
        /// </summary>
        public IEnumerable<IEnumerable<TEdge>> ComputeAndGetAllPaths()
        {
            if (!_hasRoot || !_hasGoal)
                throw new InvalidOperationException("The root and goal vertices must be set first.");

            var costToGoal = ComputeCostsToGoal();
            if (!costToGoal.TryGetValue(_root, out var rootCost))
                yield break;

            var queue = new PriorityQueue<PartialPath, (double, long)>();
            long order = 0;
            queue.Enqueue(new PartialPath(_root, null, default(TEdge), 0), (rootCost, order++));

            while (queue.TryDequeue(out var path, out _))
            {
                if (_comparer.Equals(path.Vertex, _goal))
                {
                    // A root that is itself the goal gives no path: a path has at least one edge.
                    if (path.Previous != null)
                        yield return path.GetEdges();
                    continue;
                }

                foreach (var edge in _graph.OutEdges(path.Vertex))
                {
                    if (!costToGoal.TryGetValue(edge.Target, out var remaining) || path.Visits(edge.Target, _comparer))
                        continue;

                    var cost = path.Cost + _edgeWeights(edge);
                    // Equal keys come out in the order they went in.
                    queue.Enqueue(new PartialPath(edge.Target, path, edge, cost), (cost + remaining, order++));
                }
            }
        }

        /// <summary>
        /// Cheapest cost from each vertex that can reach the goal to the goal; vertices that cannot
        /// reach it are left out.
        /// </summary>
        private Dictionary<TVertex, double> ComputeCostsToGoal()
        {
            var costs = new Dictionary<TVertex, double>(_comparer) { [_goal] = 0 };
            var edges = _graph.Edges.ToList();
            var vertexCount = _graph.VertexCount;

            for (var pass = 0; pass <= vertexCount; pass++)
            {
                var changed = false;
                foreach (var edge in edges)
                {
                    if (!costs.TryGetValue(edge.Target, out var targetCost))
                        continue;

                    var cost = targetCost + _edgeWeights(edge);
                    if (!costs.TryGetValue(edge.Source, out var sourceCost) || cost < sourceCost)
                    {
                        costs[edge.Source] = cost;
                        changed = true;
                    }
                }

                if (!changed)
                    return costs;
            }

            // Still improving after every vertex had its chance: a negative cycle reaches the goal.
            throw new NegativeCycleGraphException();
        }

        private class PartialPath
        {
            public PartialPath(TVertex vertex, PartialPath previous, TEdge edge, double cost)
            {
                Vertex = vertex;
                Previous = previous;
                Edge = edge;
                Cost = cost;
            }

            public TVertex Vertex { get; }
            public PartialPath Previous { get; }
            public TEdge Edge { get; }
            public double Cost { get; }

            public bool Visits(TVertex vertex, IEqualityComparer<TVertex> comparer)
            {
                for (var p = this; p != null; p = p.Previous)
                {
                    if (comparer.Equals(p.Vertex, vertex))
                        return true;
                }
                return false;
            }

            public IEnumerable<TEdge> GetEdges()
            {
                var edges = new List<TEdge>();
                for (var p = this; p.Previous != null; p = p.Previous)
                    edges.Add(p.Edge);
                edges.Reverse();
                return edges;
            }
        }
    }
}
