/*
 * Writes reference data into a SQLite database through DTO wrappers: residues, cleavage rules,
 * elements, common masses, ion types, fragmentation methods and modifications. The constructor
 * opens one connection and starts a transaction, and every Load call writes into that transaction.
 * Those writes stay pending until Commit is called, and Dispose closes the connection. Parent rows
 * are inserted before their children, so that each child row can carry the parent's key (a rule Id
 * or an atomic number).
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.Dto;
using TopDown.MassSpectrometry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.CoreInformation
{
    public class SQLiteCoreInformationLoader : ICoreInformationLoader
    {
        private string _databasePath;
        private SQLite.SQLiteConnection _conn;
        public SQLiteCoreInformationLoader(string databasePath)
        {
            _databasePath = databasePath;
            // The boolean argument is sqlite-net's storeDateTimeAsTicks flag.
            _conn = new SQLite.SQLiteConnection(databasePath, true);
            // No Load method commits. Callers must call Commit before Dispose for the inserts to
            // persist.
            _conn.BeginTransaction();
        }

        public void LoadAminoAcids(IEnumerable<IResidue> aminoAcids)
        {
            // Passing false to InsertAll stops it from opening its own transaction, so these rows
            // join the one begun in the constructor.
            _conn.InsertAll(aminoAcids.Select(x => ResidueDto.Wrap(x)), false);
        }

        public void LoadCleavageRules(IEnumerable<ICleavageRule> cleavageRules)
        {
            foreach (var rule in cleavageRules)
            {
                var ruleDto = CleavageRuleDto.Wrap(rule);
                // The rule row goes in first because the inhibitor and cut rows below read
                // ruleDto.Id after this insert.
                _conn.Insert(ruleDto);

                // Inhibitors may be absent, so a null collection is skipped. EnzymeCuts has no
                // such check.
                if (rule.CleavageInhibitors != null)
                    _conn.InsertAll(rule.CleavageInhibitors.Select(x => CleavageInhibitorDto.Wrap(x, ruleDto.Id)), false);

                _conn.InsertAll(rule.EnzymeCuts.Select(x => EnzymeCutDto.Wrap(x, ruleDto.Id)), false);
            }
        }

        public void LoadCommonMass(string id, double monoisotopicMass, double averageMass)
        {
            _conn.Insert(new CommonMassDto() { Id = id, MonoisotopicMass = monoisotopicMass, AverageMass = averageMass });
        }

        public void LoadElements(IEnumerable<IElement> elements)
        {
            foreach (var element in elements)
            {
                var elementDto = ElementDto.Wrap(element);
                _conn.Insert(elementDto);
                // Isotope rows are keyed by the element's atomic number, which is the key the
                // provider later uses to find them.
                _conn.InsertAll(element.Isotopes.Select(x => IsotopeDto.Wrap(x, elementDto.AtomicNumber)), false);
            }
        }

        public void LoadEnum<T>()
        {
            // Delegates to the connection's CreateEnumTable extension for the enum type T.
            _conn.CreateEnumTable<T>();
        }

        public void LoadFragmentationMethods(IEnumerable<IFragmentationMethod> fragmentationMethods)
        {
            _conn.InsertAll(fragmentationMethods.Select(x => FragmentationMethodDto.Wrap(x)), false);
        }

        public void LoadIonTypes(IEnumerable<IIonType> ionTypes)
        {
            _conn.InsertAll(ionTypes.Select(x => IonTypeDto.Wrap(x)), false);
        }

        public void LoadIonTypeFragmentationMethodMapping(IIonType ionType, IFragmentationMethod fragmentationMethod)
        {
            _conn.Insert(new IonTypeFragmentationMethodPairDto(ionType.Id, fragmentationMethod.Id));
        }

        /// <summary>
        /// The DTO is returned after the insert, so its Id can be passed to
        /// LoadModificationGroupMap. The isSystemGroup flag is stored as IsSystemRole.
        /// </summary>
        public IModificationGroup LoadModificationGroup(string name, bool isSystemGroup = false)
        {
            var group = new ModificationGroupDto() { Name = name, IsSystemRole = isSystemGroup };
            _conn.Insert(group);
            return group;
        }

        public void LoadModificationGroupMap(IModification modification, IModificationGroup group)
        {
            // Links the modification's two-part key (set id plus modification id) to the group's
            // Id. The group must therefore already have been loaded.
            _conn.Insert(new ModificationGroupMapDto() { ModificationSetId = modification.ModificationSetId, ModificationId = modification.ModificationId, ModificationGroupId = group.Id });
        }

        public void LoadModifications(params IModification[] modifications)
        {
            // The cast selects the IEnumerable overload, so this call forwards instead of calling
            // itself again.
            LoadModifications(modifications as IEnumerable<IModification>);
        }

        public void LoadModifications(IEnumerable<IModification> modifications)
        {
            _conn.InsertAll(modifications.Select(x => ModificationDto.Wrap(x)), false);
        }

        public void LoadModificationSet(IModificationSet modificationSet)
        {
            _conn.Insert(ModificationSetDto.Wrap(modificationSet));
        }

        public IModificationType LoadModificationType(string name, string color)
        {
            var type = new ModificationTypeDto() { Name = name, Color = color};
            _conn.Insert(type);
            return type;
        }

        public void Commit()
        {
            _conn?.Commit();
        }

        public void Dispose()
        {
            _conn?.Dispose();
        }
    }
}
