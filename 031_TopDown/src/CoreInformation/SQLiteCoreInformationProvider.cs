/*
 * Reads reference data back from the SQLite database in read-only mode, opening a fresh connection
 * for each call and returning DTOs as domain interfaces. Rows that carry related data (cleavage
 * rules, elements, modifications) are completed with extra queries before they are returned.
 * Several methods are iterators that keep their connection open until enumeration ends. Elements
 * are wrapped once in an in-memory provider, which is reused for element lookups and for setting
 * the chemical formulas of residues and modifications. Modification types are cached per instance
 * by id.
 */
using System.Linq;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDown.Biochemistry;
using System.Collections.Generic;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDownProteomics.Proteomics;
using TopDown.Dto;
using System;

namespace TopDown.CoreInformation
{
    public class SQLiteCoreInformationProvider : ICoreInformationProvider
    {
        private string _databasePath;
        /// <summary>
        /// Filled lazily by PopulateModification. A lookup that finds no row stores null, so that
        /// id is never queried again.
        /// </summary>
        private Dictionary<int, IModificationType> _modificationTypeCache;
        /// <summary>
        /// Built on first use by GetElementProvider and reused afterwards.
        /// </summary>
        private IElementProvider _elementProvider;

        public SQLiteCoreInformationProvider(string databasePath)
        {
            _databasePath = databasePath;
            _modificationTypeCache = new Dictionary<int, IModificationType>();
        }

        public IEnumerable<ICleavageRule> GetCleavageRules()
        {
            // Because this method is an iterator, the connection stays open until the caller
            // finishes or disposes the enumeration.
            using var conn = GetConnection();
            foreach (var rule in conn.Table<CleavageRuleDto>().Deferred())
            {
                if (rule != null)
                {
                    // The cut and inhibitor queries run once per rule on the same open connection,
                    // matched by the rule's Id.
                    rule.EnzymeCuts = new List<IEnzymeCut>(conn.Table<EnzymeCutDto>().Where(x => x.CleavageRuleId == rule.Id));
                    rule.CleavageInhibitors = new List<ICleavageInhibitor>(conn.Table<CleavageInhibitorDto>().Where(x => x.CleavageRuleId == rule.Id));
                    yield return rule;
                }
            }
        }

        public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
        {
            return GetElementProvider().GetElement(atomicNumber, fixedIsotopeNumber);
        }

        public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
        {
            return GetElementProvider().GetElement(symbol, fixedIsotopeNumber);
        }

        public IEnumerable<IElement> GetElements()
        {
            return GetElementProvider().GetElements();
        }

        private IElementProvider GetElementProvider()
        {
            if (_elementProvider == null)
            {
                // Created only once; every later element, residue or modification lookup reuses
                // this instance.
                _elementProvider = new InMemoryElementProvider(GetElementsInternal());
            }

            return _elementProvider;
        }

        private IEnumerable<IElement> GetElementsInternal()
        {
            using var conn = GetConnection();
            foreach (var element in conn.Table<ElementDto>().Deferred())
            {
                if (element != null)
                {
                    yield return PopulateElement(conn, element);
                }
            }
        }

        private IElement PopulateElement(SQLite.SQLiteConnection conn, ElementDto element)
        {
            // Isotopes are matched on atomic number, the same key LoadElements used to write them.
            element.Isotopes = new List<IIsotope>(conn.Table<IsotopeDto>().Where(x => x.AtomicNumber == element.AtomicNumber));
            return element;
        }

        public IFragmentationMethod GetFragmentationMethod(string id)
        {
            using var conn = GetConnection();
            // Returns null when no method has this id.
            return conn.Table<FragmentationMethodDto>().FirstOrDefault(x => x.Id == id);
        }

        public IEnumerable<IFragmentationMethod> GetFragmentationMethods()
        {
            using var conn = GetConnection();
            // ToList materialises the rows before the using declaration disposes the connection on
            // return.
            return conn.Table<FragmentationMethodDto>().ToList();
        }

        public IIonType GetIonType(IonPair pair, Terminus terminus)
        {
            using var conn = GetConnection();
            // Only standard ion types match, meaning those with no custom addition or subtraction
            // formula. If none matches, the result is null.
            return conn.Table<IonTypeDto>().FirstOrDefault(x => x.IonPair == pair && x.Terminus == terminus && x.CustomAdditionFormula == null && x.CustomSubtractFormula == null);
        }

        public IEnumerable<IIonType> GetIonTypes()
        {
            using var conn = GetConnection();
            return conn.Table<IonTypeDto>().ToList();
        }

        public IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
        {
            var sql = @"
select i.*
from IonType i
inner join IonPairFragmentationMethodMap map on map.IonTypeId = i.Id
where map.FragmentationMethodId = ?";
            using var conn = GetConnection();
            // Query returns a filled list, so the rows are complete before the connection closes.
            return conn.Query<IonTypeDto>(sql, fragmentationMethodId);
        }

        public IEnumerable<IModification> GetModifications()
        {
            using var conn = GetConnection();
            foreach (var mod in conn.Table<ModificationDto>().Deferred())
            {
                // Each row gets its type and formula while the iterator still holds the
                // connection.
                yield return PopulateModification(conn, mod);
            }
        }

