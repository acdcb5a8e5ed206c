using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Chemistry;
using TopDownProteomics.Chemistry;
using TopDown.Database;
using TopDown.Interfaces;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;

namespace TopDown.Results
{
	/// <summary>
	/// An isoform of an individual protein with possibly it's own IPathwayPredictions
	/// </summary>
	public class Proteoform : IProteoformSummary, IDualMass, IEquatable<Proteoform>
	{
		private IList<ProteoformModification> _mods = new System.Collections.ObjectModel.Collection<ProteoformModification>();
		public Proteoform()
		{
			// Replaces the collection set by the field initializer.
			_mods = new System.Collections.ObjectModel.Collection<ProteoformModification>();
			ProteoformIsoformPairs = new System.Collections.ObjectModel.Collection<ProteoformIsoformPair>();
		}

        public double GetMass(MassType massType)
        {
            return massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
        }

		public bool Equals(Proteoform other)
		{
			if (other == null)
				return false;

			// Terminal modifications count as equal when both are null, or when both are set and
			// Equals holds.
			bool nTermEqual = NTerminalModification == null && other.NTerminalModification == null
			                  || NTerminalModification != null && other.NTerminalModification != null &&
			                  NTerminalModification.Equals(other.NTerminalModification);

			bool cTermEqual = CTerminalModification == null && other.CTerminalModification == null
			                  || CTerminalModification != null && other.CTerminalModification != null &&
			                  CTerminalModification.Equals(other.CTerminalModification);

			// Modifications are compared only through HashCode, which is meant to group common
			// proteoforms. Isoforms and masses are not compared.
			return UnmodifiedSequence == other.UnmodifiedSequence &&
			       HashCode == other.HashCode && nTermEqual && cTermEqual;
		}

		#region IPathwayPrediction Members

		public int Id { get; protected set; }

		/// <summary>
		/// Gets or sets the proteoform record num.
		/// </summary>
		/// <value>The proteoform record num.</value>
		public int ProteoformRecordNum { get; set; }

        public double MonoisotopicMass { get; set; }

        public double AverageMass { get; set; }

		/// <summary>
		/// Gets or sets the hash code. This is so we can group common proteoform.
		/// </summary>
		/// <value>The hash code.</value>
		public string HashCode { get; set; }

		/// <summary>
		/// Gets or sets the protein sequence.
		/// </summary>
		/// <value>The protein sequence.</value>
		public string UnmodifiedSequence { get; set; }

		string IProteoformSummary.Sequence => UnmodifiedSequence;

		/// <summary>
		/// Determines the significance of this proteoform relative to those in the same explanation.
		/// Peaks with higher priors have higher peak shares.
		/// </summary>
		public double PriorWeight { get; set; }

		#endregion

		#region IHaveIsoforms Members

		protected IList<ProteoformIsoformPair> ProteoformIsoformPairs { get; set; }

		public IEnumerable<ProteinIsoform> GetIsoforms()
		{
			// Yields one isoform per pair, in the order the pairs were added. Duplicates are kept.
			return ProteoformIsoformPairs.Select(x => x.Isoform);
		}

		public IEnumerable<IsoformMap> GetIsoformMaps()
		{
			// Produces new IsoformMap objects on each enumeration, because Select is lazy.
			return ProteoformIsoformPairs.Select(x => new IsoformMap(x.Isoform, x.StartIndex, x.EndIndex));
		}

		public ProteoformIsoformPair GetFirstOrDefaultProteoformIsoformPair()
		{
			return ProteoformIsoformPairs.Count > 0 ? ProteoformIsoformPairs[0] : null;
		}

		/// <summary>
		/// Adds an isoform to this proteoform.
		/// </summary>
		/// <param name="isoform"></param>
		public void AddIsoform(ProteinIsoform isoform)
		{
			// The end index is inclusive. For a sequence of length 120 the span is 0 to 119.
			AddIsoform(isoform, 0, isoform.Sequence.Length - 1);
		}

