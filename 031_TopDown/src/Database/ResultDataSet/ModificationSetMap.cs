using FluentNHibernate.Mapping;

using TopDown.Biochemistry;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Modification set nh map
    /// </summary>
    public sealed class ModificationSetMap : ClassMap<ModificationSet>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModificationSetMap"/> class.
        /// </summary>
        public ModificationSetMap()
        {
            // Modification rows key on this id through their ModificationSetId column.
            Id(x => x.Id);
            Map(x => x.Description);
            Map(x => x.HomeUrl);
            Map(x => x.ModificationUrl);
            // Sets load eagerly, so modifications referencing them never hold lazy proxies.
            Not.LazyLoad();
        }
    }
}
