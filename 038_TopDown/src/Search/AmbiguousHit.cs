/*
 * Groups hits that explain a spectrum equally well: one representative answers every IHit member,
 * while the individual hits feed GetProformaIndexHash. That method builds a text key from the
 * modifications. Each mod of the representative that every other individual hit also carries is
 * written as a fixed "[set:id@index]" entry. The rest go into per-name groups that list every
 * location seen across the hits. GetIndividualHits unwraps wrapper chains to reach the hit list,
 * ModEquals decides which mods match, and groups are sorted by name so equal inputs give equal
 * keys.
 */
using System.Collections.Generic;
using System.Linq;
using Quadruple;
using TopDown.Biochemistry;
using TopDown.Results;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics;
using TopDown.Proteomics;
using TopDown.Collections;

namespace TopDown.Search;

public partial class AmbiguousHit : IHit, IWrapper<IHit>
{
    /// <summary>
    /// Marker locations for terminal mods in the group lists: -1 sorts before every residue index
    /// and int.MaxValue after, so once locations are ordered N comes first and C last.
    /// </summary>
    private static int _nTermInt = -1;
    private static int _cTermInt = int.MaxValue;

    /// <summary>
    /// Every IHit member below forwards to this hit; _individualHits is read only through
    /// IndividualHits and GetIndividualHits.
    /// </summary>
    private IHit _repHit;
    private IList<IHit> _individualHits;

    public AmbiguousHit(IHit representativeHit, IList<IHit> individualHits)
    {
        _repHit = representativeHit;
        _individualHits = individualHits;
    }


    public IHit Wrapped => _repHit;
    public ICandidateProteoform Proteoform => _repHit.Proteoform;

    public IInferredNeutralMass MatchingPrecursor => _repHit.MatchingPrecursor;

    public IReadOnlyCollection<IMatchedTheoreticalFragment> MatchedTheoreticalFragments =>
        _repHit.MatchedTheoreticalFragments;

    public double MassDifferenceDaltons => _repHit.MassDifferenceDaltons;
    public double MassDifferencePpm => _repHit.MassDifferencePpm;
    public int MatchedTheoreticalFragmentsCount => _repHit.MatchedTheoreticalFragmentsCount;
    public int NTerminalIonsCount => _repHit.NTerminalIonsCount;
    public int CTerminalIonsCount => _repHit.CTerminalIonsCount;
    public IDictionary<string, Quad> Scores => _repHit.Scores;
    public bool IsDeltaM => _repHit.IsDeltaM;

    public IEnumerable<IHit> IndividualHits => _individualHits;


