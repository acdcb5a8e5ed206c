/*
 * Builds theoretical fragmentations of six-residue chemical proteoforms with the shared Provider
 * from SearchEngineTests and checks the resulting fragment names and masses. It covers HCD
 * terminal ions, internal fragments that share one composition, W ions under ETD, and the proline
 * rule for c and z ions. Expected masses are sums of the provider's own monoisotopic residue
 * masses, so they follow whatever residue table the provider holds.
 */
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using Xunit;
using static TopDown.Tests.SearchEngineTests;

namespace TopDown.Tests;

/// <summary>
/// TheoreticalFragmentation (016): terminal, internal and W ions and the proline rule.
/// </summary>
public class TheoreticalFragmentationTests
{
    /// <summary>
    /// Flattens each chemical fragment into its named fragments, so a fragment carrying several
    /// names appears once per name.
    /// </summary>
    private static List<TheoreticalNamedFragment> Named(TheoreticalFragmentation fragmentation)
        => fragmentation.TheoreticalChemicalFragments.SelectMany(f => f.NamedFragments).ToList();

    /// <summary>
    /// Adds the monoisotopic mass of each residue letter, e.g. "AC" gives mass(A) + mass(C), with
    /// no terminal groups.
    /// </summary>
    private static double ResidueSum(string residues)
        => residues.Sum(r => Provider.GetResidue(r).GetMass(MassType.Monoisotopic));

    [Fact]
    public void CreateFromProteoform_GivesEachTerminalIonWithItsMass()
    {
        var fragmentation = TheoreticalFragmentation.CreateFromProteoform(new ChemicalProteoform("ACDEFG"),
            Provider.GetIonTypesByFragmentationMethodId("HCD"), Provider, includeInternalFragments: false);

        var named = Named(fragmentation);
        // Fragments of 2 to 5 residues from each end: b2..b5 and y2..y5.
        Assert.Equal(new[] { "b2", "b3", "b4", "b5", "y2", "y3", "y4", "y5" }, named.Select(n => n.Name).OrderBy(n => n));
        // b2 must equal the bare residue sum of AC, while y2 must equal FG plus one water. Both
        // are checked to 6 decimal places.
        Assert.Equal(ResidueSum("AC"), named.Single(n => n.Name == "b2").TheoreticalChemicalFragment.GetMass(MassType.Monoisotopic), 6);
        Assert.Equal(ResidueSum("FG") + Provider.GetWaterMass(MassType.Monoisotopic), named.Single(n => n.Name == "y2").TheoreticalChemicalFragment.GetMass(MassType.Monoisotopic), 6);
    }

    [Fact]
    public void CreateFromProteoform_InternalFragmentsOfOneCompositionShareAnEntry()
    {
        var fragmentation = TheoreticalFragmentation.CreateFromProteoform(new ChemicalProteoform("GAGAGK"),
            Provider.GetIonTypesByFragmentationMethodId("HCD"), Provider);

        // Internal fragments are the named fragments not flagged as terminal.
        var internals = Named(fragmentation).Where(n => !n.IsTerminalFragment).ToList();
        Assert.Contains(internals, n => n.Name == "I1-3");
        // AG (1-3) and GA (2-4) have one formula, so one chemical fragment carries both names.
        var shared = internals.Single(n => n.Name == "I1-3").TheoreticalChemicalFragment;
        Assert.Contains(shared.NamedFragments, n => n.Name == "I2-4");
        Assert.Equal(ResidueSum("AG"), shared.GetMass(MassType.Monoisotopic), 6);
    }

    [Fact]
    public void CreateFromProteoform_WIonsFollowTheSideChainOfTheFragmentsFirstResidue()
    {
        var ionTypes = Provider.GetIonTypesByFragmentationMethodId("ETD");
        var withW = TheoreticalFragmentation.CreateFromProteoform(new ChemicalProteoform("GGDEFG"), ionTypes, Provider, includeInternalFragments: false, createWIons: true);

        // The null-conditional access skips named fragments that have no ion type, since a null
        // pair never equals W.
        var wIons = Named(withW).Where(n => n.IonType?.IonPair == IonPair.W).ToList();
        // C-terminal fragments start at F (no W loss), E and D, and G (none): W3 from E, W4 from D.
        Assert.Equal(new[] { "W3", "W4" }, wIons.Select(w => w.Name).OrderBy(n => n));
        double z3 = Named(withW).Single(n => n.Name == "z3.").TheoreticalChemicalFragment.GetMass(MassType.Monoisotopic);
        // E loses its side chain C2H3O2 (59.0133) from z3.
        Assert.Equal(z3 - 59.013304, wIons.Single(w => w.Name == "W3").TheoreticalChemicalFragment.GetMass(MassType.Monoisotopic), 4);
    }

    [Fact]
    public void CreateFromProteoform_ProlineRuleDropsCAndZIonsAtACleavageBeforeProline()
    {
        var ionTypes = Provider.GetIonTypesByFragmentationMethodId("ETD");
        var proteoform = new ChemicalProteoform("ACPEFG");

        // Both fragmentations use the same proteoform and ion types. They differ only in
        // removeNTerminalProlineCZFragments.
        var all = Named(TheoreticalFragmentation.CreateFromProteoform(proteoform, ionTypes, Provider, includeInternalFragments: false)).Select(n => n.Name).ToList();
        var ruled = Named(TheoreticalFragmentation.CreateFromProteoform(proteoform, ionTypes, Provider, includeInternalFragments: false, removeNTerminalProlineCZFragments: true)).Select(n => n.Name).ToList();

        Assert.Contains("c2", all);
        Assert.Contains("z4.", all);
        // In ACPEFG, c2 (AC) and z4. (PEFG) come from the one cleavage before P. The rule must
        // remove exactly these two and leave every other name.
        Assert.Equal(all.Except(new[] { "c2", "z4." }).OrderBy(n => n), ruled.OrderBy(n => n));
    }
}
