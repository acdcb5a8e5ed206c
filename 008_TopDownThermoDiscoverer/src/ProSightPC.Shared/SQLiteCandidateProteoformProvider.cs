using System.Collections.Generic;
using System.Linq;
using SQLite;
using TopDown;
using TopDown.Search.BrilaTra;

namespace ProSightPC.Shared.Retriever
{
    /// <summary>
    /// The candidate proteoforms of a SQLite proteoform database, as the search nodes ask for them:
    /// the core's SQLite provider, optionally limited to genes, basic forms only, N-terminal
    /// modifications translated, and candidates sliding onto the targets' precursors within the
    /// given tolerance.
    /// </summary>
    public class SQLiteCandidateProteoformProvider : SQLiteBrilaTraCandidateProteoformProvider
    {
        public SQLiteCandidateProteoformProvider(string databaseFile, IProSightExtendedCoreInformationProvider informationProvider, bool onlyBasic, bool translateNTerminalModifications, MassType massType, IEnumerable<IDualMass> fixedModifications, ICollection<int> geneIds = null)
            : this(databaseFile, informationProvider, onlyBasic, translateNTerminalModifications, null, fixedModifications, geneIds)
        {
        }

        /// <summary>
        /// One precursor's query: the candidates within the tolerance of the targets' precursor
        /// masses (the target passed to the search carries the mass).
        /// </summary>
        public SQLiteCandidateProteoformProvider(string databaseFile, IProSightExtendedCoreInformationProvider informationProvider, bool onlyBasic, bool translateNTerminalModifications, double mass, MassType massType, Tolerance precursorTolerance, IEnumerable<IDualMass> fixedModifications)
            : this(databaseFile, informationProvider, onlyBasic, translateNTerminalModifications, precursorTolerance, fixedModifications, null)
        {
        }

        private SQLiteCandidateProteoformProvider(string databaseFile, IProSightExtendedCoreInformationProvider informationProvider, bool onlyBasic, bool translateNTerminalModifications, ITolerance precursorTolerance, IEnumerable<IDualMass> fixedModifications, ICollection<int> geneIds)
            : base(databaseFile, informationProvider,
                new Parameters(precursorTolerance, false, onlyBasic, translateNTerminalModifications),
                geneIds,
                (fixedModifications ?? Enumerable.Empty<IDualMass>()).OfType<ITargetedDualMass>().ToList(),
                null)
        {
        }

        /// <summary>The number of proteoforms in the database file (as the provider counts them).</summary>
        public static int GetNumProteoformsInDatabase(string databaseFile)
        {
            using (var connection = new SQLiteConnection(databaseFile, SQLiteOpenFlags.ReadOnly))
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM protein_form");
        }
    }
}
