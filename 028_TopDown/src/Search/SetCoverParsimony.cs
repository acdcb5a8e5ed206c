/*
 * Picks a small set of right-side items that together cover every left-side item their mappings
 * reach, using the greedy set-cover heuristic. Run builds an undirected bipartite graph that joins
 * each right item to the left items its mapping returns. It then repeatedly takes the right vertex
 * with the most remaining edges, records it, and strips every edge from the left vertices that
 * vertex covered. Degree ties go to the lower tie-break score, and each selected item is reported
 * with the value 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuikGraph;

namespace TopDown.Search
{
    public class SetCoverParsimony<TLeft, TRight>
    {
        public IDictionary<TRight, double> Run(IEnumerable<TLeft> leftVertices, IEnumerable<TRight> rightVertices, Func<TRight, IEnumerable<TLeft>> mappingFunction, Func<TRight, double> tieBreakScoreFunction)
        {
            UndirectedGraph<BiPartiteVertex, IEdge<BiPartiteVertex>> graph = BuildGraph(leftVertices, rightVertices, mappingFunction);
            return DoParsimony(graph, tieBreakScoreFunction);
        }

        private UndirectedGraph<BiPartiteVertex, IEdge<BiPartiteVertex>> BuildGraph(IEnumerable<TLeft> leftVertices, IEnumerable<TRight> rightVertices, Func<TRight, IEnumerable<TLeft>> mappingFunction)
        {
            // Passing false disallows parallel edges, so a pair that is repeated gets only one
            // edge.
            UndirectedGraph<BiPartiteVertex, IEdge<BiPartiteVertex>> graph = new UndirectedGraph<BiPartiteVertex, IEdge<BiPartiteVertex>>(false);
            IDictionary<TLeft, BiPartiteVertex> leftToBiPartiteVertexMap = new Dictionary<TLeft, BiPartiteVertex>();

            foreach (TLeft leftVertexData in leftVertices)
            {
                BiPartiteVertex vertex = new BiPartiteVertex() { IsInRightSet = false, Left = leftVertexData };
                graph.AddVertex(vertex);
                // Dictionary.Add throws on a duplicate, so the left items must be distinct under
                // their equality.
                leftToBiPartiteVertexMap.Add(leftVertexData, vertex);
            }
            foreach (TRight rightVertexData in rightVertices)
            {
                BiPartiteVertex rightVertex = new BiPartiteVertex() { IsInRightSet = true, Right = rightVertexData };
                graph.AddVertex(rightVertex);
                IEnumerable<TLeft> adjacentLeftVertices = mappingFunction(rightVertexData);
                foreach (TLeft leftVertexData in adjacentLeftVertices)
                {
                    // The indexer throws KeyNotFoundException if a mapping returns a left item
                    // that was not passed in leftVertices.
                    graph.AddEdge(new SUndirectedEdge<BiPartiteVertex>(rightVertex, leftToBiPartiteVertexMap[leftVertexData]));
                }
            }

            return graph;
        }

        private IDictionary<TRight, double> DoParsimony(UndirectedGraph<BiPartiteVertex, IEdge<BiPartiteVertex>> graph, Func<TRight, double> tieBreakScoreFunction)
        {
            IDictionary<TRight, double> hitProteins = new Dictionary<TRight, double>();
            // Any remaining edge gives some right vertex a degree of at least one, so a vertex is
            // always found, and removing its edges makes progress until every left item is
            // covered.
            while (graph.EdgeCount > 0)
            {
                BiPartiteVertex hit = GetRightVertexWithHighestDegree(graph, tieBreakScoreFunction);
                hitProteins.Add(hit.Right, 1);
                RemoveEdgesForHitVertex(graph, hit);
            }
            return hitProteins;
        }

        private BiPartiteVertex GetRightVertexWithHighestDegree(UndirectedGraph<BiPartiteVertex, IEdge<BiPartiteVertex>> graph, Func<TRight, double> tieBreakScoreFunction)
        {
            // Starting at zero means a right vertex with no remaining edges can never be chosen.
            int maxDegree = 0;
            double tieBreakScore = double.PositiveInfinity;
            BiPartiteVertex vertex = null;
            foreach (BiPartiteVertex node in graph.Vertices)
            {
                if (node.IsInRightSet)
                {
                    int degree = graph.AdjacentDegree(node);
                    if (degree > maxDegree)
                    {
                        maxDegree = degree;
                        tieBreakScore = tieBreakScoreFunction(node.Right);
                        vertex = node;
                    }
                    else if (degree > 0 && degree == maxDegree && tieBreakScoreFunction(node.Right) < tieBreakScore)
                    {
                        tieBreakScore = tieBreakScoreFunction(node.Right);
                        vertex = node;
                    }
                }
            }
            return vertex;
        }

        private void RemoveEdgesForHitVertex(UndirectedGraph<BiPartiteVertex, IEdge<BiPartiteVertex>> graph, BiPartiteVertex vertex)
        {
            // ToArray takes a snapshot because the loop body removes edges from this same vertex.
            foreach (IEdge<BiPartiteVertex> edge in graph.AdjacentEdges(vertex).ToArray())
            {
                BiPartiteVertex otherVertex = edge.GetOtherVertex(vertex);
                // Clearing every edge of each covered left vertex also cuts its links to other
                // right vertices, which lowers their degree for the next round. The hit's own
                // edges are removed along with them.
                graph.RemoveAdjacentEdgeIf(otherVertex, e => true);
            }
        }

        private class BiPartiteVertex
        {
            public bool IsInRightSet { get; set; }
            public TLeft Left { get; set; }
            public TRight Right { get; set; }
        }
    }
}
