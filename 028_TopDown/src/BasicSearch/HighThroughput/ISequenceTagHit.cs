namespace TopDown.Interfaces
{
	/// <summary>
	/// A candidate found by a sequence-tag search; a higher score is a better hit.
	/// </summary>
	public interface ISequenceTagHit
	{
		double Score { get; }
	}
}
