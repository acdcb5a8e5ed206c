using FluentNHibernate.Mapping;

using NHibernate.Type;
using TopDown.MassSpectrometry;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Ion Type map for nh
    /// </summary>
    public class IonTypeMap : ClassMap<IonType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IonTypeMap"/> class.
        /// </summary>
        public IonTypeMap()
        {
            // The ion type's Name is its primary key, stored in a column called Id, so renaming an
            // ion type changes its identity.
            Id(x => x.Id).Column("Id");
            Map(x => x.ShortName);
            // Both enums go through EnumType, so the stored value follows the enum member.
            Map(x => x.IonPair).CustomType<EnumType<IonPair>>();
            Map(x => x.Terminus).CustomType<EnumType<Terminus>>();
            Map(x => x.MonoisotopicShift);
            Map(x => x.AverageShift);
            Map(x => x.BaseAdditionFormula);
            Map(x => x.BaseSubtractFormula);
            Map(x => x.CustomAdditionFormula);
            Map(x => x.CustomSubtractFormula);
            Not.LazyLoad();
        }
    }
}
