/*
 * Persists a cleavage rule with two value collections, enzyme cuts and inhibitors. Each collection
 * is kept in its own table, and its rows point back through a CleavageRuleId column and have no
 * identity of their own.
 */
using FluentNHibernate.Mapping;
using TopDown.Digestion;

namespace TopDown.Database.ProteomicsDataSet
{
    public class CleavageRuleMap: ClassMap<CleavageRule>
    {
        public CleavageRuleMap()
        {
            Id(x => x.Id);
            Map(x => x.Title);
            Map(x => x.Description);
            // As a set, the order of entries is not kept and equal entries collapse to one.
            HasMany(x => x.EnzymeCuts)
                .KeyColumn("CleavageRuleId")
                .Component(c =>
                {
                    c.Map(y => y.Location);
                    c.Map(y => y.MatchSequence);
                })
                .AsSet();
            HasMany(x => x.CleavageInhibitors)
                .KeyColumn("CleavageRuleId")
                .Component(c =>
                {
                    c.Map(x => x.InhibitingSequence);
                    // Terminus is stored through a custom type given by the Terminus type itself.
                    c.Map(x => x.Terminus).CustomType<Terminus>();
                })
                .AsSet();
            Not.LazyLoad();
        }
    }
}
