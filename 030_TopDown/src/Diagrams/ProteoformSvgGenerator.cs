/*
 * Builds an SVG of a proteoform sequence by turning fixed, positional and terminal modifications
 * into highlights and passing them, with the fragment matches, to SvgGenerator. Fixed
 * modifications are registered beforehand through AddFixedModification and apply to every later
 * GetSvg call. Positional and terminal modifications that have a set id are looked up through the
 * information provider and coloured by their modification type. Those without a set id get a plain
 * orange box.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Results;
using TopDownProteomics.Biochemistry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;

namespace TopDown.Diagrams
{
  public class ProteoformSvgGenerator
  {
    /// <summary>
    /// Keyed by residue symbol, so each one-letter residue can hold only one fixed modification;
    /// Dictionary.Add throws on a second one for the same symbol.
    /// </summary>
    private readonly Dictionary<char, IModification> _fixedModifications = new Dictionary<char, IModification>();

    public void AddFixedModification(IResidue aminoAcid, IModification modification)
    {
      _fixedModifications.Add(aminoAcid.Symbol, modification);
    }

    public string GetSvg(IChemicalProteoform proteoform, int aminoAcidsPerRow,
      IEnumerable<IMatchedTheoreticalFragment> matches, ICoreInformationProvider informationProvider)
    {
      return GetSvg(proteoform.Sequence, proteoform.Modifications, proteoform.NTerminalModification,
        proteoform.CTerminalModification,
        aminoAcidsPerRow, matches, informationProvider);
    }

    public string GetSvg(string seq, ICollection<IIndexedModificationIdentifier>? modifications,
      IModificationIdentifier? nTerminalModification,
      IModificationIdentifier? cTerminalModification,
      int aminoAcidsPerRow, IEnumerable<IMatchedTheoreticalFragment> matches, ICoreInformationProvider informationProvider)
    {
      SvgGenerator generator = new SvgGenerator();

      List<SvgHighlight> highlights = new List<SvgHighlight>();

      // Every position whose letter is a key gets a blue text background; for example, with C
      // registered, the sequence ACDC highlights positions 1 and 3.
      if (_fixedModifications.Count > 0)
      {
        for (int i = 0; i < seq.Length; i++)
        {
          if (_fixedModifications.ContainsKey(seq[i]))
          {
            highlights.Add(new SvgHighlight(i, SvgHighlightType.TextBackground, "#00f", 1));
          }
        }
      }

      if (modifications != null)
      {
        foreach (var mod in modifications.OrderBy(x => x.Index))
        {
          if (mod.ModificationSetId == null)
          {
            highlights.Add(new SvgHighlight(mod.Index, SvgHighlightType.Box, "#ffa500",1));
          }
          else
          {
            var reference = informationProvider.GetModification(mod);
            highlights.Add(CreateHighlight(reference, mod.Index));
          }
        }
      }

      if (nTerminalModification != null)
      {
        // Terminal modifications sit one step outside the sequence: index -1 for the N terminus
        // and seq.Length for the C terminus.
        highlights.Add(GetHighlight(nTerminalModification, -1,informationProvider));
      }

      if (cTerminalModification != null)
      {
        highlights.Add(GetHighlight(cTerminalModification,seq.Length,informationProvider));
      }

      return generator.GetSvg(seq, aminoAcidsPerRow, matches, highlights);
    }

    private SvgHighlight GetHighlight(IModificationIdentifier mod, int index, ICoreInformationProvider informationProvider)
    {
      if (mod.ModificationSetId == null)
      {
        return new SvgHighlight(index, SvgHighlightType.Box, "#ffa500", 1);
      }

      var reference = informationProvider.GetModification(mod);

      return CreateHighlight(reference, index);
    }

    private SvgHighlight CreateHighlight(IModification modification, int index)
    {
      if (modification.ModificationType != null)
      {
        // The type's Color gets a '#' prefix, so it is expected without one: "f00" becomes "#f00".
        // A modification without a type aborts the whole SVG with a TopDownException.
        return new SvgHighlight(index, SvgHighlightType.Box, "#" + modification.ModificationType.Color, 1);
      }

      throw new TopDownException("Can't create highlight because modification doesn't have type set.");
    }
  }
}