        public IModification GetModification(IModificationIdentifier modification)
        {
            return GetModification(modification.ModificationSetId, modification.ModificationId);
        }

        public IModification GetModification(string modificationSetId, int id)
        {
            using var conn = GetConnection();
            // When no row matches, null is returned.
            var mod = conn.Table<ModificationDto>().FirstOrDefault(x => x.ModificationSetId == modificationSetId && x.Id == id);
            return mod == null ? null : PopulateModification(conn, mod);
        }

        private IModification PopulateModification(SQLite.SQLiteConnection conn, ModificationDto modification)
        {
            // On a cache miss the type is queried once and stored, even when the query finds
            // nothing.
            if (_modificationTypeCache.ContainsKey(modification.ModificationTypeId))
            {
                modification.ModificationType = _modificationTypeCache[modification.ModificationTypeId];
            }
            else
            {
                modification.ModificationType = conn.Table<ModificationTypeDto>().FirstOrDefault(x => x.Id == modification.ModificationTypeId);
                _modificationTypeCache.Add(modification.ModificationTypeId, modification.ModificationType);
            }

            // Setting the formula needs the element provider, so the first call here may trigger
            // the one-time element load.
            modification.SetChemicalFormula(GetElementProvider());
            return modification;
        }

        public IEnumerable<IModificationGroup> GetModificationGroups()
        {
            using var conn = GetConnection();
            return conn.Table<ModificationGroupDto>().ToList();
        }

        public IEnumerable<IModification> GetModificationsByGroup(IModificationGroup group)
        {
            // Rows are joined on both parts of the modification key, and the group's Id is
            // compared with the map's role id.
            var sql = @"
select m.*
from Modification m
inner join ModificationRolePairMap map on map.ModificationSetId = m.ModificationSetId and map.ModificationId = m.Id
where map.ModificationRoleId = ?";

            using var conn = GetConnection();
            // DeferredQuery streams the rows, so each one is populated while this iterator keeps
            // the connection open.
            foreach (var mod in conn.DeferredQuery<ModificationDto>(sql, group.Id))
            {
                yield return PopulateModification(conn, mod);
            }
        }

        public IEnumerable<IModificationSet> GetModificationSets()
        {
            using var conn = GetConnection();
            return conn.Table<ModificationSetDto>().ToList();
        }

        public IResidue GetResidue(char symbol)
        {
            using var conn = GetConnection();
            // The char is compared as a one-character string against the stored SymbolSQL column.
            var symbolString = symbol.ToString();
            var residue = conn.Table<ResidueDto>().FirstOrDefault(x => x.SymbolSQL == symbolString);
            // A symbol with no stored residue yields null, which is returned as is.
            residue?.SetChemicalFormula(GetElementProvider());
            return residue;
        }

        public IEnumerable<IResidue> GetResidues()
        {
            using var conn = GetConnection();
            var residues = conn.Table<ResidueDto>().ToList();
            // Every residue gets its formula from the shared element provider before the list is
            // returned.
            residues.ForEach(x => x.SetChemicalFormula(GetElementProvider()));
            return residues;
        }

        public double GetWaterMass(MassType massType)
        {
            // Water and hydrogen honour the requested mass type. Proton, electron, neutron and
            // isotope-difference masses always use the monoisotopic value.
            return GetMass("water", massType);
        }

        public double GetHydrogenMass(MassType massType)
        {
            return GetMass("hydrogen", massType);
        }

        public double GetProtonMass()
        {
            return GetMass("proton", MassType.Monoisotopic);
        }

        public double GetElectronMass()
        {
            return GetMass("electron", MassType.Monoisotopic);
        }

        public double GetNeutronMass()
        {
            return GetMass("neutron", MassType.Monoisotopic);
        }

        public double GetIsotopeDifferenceMass()
        {
            return GetMass("isotope_difference", MassType.Monoisotopic);
        }

        private double GetMass(string id, MassType massType)
        {
            CommonMassDto commonMass;

            // The connection is closed before the mass type is checked, because only the fetched
            // row is needed after this point.
            using (var conn = GetConnection())
            {
                commonMass = conn.Table<CommonMassDto>().FirstOrDefault(x => x.Id == id);
            }

            // For example, GetWaterMass(MassType.Average) fetches the "water" row and returns its
            // AverageMass. Any MassType other than Monoisotopic or Average throws
            // TopDownException.
            if (massType == MassType.Monoisotopic)
            {
                return commonMass.MonoisotopicMass;
            }
            else if (massType == MassType.Average)
            {
                return commonMass.AverageMass;
            }
            else
            {
                throw new TopDownException("Unknown common mass Id or mass type.");
            }
        }

        private SQLite.SQLiteConnection GetConnection()
        {
            // Every call opens a new read-only connection. The final true is the
            // storeDateTimeAsTicks flag.
            return new SQLite.SQLiteConnection(_databasePath, SQLite.SQLiteOpenFlags.ReadOnly, true);
        }
    }
}
