/*
 * Stores Reference<IonPair> entries as Id and Name in a table named after the IonPair type, with
 * ids set by the code.
 */
using FluentNHibernate.Mapping;

namespace TopDown.Database.ProteomicsDataSet
{
    public class IonPairMap: ClassMap<Reference<IonPair>>
    {
        public IonPairMap()
        {
            Table(typeof(IonPair).Name);
            Id(loanType => loanType.Id).GeneratedBy.Assigned();
            Map(loanType => loanType.Name);
        }
    }
}