		/// <summary>
		/// Adds an isoform to this proteoform.
		/// </summary>
		/// <param name="isoform"></param>
		/// <param name="startIndex"></param>
		/// <param name="endIndex"></param>
		public void AddIsoform(ProteinIsoform isoform, int startIndex, int endIndex)
		{
            ProteoformIsoformPairs.Add(new ProteoformIsoformPair { Proteoform = this, Isoform = isoform, StartIndex = startIndex, EndIndex = endIndex });
		}

		public void ClearIsoforms()
		{
			ProteoformIsoformPairs.Clear();
		}

		#endregion

		#region IModifiedResidues Members

		/// <summary>
		/// Gets the modifications on this pathway prediction.
		/// </summary>
		/// <value>The modifications.</value>
		public IEnumerable<ProteoformModification> Modifications 
		{ 
			get 
			{ 
				return _mods; 
			}
			protected set 
			{
				// An IList is kept by reference, so outside changes to it show up here. Any other
				// sequence is copied into a new List.
				if (value is IList<ProteoformModification>)
					_mods = value as IList<ProteoformModification>;
				else
					_mods = new List<ProteoformModification>(value);
			}
		}

		public ProteoformTerminalModification NTerminalModification { get; set; }
		public ProteoformTerminalModification CTerminalModification { get; set; }

		/// <summary>
		/// Returns the first modification at the index, or null when there is none.
		/// </summary>
		public ProteoformModification GetModificationAtIndex(int index)
		{
			foreach (ProteoformModification t in _mods)
			{
				if (t.Index == index)
					return t;
			} return null;
		}

		#endregion

		public void AddModification(int index, string modificationSetId, int modificationId)
		{
			_mods.Add(new ProteoformModification(this, index, modificationSetId, modificationId));
		}

		public void AddModification(int index, IModification modification)
		{
            _mods.Add(new ProteoformModification(this, index, modification));
		}

		/// <summary>
		/// Only Id is set, so the sequence, HashCode and isoform pairs are null or empty.
		/// </summary>
		public static Proteoform CreateDummyProteoform(int id)
		{
			return new Proteoform {Id = id};
		}

		public ChemicalFormula GetChemicalFormula(ICoreInformationProvider coreInformationProvider)
		{
			CandidateProteoform cp = CandidateProteoform.Create(this, coreInformationProvider);
			return cp.GetChemicalFormula(coreInformationProvider);
		}

		/// <summary>
		/// Gets the shuffled proteoform.
		/// Does not maintain isoform map.
		/// </summary>
		/// <returns></returns>
		public Proteoform GetShuffledProteoform()
		{
			// HashCode and Id are not carried over. The terminal modifications are shared by
			// reference, not copied.
			Proteoform geneProteoform = new Proteoform
				{
					AverageMass = AverageMass, CTerminalModification = CTerminalModification,
					MonoisotopicMass = MonoisotopicMass, NTerminalModification = NTerminalModification, PriorWeight = PriorWeight
				};

			foreach (ProteinIsoform geneIsoform in GetIsoforms())
				geneProteoform.AddIsoform(geneIsoform);

			// Each modification moves to permutation[oldIndex], so every modification stays on the
			// residue it was on before the shuffle.
			IList<int> permutation = RandomUtility.GetRandomPermutation(UnmodifiedSequence.Length);

			foreach (ProteoformModification mod in Modifications)
				geneProteoform.AddModification(permutation[mod.Index], mod.ModificationSetId, mod.ModificationId);
			var sequence = UnmodifiedSequence.ToArray();
			// Sorting the residues by the permutation keys puts the old residue i at position
			// permutation[i]. The keys sit in a copy, so the permutation list itself stays
			// unchanged.
			Array.Sort(permutation.ToArray(), sequence);
			geneProteoform.UnmodifiedSequence = new string(sequence);

			return geneProteoform;
		}
	}
}
