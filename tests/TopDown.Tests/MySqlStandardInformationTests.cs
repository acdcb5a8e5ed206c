using System;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using TopDown.Biochemistry;
using TopDown.Database;
using TopDown.Database.MySql;
using TopDown.Database.MySql.Legacy;
using Xunit;

namespace TopDown.Tests
{
    /// <summary>
    /// MySqlStandardInformationProvider over a DB_index the code's own MySqlDataSource creates and
    /// loads on the MariaDB server on localhost (in the DB_index collection, so it never runs beside
    /// the other tests that rebuild that database).
    /// </summary>
    [Collection("DB_index")]
    public class MySqlStandardInformationTests : MySqlIndexTestBase
    {
        public MySqlStandardInformationTests() : base("mysqlstd-")
        {
        }

        public override void Dispose()
        {
            DropIndex();
            base.Dispose();
        }

        [Fact]
        public void GetAndFillCaches_ReadsAminoAcidsResidModificationsAndFixedModifications()
        {
            // Rows other tests loaded would stay beside these (loading replaces by key only).
            DropIndex();
            var source = new MySqlDataSource(User, Password, Server);
            source.DBIndex_CreateDatabase();
            source.DBIndex_LoadData(
                Write("aa.txt", "1\tGlycine\tGly\tG\t57.02146\t57.0519", "2\tSerine\tSer\tS\t87.03203\t87.0782", "3\tCysteine\tCys\tC\t103.00919\t103.1388"),
                Write("fixed.txt", "1\tCarbamidomethyl\tC\t57.02146\t57.0513\tIAA"),
                Write("patch.txt", "patch1\tfirst patch\t1\t0"),
                Write("ptm.txt", "21\tAA0037\tO-phospho-L-serine\t79.9799\t79.96633\tS\t1\t2\t0", "51\tAA0051\tN-acetyl-L-serine\t42.0367\t42.01057\tS\t1\t3\t1"),
                Write("ptmtype.txt", "2\tphosphorylation\t79.9799\t79.96633\tMOD_RES\tphospho\tPhosphoprotein\tf00"),
                Write("resid.txt", "1\t21\tPhosphoserine"),
                "\t",
                true);

            var provider = MySqlStandardInformationProvider.GetAndFillCaches(User, Password, Server);

            Assert.Equal(new[] { 'C', 'G', 'S' }, provider.GetResidues().Select(x => x.Symbol).OrderBy(x => x));
            Assert.Equal(87.03203, provider.GetResidue('S').GetMass(MassType.Monoisotopic), 5);
            Assert.Throws<Exception>(() => provider.GetAminoAcid('W'));

            var phospho = provider.GetModification(new ModificationIdentifier("RESID", 21));
            Assert.Equal("O-phospho-L-serine", phospho.Name);
            Assert.Equal(79.96633, phospho.GetDeltaMass(MassType.Monoisotopic), 5);
            Assert.Equal(TopDownProteomics.Biochemistry.ModificationTerminalSpecificity.N, ((ModificationBase)provider.GetModification(new ModificationIdentifier("RESID", 51))).AllowedTermini);
            // Only modifications of a known PTM type are found by that type's description.
            Assert.Equal(21, Assert.Single(provider.GetModificationsFromDescription("phosphorylation")).ModificationId);
            Assert.Equal("RESID", Assert.Single(provider.GetModificationSets()).Id);

            var fixedModification = Assert.Single(provider.GetFixedModifications());
            Assert.Equal('C', fixedModification.Target.Symbol);
            Assert.Equal(57.02146, fixedModification.MonoisotopicMass, 5);

            // UniProt feature text is cleaned before the RESID lookup.
            Assert.Equal(21, provider.GetResidFromSwissprotIdentifier("Phosphoserine; by CK2."));
            Assert.Throws<UnknownResidException>(() => provider.GetResidFromSwissprotIdentifier("Phosphothreonine"));
        }
    }
}
