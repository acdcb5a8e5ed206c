/*
 * Orders predefined searches by Name with string.CompareTo, so a null Name on the first argument
 * throws.
 */
using System;
using System.Collections;

namespace libPUF
{
	public class PredefinedSearchComparer : IComparer
	{
		public PredefinedSearchComparer()
		{
		}

		public int Compare(object x, object y)
		{
			PredefinedSearch first = (PredefinedSearch) x;
			PredefinedSearch second = (PredefinedSearch) y;
			return first.Name.CompareTo(second.Name);
		}
	}
}
