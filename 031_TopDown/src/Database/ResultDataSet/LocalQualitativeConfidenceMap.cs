/*
 * Maps per-hit p-values and q-values to the LocalQualitativeConfidence table, each row linked to a
 * hit and tagged with an aggregation level and external id.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class LocalQualitativeConfidenceMap : ClassMap<LocalQualitativeConfidenceNh>
    {
        public LocalQualitativeConfidenceMap()
        {
            Table("LocalQualitativeConfidence");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            References(x => x.MinimalHitWrapper).Column("HitId").Index("idx_localQualitativeConfidence_hit");
            // Sharing the index name with ExternalId yields one composite index; the enum custom
            // type stores the aggregation level in a non-null column.
            Map(x => x.AggregationLevel).Index("idx_localQualitativeConfidence_externalId_aggLevel").CustomType<NHibernate.Type.EnumType<Results.AggregationLevel>>().Not.Nullable();
            Map(x => x.ExternalId).Index("idx_localQualitativeConfidence_externalId_aggLevel");
            Map(x => x.Pvalue);
            Map(x => x.Qvalue).Index("idx_localQualitativeConfidence_Qvalue");
            Not.LazyLoad();
        }
    }
}
