/*
 * Maps ModificationRole eagerly with its name, description and system-role flag.
 */
using FluentNHibernate;
using FluentNHibernate.Mapping;
using TopDown.Biochemistry;

namespace TopDown.Database.ProteomicsDataSet
{
    public class ModificationRoleMap: ClassMap<ModificationRole>
    {
        public ModificationRoleMap()
        {
            // Reveal.Member selects the Id member by name, which lets a member a lambda cannot
            // reach serve as the key.
            Id(Reveal.Member<ModificationRole>("Id"));
            Map(x => x.Name);
            Map(x => x.Description);
            Map(x => x.IsSystemRole);
            Not.LazyLoad();
        }
    }
}
