using TopDown.Interfaces;

namespace TopDown.Results
{
	/// <summary>
	/// A modification on one residue of a proteoform, named by its modification set and id.
	/// </summary>
	public class ProteoformModification : IModification
	{
		public ProteoformModification(Proteoform proteoform, int index, string modificationSetId, int modificationId)
		{
			Proteoform = proteoform;
			Index = index;
			ModificationSetId = modificationSetId;
			ModificationId = modificationId;
		}

		/// <summary>
		/// Keeps only the set and id of the given modification.
		/// </summary>
		public ProteoformModification(Proteoform proteoform, int index, IModification modification)
			: this(proteoform, index, modification.ModificationSetId, modification.ModificationId)
		{
		}

		/// <summary>
		/// The proteoform whose residue carries the modification
		/// </summary>
		public Proteoform Proteoform { get; }

		/// <summary>
		/// The index of the modified residue in the proteoform's sequence
		/// </summary>
		public int Index { get; }

		public string ModificationSetId { get; }

		public int ModificationId { get; }
	}
}
