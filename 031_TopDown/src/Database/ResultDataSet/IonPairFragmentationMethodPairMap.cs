using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Data relationship between Fragmentation Method and Ion Pair
    /// </summary>
    internal class IonPairFragmentationMethodPairMap : ClassMap<IonTypeFragmentationMethodPair>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IonPairFragmentationMethodPairMap"/> class.
        /// </summary>
        public IonPairFragmentationMethodPairMap()
        {
            // Rows link an ion type to a fragmentation method, each pair under its own Id.
            Table("IonPairFragmentationMethodMap");
            Id(x => x.Id);
            // IonTypeId holds the ion type's Name, since that is the ion type's key.
            References(x => x.IonType).Column("IonTypeId");
            References(x => x.FragmentationMethod).Column("FragmentationMethodId");
            Not.LazyLoad();
        }
    }
}
