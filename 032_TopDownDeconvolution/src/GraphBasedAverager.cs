/*
 * Merges several spectra into one by linking points from different scans whose m/z agree within a
 * relative tolerance. The constructor wraps each point in a Node, keeps the nodes per scan, and
 * queues them all by m/z. GetGroups drains the queue, collects match edges, and splits the nodes
 * into groups using strongly connected components, and Average turns each group into one point.
 * The queue is emptied by the first call, so a second Average finds no nodes and returns an empty
 * spectrum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuikGraph;
using QuikGraph.Algorithms;

using TopDown.Collections;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    // This is a set it and forget type class.
    public class GraphBasedAverager
    {
        private TopDown.Collections.PriorityQueue<double, Node> _priorityQueue;
        private Node[][] _nodeArray;
        private int _scanCount;

        /// <summary>
        /// Relative tolerance of 5 parts per million: at m/z 1000, two points may differ by up to
        /// 0.005.
        /// </summary>
        private double _tolerance = 5e-6;

        public GraphBasedAverager(IList<IMzSpectrum> mzIntensityDatas)
        {
            _scanCount = mzIntensityDatas.Count;
            var totalNodes = mzIntensityDatas.Sum(m => m.Length);

            _priorityQueue = new TopDown.Collections.PriorityQueue<double, Node>(totalNodes, new ReverseComparer<double>().Compare);

            _nodeArray = new Node[_scanCount][];
            for (var scanIndex = 0; scanIndex < _scanCount; scanIndex++)
            {
                _nodeArray[scanIndex] = new Node[mzIntensityDatas[scanIndex].Length];
                var mzs = mzIntensityDatas[scanIndex].GetMz();
                var intensities = mzIntensityDatas[scanIndex].GetIntensity();
                for (var dataIndex = 0; dataIndex < mzIntensityDatas[scanIndex].Length; dataIndex++)
                {
                    var node = new Node
                    {
                        Mz = mzs[dataIndex],
                        Intensity = intensities[dataIndex],
                        ScanGroup = scanIndex
                    };

                    _priorityQueue.Add(node.Mz, node);
                    _nodeArray[scanIndex][dataIndex] = node;
                }
            }
        }

        public IMzSpectrum Average()
        {
            var peaks = GetGroups();

            IList<double> mz = new List<double>();
            IList<double> intensity = new List<double>();
            IList<double> error = new List<double>();

            foreach (var peak in peaks)
            {
                var peakMz = 0.0;
                var totalIntensity = 0.0;
                var totalMzError = 0.0;
                
                foreach (var node in peak)
                {
                    peakMz += node.Mz * node.Intensity;
                    totalIntensity += node.Intensity;
                }
                // Group m/z is the intensity-weighted mean; if every member has zero intensity it
                // falls back to the plain mean, so no division by zero occurs.
                mz.Add(totalIntensity > 0 ? peakMz / totalIntensity : peak.Average(n => n.Mz));
                // Dividing by the scan count rather than the group size counts a scan with no
                // member as zero. Example with 3 scans and members (1000.000, 10) and (1000.004,
                // 30): m/z 40000.12/40 = 1000.003 and intensity 40/3 ≈ 13.33.
                intensity.Add(totalIntensity / _scanCount);
                error.Add(totalMzError);
            }
            return new ProfileSpectrum(mz.ToArray(), intensity.ToArray());
        }

        private IEnumerable<IList<Node>> GetGroups()
        {
            IList<IList<Node>> peaks = new List<IList<Node>>();

            // One cursor per scan into _nodeArray; it only moves forward, so each search begins
            // where that scan's last match was found.
            var dataIndex = new int[_scanCount];
 
            IList<Node> peakNodes = new List<Node>();
            var totalEdges = new List<Edge>();
            // Edges found for the dequeued node wait in tempDatas until it is known whether the
            // node joins the current batch.
            while (!_priorityQueue.IsEmpty())
            {
                var currentPair = _priorityQueue.DequeueWithPriority();
                var currentNode = currentPair.Value;

                var isGraphable = false;
                var tempDatas = new List<Edge>();

                for (var scanIndex = 0; scanIndex < _scanCount; scanIndex++)
                {
                    if (scanIndex == currentNode.ScanGroup) continue;   // do not compare to self
                    if (_nodeArray[scanIndex].Length == 0) continue;    // an empty scan has nothing to match

                    var start = dataIndex[scanIndex];
                    // This indexes [start] without a length check; empty scans are skipped above.
                    var smallestMzDiff = Math.Abs(_nodeArray[scanIndex][start].Mz - currentNode.Mz);

                    // Searches forward from the cursor for the nearest m/z, stopping once a point
                    // lies more than the tolerance above the current node.
                    for (var innerDataIndex = start + 1; innerDataIndex < _nodeArray[scanIndex].Length; innerDataIndex++)
                    {
                        var diff = _nodeArray[scanIndex][innerDataIndex].Mz - currentNode.Mz;
                        var mzDiff = Math.Abs(diff);
                        if (mzDiff < smallestMzDiff)
                        {
                            smallestMzDiff = mzDiff;
                            start = innerDataIndex;
                        }

                        if (diff / currentNode.Mz > _tolerance) break;
                    }

                    // A match within tolerance yields a one-way edge from the current node. A
                    // match past the cursor moves the cursor to it; a match on the point the
                    // cursor already held sets isGraphable.
                    if (smallestMzDiff / currentNode.Mz <= _tolerance)
                    {
                        tempDatas.Add(new Edge(currentNode, _nodeArray[scanIndex][start]));
                        if (start != dataIndex[scanIndex]) dataIndex[scanIndex] = start;
                        else isGraphable = true;
                    }
                }

                // Edges are **not** inserted here because it breaks the algorithm's logicals.
                // Namely, that the nodes are in place without edges and then added at the end like below.
                if (!isGraphable)
                {
                    // When no match landed on a point a cursor already held, the batch built so
                    // far is grouped and closed, and a new batch starts with this node.
                    foreach (IList<Node> group in GetGroups(peakNodes, totalEdges)) peaks.Add(group);
                    totalEdges = new List<Edge>();
                    peakNodes = new List<Node>();
                }

                totalEdges.AddRange(tempDatas);
                peakNodes.Add(currentNode);
            }

            foreach (IList<Node> group in GetGroups(peakNodes, totalEdges)) peaks.Add(group);

            return peaks;
        }

        /// <summary>
        /// Edges run only from a dequeued node to its match, so nodes share a strongly connected
        /// component only when edges link them in both directions around a cycle. A node with only
        /// one-way links gets a component of its own. Nodes with no edge are not graph vertices and
        /// are added afterwards as single-node groups.
        /// </summary>
        private IEnumerable<ICollection<Node>> GetGroups(IList<Node> nodes, IList<Edge> edges)
        {
            IList<ICollection<Node>> peaks = new List<ICollection<Node>>();

            // Find all proximal peaks
            IDictionary<Node, int> dictionaryOfScc = new Dictionary<Node, int>();
            new ArrayAdjacencyGraph<Node, Edge>(edges.ToAdjacencyGraph<Node, Edge>()).StronglyConnectedComponents(dictionaryOfScc);

            var multiValueOfScc = new MultiValueDictionary<int, Node>();
            foreach (var pair in dictionaryOfScc)
            {
                multiValueOfScc.Add(pair.Value, pair.Key);
            }

            foreach (var lst in multiValueOfScc.Values)
            {
                peaks.Add(lst);
            }

            foreach (var node in nodes)
            {
                if (!dictionaryOfScc.ContainsKey(node))
                {
                    // Add all single peaks
                    peaks.Add(new List<Node>(1) { node });
                }
            }

            return peaks;
        }

        /// <summary>
        /// Uses reference equality, so points with equal m/z and intensity stay separate vertices
        /// and dictionary keys.
        /// </summary>
        private class Node
        {
            public double Mz { get; set; }
            public double Intensity { get; set; }
            public int ScanGroup { get; set; }
        }
        
        private class Edge : IEdge<Node>, IEquatable<Edge>
        {
            public Edge(Node source, Node target)
            {
                Source = source;
                Target = target;
            }

            public Node Source { get; private set; }
            public Node Target { get; private set; }

            public bool Equals(Edge other)
            {
                return Source.Equals(other.Source) && Target.Equals(other.Target);
            }
        }
    }
}
