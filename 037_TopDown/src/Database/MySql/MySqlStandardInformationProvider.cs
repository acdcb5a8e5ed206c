using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using TopDown.Biochemistry;
using TopDown.Chemistry;
using TopDown.Database.MySql.Legacy;
using TopDown.Digestion;
using TopDown.Interfaces;
using TopDown.IO.UniProt;
using TopDown.Mocks;
using TopDown.Tools;
using TopDown.MassSpectrometry;

namespace TopDown.Database.MySql
{
    /// <summary>
    /// Reads reference data from the DB_index database over MySQL and caches amino acids, RESID
    /// modifications, PTM types and RESID-to-Swissprot mappings in memory after first use. Ion
    /// types, fragmentation methods, elements and particle masses come from code, not from the
    /// database.
    /// </summary>
    public class MySqlStandardInformationProvider : ICoreInformationProvider, IAminoAcidProvider, IElementProvider, IResidSwissprotMapper, IUniprotPTMProvider
    {
        private readonly string _user;
        private readonly string _password;
        private readonly string _serverName;
        private const string DbIndexDatabaseName = "DB_index";
        private Dictionary<char, AminoAcid> _aminoAcids;
        private Dictionary<int, Modification> _modifications;
        private IDictionary<string, ICollection<Modification>> _ptmTypes;
        private IDictionary<int, ModificationType> _ptmTypeIdToType;
        private IDictionary<int, int> _modificationIdToPtmType;
        private IDictionary<int, TerminalModification> _terminalModifications;
        private Dictionary<string, int> _residSwissprot;

        private IElementProvider _elementProvider;

        /// <summary>
        /// Opens no connection; each cache is filled lazily by the first call that needs it.
        /// </summary>
        public MySqlStandardInformationProvider(string userName, string password, string serverName = "127.0.0.1")
        {
            _user = userName;
            _password = password;
            _serverName = serverName;
        }

        /// <summary>
        /// Fills every cache up front so that later calls run no further queries.
        /// </summary>
        public static MySqlStandardInformationProvider GetAndFillCaches(string userName, string password, string serverName = "127.0.0.1")
        {
            var p = new MySqlStandardInformationProvider(userName, password, serverName);
            p.FillAllArrays();
            return p;
        }

        /// <summary>
        /// Order matters: modifications are linked to amino acids and PTM types, so those are
        /// loaded first. FillModificationArray reloads the PTM types itself anyway.
        /// </summary>
        protected void FillAllArrays()
        {
            FillAminoAcidArray();
            FillPtmTypes();
            FillModificationArray();
            FillResidSwissprotArray();
        }

        #region Data Access Helpers

        private MySqlConnection GetConnection()
        {
            return new MySqlConnection(MySqlLegacyUtility.GetMySqlConnectionString(_serverName, _user, _password, DbIndexDatabaseName));
        }

