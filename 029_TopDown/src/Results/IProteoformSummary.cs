namespace TopDown.Results
{
	/// <summary>
	/// What a proteoform shows when hits on it are grouped: its sequence, the hash of its
	/// modifications and its terminal modifications.
	/// </summary>
	public interface IProteoformSummary
	{
		string Sequence { get; }

		/// <summary>
		/// Groups proteoforms that carry the same modifications.
		/// </summary>
		string HashCode { get; }

		ProteoformTerminalModification NTerminalModification { get; }
		ProteoformTerminalModification CTerminalModification { get; }
	}
}
