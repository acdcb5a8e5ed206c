/*
 * Maps cleavage rules for NHibernate: id, title and description columns, plus enzyme cuts and
 * cleavage inhibitors stored as value components in child rows joined by CleavageRuleId, all
 * loaded eagerly.
 */
using FluentNHibernate.Mapping;
using TopDown.Digestion;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Cleavage Rule map for nh
    /// </summary>
    public class CleavageRuleMap : ClassMap<CleavageRule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CleavageRuleMap"/> class.
        /// </summary>
        public CleavageRuleMap()
        {
            Id(x => x.Id);
            Map(x => x.Title);
            Map(x => x.Description);
            // AsSet gives set semantics, so two cuts with equal location and match sequence count
            // as one element.
            HasMany(x => x.EnzymeCuts)
                .KeyColumn("CleavageRuleId")
                .Component(c =>
                {
                    c.Map(y => y.Location).Access.BackingField();
                    c.Map(y => y.MatchSequence).Access.BackingField();
                }).AsSet();
            HasMany(x => x.CleavageInhibitors)
                .KeyColumn("CleavageRuleId")
                .Component(c =>
                {
                    c.Map(x => x.InhibitingSequence).Access.BackingField();
                    // Terminus is persisted through the Terminus custom type given here, not a
                    // default mapping.
                    c.Map(x => x.Terminus).CustomType<Terminus>().Access.BackingField();
                }).AsSet();
            Not.LazyLoad();
        }
    }
}