        /// <summary>
        /// Keyed by the first character of amino_acid; a repeated one-letter code makes Add throw,
        /// and an empty string makes the indexer throw.
        /// </summary>
        private void FillAminoAcidArray()
        {
            _aminoAcids = new Dictionary<char, AminoAcid>();

            using (var conn = GetConnection())
            {
                var cmd = new MySqlCommand("select id, name, three_letter, amino_acid, monoMass, avgMass from aa_mass", conn);

                conn.Open();
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var oneLetter = ((string)reader["amino_acid"])[0];
                    var threeLetter = (string)reader["three_letter"];
                    var name = (string)reader["name"];
                    var monoisotopicMass = (double)reader["monoMass"];
                    var averageMass = (double)reader["avgMass"];

                    var aminoAcid = new AminoAcid(oneLetter, threeLetter, name, monoisotopicMass, averageMass, string.Empty);
                    _aminoAcids.Add(oneLetter, aminoAcid);
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Reloads PTM types every time, so the lists in _ptmTypes always match the modifications
        /// built in this pass and never collect duplicates from an earlier fill.
        /// </summary>
        private void FillModificationArray()
        {
            if (_aminoAcids == null)
            {
                FillAminoAcidArray();
            }

            FillPtmTypes();

            _modifications = new Dictionary<int, Modification>();
            _modificationIdToPtmType = new Dictionary<int, int>();
            // All modifications share this single set, which GetModificationSets returns.
            var set = new ModificationSet { Id = "RESID" };

            using (var conn = GetConnection())
            {
                var cmd = new MySqlCommand("select id, name, monoMass, avMass, amino_acid, n_terminal, ptm_type, tier from ptm_info", conn);
                conn.Open();
                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Column id must come back as an unsigned int; the cast throws for any other
                    // type.
                    var id = Convert.ToInt32((uint)reader["id"]);
                    var name = (string)reader["name"];
                    var mono = (double)reader["monoMass"];
                    var avg = (double)reader["avMass"];
                    var n_term = (sbyte)reader["n_terminal"];
                    char? residue = Convert.ToChar(reader["amino_acid"]);
                    var tier = Convert.ToInt32(reader["tier"]);

                    // Residue codes '0' and '1' mean no specific amino acid, so they are stored as
                    // null.
                    if (residue == '0' || residue == '1')
                    {
                        residue = null;
                    }

                    var modification = Modification.CreateResid(set, id, name, mono, avg, n_term, residue, tier);

                    _modifications.Add(id, modification);

                    var ptmTypeId = Convert.ToInt32(reader["ptm_type"]);

                    // Only modifications with a known PTM type become searchable by description
                    // and name lookups. Others get a placeholder type with empty texts.
                    if (_ptmTypeIdToType.ContainsKey(ptmTypeId))
                    {
                        var ptmType = _ptmTypeIdToType[ptmTypeId];
                        modification.ModificationType = ptmType;

                        // Add to _ptmTypes dictionary.
                        _ptmTypes[ptmType.Description].Add(modification);
                        _modificationIdToPtmType.Add(modification.Id, ptmTypeId);
                    }
                    else
                    {
                        var ptmType = new ModificationType(ptmTypeId, "", "");
                        modification.ModificationType = ptmType;
                    }
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Duplicate ids or duplicate descriptions in ptm_type make Add throw, since descriptions
        /// key _ptmTypes.
        /// </summary>
        private void FillPtmTypes()
        {
            _ptmTypes = new Dictionary<string, ICollection<Modification>>();
            _ptmTypeIdToType = new Dictionary<int, ModificationType>();

            using (var conn = GetConnection())
            {
                var cmd = new MySqlCommand("SELECT id, simple_desc, description, color FROM ptm_type", conn);
                conn.Open();
                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    var id = Convert.ToInt32(reader["id"]);
                    var simpleDescription = (string)reader["simple_desc"];
                    var description = (string)reader["description"];
                    var color = (string)reader["color"];
                    var ptmType = new ModificationType(id, simpleDescription, color, description);

                    _ptmTypeIdToType.Add(id, ptmType);
                    _ptmTypes.Add(description, new List<Modification>());
                }
            }
        }

        #endregion

        #region ICoreInformationProvider

        /// <summary>
        /// Throws for symbols absent from aa_mass rather than returning null.
        /// </summary>
        public virtual IResidue GetAminoAcid(char symbol)
        {
            if (_aminoAcids == null)
            {
                FillAminoAcidArray();
            }
            if (_aminoAcids.ContainsKey(symbol))
            {
                return _aminoAcids[symbol];
            }
            throw new Exception("Unknown amino acid character: " + symbol);
        }

        public virtual IEnumerable<IResidue> GetAminoAcids()
        {
            if (_aminoAcids == null)
            {
                FillAminoAcidArray();
            }
            return _aminoAcids.Values;
        }

        public IModification GetModification(IModificationIdentifier modification)
        {
            return GetModification(modification.ModificationSetId, modification.ModificationId);
        }

        /// <summary>
        /// Only the "RESID" set id is accepted; any other throws before the cache is touched.
        /// </summary>
        public virtual IModification GetModification(string modificationSetId, int id)
        {
            if (modificationSetId != "RESID")
            {
                throw new Exception("This legacy core information provider only supports RESID modifications.");
            }
            if (_modifications == null)
            {
                FillModificationArray();
            }
            if (_modifications.ContainsKey(id))
            {
                return _modifications[id];
            }
            throw new Exception("Unknown Resid Id: " + id);
        }

        public IEnumerable<IModification> GetModifications()
        {
            if (_modifications == null)
            {
                FillModificationArray();
            }
            return _modifications.Values;
        }

        /// <summary>
        /// Iterator: the query runs when enumeration starts, and the connection stays open until
        /// enumeration ends or is disposed. Each row resolves its residue through GetAminoAcid,
        /// which throws on unknown symbols.
        /// </summary>
        public IEnumerable<FixedModification> GetFixedModifications()
        {
            using (var conn = GetConnection())
            {
                using (var cmd = new MySqlCommand("SELECT id, pretty_name, amino_acid, monoMass, avgMass, simple_desc FROM fixed_mod_info", conn))
                {
                    conn.Open();
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var id = Convert.ToInt32(reader["id"]);
                            var prettyName = reader["pretty_name"].ToString();
                            var residue = Convert.ToChar(reader["amino_acid"]);
                            var monoisotopicMass = Convert.ToDouble(reader["monoMass"]);
                            var averageMass = Convert.ToDouble(reader["avgMass"]);
                            var shortName = reader["simple_desc"].ToString();

                            var residueObj = GetAminoAcid(residue);

                            var fixedMod = new FixedModification(shortName, prettyName, residueObj, monoisotopicMass, averageMass);

                            yield return fixedMod;
                        }
                    }
                }
            }
        }

        public double GetWaterMass(MassType massType)
        {
            switch (massType)
            {
                case MassType.Monoisotopic:
                    return 18.01056469;
                case MassType.Average:
                    return 18.01528;
                default:
                    throw new Exception("Unknown mass type.");
            }
        }

        /// <summary>
        /// First() throws when ptm_info has no rows.
        /// </summary>
        public IEnumerable<ModificationSet> GetModificationSets()
        {
            if (_modifications == null)
            {
                FillModificationArray();
            }
            return (new[] { _modifications.First().Value.ModificationSet });
        }

        /// <summary>
        /// Ion types come from the mock provider, not from the database.
        /// </summary>
        public IonType GetIonType(IonPair pair, Terminus terminus)
        {
            return new MockStandardInformationProvider().GetIonType(pair, terminus);
        }

        public IEnumerable<IonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
        {
            var result = new List<IonType>();

            // CID, IRMPD and HCD yield b/y ions; ECD and ETD yield c/z; EThcD and "BY and CZ*"
            // yield both. Unknown ids throw.
            switch (fragmentationMethodId)
            {
                case "CID":
                    result.Add(GetIonType(IonPair.BY, Terminus.N));
                    result.Add(GetIonType(IonPair.BY, Terminus.C));
                    break;
                case "ECD":
                    result.Add(GetIonType(IonPair.CZ, Terminus.N));
                    result.Add(GetIonType(IonPair.CZ, Terminus.C));
                    break;
                case "IRMPD":
                    result.Add(GetIonType(IonPair.BY, Terminus.N));
                    result.Add(GetIonType(IonPair.BY, Terminus.C));
                    break;
                case "HCD":
                    result.Add(GetIonType(IonPair.BY, Terminus.N));
                    result.Add(GetIonType(IonPair.BY, Terminus.C));
                    break;
                case "ETD":
                    result.Add(GetIonType(IonPair.CZ, Terminus.N));
                    result.Add(GetIonType(IonPair.CZ, Terminus.C));
                    break;
                case "UVPD":
                    return GetUvpdIonTypes();
                case "BY and CZ*":
                case "EThcD":
                    result.Add(GetIonType(IonPair.BY, Terminus.N));
                    result.Add(GetIonType(IonPair.BY, Terminus.C));
                    result.Add(GetIonType(IonPair.CZ, Terminus.N));
                    result.Add(GetIonType(IonPair.CZ, Terminus.C));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("fragmentationMethodId");
            }

            return result;
        }

        /// <summary>
        /// "+" and "-" variants add or remove one hydrogen mass. For example, the monoisotopic mass
        /// of A+ is -27.994915 + 1.00782503 = -26.98709.
        /// </summary>
        private IEnumerable<IonType> GetUvpdIonTypes()
        {
            var hydrogenMono = GetHydrogenMass(MassType.Monoisotopic);
            var hydrogenAvgr = GetHydrogenMass(MassType.Average);

            var result = new List<IonType>
            {
                new IonType("A", "A", IonPair.AX, Terminus.N, -27.994915, -28.010100, null, "CO", null, null),
                new IonType("A+", "A+", IonPair.AX, Terminus.N, -27.994915 + hydrogenMono, -28.010100 + hydrogenAvgr, null, "CO", null, null),
                new IonType("B", "B", IonPair.BY, Terminus.N, 0, 0, null, null, null, null),
                new IonType("C", "C", IonPair.CZ, Terminus.N, 17.026300, 17.030520, "NH3", null, null, null),
                new IonType("X", "X", IonPair.AX, Terminus.C, 43.989830, 44.009500, "CO2", null, null, null),
                new IonType("X+", "X+", IonPair.AX, Terminus.C, 43.989830 + hydrogenMono, 44.009500 + hydrogenAvgr, "CO2", null, null, null),
                new IonType("Y", "Y", IonPair.BY, Terminus.C, 18.010565, 18.015280, "H2O", null, null, null),
                new IonType("Y-", "Y-", IonPair.BY, Terminus.C, 18.010565 - hydrogenMono, 18.015280 - hydrogenAvgr, "H2O", null, null, null),
                new IonType("Zdot", "Z", IonPair.CZ, Terminus.C, 1.9918, 1.9927, "O", "N", null, null)
            };

            return result;
        }

        /// <summary>
        /// The join returns one row per cut and inhibitor combination, so rows for a rule repeat.
        /// Rules are merged by id, and duplicate cuts and inhibitors are skipped.
        /// </summary>
        public IEnumerable<CleavageRule> GetCleavageRules()
        {
            var ruleDict = new Dictionary<string, CleavageRule>();

            using (var conn = GetConnection())
            {
                var cmd = new MySqlCommand(
                    @"select cr.CleavageRuleId, cr.Title, cr.Description, ci.InhibitingSequence, ci.Terminus, ec.MatchSequence, ec.Location 
from enzyme_cut ec
inner join cleavage_rule cr on ec.CleavageRuleKey = cr.CleavageRuleKey
left outer join cleavage_inhibitor ci on ci.CleavageRuleKey = cr.CleavageRuleKey", conn);

                conn.Open();
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var ruleId = reader.GetStringSafe("CleavageRuleId");
                    var title = reader.GetStringSafe("Title");
                    var description = reader.GetStringSafe("Description");

                    if (!ruleDict.ContainsKey(ruleId))
                    {
                        ruleDict.Add(ruleId, new CleavageRule());
                    }

                    var rule = ruleDict[ruleId];

                    rule.Id = ruleId;
                    rule.Title = title;
                    rule.Description = description;

                    var inhibitingSequence = reader.GetStringSafe("InhibitingSequence");

                    if (!string.IsNullOrEmpty(inhibitingSequence))
                    {
                        // A missing terminus defaults to 1 when cast to Terminus.
                        var terminus = (Terminus)(reader.GetInt32Safe("Terminus") ?? 1);

                        if (rule.CleavageInhibitors.Count(x => x.InhibitingSequence == inhibitingSequence && x.Terminus == terminus) == 0)
                        {
                            rule.CleavageInhibitors.Add(new CleavageInhibitor(inhibitingSequence, terminus));
                        }
                    }

                    // A missing location defaults to 1.
                    int location = reader.GetInt32Safe("Location") ?? 1;
                    string matchSequence = reader.GetStringSafe("MatchSequence");


                    if (rule.EnzymeCuts.Count(x => x.MatchSequence == matchSequence && x.Location == location) == 0)
                    {
                        rule.EnzymeCuts.Add(new EnzymeCut(matchSequence, location));
                    }
                }

                conn.Close();
            }

            return ruleDict.Values;
        }

        /// <summary>
        /// Keyed by Swissprot name. For a name that appears on several rows, the first RESID read
        /// is kept.
        /// </summary>
        private void FillResidSwissprotArray()
        {
            _residSwissprot = new Dictionary<string, int>();

            using (var conn = GetConnection())
            {
                var cmd = new MySqlCommand("select resid, swissprot from resid_swissprot", conn);

                conn.Open();
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var resid = (int)reader["resid"];
                    var uniprot = (string)reader["swissprot"];

                    if (!_residSwissprot.ContainsKey(uniprot))
                    {
                        _residSwissprot.Add(uniprot, resid);
                    }
                }

                conn.Close();
            }
        }

