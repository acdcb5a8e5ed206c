using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Data relationship between Modification and Modification Role
    /// </summary>
    internal class ModificationRolePairMap : ClassMap<ModificationRolePair>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModificationRolePairMap"/> class.
        /// </summary>
        public ModificationRolePairMap()
        {
            Table("ModificationRolePairMap");
            // The modification reference needs two columns because a modification's own key is
            // (set id, id); the role adds a third column to the key.
            CompositeId().KeyReference(x => x.Modification, new string[]{"ModificationSetId", "ModificationId"}).KeyReference(x => x.ModificationRole, "ModificationRoleId");
            Not.LazyLoad();
        }
    }
}
