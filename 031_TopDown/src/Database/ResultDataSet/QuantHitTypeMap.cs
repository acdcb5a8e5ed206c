/*
 * Stores Reference<QuantHitType> entries as Id and Name in a table named after the QuantHitType
 * type, with ids set by the code.
 */
using FluentNHibernate.Mapping;
using TopDown.Results;

namespace TopDown.Database.ResultDataSet
{
    class QuantHitTypeMap: ClassMap<Reference<QuantHitType>>
    {
        public QuantHitTypeMap()
        {
            Table(typeof(QuantHitType).Name);
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Name);
        }
    }
}
