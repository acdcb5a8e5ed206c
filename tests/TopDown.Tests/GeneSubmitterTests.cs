/*
 * Checks how TopDownDataSource.ConvertProteinEntryToProteinForm turns a sequence with features
 * into a protein form, and how MultipleGeneSubmitter passes calls on to several submitters. A
 * minimal ISequenceFeatures stub supplies the sequence and feature list. Each conversion test
 * reads back the sequence string, residue count, per-residue counts or monoisotopic mass. One test
 * builds a temporary SQLite core database that holds only elements, residues and water, and
 * deletes the file after the conversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TopDown.CoreInformation;
using TopDown.Database;
using TopDown.Mocks;
using TopDown.Proteomics;
using Xunit;

namespace TopDown.Tests
{
    public class GeneSubmitterTests
    {
        /// <summary>
        /// Bare ISequenceFeatures with a settable sequence and feature list, where both termini
        /// default to present. The clones without features or with other features carry over only
        /// Sequence.
        /// </summary>
        private class TestSequence : ISequenceFeatures
        {
            public string Sequence { get; set; }
            public bool IsModified { get; set; }
            public bool ContainsNTerminus { get; set; } = true;
            public bool ContainsCTerminus { get; set; } = true;
            public ICollection<IProteinFeature> Features { get; } = new List<IProteinFeature>();
            public bool IsAlternateIsoform { get; set; }
            public IList<string> DescriptionFragments { get; set; } = new List<string>();
            public string BaseDescription => "test";
            public string GetFullDescription() => BaseDescription;
            public void AddDescriptionFragment(string fragment) => DescriptionFragments.Add(fragment);
            /// <summary>
            /// MemberwiseClone is shallow, so the clone shares the Features and
            /// DescriptionFragments collections with the original.
            /// </summary>
            public ISequenceFeatures Clone() => (ISequenceFeatures)MemberwiseClone();
            public ISequenceFeatures CloneWithNoFeatures() => new TestSequence { Sequence = Sequence };
            public ISequenceFeatures CloneWithDifferentFeatures(IEnumerable<IProteinFeature> differentFeatures) => new TestSequence { Sequence = Sequence };
        }

        [Fact]
        public void ConvertProteinEntryToProteinForm_AddsResidueMassesToWaterAndCountsResidues()
        {
            var provider = InMemoryCoreInformationProvider.CreateFromEmbedded();

            var form = TopDownDataSource.ConvertProteinEntryToProteinForm(new TestSequence { Sequence = "MAGK" }, provider);

            // Expected mass is one water plus the sum of the residue masses: water + M + A + G + K
            // for MAGK, compared to six decimals.
            var expected = provider.GetWaterMass(MassType.Monoisotopic) + "MAGK".Sum(c => provider.GetResidue(c).GetMass(MassType.Monoisotopic));
            Assert.Equal(expected, form.MonoMass, 6);
            Assert.Equal("MAGK", form.Sequence);
            Assert.Equal(4, form.NumBases);
            // MAGK starts with M, so Met is true, and A and K each occur once.
            Assert.True(form.Met);
            Assert.True(form.Known);
            Assert.True(form.BasicSequence);
            Assert.Equal(1, form.A);
            Assert.Equal(1, form.K);
        }

        [Fact]
        public void ConvertProteinEntryToProteinForm_WritesASingleResidueModificationBeforeItsResidue()
        {
            // a core database with residues and water only: the RESID modification the feature becomes is unknown there
            var embedded = InMemoryCoreInformationProvider.CreateFromEmbedded();
            // A unique temp file name keeps separate runs from sharing one database file.
            var path = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N") + ".db");
            // CreateDatabase lays down the schema that the loader fills next, and Commit runs
            // before the loader is disposed.
            new SQLiteCoreInformationDatabaseAdmin(path).CreateDatabase();
            using (var loader = new SQLiteCoreInformationLoader(path))
            {
                loader.LoadElements(embedded.GetElements());
                loader.LoadAminoAcids(embedded.GetResidues());
                loader.LoadCommonMass("water", embedded.GetWaterMass(MassType.Monoisotopic), embedded.GetWaterMass(MassType.Average));
                loader.Commit();
            }
            var sequence = new TestSequence { Sequence = "MAGK" };
            // A modification feature covering only position 1 to 1, with no modification set or id
            // given.
            sequence.Features.Add(ProteinFeature.CreateRangeProteinFeature(1, 1, TopDown.Proteomics.ProteinFeatureType.Modification));

            var form = TopDownDataSource.ConvertProteinEntryToProteinForm(sequence, new SQLiteCoreInformationProvider(path));
            File.Delete(path);

            // The parenthesised id is written ahead of A, the residue at zero-based position 1.
            // NumBases still counts four residues and not the inserted text.
            Assert.Equal("M(999)AGK", form.Sequence);
            Assert.Equal(4, form.NumBases);
        }

        [Fact]
        public void ConvertProteinEntryToProteinForm_KeepsTheResidueUnderAModificationOfAnotherSet()
        {
            var sequence = new TestSequence { Sequence = "MAGK" };
            // A Unimod PTM at index 0. The plain sequence is kept and M is still counted once.
            sequence.Features.Add(ProteinFeature.CreatePtm(0, "Unimod", 35));

            var form = TopDownDataSource.ConvertProteinEntryToProteinForm(sequence, InMemoryCoreInformationProvider.CreateFromEmbedded());

            Assert.Equal("MAGK", form.Sequence);
            Assert.Equal(4, form.NumBases);
            Assert.Equal(1, form.M);
        }

        [Fact]
        public void ConvertProteinEntryToProteinForm_KeepsTheResidIdAndMassOfAModificationFeature()
        {
            var provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            var sequence = new TestSequence { Sequence = "SAGK" };
            // A modification feature with set RESID and id 37 and no position. The expected string
            // writes (37) ahead of the whole sequence.
            sequence.Features.Add(new TopDown.Database.ProteoformMapping.ProteinFeatureNh { Type = TopDown.Proteomics.ProteinFeatureType.Modification, ModificationSetId = "RESID", ModificationId = 37 });

            var form = TopDownDataSource.ConvertProteinEntryToProteinForm(sequence, provider);

            // Expected mass adds the modification's fixed shift to water plus the residue masses.
            var expected = provider.GetWaterMass(MassType.Monoisotopic) + "SAGK".Sum(c => provider.GetResidue(c).GetMass(MassType.Monoisotopic)) + 79.966331;
            Assert.Equal("(37)SAGK", form.Sequence);
            Assert.Equal(expected, form.MonoMass, 6);
        }

        [Fact]
        public void MultipleGeneSubmitter_SendsEveryCallToEachSubmitter()
        {
            var first = new MockGeneSubmitter();
            var second = new MockGeneSubmitter();
            // Second is seeded with one gene first, so its returned ids run one ahead of first's.
            second.InsertGeneOnSubmit("P0", "earlier gene", "AAAA");
            var submitter = new MultipleGeneSubmitter { GeneSubmitters = { first, second } };
            var form = TopDownDataSource.ConvertProteinEntryToProteinForm(new TestSequence { Sequence = "PEPTIDE" }, InMemoryCoreInformationProvider.CreateFromEmbedded());

            var geneId = submitter.InsertGeneOnSubmit("P1", ">P1 test gene", "PEPTIDE");
            submitter.InsertProteinFormOnSubmit(0, ">P1 test gene", form);

            // the id handed back is the last submitter's
            Assert.Equal(1, geneId);
            // Each submitter received the new gene exactly once, and second still holds its
            // earlier gene ahead of it.
            Assert.Equal(new[] { ">P1 test gene" }, first.Genes);
            Assert.Equal(new[] { "earlier gene", ">P1 test gene" }, second.Genes);
            // The same form instance reached the first submitter.
            Assert.Same(form, first.ProteinForms.Single());
        }
    }
}
