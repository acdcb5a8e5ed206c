/*
 * Maps ElementNh to the Element table, keyed by its atomic number set by the code, and owns its
 * isotopes, which IsotopeMap links back through the same AtomicNumber column.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ProteomicsDataSet
{
    internal sealed class ElementMap: ClassMap<ElementNh>
    {
        public ElementMap()
        {
            Table("Element");
            Id(x => x.AtomicNumber).GeneratedBy.Assigned();
            Map(x => x.Symbol);
            Map(x => x.Name);
            // Isotopes are saved and deleted with their element, and removing one from the
            // collection deletes its row; Subselect loads the isotopes of all fetched elements in
            // one extra query.
            HasMany(x => x.Isotopes)
                .KeyColumn("AtomicNumber")
                .Cascade.AllDeleteOrphan()
                .Fetch.Subselect()
                .Not.LazyLoad();
            Not.LazyLoad();
        }
    }
}
