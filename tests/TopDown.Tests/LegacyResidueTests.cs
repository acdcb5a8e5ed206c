/*
 * Builds a three-residue amino acid table, wraps it in FixedModAminoAcidProvider with
 * carbamidomethyl on cysteine, and checks the shifted and base masses. It then writes a residue
 * list to a RESID string and parses it back into a sequence, one custom-mass index and one RESID
 * feature.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Database;
using TopDown.Interfaces;
using TopDown.Tools;
using Xunit;

namespace TopDown.Tests
{
    /// <summary>
    /// The legacy residue model: fixed modifications folded into the residues, residues written as a
    /// RESID string and read back.
    /// </summary>
    public class LegacyResidueTests
    {
        private class TableAminoAcids : IAminoAcidProvider
        {
            private readonly List<Interfaces.IResidue> _residues = new List<Interfaces.IResidue>
            {
                new AminoAcid('A', "Ala", "Alanine", 71.03711, 71.0788, string.Empty),
                new AminoAcid('C', "Cys", "Cysteine", 103.00919, 103.1388, string.Empty),
                new AminoAcid('S', "Ser", "Serine", 87.03203, 87.0782, string.Empty),
            };

            /// <summary>
            /// Single throws for a symbol that is not in the table.
            /// </summary>
            public Interfaces.IResidue GetAminoAcid(char symbol) => _residues.Single(x => x.Symbol == symbol);

            public IEnumerable<Interfaces.IResidue> GetAminoAcids() => _residues;
        }

        [Fact]
        public void FixedModifications_ShiftTheirResidues_AndAreWrittenAsMassesInTheResidString()
        {
            var table = new TableAminoAcids();
            var carbamidomethyl = new FixedModification("IAA", "Carbamidomethyl", table.GetAminoAcid('C'), 57.02146, 57.0513);
            var provider = new FixedModAminoAcidProvider(new[] { carbamidomethyl }, table);

            // 103.00919 + 57.02146 = 160.03065; the base mass stays that of the unmodified
            // cysteine.
            Assert.Equal(160.03065, provider.GetAminoAcid('C').GetMass(MassType.Monoisotopic), 5);
            Assert.Equal(103.00919, provider.GetAminoAcid('C').GetBaseMass(MassType.Monoisotopic), 5);
            Assert.Equal(71.03711, provider.GetAminoAcid('A').GetMass(MassType.Monoisotopic), 5);
            // The table's own lookup would throw for W, so this null comes from
            // FixedModAminoAcidProvider itself.
            Assert.Null(provider.GetAminoAcid('W'));

            var phospho = new Modification("RESID", 21, "O-phospho-L-serine", null, 79.96633, 79.9799, new List<char> { 'S' },
                TopDownProteomics.Biochemistry.ModificationTerminalSpecificity.None);
            var residues = new List<TopDownProteomics.Biochemistry.IResidue>
            {
                (AminoAcid)provider.GetAminoAcid('A'),
                (CustomModifiedAminoAcid)provider.GetAminoAcid('C'),
                new ModifiedResidue((AminoAcid)provider.GetAminoAcid('S'), phospho),
            };

            var resid = residues.ToResidString();
            // The cysteine's fixed modification is written as its mass in brackets and the
            // phosphoserine as its RESID id in parentheses, each placed ahead of its residue.
            Assert.Equal("A[57.02146]C(21)S", resid);

            var info = resid.ConvertResidToSequence(new MockCoreInformationProvider());
            Assert.Equal("ACS", info.Sequence);
            var custom = Assert.Single(info.CustomModificationIndexes);
            // Indexes are zero-based: the custom mass sits on C at 1 and the RESID feature on S at
            // 2.
            Assert.Equal((1, 57.02146), (custom.Index, custom.Mass));
            var feature = Assert.Single(info.Features);
            Assert.Equal((2, "RESID", 21), (feature.StartIndex, feature.ModificationSetId, feature.ModificationId));
        }
    }
}
