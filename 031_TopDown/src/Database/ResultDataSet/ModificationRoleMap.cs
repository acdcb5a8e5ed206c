using FluentNHibernate;

using FluentNHibernate.Mapping;

using TopDown.Biochemistry;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Modifications role map for nh
    /// </summary>
    public class ModificationRoleMap : ClassMap<ModificationRole>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModificationRoleMap"/> class.
        /// </summary>
        public ModificationRoleMap()
        {
            // Id is mapped through Reveal, which reaches a member the lambda syntax cannot, such
            // as a non-public property.
            Id(Reveal.Member<ModificationRole>("Id"));
            Map(x => x.Name);
            Map(x => x.Description);
            Map(x => x.IsSystemRole);
            Not.LazyLoad();
        }
    }
}
