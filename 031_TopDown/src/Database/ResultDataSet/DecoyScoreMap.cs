/*
 * Maps decoy scores to the DecoyScore table, each row keyed to a result set and an aggregation
 * level.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class DecoyScoreMap : ClassMap<DecoyScoreNh>
    {
        public DecoyScoreMap()
        {
            Table("DecoyScore");
            // Hi/lo ids come in blocks sized by the max-lo value 100, so there is no round trip
            // for each insert.
            Id(x => x.Id).GeneratedBy.HiLo("100");
            References(x => x.ResultSet).Column("ResultSetId").Index("idx_decoyScore_resultSet");
            Map(x => x.AggregationLevel).Index("idx_decoyScore_aggLevel").CustomType<NHibernate.Type.EnumType<Results.AggregationLevel>>().Not.Nullable();
            Map(x => x.Score);
            Not.LazyLoad();
        }
    }
}
