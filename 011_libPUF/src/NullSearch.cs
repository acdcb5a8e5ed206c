using System;

namespace libPUF
{
	/// <summary>
	/// Placeholder that SearchList holds under key 0 while it has no real search.
	/// </summary>
	public class NullSearch : Search
	{
		public NullSearch()
		{
			this.ID = 0;
			this.Type = "null";
            this.Comment = "Null Search";
		}
		
		public override Type getHitType()
		{
			throw new InvalidOperationException("Null Search has no Hit Type");
		}

		public override ISearchParameters getSearchParameters()
		{
			throw new InvalidOperationException("Null Search has no Search Parameters");
		}

		public override object Clone()
		{
			// Always a fresh instance. ID 0, Type and Comment come from the constructor, and
			// Results is never carried over.
			return new NullSearch();
		}

		#region Operator Overload

		public static bool operator==(NullSearch s1, NullSearch s2)
		{
			// Equal if they are both null, or both refer to the same object,
			// or if they have the same value
			if (ReferenceEquals(s1, null) && ReferenceEquals(s2, null))
				return true;

			if (ReferenceEquals(s1, null) || ReferenceEquals(s2, null))
				return false;

			// Only base fields exist to compare.
			if (!checkBaseEquality(s1, s2))
				return false;

			// If we've made it here, all fields are the same
			return true;
		}

		public static bool operator!=(NullSearch a, NullSearch b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != this.GetType())
				return false;

			return (this == ((NullSearch) obj));
		}

		public override int GetHashCode()
		{   // Get hash code from base class
			return baseHashCode(this);
		}

		#endregion
	}
}
