/*
 * Maps quantitation hits to the QuantHit table with their FDR, estimate and lower and upper
 * bounds; NeutralMassId is stored as a plain value, not as a reference.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;
using TopDown.Results;
using NHibernate.Type;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class QuantHitMap : ClassMap<QuantHitNh>
    {
        public QuantHitMap()
        {
            Table("QuantHit");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.NeutralMassId);
            Map(x => x.HitType).CustomType<EnumType<QuantHitType>>().Not.Nullable();
            // Both FDR columns share this index name, which forms one composite index.
            Map(x => x.FalseDiscoveryRate).Index("quanthit_logfdr_index");
            Map(x => x.NegativeLogFalseDiscoveryRate).Index("quanthit_logfdr_index");
            Map(x => x.Estimate).Index("quanthit_estimate_index");
            Map(x => x.Lower);
            Map(x => x.Upper);
            Not.LazyLoad();
        }
    }
}
