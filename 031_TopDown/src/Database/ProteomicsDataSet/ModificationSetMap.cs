/*
 * Maps ModificationSet eagerly with its description and two URL columns; ModificationMap uses its
 * Id as the ModificationSetId half of each modification's key.
 */
using FluentNHibernate.Mapping;
using TopDown.Biochemistry;

namespace TopDown.Database.ProteomicsDataSet
{
    public sealed class ModificationSetMap: ClassMap<ModificationSet>
    {
        public ModificationSetMap()
        {
            Id(x => x.Id);
            Map(x => x.Description);
            Map(x => x.HomeUrl);
            Map(x => x.ModificationUrl);
            Not.LazyLoad();
        }
    }
}
