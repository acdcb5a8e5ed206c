/*
 * Describes a cleavage rule as an id, title, description, a set of enzyme cuts and an optional set
 * of inhibitors. Concrete EnzymeCut and CleavageInhibitor collections sit behind the interface
 * views.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Serialization;

namespace TopDown.Digestion
{
  [DebuggerDisplay("{" + nameof(Title) + "}")]
  [Serializable]
  public class CleavageRule : ICleavageRule
  {
    [JsonConstructor]
    public CleavageRule(string id, string title, string description, ICollection<EnzymeCut> enzymeCuts,
      ICollection<CleavageInhibitor>? cleavageInhibitors = null)
    {
      Id = id;
      Title = title;
      Description = description;
      // The JSON constructor keeps the given collections themselves, so later changes to them show
      // through the rule.
      EnzymeCuts = enzymeCuts;
      CleavageInhibitors = cleavageInhibitors;
    }

    /// <summary>
    /// Deep-copies the cuts and inhibitors into concrete types; a null inhibitor list stays null.
    /// </summary>
    /// <summary>
    /// For NHibernate, which fills the stored members in after construction.
    /// </summary>
    private CleavageRule()
    {
    }

    public CleavageRule(ICleavageRule rule)
    {
      Id = rule.Id;
      Title = rule.Title;
      Description = rule.Description;
      EnzymeCuts = new List<EnzymeCut>(rule.EnzymeCuts.Select(x => new EnzymeCut(x)));
      if (rule.CleavageInhibitors != null)
        CleavageInhibitors = new List<CleavageInhibitor>(rule.CleavageInhibitors.Select(x => new CleavageInhibitor(x)));
    }

    public string Id { get; private set; }
    public string Title { get; private set; }
    public string Description { get; private set; }
    public ICollection<EnzymeCut> EnzymeCuts { get; private set; }
    /// <summary>
    /// Each read builds a new list from the stored cuts, so adding to the list returned through
    /// ICleavageRule leaves the rule unchanged. The inhibitor view works the same way and stays
    /// null when no inhibitors are stored.
    /// </summary>
    ICollection<IEnzymeCut> ICleavageRule.EnzymeCuts => EnzymeCuts.Cast<IEnzymeCut>().ToList();
    public ICollection<CleavageInhibitor>? CleavageInhibitors { get; private set; }
    ICollection<ICleavageInhibitor>? ICleavageRule.CleavageInhibitors =>
      CleavageInhibitors?.Cast<ICleavageInhibitor>().ToList();
  }
}
