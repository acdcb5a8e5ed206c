/*
 * Loads shotgun-annotated protein forms through DatabaseLoader into mock gene submitters and
 * checks what they received. The first test builds a DB_index from tab-separated rows and reads it
 * back as the information provider. The second uses a mock core provider and its trypsin rule to
 * digest the candidate. The index is dropped in both the constructor and Dispose, so a leftover
 * index cannot affect a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using TopDown.Database.MySql;
using TopDown.Database.MySql.Legacy;
using TopDown.Biochemistry;
using TopDown.Database;
using TopDown.Digestion;
using TopDown.Mocks;
using TopDown.Proteomics;
using Xunit;

namespace TopDown.Tests
{
    /// <summary>
    /// DatabaseLoader.LoadShotgunAnnotatedEntry into gene submitters joined by MultipleGeneSubmitter,
    /// with the legacy MySQL reference data (a DB_index on the MariaDB server on localhost) as the
    /// core information provider.
    /// </summary>
    [Collection("DB_index")]
    public class DatabaseLoaderTests : MySqlIndexTestBase
    {
        public DatabaseLoaderTests() : base("mysqlload-")
        {
            // Dropping here as well as in Dispose means an index left by an earlier run does not
            // leak into this test.
            DropIndex();
        }

        public override void Dispose()
        {
            DropIndex();
            base.Dispose();
        }

        [Fact]
        public void LoadShotgunAnnotatedEntry_SubmitsTheGeneAndEveryExpandedForm()
        {
            var source = new MySqlDataSource(User, Password, Server);
            source.DBIndex_CreateDatabase();
            // Each Write call supplies one table's rows with tab-separated columns, matching the
            // "\t" separator passed after them.
            source.DBIndex_LoadData(
                Write("aa.txt", "1\tMethionine\tMet\tM\t131.04049\t131.1926", "2\tAlanine\tAla\tA\t71.03711\t71.0788",
                    "3\tSerine\tSer\tS\t87.03203\t87.0782", "4\tLysine\tLys\tK\t128.09496\t128.1741"),
                Write("fixed.txt", "1\tCarbamidomethyl\tC\t57.02146\t57.0513\tIAA"),
                Write("patch.txt", "patch1\tfirst patch\t1\t0"),
                Write("ptm.txt", "37\tAA0037\tO-phospho-L-serine\t79.9799\t79.96633\tS\t1\t2\t0",
                    "41\tAA0041\tN-acetyl-L-alanine\t42.0367\t42.01057\tA\t1\t3\t1",
                    "49\tAA0049\tN-acetyl-L-methionine\t42.0367\t42.01057\tM\t1\t3\t1"),
                Write("ptmtype.txt", "2\tphosphorylation\t79.9799\t79.96633\tMOD_RES\tphospho\tPhosphoprotein\tf00"),
                Write("resid.txt", "1\t37\tPhosphoserine"),
                "\t",
                true);
            // The provider is created after loading, so the caches it fills hold these rows.
            var provider = MySqlStandardInformationProvider.GetAndFillCaches(User, Password, Server);

            var entry = new ProteinEntry("P12345", "TEST_HUMAN", "Test protein");
            var isoform = (ProteinIsoform)entry.CreateIsoform("P12345", "Test protein", "MASKS");
            // RESID 37 (O-phospho-L-serine) possible on both serines.
            var candidate = new CandidateIsoformSequence(isoform, null, new[] { ProteinFeature.CreateResidPtm(2, 37), ProteinFeature.CreateResidPtm(4, 37) })
            {
                Sequence = "MASKS",
                ContainsNTerminus = true,
                ContainsCTerminus = true
            };
            isoform.CandidateIsoformSequences = new List<ICandidateIsoformSequence> { candidate };

            var first = new MockGeneSubmitter();
            var second = new MockGeneSubmitter();
            // Both mocks are wired into one MultipleGeneSubmitter; the second is then compared
            // with the first to show that both received the same forms.
            var submitter = new MultipleGeneSubmitter { GeneSubmitters = { first, second } };

            new DatabaseLoader().LoadShotgunAnnotatedEntry(entry, submitter, provider,
                new[] { new TerminalModification(TerminalModificationTypeHack.NTerm) });

            // One header line per entry: the entry name, the accession and the description.
            Assert.Equal(new[] { ">TEST_HUMAN, P12345; Test protein" }, first.Genes);
            Assert.Equal(first.ProteinForms.Select(x => x.Sequence), second.ProteinForms.Select(x => x.Sequence));

            // 16 forms = 2 (methionine kept or removed) × 2 (with or without acetylation) × 4 (no
            // phospho, both, the first alone, the second alone).
            var forms = first.ProteinForms.Select(x => x.Sequence).ToList();
            // With and without the methionine, each with and without N-terminal acetylation (RESID
            // 49 on M, 41 on A, kept on every form made from it); each shotgun annotated: only the
            // terminal modification, all phosphoserines, and each phosphoserine alone.
            Assert.Equal(new[]
            {
                "MASKS", "MA(37)SK(37)S", "MA(37)SKS", "MASK(37)S",
                "(49)MASKS", "(49)MA(37)SK(37)S", "(49)MA(37)SKS", "(49)MASK(37)S",
                "ASKS", "A(37)SK(37)S", "A(37)SKS", "ASK(37)S",
                "(41)ASKS", "(41)A(37)SK(37)S", "(41)A(37)SKS", "(41)ASK(37)S",
            }, forms);
        }

        [Fact]
        public void LoadShotgunAnnotatedEntry_InsertsTheGeneOnceForADigestedCandidate()
        {
            // The mock provider holds a single cleavage rule, which is cast to the concrete type
            // the loader parameter takes.
            var core = new MockCoreInformationProvider();
            var entry = new ProteinEntry("P12345", "TEST_HUMAN", "Test protein");
            var isoform = (ProteinIsoform)entry.CreateIsoform("P12345", "Test protein", "MASKASRAK");
            isoform.CandidateIsoformSequences = new List<ICandidateIsoformSequence>
            {
                new CandidateIsoformSequence(isoform, null, new IProteinFeature[0]) { Sequence = "MASKASRAK", ContainsNTerminus = true, ContainsCTerminus = true }
            };
            var submitter = new MockGeneSubmitter();

            // Trypsin cuts it into MASK, ASR and AK.
            new DatabaseLoader().LoadShotgunAnnotatedEntry(entry, submitter, core,
                cleavageRule: (CleavageRule)core.GetCleavageRules().Single(), maximumMissCleavages: 0, minimumMass: 0);

            // Several digested forms still produce a single gene header.
            Assert.Equal(new[] { ">TEST_HUMAN, P12345; Test protein" }, submitter.Genes);
            Assert.Contains("ASR", submitter.ProteinForms.Select(x => x.Sequence));
        }
    }
}
