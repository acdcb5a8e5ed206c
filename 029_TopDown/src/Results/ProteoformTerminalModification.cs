using TopDown.Biochemistry;

namespace TopDown.Results
{
	/// <summary>
	/// The modification on the N- or C-terminus of a proteoform. Two terminal modifications are
	/// equal when set and id are; the text form is "set:id".
	/// </summary>
	public class ProteoformTerminalModification : ModificationIdentifier
	{
		public ProteoformTerminalModification(string modificationSetId, int modificationId)
			: base(modificationSetId, modificationId)
		{
		}

		/// <summary>
		/// Keeps only the set and id of the given modification.
		/// </summary>
		public ProteoformTerminalModification(IModificationIdentifier modification)
			: this(modification.ModificationSetId, modification.ModificationId)
		{
		}
	}
}