    /// <summary>
    /// Works in three passes: each of the representative's mods is tested against all other hits,
    /// then the other hits add their locations to the open groups, then the groups are written.
    /// Example with mods X:1 and Y:2: the representative has X:1@5 and Y:2@10, the other hit has
    /// X:1@5 and Y:2@12. X:1@5 is shared and fixed. Y:2@10 opens group Y:2, the other hit adds 12,
    /// and the result is "[X:1@5]|[Y:2@10,12]". With no individual hits, every mod is fixed.
    /// </summary>
    public static string GetProformaIndexHash(IHit hit)
    {
        // repHit is the passed hit itself, so a witness is skipped only when it is that same
        // object; for an AmbiguousHit the Proteoform reads still reach its representative.
        IHit repHit = hit;
        IList<IHit> individualHits = GetIndividualHits(hit);
        string proformaStr = "";
        char separator = '|';

        // Maps each mod name to every non-fixed location across all hits; repeated locations are
        // removed by Distinct when the text is written.
        MultiValueDictionary<string, int> largestGroupDictionary = new();
        // Counts the representative's own non-fixed mods per name for the ^n suffix: the
        // representative with Y:2 at 3 and 7 and a witness with Y:2 at 4 and 8 gives
        // "[Y:2@3,4,7,8]^2".
        IDictionary<string, int> countDictionary = new Dictionary<string, int>();

        if (repHit.Proteoform.Proteoform.NTerminalModification != null) //that's a variable nterm mod
        {
            //any proteoform without the mod?
            bool groupNTerm = true;
            // The N-terminal mod stays fixed only if every other hit has an equal one; a single
            // hit without it, or with another, sends it to the groups.
            foreach (var witness in individualHits)
            {
                if (witness == repHit) continue;
                if (witness.Proteoform.Proteoform.NTerminalModification == null ||
                    !ModEquals(repHit.Proteoform.Proteoform.NTerminalModification!,
                        witness.Proteoform.Proteoform.NTerminalModification))
                {
                    groupNTerm = false;
                    break;
                }
            }

            string nTermModStr = GetSingleModStr(repHit.Proteoform.Proteoform.NTerminalModification);
            if (groupNTerm)
                proformaStr += $"[{nTermModStr}@N]{separator}";
            else
            {
                largestGroupDictionary.Add(nTermModStr, _nTermInt);
                if (!countDictionary.ContainsKey(nTermModStr))
                    countDictionary.Add(nTermModStr, 1);
                else
                    countDictionary[nTermModStr]++;
            }
        }

        // Indexes of fixed residue mods; the witness pass skips any mod at these indexes, whatever
        // its name, because that site is already written.
        List<int> indexedMods = new List<int>();
        if (repHit.Proteoform.Proteoform.Modifications != null)
        {
            foreach (IIndexedModificationIdentifier mod in repHit.Proteoform.Proteoform.Modifications)
            {
                //any proteoform without the mod?
                bool groupSingleMod = true;
                // A witness keeps this mod fixed if any of its mods passes ModEquals with it; a
                // witness with no modification list breaks the group.
                foreach (var witness in individualHits)
                {
                    if (witness == repHit) continue;
                    if (witness.Proteoform.Proteoform.Modifications != null)
                        if (witness.Proteoform.Proteoform.Modifications.Any(m => ModEquals(m, mod)))
                            continue;

                    groupSingleMod = false;
                    break;
                }

                string moidStr = GetSingleModStr(mod);
                if (groupSingleMod)
                {
                    proformaStr += $"[{moidStr}@{mod.Index}]{separator}";
                    indexedMods.Add(mod.Index);
                }
                else
                {
                    largestGroupDictionary.Add(moidStr, mod.Index);
                    if (!countDictionary.ContainsKey(moidStr))
                        countDictionary.Add(moidStr, 1);
                    else
                        countDictionary[moidStr]++;
                }
            }
        }

        if (repHit.Proteoform.Proteoform.CTerminalModification != null) //that's a variable cterm mod
        {
            //any proteoform without the mod?
            bool groupCTerm = true;
            foreach (var witness in individualHits)
            {
                if (witness == repHit) continue;
                if (witness.Proteoform.Proteoform.CTerminalModification == null ||
                    !ModEquals(repHit.Proteoform.Proteoform.CTerminalModification!,
                        witness.Proteoform.Proteoform.CTerminalModification))
                {
                    groupCTerm = false;
                    break;
                }
            }

            string cTermModStr = GetSingleModStr(repHit.Proteoform.Proteoform.CTerminalModification);
            if (groupCTerm)
                proformaStr += $"[{cTermModStr}@C]{separator}";
            else
            {
                largestGroupDictionary.Add(cTermModStr, _cTermInt);
                if (!countDictionary.ContainsKey(cTermModStr))
                    countDictionary.Add(cTermModStr, 1);
                else
                    countDictionary[cTermModStr]++;
            }
        }

        //now add all mods from individual hits, adding nonexisting ones to the matching dictionaries
        foreach (IHit witness in individualHits)
        {
            // Witnesses add their non-fixed locations here, which is how groups gain alternative
            // sites. A terminal mod equal to the representative's adds nothing, since its name is
            // already fixed or already holds the N or C marker.
            if (witness == repHit) continue;

            //nterm
            if (witness.Proteoform.Proteoform.NTerminalModification != null)
            {
                //is there a group for it already?
                if (!ModEquals(witness.Proteoform.Proteoform.NTerminalModification!,
                        repHit.Proteoform.Proteoform.NTerminalModification))
                    largestGroupDictionary.Add(
                        GetSingleModStr(witness.Proteoform.Proteoform.NTerminalModification!),
                        _nTermInt);
            }

            //other mods
            if (witness.Proteoform.Proteoform.Modifications != null)
            {
                // Mods at unfixed indexes are added under their own name even when the
                // representative never carries that mod; such a name has no count and so no ^n
                // suffix.
                foreach (IIndexedModificationIdentifier mod in witness.Proteoform.Proteoform.Modifications)
                {
                    if (!indexedMods.Contains(mod.Index))
                        largestGroupDictionary.Add(GetSingleModStr(mod), mod.Index);
                }
            }

            //cterm
            if (witness.Proteoform.Proteoform.CTerminalModification != null)
            {
                //is there a group for it already?
                if (!ModEquals(witness.Proteoform.Proteoform.CTerminalModification!,
                        repHit.Proteoform.Proteoform.CTerminalModification))
                    largestGroupDictionary.Add(
                        GetSingleModStr(witness.Proteoform.Proteoform.CTerminalModification!),
                        _cTermInt);
            }
        }

        //now do the big groups

        //make this deterministic
        var orderedModOptions = largestGroupDictionary.Keys.OrderBy(m => m);

        foreach (var modOption in orderedModOptions)
        {
            // Keys counted from the representative carry their count; keys seen only in witness
            // hits have no count and add no ^n suffix.
            int amount = countDictionary.TryGetValue(modOption, out int counted) ? counted : 1;
            // Locations are deduplicated and sorted numerically before the markers become letters,
            // e.g. {12, -1, 10, 12} is written "N,10,12".
            var listOfLocs = largestGroupDictionary[modOption].Distinct().OrderBy(i => i).ToList()
                .Select(i => i == _nTermInt ? "N" : i == _cTermInt ? "C" : i.ToString()).ToList();
            proformaStr += $"[{modOption}@{string.Join(",", listOfLocs)}]";
            if (amount > 1)
                proformaStr += $"^{amount}";
            proformaStr += separator;
        }


        //remove "|" at start and end
        return proformaStr.Trim(separator);
    }

