/*
 * Maps lookup tables of id and name for MassType and AggregationLevel values; each table takes its
 * enum type's name, so renaming an enum renames its table.
 */
using FluentNHibernate.Mapping;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class MassTypeMap : ClassMap<Reference<MassType>>
    {
        public MassTypeMap()
        {
            Table(typeof(MassType).Name);
            // Ids are assigned by the caller, not generated.
            Id(loanType => loanType.Id).GeneratedBy.Assigned();
            Map(loanType => loanType.Name);
        }
    }

    internal class AggregationLevelMap : ClassMap<Reference<Results.AggregationLevel>>
    {
        public AggregationLevelMap()
        {
            Table(typeof(Results.AggregationLevel).Name);
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Name);
        }
    }
}