        /// <summary>
        /// The identifier is cleaned before lookup. Unknown names throw UnknownResidException.
        /// </summary>
        public int GetResidFromSwissprotIdentifier(string identifier)
        {
            var cleanId = Utility.CleanUniprotIdentifier(identifier);

            if (_residSwissprot == null)
            {
                FillResidSwissprotArray();
            }
            if (_residSwissprot.ContainsKey(cleanId))
            {
                return _residSwissprot[cleanId];
            }
            throw new UnknownResidException(string.Format("Can't determine resid for identifier '{0}'.", identifier));
        }

        /// <summary>
        /// Every mass type other than Monoisotopic gets the average hydrogen mass.
        /// </summary>
        public double GetHydrogenMass(MassType massType)
        {
            switch (massType)
            {
                case MassType.Monoisotopic:
                    return 1.00782503;
                default:
                    return 1.007940;
            }
        }

        public double GetProtonMass()
        {
            return 1.00727646688;
        }

        public double GetElectronMass()
        {
            return 0.00054857990945;
        }

        public double GetNeutronMass()
        {
            return 1.0086649156;
        }

        public double GetIsotopeDifferenceMass()
        {
            return 1.003354838;
        }

        public IModification GetSnpModification(char symbol)
        {
            throw new NotImplementedException("RESID does not have SNP modifications.");
        }

