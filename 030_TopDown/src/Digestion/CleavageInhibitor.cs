using System;
using System.Diagnostics;
using System.Text.Json.Serialization;
using TopDownProteomics.Proteomics;

namespace TopDown.Digestion
{
  /// <summary>
  /// Names a sequence that stops a cut when it sits on the given terminus side.
  /// </summary>
  [DebuggerDisplay("{" + nameof(InhibitingSequence) + "} on {" + nameof(Terminus)+"} terminus")]
  [Serializable]
  public class CleavageInhibitor : ICleavageInhibitor
  {
    [JsonConstructor]
    public CleavageInhibitor(string inhibitingSequence, Terminus terminus)
    {
      InhibitingSequence = inhibitingSequence;
      Terminus = terminus;
    }

    /// <summary>
    /// Copies one from any ICleavageInhibitor implementation.
    /// </summary>
    /// <summary>
    /// For NHibernate, which fills the stored members in after construction.
    /// </summary>
    private CleavageInhibitor()
    {
    }

    public CleavageInhibitor(ICleavageInhibitor inhibitor)
    {
      InhibitingSequence = inhibitor.InhibitingSequence;
      Terminus = inhibitor.Terminus;
    }

    public string InhibitingSequence { get; }
    public Terminus Terminus { get; }
  }
}
