/*
 * Stores Reference<Terminus> entries as Id and Name in a table named after the Terminus type, with
 * ids set by the code.
 */
using FluentNHibernate.Mapping;

namespace TopDown.Database.ProteomicsDataSet
{
    public class TerminusMap : ClassMap<Reference<Terminus>>
    {
        public TerminusMap()
        {
            Table(typeof(Terminus).Name);
            Id(loanType => loanType.Id).GeneratedBy.Assigned();
            Map(loanType => loanType.Name);
        }
    }
}
