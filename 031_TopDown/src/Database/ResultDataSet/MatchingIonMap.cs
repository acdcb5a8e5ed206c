/*
 * Maps matched fragment ions of a hit to the MatchingIon table, storing observed and theoretical
 * m/z, charge, ion number and cleavage site, with the ion type and hit as indexed foreign keys.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class MatchingIonMap : ClassMap<MatchingIonNh>
    {
        public MatchingIonMap()
        {
            Table("MatchingIon");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            References(x => x.IonType).Column("IonTypeId").Index("idx_matchingIon_ionType");
            References(x => x.MinimalHitWrapper).Column("HitId").Index("idx_matchingIon_hit");
            Map(x => x.ObservedMz);
            Map(x => x.TheoreticalMz);
            Map(x => x.Charge);
            Map(x => x.IonNumber);
            Map(x => x.CleavageSiteIndex);
            Not.LazyLoad();
        }
    }
}
