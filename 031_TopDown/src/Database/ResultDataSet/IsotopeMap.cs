using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Isotope map for nh
    /// </summary>
    internal sealed class IsotopeMap : ClassMap<IsotopeNh>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsotopeMap"/> class.
        /// </summary>
        public IsotopeMap()
        {
            Table("Isotope");
            
            //map member variables to datatable
            Id(x => x.Id);
            // This AtomicNumber column is the same key the Element side's isotope collection
            // writes to.
            References(x => x.Element).Column("AtomicNumber");
            Map(x => x.Mass);
            Map(x => x.Abundance);
            // Isotopes load eagerly, so reading an element pulls every isotope with it.
            Not.LazyLoad();
        }
    }
}
