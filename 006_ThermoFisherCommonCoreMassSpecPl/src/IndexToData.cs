using System;
using System.Linq;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
  /// <summary>
  /// Maps an index range onto ordered data values; Search and RangeToIndex assume Convert rises
  /// with the index between the limits set by SetLimits.
  /// </summary>
  abstract class IndexToData
  {
    int m_lowestIndex;
    int m_highestIndex;

    public void SetLimits(int lowest, int highest)
    {
      m_lowestIndex = lowest;
      m_highestIndex = highest;
    }
    /// <summary>
    /// Converts the index to the other data (masses, or time, or whatever)
    /// Descendors must implement this
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public abstract double Convert(int index);

    /// <summary>
    /// convert the range to limits on the actual values
    /// </summary>
    /// <param name="startRange"></param>
    /// <param name="endRange"></param>
    /// <returns></returns>
    public GenericRange<int> RangeToIndex(double startRange, double endRange)
    {
      int startIndex, endIndex;

      // Search returns the nearest index, which may fall below startRange, so the index steps up
      // one to keep the first value at or above it.
      startIndex = Math.Max(m_lowestIndex, Search(startRange));
      if (Convert(startIndex) < startRange)
        startIndex++;
      if (startIndex > m_highestIndex)
        startIndex = m_highestIndex;

      endIndex = Math.Max(startIndex, Search(endRange));
      // Likewise the end index steps back one if its value passes endRange; it can then fall one
      // below startIndex when no value lies inside the range.
      if (Convert(endIndex) > endRange)
        endIndex--;
      if (endIndex > m_highestIndex)
        endIndex = m_highestIndex;

      return new GenericRange<int>(startIndex, endIndex);
    }

    /// <summary>
    /// Converts from a range to appropriate indexes, using a binary search
    /// </summary>
    /// <param name="searchFor"></param>
    /// <returns></returns>
    public int Search(double searchFor)
    {
      // Values outside the data return the nearest limit index rather than failing.
      int startIndex = m_lowestIndex;
      int endIndex = m_highestIndex;

      if (Convert(startIndex) >= searchFor)
        return startIndex;
      else if (Convert(endIndex) < searchFor)
        return endIndex;

      while (endIndex > startIndex + 1)
      {
        int test = (endIndex + startIndex) / 2;

        if (Convert(test) < searchFor)
          startIndex = test;
        else
          endIndex = test;
      }

      // The binary search leaves the target between two neighbouring indexes; the nearer one wins,
      // and a tie goes to endIndex.
      if (searchFor - Convert(startIndex) < Convert(endIndex) - searchFor)
        return startIndex;
      else
        return endIndex;
    }


  }
}
