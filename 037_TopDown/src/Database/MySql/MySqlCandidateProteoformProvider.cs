/*
 * Reads candidate proteoforms from a MySQL protein_form table joined to its gene row and turns
 * each row into a forward/decoy candidate pair. One of three static factories sets the filter
 * fields: a basic-sequence flag, a gene id list, or a precursor mass window. GetFilterString reads
 * those fields on every call, so GetCandidateProteoforms and GetProteoformsSearchedCount apply the
 * same filters. Rows are streamed lazily: the query runs only when the returned sequence is
 * enumerated, and its connection stays open until enumeration ends or the enumerator is disposed.
 * IsCandidateValidForTarget applies the same precursor tolerance in memory, against each target's
 * precursors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySql.Data.MySqlClient;
using TopDown.Biochemistry;
using TopDown.Database;
using TopDown.Database.MySql.Legacy;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Search;
using TopDown.Messaging;
using TopDown.Proteomics;


namespace TopDown.Database.MySql
{
    public class MySqlCandidateProteoformProvider : ICandidateProteoformProvider
    {
        private readonly ICoreInformationProvider _infoProvider;
        private readonly string _user;
        private readonly string _password;
        private readonly string _databaseName;
        private readonly string _serverName;
        /// <summary>
        /// The filter fields below are set only by the static factories, after construction. A
        /// factory that skips a field leaves it at its default (false, 0 or null); a null tolerance
        /// or gene list turns that filter off.
        /// </summary>
        private bool _onlyBasic = false;
        /// <summary>
        /// Read only when _precursorTolerance is non-null, which happens only through
        /// CreateWithPrecursorTolerance.
        /// </summary>
        private double _precursorMass;
        private bool _translateNTerminalModification;
        private MassType _precursorMassType;
        private Tolerance _precursorTolerance;
        private ICollection<int> _geneIds;
        private ICollection<FixedModification> _fixedModifications;

        /// <summary>
        /// Private, so instances come only from the factories, which fill in the filter fields
        /// after this runs.
        /// </summary>
        private MySqlCandidateProteoformProvider(ICoreInformationProvider infoProvider,
            string userName,
            string password,
            string databaseName,
            string serverName = "localhost")
        {
            this._infoProvider = infoProvider;
            this._user = userName;
            _password = password;
            _databaseName = databaseName;
            _serverName = serverName;
        }

        /// <summary>
        /// Returns a new, unopened connection on each call; the caller opens it and disposes it
        /// through a using block.
        /// </summary>
        MySqlConnection GetConnection()
        {
            return new MySqlConnection(MySqlLegacyUtility.GetMySqlConnectionString(_serverName, _user, _password, _databaseName));
        }

        /// <summary>
        /// The only factory that sets _precursorTolerance, so it is the only one whose query gets a
        /// mass window and whose IsCandidateValidForTarget can return false.
        /// </summary>
        public static MySqlCandidateProteoformProvider CreateWithPrecursorTolerance(
            ICoreInformationProvider standardInformationProvider,
            double precursorMass,
            MassType precursorMassType,
            Tolerance precursorTolerance,
            string userName,
            string password,
            string databaseName,
            string serverName = "localhost",
            bool onlyBasic = false,
            ICollection<FixedModification> fixedModifications = null,
            bool translateNTerminalModification = true)
        {
            var forms = new MySqlCandidateProteoformProvider(standardInformationProvider, userName, password, databaseName, serverName);
            forms._onlyBasic = onlyBasic;
            forms._precursorMass = precursorMass;
            forms._precursorMassType = precursorMassType;
            forms._precursorTolerance = precursorTolerance;
            forms._fixedModifications = fixedModifications;
            forms._translateNTerminalModification = translateNTerminalModification;

            return forms;
        }

        /// <summary>
        /// Leaves _precursorMassType at the enum's default value, and GetCandidateProteoforms picks
        /// its mass column from it. It also leaves _translateNTerminalModification false, where the
        /// other two factories default it to true.
        /// </summary>
        public static MySqlCandidateProteoformProvider CreateGeneRestricted(
            ICoreInformationProvider standardInformationProvider,
            ICollection<int> geneIds,
            string userName,
            string password,
            string databaseName,
            string serverName = "localhost",
            bool onlyBasic = false)
        {
            var forms = new MySqlCandidateProteoformProvider(standardInformationProvider, userName, password, databaseName, serverName);
            forms._onlyBasic = onlyBasic;
            forms._geneIds = geneIds;
            return forms;
        }

        /// <summary>
        /// Sets no mass window or gene list, so the query returns every joined row unless onlyBasic
        /// adds the basicSeq filter.
        /// </summary>
        public static MySqlCandidateProteoformProvider Create(ICoreInformationProvider standardInformationProvider,
            MassType precursorMassType,
            string userName,
            string password,
            string databaseName,
            string serverName = "localhost",
            bool onlyBasic = false,
            ICollection<FixedModification> fixedModifications = null,
            bool translateNTerminalModification = true)
        {
            var forms = new MySqlCandidateProteoformProvider(standardInformationProvider, userName, password, databaseName, serverName);
            forms._onlyBasic = onlyBasic;
            forms._precursorMassType = precursorMassType;
            forms._fixedModifications = fixedModifications;
            forms._translateNTerminalModification = translateNTerminalModification;
            return forms;
        }

        /// <summary>
        /// whereClause is null when no filter is set, and String.Format renders null as empty text,
        /// so the query then has no WHERE. Example: with only onlyBasic set, the query ends in
        /// "WHERE basicSeq = 1".
        /// </summary>
        public IEnumerable<ICandidateProteoformForwardDecoyPair> GetCandidateProteoforms()
        {
            string whereClause = GetFilterString();


            string query = String.Format(@"SELECT PF.fid, PF.id, PF.seq, PF.{0} AS mass, PF.numBases, G.description
                    FROM protein_form AS PF
                    INNER JOIN gene AS G ON G.id = PF.id
                    {1}",
                              _precursorMassType == MassType.Monoisotopic ? "monoMass" : "avMass",
                              whereClause);
            return GetFormsInternal(query);
        }

        /// <summary>
        /// An iterator: nothing in the body runs, not even opening the connection, until the caller
        /// starts enumerating.
        /// </summary>
        private IEnumerable<ICandidateProteoformForwardDecoyPair> GetFormsInternal(string query)
        {

            using (var conn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand(query, conn);
                // A timeout of 0 means the command waits without limit, so long scans of a large
                // table are not cut off.
                cmd.CommandTimeout = 0;
                conn.Open();

                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string description = (string)reader["description"];
                        string sequence = (string)reader["seq"];
                        // GetValueOrDefault turns a null result into 0.
                        int id = reader.GetInt32Safe("id").GetValueOrDefault();

                        //now parse description for accession & uniprotId
                        Match match = Regex.Match(description, @">(.*?), *([\w\d]*)");
                        string uniprotId = match.Groups[1].Value;
                        string accessionNumber = match.Groups[2].Value;

                        // The proteoform's id comes from PF.fid, while the isoform below gets the
                        // gene id from PF.id.
                        var proteoform = LegacyUtility.CreateProteoformFromResidString(reader.GetInt32Safe("fid").GetValueOrDefault(), sequence, _infoProvider, _translateNTerminalModification);

                        // The older UniProt id is the entry's gene name, as ProteinEntryNh maps it.
                        var protein = new ProteinEntry(accessionNumber, uniprotId, description);

                        var isoform = (ProteinIsoform)protein.CreateIsoform(protein.AccessionNumber, protein.Description, sequence);
                        isoform.Id = id;

                        proteoform.AddIsoform(isoform);

                        // Each row becomes one pair whose decoy comes from a shuffle factory.
                        yield return new CandidateProteoformForwardDecoyPair(CandidateProteoform.Create(proteoform, _infoProvider), new ShuffleCandidateProteoformFactory(), _infoProvider);
                    }
                    reader.Close();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// The forward candidates of GetCandidateProteoforms; the filters are the ones the factory
        /// set, so the targets are not read here.
        /// </summary>
        public IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets = null, IMessenger messenger = null, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            // Select is deferred, so each enumeration of the result runs the database query again.
            return GetCandidateProteoforms().Select(x => x.Forward);
        }

        /// <summary>
        /// Without a precursor tolerance every candidate is valid; with one, a candidate is valid
        /// when its mass is within tolerance of one of the target's precursors (or the target has
        /// none).
        /// </summary>
        public bool IsCandidateValidForTarget(ICandidateProteoform candidateProteoform, ITarget target)
        {
            if (_precursorTolerance == null)
            {
                return true;
            }

            var precursors = target.Precursors;
            for (int i = 0; i < precursors.Count; i++)
            {
                // A result of 0 counts as a match. The candidate's mass is taken in the same mass
                // type as the precursor it is compared with.
                if (_precursorTolerance.IsWithinTolerance(candidateProteoform.GetMass(precursors[i].MassType), precursors[i].Mass) == 0)
                {
                    return true;
                }
            }

            // Reached only when no precursor matched, so this is true only for a target with no
            // precursors at all.
            return precursors.Count == 0;
        }

        /// <summary>
        /// Counts protein_form rows without the gene join that GetCandidateProteoforms uses. A form
        /// with no matching gene row is counted here but yields no candidate.
        /// </summary>
        public int GetProteoformsSearchedCount()
        {
            string whereClause = GetFilterString();
            string query = string.Format(@"SELECT COUNT(*)
                    FROM protein_form AS PF
                    {0}", whereClause);
            using (var conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand(query, conn))
                {
                    cmd.CommandTimeout = 0;
                    conn.Open();
                    int result = Convert.ToInt32(cmd.ExecuteScalar());
                    conn.Close();
                    return result;
                }
            }

        }

        /// <summary>
        /// Counts every row, ignoring all filters.
        /// </summary>
        public int GetNumProteoformsInDatabase()
        {
            string query = @"SELECT COUNT(*)
                    FROM protein_form AS PF";
            using (var conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand(query, conn))
                {
                    cmd.CommandTimeout = 0;
                    conn.Open();
                    int result = Convert.ToInt32(cmd.ExecuteScalar());
                    conn.Close();
                    return result;
                }
            }
        }

        /// <summary>
        /// Joins the active filters with AND, or returns null when none is active.
        /// </summary>
        private string GetFilterString()
        {
            List<string> whereClauses = new List<string>(3);

            if (_onlyBasic)
            {
                whereClauses.Add("basicSeq = 1");
            }

            // An empty gene list is treated like null and adds no restriction. Example: ids {3, 7}
            // give "PF.id IN (3,7)".
            if (_geneIds != null && _geneIds.Count > 0)
            {
                whereClauses.Add(String.Format("PF.id IN ({0})", String.Join<int>(",", _geneIds)));
            }

            if (_precursorTolerance != null)
            {
                // Turns the tolerance into an absolute half-width at the precursor mass.
                double tol = _precursorTolerance.GetTolerance(_precursorMass);

                string fixedMods = null;
                if (_fixedModifications != null && _fixedModifications.Count > 0)
                {
                    StringBuilder fixedModsSB = new StringBuilder();
                    foreach (var fixedMod in _fixedModifications)
                    {
                        // Builds, for example, " - (PF.C * 57.02)", which subtracts the mod mass times
                        // that residue's count column from both bounds. The number is formatted with
                        // the invariant culture, so the SQL always uses a dot decimal separator.
                        fixedModsSB.Append(
                                           String.Format(CultureInfo.InvariantCulture, " - (PF.{0} * {1})",
                                                         fixedMod.Target.Symbol,
                                                         _precursorMassType == MassType.Monoisotopic
                                                             ? fixedMod.MonoisotopicMass
                                                             : fixedMod.AverageMass));
                    }
                    fixedMods = fixedModsSB.ToString();
                }


                // Example: monoisotopic, mass 10000, tol 0.1 and one fixed mod on C of 57.02 give
                // "monoMass >= 9999.9 - (PF.C * 57.02) AND monoMass <= 10000.1 - (PF.C * 57.02)".
                // The invariant culture keeps the decimal points in the bounds as dots, and
                // fixedMods is null (empty) when there are no fixed mods.
                whereClauses.Add(String.Format(CultureInfo.InvariantCulture, "{0} >= {1}{3} AND {0} <= {2}{3}",
                                               _precursorMassType == MassType.Monoisotopic ?
                                               "monoMass" : "avMass",
                                               (_precursorMass - tol),
                                               (_precursorMass + tol),
                                               fixedMods));
            }

            return whereClauses.Count > 0 ? "WHERE " + string.Join(" AND ", whereClauses) : null;
        }
    }
}
