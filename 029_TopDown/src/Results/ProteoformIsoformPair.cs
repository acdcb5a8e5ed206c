using TopDown.Proteomics;

namespace TopDown.Results
{
	/// <summary>
	/// Links one proteoform to one isoform, with the start and end indexes giving the span of the
	/// isoform it covers.
	/// </summary>
	public class ProteoformIsoformPair
	{
        public ProteinIsoform Isoform { get; set; }
        public Proteoform Proteoform { get; set; }

        public int StartIndex { get; set; }
        public int EndIndex { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality ignores StartIndex and EndIndex, so two pairs over the same isoform and
            // proteoform match even when their spans differ.
            if (obj is ProteoformIsoformPair)
            {
                ProteoformIsoformPair pip = obj as ProteoformIsoformPair;
                if (Isoform.Equals(pip.Isoform))
                    return Proteoform.Equals(pip.Proteoform);
            } return false;
        }
        /// <summary>
        /// XOR of the two hashes is symmetric, so swapping which object sits in which slot gives
        /// the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Isoform.GetHashCode() ^ Proteoform.GetHashCode();
        }
    }
}
