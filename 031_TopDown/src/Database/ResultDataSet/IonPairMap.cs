using FluentNHibernate.Mapping;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// IonPair Map for NH
    /// </summary>
    public class IonPairMap : ClassMap<Reference<IonPair>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IonPairMap"/> class.
        /// </summary>
        public IonPairMap()
        {
            // The table name comes from the enum's type name, so renaming IonPair renames the
            // table. Ids are assigned.
            Table(typeof(IonPair).Name);
            Id(loanType => loanType.Id).GeneratedBy.Assigned();
            Map(loanType => loanType.Name);
        }
    }
}
