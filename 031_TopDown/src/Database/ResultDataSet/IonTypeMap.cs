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
            // The stored members are read-only properties, so NHibernate writes their backing fields.
            // The ion type's Name is its primary key, stored in a column called Id, so renaming an
            // ion type changes its identity.
            Id(x => x.Id).Access.BackingField().Column("Id");
            Map(x => x.ShortName).Access.BackingField();
            // Both enums go through EnumType, so the stored value follows the enum member.
            Map(x => x.IonPair).Access.BackingField().CustomType<EnumType<IonPair>>();
            Map(x => x.Terminus).Access.BackingField().CustomType<EnumType<Terminus>>();
            Map(x => x.MonoisotopicShift).Access.BackingField();
            Map(x => x.AverageShift).Access.BackingField();
            Map(x => x.BaseAdditionFormula).Access.BackingField();
            Map(x => x.BaseSubtractFormula).Access.BackingField();
            Map(x => x.CustomAdditionFormula).Access.BackingField();
            Map(x => x.CustomSubtractFormula).Access.BackingField();
            Not.LazyLoad();
        }
    }
}
