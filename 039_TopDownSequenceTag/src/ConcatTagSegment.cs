using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.SequenceTag
{
    /// <summary>
    /// Segments that follow one another in the tag, such as the residues of a gap of two amino
    /// acids.
    /// </summary>
    public class ConcatTagSegment : TagSegment
    {
        private readonly List<ITagSegment> _subTagSegments;

        public ConcatTagSegment(ICollection<ITagSegment> subTagFragments)
        {
            if (subTagFragments == null || subTagFragments.Count == 0)
                throw new ArgumentException("subTagFragments must not be empty");

            _subTagSegments = new List<ITagSegment>(subTagFragments);
        }

        public IList<ITagSegment> SubTagFragments
        {
            get { return _subTagSegments; }
        }

        /// <summary>
        /// The parts are written one after another; the flag is passed down for the alternatives.
        /// </summary>
        public override string ToTagString(bool parens = false)
        {
            return string.Concat(_subTagSegments.Select(f => f.ToTagString(parens)));
        }

        /// <summary>
        /// Every sum of one possible mass of each part, e.g. [G|A] followed by S gives G+S and A+S.
        /// </summary>
        public override IEnumerable<double> GetPossibleMasses(MassType massType)
        {
            IEnumerable<double> sums = new[] { 0.0 };
            foreach (var segment in _subTagSegments)
            {
                var masses = segment.GetPossibleMasses(massType).ToList();
                sums = sums.SelectMany(s => masses, (s, m) => s + m).ToList();
            }
            return sums;
        }
    }
}
