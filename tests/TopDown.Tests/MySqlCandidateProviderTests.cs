/*
 * Runs MySqlCandidateProteoformProvider against a real MySQL-compatible server. The constructor
 * drops and recreates a test database and adds two genes and three protein forms, and Dispose
 * drops the database again. One test checks the factories for all forms, a precursor window, a
 * gene list and basic forms only, along with accession parsing, RESID modifications and decoys.
 * The other test checks that a precursor window takes fixed modifications off the stored mass
 * while the current culture writes decimals with a comma.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MySql.Data.MySqlClient;
using TopDown.Database.MySql;
using TopDown.Biochemistry;
using TopDown.Database.MySql.Legacy;
using TopDown.Tools;
using Xunit;

namespace TopDown.Tests
{
    /// <summary>
    /// MySqlCandidateProteoformProvider over a BrilaTra warehouse made by MySqlLegacyUtility on the
    /// MariaDB server on localhost (topdown/topdown unless TOPDOWN_MYSQL_USER / _PASSWORD say otherwise).
    /// </summary>
    public class MySqlCandidateProviderTests : IDisposable
    {
        private const string Server = "localhost";
        private const string Database = "td_candidates_test";
        /// <summary>
        /// Credentials come from the environment when set, with built-in defaults otherwise.
        /// </summary>
        private static readonly string User = Environment.GetEnvironmentVariable("TOPDOWN_MYSQL_USER") ?? "topdown";
        private static readonly string Password = Environment.GetEnvironmentVariable("TOPDOWN_MYSQL_PASSWORD") ?? "topdown";

        public MySqlCandidateProviderTests()
        {
            // No database is named here, because this connection drops and creates the test
            // database itself.
            using var connection = new MySqlConnection(MySqlLegacyUtility.GetMySqlConnectionString(Server, User, Password, null));
            connection.Open();
            // xUnit runs the constructor before each test, so every test starts from the same
            // three forms.
            MySqlLegacyUtility.ExecuteNonQuery(connection, "DROP DATABASE IF EXISTS " + Database);
            MySqlLegacyUtility.CreateBrilaTraDatabase(connection, Database);

            AddGene(connection, 1, ">ALBU_HUMAN, P02768; Albumin");
            AddGene(connection, 2, ">ACTB_HUMAN, P60709; Actin");
            // (55) is RESID 55, N6-acetyl-L-lysine, on the K after it; [15.9949] a custom mass.
            AddForm(connection, 1, "PEPTIDE", 799.36, 1);
            AddForm(connection, 1, "PEPTIDE(55)K", 969.47, 0);
            AddForm(connection, 2, "MA[15.9949]K", 365.18, 1);
        }

        public void Dispose()
        {
            using var connection = new MySqlConnection(MySqlLegacyUtility.GetMySqlConnectionString(Server, User, Password, null));
            connection.Open();
            MySqlLegacyUtility.ExecuteNonQuery(connection, "DROP DATABASE IF EXISTS " + Database);
        }

        private static void AddGene(MySqlConnection connection, int id, string description)
        {
            using var command = new MySqlCommand("insert into gene (id, Description) values (@id, @description)", connection);
            command.Parameters.AddWithValue("@id", id);
            command.Parameters.AddWithValue("@description", description);
            command.ExecuteNonQuery();
        }

        private static void AddForm(MySqlConnection connection, int geneId, string seq, double monoMass, int basic)
        {
            // The average mass column is given the monoisotopic value; the tests only read
            // monoisotopic masses.
            using var command = new MySqlCommand("insert into protein_form (id, seq, monoMass, avMass, basicSeq) values (@id, @seq, @mono, @mono, @basic)", connection);
            command.Parameters.AddWithValue("@id", geneId);
            command.Parameters.AddWithValue("@seq", seq);
            command.Parameters.AddWithValue("@mono", monoMass);
            command.Parameters.AddWithValue("@basic", basic);
            command.ExecuteNonQuery();
        }

        [Fact]
        public void Factories_FilterTheFormsAndCountThem()
        {
            var core = new MockCoreInformationProvider();

            var all = MySqlCandidateProteoformProvider.Create(core, MassType.Monoisotopic, User, Password, Database, Server);
            // Only the forward of each candidate pair is checked here.
            var candidates = all.GetCandidateProteoforms().Select(x => x.Forward).ToList();
            Assert.Equal(3, candidates.Count);
            Assert.Equal(3, all.GetNumProteoformsInDatabase());
            // The (55) marker is removed from the sequence, leaving PEPTIDEK.
            Assert.Equal(new[] { "PEPTIDE", "PEPTIDEK", "MAK" }, candidates.Select(x => x.Proteoform.Sequence));
            // Each candidate names its protein: the accession parsed from the gene description.
            Assert.Equal("P02768", candidates[0].Proteoform.BiologicalProteoform.Isoform.AccessionNumber);

            // The RESID modification sits on its residue and adds its delta to the computed mass.
            var acetyl = candidates[1];
            var modification = Assert.Single(acetyl.Proteoform.Modifications);
            // Index 7 is the zero-based position of the final K.
            Assert.Equal(7, modification.Index);
            Assert.Equal(55, modification.ModificationId);
            // 42.010565 is the acetyl delta added to the unmodified PEPTIDEK mass.
            Assert.Equal("PEPTIDEK".GetUnmodifiedSequenceMass(core).GetMass(MassType.Monoisotopic) + 42.010565,
                acetyl.GetMass(MassType.Monoisotopic), 4);

            var window = MySqlCandidateProteoformProvider.CreateWithPrecursorTolerance(core, 969.0, MassType.Monoisotopic,
                Tolerance.Create(1.0, MassUnit.Da), User, Password, Database, Server);
            // A window of 969 ± 1 Da takes only the stored 969.47; 799.36 and 365.18 lie outside
            // it.
            Assert.Equal("PEPTIDEK", Assert.Single(window.GetCandidates()).Proteoform.Sequence);
            Assert.Equal(1, window.GetProteoformsSearchedCount());

            var gene = MySqlCandidateProteoformProvider.CreateGeneRestricted(core, new List<int> { 2 }, User, Password, Database, Server);
            var actin = Assert.Single(gene.GetCandidateProteoforms());
            Assert.Equal("MAK", actin.Forward.Proteoform.Sequence);
            // The decoy is the forward candidate shuffled, with the same mass.
            Assert.Equal(actin.Forward.GetMass(MassType.Monoisotopic), actin.Decoy.GetMass(MassType.Monoisotopic), 6);

            var basic = MySqlCandidateProteoformProvider.Create(core, MassType.Monoisotopic, User, Password, Database, Server, onlyBasic: true);
            // Two forms have basicSeq set to 1.
            Assert.Equal(2, basic.GetProteoformsSearchedCount());
            Assert.Equal(2, basic.GetCandidateProteoforms().Count());
        }

        [Fact]
        public void CreateWithPrecursorTolerance_TakesTheFixedModificationsOffTheStoredMassUnderACommaCulture()
        {
            // This connection opens on the test database, because the insert names no database.
            using (var connection = new MySqlConnection(MySqlLegacyUtility.GetMySqlConnectionString(Server, User, Password, Database)))
            {
                connection.Open();
                // The stored mass is the unmodified one; C counts the cysteines.
                MySqlLegacyUtility.ExecuteNonQuery(connection, "insert into protein_form (id, seq, monoMass, avMass, basicSeq, C) values (2, 'PEPCK', 572.26, 572.66, 1, 1)");
            }
            var core = new MockCoreInformationProvider();
            var carbamidomethyl = new FixedModification("IAA", "Carbamidomethyl", new AminoAcid('C', "Cys", "Cysteine", 103.00919, 103.1388, string.Empty), 57.02146, 57.0513);
            var culture = CultureInfo.CurrentCulture;
            // Under a German culture the decimal separator is a comma, so the test fails if the
            // window's masses are written or read with the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // One cysteine times 57.02146 added to the stored 572.26 gives 629.28146, within
                // 0.5 Da of 629.28. Without the fixed modification the stored mass would be 57 Da
                // short of the window, and the other forms lie far outside it.
                var window = MySqlCandidateProteoformProvider.CreateWithPrecursorTolerance(core, 629.28, MassType.Monoisotopic,
                    Tolerance.Create(0.5, MassUnit.Da), User, Password, Database, Server, fixedModifications: new[] { carbamidomethyl });
                Assert.Equal("PEPCK", Assert.Single(window.GetCandidates()).Proteoform.Sequence);
            }
            finally
            {
                // CurrentCulture belongs to the thread, so it is restored even when an assertion
                // fails, keeping the culture from reaching later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
