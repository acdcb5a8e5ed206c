/*
 * Maps global q-values of hits to the GlobalQualitativeConfidence table, each row linked to a hit
 * and tagged with an aggregation level and external id.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class GlobalQualitativeConfidenceMap : ClassMap<GlobalQualitativeConfidenceNh>
    {
        public GlobalQualitativeConfidenceMap()
        {
            Table("GlobalQualitativeConfidence");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            References(x => x.MinimalHitWrapper).Column("HitId").Index("idx_globalQualitativeConfidence_hit");
            // This index name is shared with ExternalId below, so schema export builds one
            // composite index over aggregation level and external id.
            Map(x => x.AggregationLevel).Index("idx_globalQualitativeConfidence_externalId_aggLevel").CustomType<NHibernate.Type.EnumType<Results.AggregationLevel>>().Not.Nullable();
            Map(x => x.ExternalId).Index("idx_globalQualitativeConfidence_externalId_aggLevel");
            Map(x => x.GlobalQvalue).Index("idx_globalQualitativeConfidence_qvalue");
            Not.LazyLoad();
        }
    }
}