    /// <summary>
    /// Same mod at the same residue: both null are equal and one null is unequal. Otherwise the
    /// indexes must match, and the cast hands the set id and mod id comparison to the other
    /// overload.
    /// </summary>
    private static bool ModEquals(IIndexedModificationIdentifier? mod1,
        IIndexedModificationIdentifier? mod2)
    {
        if (mod1 == null) return mod2 == null;
        if (mod2 == null) return false;
        return mod1.Index == mod2.Index &&
               ModEquals((IModificationIdentifier) mod1, (IModificationIdentifier) mod2);
    }

    /// <summary>
    /// The name of one mod inside the hash: its set id and mod id, e.g. "RESID:38", so equal
    /// mods (by ModEquals) give equal names.
    /// </summary>
    private static string GetSingleModStr(IModificationIdentifier mod)
    {
        return $"{mod.ModificationSetId}:{mod.ModificationId}";
    }

    private static bool ModEquals(IModificationIdentifier? mod1, IModificationIdentifier? mod2)
    {
        if (mod1 == null) return mod2 == null;
        if (mod2 == null) return false;
        return mod1.ModificationSetId == mod2.ModificationSetId &&
               mod1.ModificationId == mod2.ModificationId;
    }

    /// <summary>
    /// Uses each id directly when it already is a full modification and asks the provider
    /// otherwise, then compares chemical formulas, so different ids with equal formulas match.
    /// </summary>
    private static bool ModEqualsChemicalFormula(IModificationIdentifier? mod1Id, IModificationIdentifier? mod2Id, ICoreInformationProvider coreInformationProvider)
    {
        if (mod1Id == null) return mod2Id == null;
        if (mod2Id == null) return false;
        var mod1 = mod1Id as IModification  ?? coreInformationProvider.GetModification(mod1Id);
        var mod2 = mod2Id as IModification  ?? coreInformationProvider.GetModification(mod2Id);
        return mod1.GetChemicalFormula().Equals(mod2.GetChemicalFormula());
    }


    /// <summary>
    /// The AmbiguousHit test must come before unwrapping, because AmbiguousHit is itself a wrapper
    /// and would otherwise be unwrapped to its representative; any other hit yields an empty list.
    /// </summary>
    private static IList<IHit> GetIndividualHits(IHit hit)
    {
        while (hit is IWrapper<IHit> wrapper)
        {
            if (wrapper is AmbiguousHit ambiguousHit)
                return ambiguousHit._individualHits;

            hit = wrapper.Wrapped;
        }

        return Array.Empty<AmbiguousHit>();
    }
}
