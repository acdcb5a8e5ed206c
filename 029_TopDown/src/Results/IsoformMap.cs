using TopDown.Proteomics;

namespace TopDown.Results
{
	/// <summary>
	/// The span of an isoform that a proteoform covers; the end index is inclusive.
	/// </summary>
	public class IsoformMap
	{
		public IsoformMap(ProteinIsoform isoform, int startIndex, int endIndex)
		{
			Isoform = isoform;
			StartIndex = startIndex;
			EndIndex = endIndex;
		}

		public ProteinIsoform Isoform { get; }
		public int StartIndex { get; }
		public int EndIndex { get; }
	}
}
