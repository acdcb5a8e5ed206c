/*
 * Maps ModificationType eagerly with its name, color and description; ModificationMap saves a
 * modification's type along with it through ModificationTypeId.
 */
using FluentNHibernate.Mapping;
using TopDown.Biochemistry;

namespace TopDown.Database.ProteomicsDataSet
{
    public sealed class ModificationTypeMap: ClassMap<ModificationType>
    {
        public ModificationTypeMap()
        {
            Id(x => x.Id);
            Map(x => x.Name);
            Map(x => x.Color);
            Map(x => x.Description);
            Not.LazyLoad();
        }
    }
}
