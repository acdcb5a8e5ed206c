/*
 * Builds de novo sequence tags from fragment ion masses. Ions are sorted by mass and, optionally,
 * water-loss peaks are removed. The ions then become vertices of a directed graph, with an edge
 * wherever the mass gap between two ions matches one residue or a short run of residues within
 * tolerance. Ranked shortest-path enumerators walk every path from a vertex with no incoming edges
 * to a reachable vertex with no outgoing edges. Each path becomes a tag scored by the sum of its
 * edge weights, and at most `MaxTags` of the lowest-scoring distinct tags are kept.
 */
namespace TopDown.SequenceTag
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using QuikGraph;
	using QuikGraph.Algorithms;
	using QuikGraph.Algorithms.RankedShortestPath;
	using TopDown.Biochemistry;
	using TopDown.InstrumentData;
	using TopDown.Interfaces;
	using TopDown.Tools;

	public class SequenceTagCompiler
	{
		public MassType FragmentMassType { get; set; }

		public Tolerance CompilerTolerance { get; set; }

		public int MinimumFragmentsUsed { get; set; }

		public List<string> FixedModifications { get; set; }

		public bool RemoveWaterLosses { get; set; }

		public int MaxTags { get; set; }

		/// <summary>
		/// Computes each edge's score from its segment and its two end ions. Lower totals rank
		/// first in the path search, and the default ignores the two ions.
		/// </summary>
		public Func<ITagSegment, INeutralMassSummary, INeutralMassSummary, double> EdgeWeights { get; set; }

		public int AminoAcidGap { get; set; }

		public bool UseOnlySpecialDipeptideGaps { get; set; }

		public SequenceTagCompiler()
		{
			MaxTags = 1000;
			EdgeWeights = EdgeWeight;
			AminoAcidGap = 2;
			UseOnlySpecialDipeptideGaps = false;
		}

		private List<IResidue> AminoAcids { get; set; }

		private double EdgeWeight(ITagSegment fragment, INeutralMassSummary source, INeutralMassSummary target)
		{
			var fragmentWeight = TagSegmentWeight(fragment);
			return 1.0*fragmentWeight;

		}

		/// <summary>
		/// A single residue weighs -1. A concatenation combines its parts as the reciprocal of the
		/// summed reciprocals, so two residues give 1/(-1 + -1) = -0.5 and three give -1/3. An
		/// alternative set takes its lowest member. Longer gaps therefore score closer to zero than
		/// the same residues crossed one edge at a time.
		/// </summary>
		private double TagSegmentWeight(ITagSegment fragment)
		{
			if (fragment is AminoAcidTagSegment)
			{
				return -1;
			}
			if (fragment is ConcatTagSegment)
			{
				return ((ConcatTagSegment)fragment).SubTagFragments.Select(TagSegmentWeight).Aggregate((a, f) => 1.0 / (1.0/a + 1.0/f));
			}
			if (fragment is OrTagSegment)
			{
				return ((OrTagSegment) fragment).SubTagFragments.Min(f => TagSegmentWeight(f));
			}

			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns how far the observed gap lies from the nearest mass the segment allows, as an
		/// absolute value.
		/// </summary>
		private double GetMinimumMassDifference(ITagSegment fragment, NeutralMass source, NeutralMass target)
		{
			var gap = target.Mass - source.Mass;
			return fragment.GetPossibleMasses(FragmentMassType).Min(d => Math.Abs(gap - d));
		}

		private double GetMinimumMassDifferenceRatio(ITagSegment fragment, NeutralMass source, NeutralMass target)
		{
			return GetMinimumMassDifference(fragment, source, target)/CompilerTolerance.GetTolerance(target.Mass);
		}

		private double EdgeWeightFunc<TVertex, TTag>(WeightedEdge<TVertex, TTag> edge)
		{
			return edge.Score;
		}

		public ICollection<Tag> CompileTags(IEnumerable<INeutralMassSummary> fragmentIons, ICoreInformationProvider infoProvider, IAminoAcidProvider aminoAcidProvider)
		{
			// Sorting by mass comes before water-loss removal and graph building, because both
			// depend on ascending order.
			var fragmentIonList = fragmentIons.ToList();
			Utility.SortByMass(fragmentIonList);
			
			if (RemoveWaterLosses)
			{
				RemoveWaterLossesFromFragments(fragmentIonList, CompilerTolerance, infoProvider.GetWaterMass(FragmentMassType));
			}

			AminoAcids = new List<IResidue>(aminoAcidProvider.GetAminoAcids());
			Utility.Sort(AminoAcids, FragmentMassType);
			var graph = new RemembersReachableVerticesGraph<INeutralMassSummary, WeightedEdge<INeutralMassSummary, ITagSegment>>(true, fragmentIonList.Count);
			graph.AddVertexRange(fragmentIonList);
			AddEdges(graph);

			var tags = FindTags(graph).ToList();
			tags.Sort();

			return tags;
		}

		private void RemoveWaterLossesFromFragments(IList<INeutralMassSummary> fragments, Tolerance tolerance, double waterMass)
		{
			// Starting from the heaviest ion, scans lighter ions downward while the residual
			// (heavy - light - water) is still below tolerance. Since masses ascend, that residual
			// only grows as `j` falls. A lighter ion within tolerance of one water loss is
			// removed, and `i` is decremented because the heavy ion's index shifts down by one.
			for (int i = fragments.Count - 1; i >= 1; i--)
			{
				var fragMass = fragments[i].Mass;
				var tol = tolerance.GetTolerance(fragMass);
				double deltaMass = 0;
				for (int j = i - 1; deltaMass < tol && j >= 0; j--)
				{
					var mass = fragments[j].Mass;
					deltaMass = fragMass - mass - waterMass;
					if (Math.Abs(deltaMass) < tol)
					{
						fragments.RemoveAt(j);
						--i;
					}
				}
			}
		}

		private void AddEdges(RemembersReachableVerticesGraph<INeutralMassSummary, WeightedEdge<INeutralMassSummary, ITagSegment>> graph)
		{
			// Gaps are ordered by mass so that `CompareNodes` can stop scanning once they get too
			// heavy. Pairs are visited by index distance, adjacent ions first. As a result, a pair
			// already joined through shorter edges is skipped rather than given a direct edge.
			var possibleAminoAcidGaps = GetAminoAcidGaps(UseOnlySpecialDipeptideGaps).OrderBy(s => s.GetMass(FragmentMassType)).ToList();
			var fragments = graph.Vertices.ToList();
			for (int i = 1; i < fragments.Count; i++)
			{
				for (int j = 0; j + i < fragments.Count; j++)
				{
					CompareNodes(graph, fragments[j], fragments[j + i], CompilerTolerance, FragmentMassType, possibleAminoAcidGaps);
				}
			}
		}

		private IEnumerable<Sequence> GetAminoAcidGaps(bool useOnlySpecialDipeptideGaps)
		{
			if (!useOnlySpecialDipeptideGaps)
			{
				return GetAminoAcidGaps();
			}
			else
			{
				return GetAminoAcidGapsForSpecialDipeptideGaps();
			}
		}

		/// <summary>
		/// Yields every ordered combination of one to `AminoAcidGap` residues, with repeats
		/// allowed. With 20 residues and a gap of 2, that is 20 + 400 = 420 sequences.
		/// </summary>
		private IEnumerable<Sequence> GetAminoAcidGaps()
		{

			for (int i = 1; i <= AminoAcidGap; i++)
			{
				foreach (var product in MathUtility.CartesianProduct(Enumerable.Repeat(AminoAcids, i)))
				{
					
					yield return new Sequence(product.ToList());
				}
			}
		}

		/// <summary>
		/// Yields every single residue, then a fixed set of eleven dipeptides built from G, A, S,
		/// V, E and D. Because this is an iterator, the exception below surfaces during
		/// enumeration, after all single residues have already been yielded.
		/// </summary>
		private IEnumerable<Sequence> GetAminoAcidGapsForSpecialDipeptideGaps()
		{
			IResidue G = null;
			IResidue A = null;
			IResidue S = null;
			IResidue V = null;
			IResidue E = null;
			IResidue D = null;

			foreach (var aminoAcid in AminoAcids)
			{
				yield return new Sequence(new IResidue[] { aminoAcid });
				switch (aminoAcid.Symbol)
				{
					case 'G':
						G = aminoAcid;
						break;
					case 'A':
						A = aminoAcid;
						break;
					case 'S':
						S = aminoAcid;
						break;
					case 'V':
						V = aminoAcid;
						break;
					case 'E':
						E = aminoAcid;
						break;
					case 'D':
						D = aminoAcid;
						break;
				}
			}

			if (G == null || A == null || S == null || V == null || E == null || D == null)
			{
				throw new Exception("Could not find amino acid G, A, S, V, E, or D.");
			}

			yield return new Sequence(new IResidue [] {G, A});
			yield return new Sequence(new IResidue[] { A, G});
			yield return new Sequence(new IResidue[] { E, G});
			yield return new Sequence(new IResidue[] { G, E});
			yield return new Sequence(new IResidue[] { A, D});
			yield return new Sequence(new IResidue[] { D, A});
			yield return new Sequence(new IResidue[] { S, V});
			yield return new Sequence(new IResidue[] { V, S});			

			yield return new Sequence(new IResidue[] { G, G });
			yield return new Sequence(new IResidue[] { G, V });
			yield return new Sequence(new IResidue[] { V, G });
		}

		private void CompareNodes(RemembersReachableVerticesGraph<INeutralMassSummary, WeightedEdge<INeutralMassSummary, ITagSegment>> graph, INeutralMassSummary leftNode, INeutralMassSummary rightNode, Tolerance tolerance, MassType massType, IEnumerable<Sequence> aminoAcidGaps)
		{
			// Skips pairs already connected by any path, keeping the graph free of edges that
			// shortcut existing chains.
			if (ContainsPath(graph, leftNode, rightNode))
			{
				return;
			}

			double left = leftNode.Mass;
			double right = rightNode.Mass;
			var deltaMass = tolerance.GetTolerance(right);
			double difference = right - left;
			IList<ITagSegment> tagFraments = new List<ITagSegment>();
			foreach (var aminoAcidGap in aminoAcidGaps)
			{
				var gap = difference - aminoAcidGap.GetMass(massType);
				// The tolerance comes from the heavier ion's mass. Since gaps ascend, a gap that
				// overshoots the difference by more than the tolerance means every later gap does
				// too, so the loop breaks.
				if (Math.Abs(gap) <= deltaMass)
				{
					// Even a single residue is wrapped in a `ConcatTagSegment`, so all gaps share
					// one shape.
					tagFraments.Add(new ConcatTagSegment(aminoAcidGap.AminoAcids.Select(a => new AminoAcidTagSegment(a)).ToList<ITagSegment>()));
				}
				else if (gap < -deltaMass)
				{
					break;
				}
			}

			if (tagFraments.Count > 0)
			{
				ITagSegment tagSegment;
				// A single match becomes the edge tag directly. Several matches become one
				// `OrTagSegment`, so each pair gets at most one edge.
				if (tagFraments.Count == 1)
				{
					tagSegment = tagFraments[0];
				}
				else
				{
					tagSegment = new OrTagSegment(tagFraments);
				}

				graph.AddEdge(new WeightedEdge<INeutralMassSummary, ITagSegment>(leftNode, rightNode, EdgeWeights(tagSegment, leftNode, rightNode), tagSegment));
			}
		}

		private IEnumerable<Tag> FindTags(RemembersReachableVerticesGraph<INeutralMassSummary, WeightedEdge<INeutralMassSummary, ITagSegment>> graph)
		{
			var foundSeqStrings = new HashSet<string>();
			var tags = new List<Tag>(MaxTags);
			// Each enumerator starts with key negative infinity, so each one yields its first path
			// before any ordering by score. Every pass re-sorts and advances the enumerator with
			// the lowest key. That key then becomes the score of its last path. An enumerator is
			// dropped when it runs out or when a full tag list rejects its path.
			var enumerators = GetPathEnumerators(graph);
			while (enumerators.Count > 0)
			{
				enumerators.Sort((t1, t2) => t1.Item1.CompareTo(t2.Item1));
				var best = enumerators.First();
				var enumerator = best.Item2;
				enumerators.RemoveAt(0); // remove

				if (enumerator.MoveNext())
				{
					var pathEdges = enumerator.Current;
					bool keepEnumerator;
					var min = ProcessPath(pathEdges, tags, foundSeqStrings, out keepEnumerator);
					if (keepEnumerator)
					{
						enumerators.Add(Tuple.Create(min, enumerator));
					}
				}
			}
			return tags;
		}

		private List<Tuple<double, IEnumerator<IEnumerable<WeightedEdge<INeutralMassSummary, ITagSegment>>>>> GetPathEnumerators(RemembersReachableVerticesGraph<INeutralMassSummary, WeightedEdge<INeutralMassSummary, ITagSegment>> graph)
		{
			var enumerators = new List<Tuple<double, IEnumerator<IEnumerable<WeightedEdge<INeutralMassSummary, ITagSegment>>>>>();
			// Reachability includes the vertex itself, so a vertex with no edges counts as both
			// source and target and is paired with itself.
			foreach (var source in graph.Vertices.Where(v => IsValidSource(graph, v)))
			{
				foreach (var target in graph.Vertices.Where(v => IsValidTarget(graph, v)))
				{
					if (graph.IsReachable(source, target))
					{
						// Bellman-Ford is used because every default edge weight is negative.
						var rsp = graph.GetHoffmanPavleyWithBellmanFord(source, target, EdgeWeightFunc);
						enumerators.Add(Tuple.Create(double.NegativeInfinity, rsp.ComputeAndGetAllPaths().GetEnumerator()));
					}
				}
			}
			return enumerators;
		}

		private bool IsValidSource(RemembersReachableVerticesGraph<INeutralMassSummary, WeightedEdge<INeutralMassSummary, ITagSegment>> graph, INeutralMassSummary vertex)
		{
			return graph.InDegree(vertex) == 0;
		}

		private bool IsValidTarget(RemembersReachableVerticesGraph<INeutralMassSummary, WeightedEdge<INeutralMassSummary, ITagSegment>> graph, INeutralMassSummary vertex)
		{
			return graph.OutDegree(vertex) == 0;
		}

		private double ProcessPath(IEnumerable<WeightedEdge<INeutralMassSummary, ITagSegment>> pathEdges, List<Tag> tags, ICollection<string> foundSeqStrings, out bool keepEnumerator)
		{
			var tag = CreateTag(pathEdges);
			keepEnumerator = AddTag(tags, foundSeqStrings, tag);
			// The sequence string is recorded after `AddTag` checks it, so the first occurrence of
			// a sequence is still accepted.
			foundSeqStrings.Add(tag.SequenceString);
			return tag.Score;
		}

		private Tag CreateTag(IEnumerable<WeightedEdge<INeutralMassSummary, ITagSegment>> pathEdges)
		{
			var edgeList = pathEdges.ToList();
			var tag = new Tag();
			tag.Sequence = new ConcatTagSegment(edgeList.Select(e => e.Tag).ToList());
			// The score sums edge scores. The fragment list is the first edge's source followed by
			// each edge's target, in path order.
			tag.Score = edgeList.Select(this.EdgeWeightFunc).Sum();
			tag.AddFragment(edgeList.First().Source);
			foreach (var edge in edgeList)
			{
				tag.AddFragment(edge.Target);
			}
			return tag;
		}
		
		private bool AddTag(List<Tag> tags, ICollection<string> foundSeqStrings, Tag tag)
		{
			bool keepEnumerator = true;
			double score = tag.Score;
			string seqString = tag.SequenceString;
			// A tag rejected for too few fragments or a repeated sequence still leaves
			// `keepEnumerator` true.
			if (tag.FragmentsUsed.Count >= MinimumFragmentsUsed && (!foundSeqStrings.Contains(seqString)))
			{
				if (tags.Count < MaxTags)
				{
					tags.Add(tag);
				}
				else
				{
					// Once the list is full, it is sorted and the new tag replaces the last entry
					// only if its score is strictly lower. Otherwise the caller stops that
					// enumerator.
					tags.Sort();
					if (score < tags.Last().Score)
					{
						tags.RemoveAt(tags.Count - 1);
						tags.Add(tag);
					}
					else
					{
						keepEnumerator = false;
					}
				}
			}
			return keepEnumerator;
		}

		private bool ContainsPath<TEdge>(RemembersReachableVerticesGraph<INeutralMassSummary, TEdge> graph, INeutralMassSummary source, INeutralMassSummary target) where TEdge : IEdge<INeutralMassSummary>
		{
			return graph.IsReachable(source, target);
		}

		private class WeightedEdge<TVertex, TTag> : IEdge<TVertex>
		{
			public WeightedEdge(TVertex source, TVertex target, double score, TTag tag)
			{
				Source = source;
				Target = target;
				Score = score;
				Tag = tag;
			}
			public TVertex Source { get; private set; }
			public TVertex Target { get; private set; }
			public double Score { get; private set; }
			public TTag Tag { get; private set; }
		}

		/// <summary>
		/// Wraps a bidirectional graph and keeps its transitive closure updated as edges are added.
		/// For each vertex, one dictionary holds every vertex reachable from it and the other holds
		/// every vertex that reaches it, each including the vertex itself. Vertices must be added
		/// through `AddVertexRange` before any edge touches them, since `AddEdge` looks them up.
		/// </summary>
		private class RemembersReachableVerticesGraph<TVertex, TEdge> where TEdge : IEdge<TVertex>
		{
			private readonly BidirectionalGraph<TVertex, TEdge> _graph;
			private readonly Dictionary<TVertex, HashSet<TVertex>> _reachableVerticesDictionary;
			private readonly Dictionary<TVertex, HashSet<TVertex>> _canReachVertexDictionary;

			public RemembersReachableVerticesGraph(bool allowParallelEdges, int capacity)
			{
				_graph = new BidirectionalGraph<TVertex, TEdge>(allowParallelEdges, capacity);
				_reachableVerticesDictionary = new Dictionary<TVertex, HashSet<TVertex>>();
				_canReachVertexDictionary = new Dictionary<TVertex, HashSet<TVertex>>();
			}

			public IEnumerable<TVertex> Vertices
			{
				get { return _graph.Vertices; }
			}

			public void AddEdge(TEdge edge)
			{
				_graph.AddEdge(edge);

				var source = edge.Source;
				var target = edge.Target;
				// After the edge source→target is added, every vertex reachable from the target
				// becomes reachable from every vertex that reaches the source, and both
				// dictionaries are updated to match.
				var canReachVertices = _canReachVertexDictionary[source];
				foreach (var v in _reachableVerticesDictionary[target])
				{
					_canReachVertexDictionary[v].UnionWith(canReachVertices);
				}

				var reachableVertices = _reachableVerticesDictionary[target];
				foreach (var v in _canReachVertexDictionary[source])
				{
					_reachableVerticesDictionary[v].UnionWith(reachableVertices);
				}
			}

			public void AddVertexRange(ICollection<TVertex> vertices)
			{
				_graph.AddVertexRange(vertices);
				foreach (var vertex in vertices)
				{
					_reachableVerticesDictionary[vertex] = new HashSet<TVertex> {vertex};
					_canReachVertexDictionary[vertex] = new HashSet<TVertex> {vertex};
				}
			}

			public int InDegree(TVertex vertex)
			{
				return _graph.InDegree(vertex);
			}

			public int OutDegree(TVertex vertex)
			{
				return _graph.OutDegree(vertex);
			}

			public IEnumerable<TEdge> InEdges(TVertex vertex)
			{
				return _graph.InEdges(vertex);
			}

			public IEnumerable<TEdge> OutEdges(TVertex vertex)
			{
				return _graph.OutEdges(vertex);
			}

			public HoffmanPavleyWithBellmanFord<TVertex, TEdge> GetHoffmanPavleyWithBellmanFord(TVertex source, TVertex target, Func<TEdge, double> edgeWeightFunc)
			{
				var rsp = new HoffmanPavleyWithBellmanFord<TVertex, TEdge>(_graph, edgeWeightFunc);
				rsp.SetRootVertex(source);
				rsp.SetGoalVertex(target);
				return rsp;
			}

			public bool IsReachable(TVertex source, TVertex target)
			{
				return _reachableVerticesDictionary[source].Contains(target);
			}
		}

		private class Sequence : IDualMass
		{
			private IList<IResidue> _aminoAcids;
			private double _monoMass;
			private double _avgMass;

			public Sequence(IList<IResidue> aminoAcids)
			{
				_aminoAcids = aminoAcids;
				_monoMass = _aminoAcids.Sum(a => a.MonoisotopicMass);
				_avgMass = _aminoAcids.Sum(a => a.AverageMass);
			}

			public IEnumerable<IResidue> AminoAcids
			{
				get { return _aminoAcids; }
			}

			public double MonoMass
			{
				get { return _monoMass; }
			}

			public double AvgMass
			{
				get { return _avgMass; }
			}

			/// <summary>
			/// Any mass type other than `Average` gets the monoisotopic sum.
			/// </summary>
			public double GetMass(MassType massType)
			{
				switch (massType)
				{
					case MassType.Average:
						return _avgMass;
					default:
						return _monoMass;
				}
			}
		}
	}
}
