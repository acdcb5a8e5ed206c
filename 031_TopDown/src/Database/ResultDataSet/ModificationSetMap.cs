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
            // The stored members are read-only properties, so NHibernate writes their backing fields.
            // Modification rows key on this id through their ModificationSetId column.
            Id(x => x.Id).Access.BackingField();
            Map(x => x.Description).Access.BackingField();
            Map(x => x.HomeUrl).Access.BackingField();
            Map(x => x.ModificationUrl).Access.BackingField();
            // Sets load eagerly, so modifications referencing them never hold lazy proxies.
            Not.LazyLoad();
        }
    }
}
