/*
 * Models a tag segment that can be any one of several alternative segments. The constructor merges
 * the alternatives of any `OrTagSegment` passed in into this one's own list. The string form joins
 * the alternatives with "|", and the mass set combines every alternative's masses.
 */
namespace TopDown.SequenceTag
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class OrTagSegment : TagSegment
	{
		private readonly List<ITagSegment> _subTagSegments;

		public OrTagSegment(ICollection<ITagSegment> subTagFragments)
		{
			if (subTagFragments == null || subTagFragments.Count == 0)
				throw new ArgumentException("subTagFragments must not be empty");

			_subTagSegments = new List<ITagSegment>();
			// Merging happens only here, so the list stays one level deep. A fragment passed later
			// to `AddFragment` is stored as given.
			foreach (var fragment in subTagFragments)
			{
				if (fragment is OrTagSegment)
				{
					_subTagSegments.AddRange(((OrTagSegment) fragment)._subTagSegments);
				}
				else
				{
					_subTagSegments.Add(fragment);
				}
			}
		}

		public IList<ITagSegment> SubTagFragments
		{
			get
			{
				return _subTagSegments;
			}
		}

		public void AddFragment(ITagSegment fragment)
		{
			_subTagSegments.Add(fragment);
		}

		public override string ToTagString(bool parens = false)
		{
			string open = parens ? "(" : "[";
			string close = parens ? ")" : "]";
			// With `parens` false, alternatives `A` and `G` render as `[A|G]`. With `parens` true
			// they render as `(A|G)`, and the flag is passed down to each alternative.
			return open + string.Join("|", _subTagSegments.Select(f => f.ToTagString(parens))) + close;
		}

		public override IEnumerable<double> GetPossibleMasses(MassType massType)
		{
			// Duplicate masses from different alternatives are kept, not merged.
			return _subTagSegments.SelectMany(t => t.GetPossibleMasses(massType));
		}
	}
}
