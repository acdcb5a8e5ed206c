/*
 * Link table that assigns roles to modifications; each row's key is the two-column modification
 * reference plus the role reference, so a given pairing is stored once.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ProteomicsDataSet
{
    class ModificationRolePairMap: ClassMap<ModificationRolePair>
    {
        public ModificationRolePairMap()
        {
            Table("ModificationRolePairMap");
            CompositeId()
                .KeyReference(x => x.Modification, "ModificationSetId", "ModificationId")
                .KeyReference(x => x.ModificationRole, "ModificationRoleId");
            Not.LazyLoad();
        }
    }
}