        public IModification GetRemovalModification(char symbol)
        {
            throw new NotImplementedException("RESID does not have removal modifications.");
        }

        /// <summary>
        /// Runs a fresh query on each call and is not cached. For a name on several rows, the first
        /// row's PTM type is kept.
        /// </summary>
        public Dictionary<string, int> GetSwissprotNameToPtmTypeDictionary()
        {
            var result = new Dictionary<string, int>();

            using (var conn = GetConnection())
            {
                var cmd = new MySqlCommand("select swissprot, ptm_type from resid_swissprot s inner join ptm_info p on p.id = s.resid", conn);

                conn.Open();
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var uniprot = (string)reader["swissprot"];
                    var ptmType = (int)reader["ptm_type"];

                    if (!result.ContainsKey(uniprot))
                    {
                        result.Add(uniprot, ptmType);
                    }
                }

                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Takes the last row read. A RESID with no PTM type yields the group "Unknown" with color
        /// "888".
        /// </summary>
        public PtmGroup GetPtmGroupForResid(int resid)
        {
            string description = null;
            string color = null;

            using (var conn = GetConnection())
            {
                var cmd = new MySqlCommand(
                    @"select t.description, t.color from ptm_info i
inner join ptm_type t on t.id = i.ptm_type
where i.id = @resid;", conn);

                cmd.Parameters.AddWithValue("@resid", resid);
                conn.Open();
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    description = (string)reader["description"];
                    color = (string)reader["color"];
                }
                conn.Close();
            }

            if (description == null)
            {
                return new PtmGroup("Unknown", "888");
            }

            return new PtmGroup(description, color);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a description not present in ptm_type.
        /// </summary>
        public IEnumerable<IModificationIdentifier> GetModificationsFromDescription(string description)
        {
            if (_ptmTypes == null)
            {
                FillModificationArray();
            }

            return _ptmTypes[description];
        }

        /// <summary>
        /// Gets the Internal PTM Name and Description for a modification.
        /// The Internal PTM Name is a shorter version of the "simple decription" and
        /// the Internal PTM Description is the same as the RESID defined PTM name, or the PTM Description.
        /// </summary>
        public Tuple<string, string> GetInternalNameDescriptionFromModification(IModificationIdentifier modification)
        {
            if (_modificationIdToPtmType == null)
            {
                FillModificationArray();
            }

            var ptmTypeId = _modificationIdToPtmType[modification.ModificationId];
            var ptmType = _ptmTypeIdToType[ptmTypeId];

            return Tuple.Create(ptmType.Name, ptmType.Description);
        }

        #endregion

        #region Unimplemented Methods

        public IModification GetEquivalentModification(string sourceModificationSetId, int sourceModificationId, string targetModificationSetId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IModification> GetEquivalentModifications(string modificationSetId, int modificationId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ModificationRole> GetModificationRoles()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IModification> GetModificationsByRole(ModificationRole role)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IonType> GetIonTypes()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ModificationRelationship> GetModificationRelationships(string modificationSetId,
            ModificationRelationshipType relationshipType)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<int> GetModificationIdsByRole(int modificationRoleId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IElementProvider
        /// <summary>
        /// The element data comes from MockElementProvider, created once and reused.
        /// </summary>
        public IElement GetElement(int atomicNumber)
        {
            if (_elementProvider == null)
            {
                _elementProvider = new MockElementProvider();
            }
            return _elementProvider.GetElement(atomicNumber);
        }

        public IElement GetElement(string symbol)
        {
            if (_elementProvider == null)
            {
                _elementProvider = new MockElementProvider();
            }
            return _elementProvider.GetElement(symbol);
        }

        public IEnumerable<IElement> GetElements()
        {
            if (_elementProvider == null)
            {
                _elementProvider = new MockElementProvider();
            }
            return _elementProvider.GetElements();
        }
        #endregion

        public FragmentationMethod GetFragmentationMethod(string id)
        {
            return new MockStandardInformationProvider().GetFragmentationMethod(id);
        }
        public IEnumerable<FragmentationMethod> GetFragmentationMethods()
        {
            return new MockStandardInformationProvider().GetFragmentationMethods();
        }

        #region IUniprotPTMProvider
        public UniprotPostTranslationalModification GetPTMByIdentifier(string identifier)
        {
            // RESID ids are padded to four digits, so 21 becomes "AA0021".
            return new UniprotPostTranslationalModification
            {
                Resid = "AA" + GetResidFromSwissprotIdentifier(identifier).ToString("0000")
            };
        }

        public IEnumerable<UniprotPostTranslationalModification> GetAllModifications()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
