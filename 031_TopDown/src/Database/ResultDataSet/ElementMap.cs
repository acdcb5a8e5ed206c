using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Mapping class for chemical elements
    /// </summary>
    internal sealed class ElementMap : ClassMap<ElementNh>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementMap"/> class.
        /// </summary>
        public ElementMap()
        {
            Table("Element");
            // Atomic numbers are assigned by the caller, not generated, so each element must be
            // saved with its atomic number already set.
            Id(x => x.AtomicNumber).GeneratedBy.Assigned();
            Map(x => x.Symbol);
            Map(x => x.Name);
            // Isotopes share the AtomicNumber key column; removing an isotope from the collection
            // deletes its row, and all isotopes load eagerly in one subselect.
            HasMany(x => x.Isotopes).KeyColumn("AtomicNumber").Cascade.AllDeleteOrphan().Fetch.Subselect().Not.LazyLoad();
            Not.LazyLoad();
        }
    }
}
