/*
 * Holds one enzyme cut as a match sequence and an integer location, set by the JSON constructor or
 * copied value by value from any IEnzymeCut.
 */
using System;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace TopDown.Digestion
{
  [DebuggerDisplay("{" + nameof(MatchSequence) + "} at {" + nameof(Location) + "}")]
  [Serializable]
  public class EnzymeCut : IEnzymeCut
  {
    [JsonConstructor]
    public EnzymeCut(string matchSequence, int location)
    {
      MatchSequence = matchSequence;
      Location = location;
    }

    /// <summary>
    /// For NHibernate, which fills the stored members in after construction.
    /// </summary>
    private EnzymeCut()
    {
    }

    public EnzymeCut(IEnzymeCut cut)
    {
      MatchSequence = cut.MatchSequence;
      Location = cut.Location;
    }

    public string MatchSequence { get; }
    public int Location { get; }
  }
}
