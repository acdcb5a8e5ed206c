/*
 * Stores one row per link between an ion type and a fragmentation method in the
 * IonPairFragmentationMethodMap table, each row with its own Id and two foreign-key columns.
 */
using FluentNHibernate.Mapping;
using TopDown.Biochemistry;

namespace TopDown.Database.ProteomicsDataSet
{
    internal class IonPairFragmentationMethodPairMap: ClassMap<NHibernateEntities.IonTypeFragmentationMethodPair>
    {
        public IonPairFragmentationMethodPairMap()
        {
            Table("IonPairFragmentationMethodMap");
            Id(x => x.Id);
            References(x => x.IonType).Column("IonTypeId");
            References(x => x.FragmentationMethod).Column("FragmentationMethodId");
            Not.LazyLoad();
        } 
    }
}
