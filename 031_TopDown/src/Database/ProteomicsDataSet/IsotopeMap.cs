/*
 * Maps IsotopeNh to the Isotope table with mass and abundance, and a many-to-one link to its
 * element through AtomicNumber, the column ElementMap uses as its isotope key.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ProteomicsDataSet
{
    internal sealed class IsotopeMap: ClassMap<IsotopeNh>
    {
        public IsotopeMap()
        {
            Table("Isotope");
            Id(x => x.Id );
            References(x => x.Element)
                .Column("AtomicNumber");
            Map(x => x.Mass);
            Map(x => x.Abundance);
            Not.LazyLoad();
        }
    }
}
